/*
 * Checks that CValidHistorique.AddInHistory writes the dossier, one history row per filing and
 * that filing's messages into the configuration base, and that a failing call writes nothing.
 */
using System.Linq;
using eCDFObjects.SqlData;
using Xunit;

namespace eCDFObjects.Tests
{
    public class HistoriqueTests
    {
        // Le dossier est ajouté une fois, chaque dépôt a sa ligne et ses messages; un message en échec annule tout
        [Fact]
        public void RecordsEachFiling()
        {
            using (Bases b = new Bases())
            {
                CValidHistorique histo = new CValidHistorique();
                // Null messages give a history row with no message; the apostrophes in the code,
                // name and path check that the values reach the rows unchanged.
                Assert.True(histo.AddInHistory(b.Config, "D'1", "Société d'essai", 1, 2022, "01/01/2022 - 31/12/2022", "/out/a.xml", true, false, true, null));
                Assert.True(histo.AddInHistory(b.Config, "D'1", "Société d'essai", 1, 2023, "01/01/2023 - 31/12/2023", "/out/l'b.xml", true, true, false,
                    new[] { "Le champ 201 doit être identique au champ 405", "Le champ 311 doit être numérique et positif" }));

                // Two filings under the same code still leave a single dossier row.
                Assert.Equal(new object[] { 1L, "D'1", "Société d'essai" }, b.Rows(b.Config, "SELECT ID, Code, Noms FROM DOSSIER").Single());
                var histos = b.Rows(b.Config, "SELECT ID, IDDossier, IDTypeDocument, Annee, Periode, FichierHisto, CompteBilan, ComptePP, PlanComptable, DateHisto IS NOT NULL FROM HISTORIQUE ORDER BY ID");
                Assert.Equal(new object[] { 1L, 1L, 1L, 2022L, "01/01/2022 - 31/12/2022", "/out/a.xml", true, false, true, 1L }, histos[0]);
                Assert.Equal(new object[] { 2L, 1L, 1L, 2023L, "01/01/2023 - 31/12/2023", "/out/l'b.xml", true, true, false, 1L }, histos[1]);
                Assert.Equal(new[] { new object[] { 2L, 1L, "Le champ 201 doit être identique au champ 405" }, new object[] { 2L, 1L, "Le champ 311 doit être numérique et positif" } },
                    b.Rows(b.Config, "SELECT IDHistorique, IDTypeMessage, TexteMessage FROM MESSAGE ORDER BY ID"));

                // A null message makes the call fail, and the counts below show that neither the
                // new dossier D2 nor its history row was kept.
                Assert.False(histo.AddInHistory(b.Config, "D2", "Autre", 1, 2023, "", "/out/c.xml", true, true, true, new[] { "Premier", null }));
                Assert.Single(b.Rows(b.Config, "SELECT ID FROM DOSSIER"));
                Assert.Equal(2, b.Rows(b.Config, "SELECT ID FROM HISTORIQUE").Count);
                Assert.Equal(2, b.Rows(b.Config, "SELECT ID FROM MESSAGE").Count);
            }
        }
    }
}
