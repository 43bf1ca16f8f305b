/*
 * Checks how dossiers and filing parameters are read through CAccessDossier and CAccessParams. The
 * first two tests insert rows into per-test databases with b.Exec and compare the accessor
 * properties against those rows. Each Bases instance is disposed when its using block ends. The
 * third test inserts no rows: it builds CAccessParams with empty connection infos and checks the
 * fixed document lists for display languages 1 to 3, then the exceptions thrown for language 4.
 */
using System;
using System.Linq;
using eCDFObjects.SqlData;
using Xunit;

namespace eCDFObjects.Tests
{
    public class ParamsTests
    {
        // Les dossiers (TypePlan 4) de la base commune, et la base d'un dossier selon le mode HFSQL
        [Fact]
        public void ListsTheDossiersAndFindsTheirDatabase()
        {
            using (Bases b = new Bases())
            {
                // Only rows with TypePlan 4 become dossiers, so 'C' with 1 is dropped. The list
                // comes back as A, B even though B is inserted first.
                b.Exec(b.Commune, "INSERT INTO SOCIETE VALUES ('B', 4, '/data/b', 'base_b'), ('A', 4, '/data/a', 'base_a'), ('C', 1, '/data/c', 'base_c')");

                // In classic mode the dossier's database is the path column, '/data/b' for B.
                CAccessDossier classique = new CAccessDossier(DataBaseZENSADEX.dbiHfSqlClassic, b.Infos(b.Commune));
                Assert.Equal(new[] { "A", "B" }, classique.DossierList);
                Assert.Equal("/data/b", classique.GetDbDossier("B"));

                // In client/server mode the same row yields the base name column instead, with
                // NomBDDossier pointing at the common base.
                InfosConnectZENSADEX serveur = new InfosConnectZENSADEX();
                serveur.NomServeurBD = "localhost";
                serveur.NumeroPortBD = "4900";
                serveur.NomBDDossier = b.Commune;
                Assert.Equal("base_b", new CAccessDossier(DataBaseZENSADEX.dbiHfSqlCltSrvr, serveur).GetDbDossier("B"));
            }
        }

        // La société, l'agent, et les exercices commencés depuis 2011; une fin d'exercice future est ramenée à aujourd'hui
        [Fact]
        public void ReadsTheFilingParameters()
        {
            using (Bases b = new Bases())
            {
                // Years are derived from today so that row an has begun and ends on 31 December of
                // this year. Row an + 1 has not begun, and 2010 is before 2011, so both must be
                // left out.
                int an = DateTime.Now.Year;
                // The trailing spaces in 'EUR ' and 'rue Haute ' must be trimmed. The two name
                // columns are joined with one space, and country, postcode and town become "L-1234
                // Town" with two spaces. The final 2 is expected to give CodeLangueDefaut "DE".
                b.Exec(b.DossierDb, "INSERT INTO SOCIETE VALUES ('20001234567', 'LU222', 'Société', 'Anonyme', 'EUR ', 'B200', 'rue Haute ', 'L', '1234', 'Town', 12, 2)");
                b.Exec(b.DossierDb, "INSERT INTO EXERCICE_ENTETE VALUES (2010, 20100101, 20101231), (2022, 20220101, 20221231), (?, ?, ?), (?, ?, ?)",
                    an, an * 10000 + 101, an * 10000 + 1231, an + 1, (an + 1) * 10000 + 101, (an + 1) * 10000 + 1231);
                // The agent columns are trimmed on both sides: ' 19991234567' and 'AG ' lose their
                // spaces.
                b.Exec(b.Commune, "INSERT INTO PARAMS_INTRASTAT VALUES (' 19991234567', 'B100', 'LU111', 'AG ')");

                CAccessParams prm = new CAccessParams(1, DataBaseZENSADEX.dbiHfSqlClassic, b.Infos(b.Commune), b.Infos(b.DossierDb));
                Assert.Equal("Société Anonyme", prm.NomSociete);
                Assert.Equal("rue Haute", prm.Adr1Societe);
                Assert.Equal("L-1234  Town", prm.Adr2Societe);
                Assert.Equal("20001234567", prm.Matricule);
                Assert.Equal("B200", prm.RegistreCom);
                Assert.Equal("LU222", prm.NumeroTVA);
                Assert.Equal("EUR", prm.CodeDevise);
                Assert.Equal(12, prm.NbreEmployes);
                Assert.Equal("DE", prm.CodeLangueDefaut);
                Assert.Equal(new[] { "19991234567", "B100", "LU111", "AG" }, new[] { prm.AgentNumMat, prm.AgentNumRCS, prm.AgentNumTVA, prm.AgentPrefix });
                // Only exercises from 2022 and the current year survive, in ascending order, and
                // DateDebutList follows the same order.
                Assert.Equal(new[] { 2022, an }, prm.ExerciceList);
                Assert.Equal(new[] { new DateTime(2022, 1, 1), new DateTime(an, 1, 1) }, prm.DateDebutList.Select(p => p.DateValeur));
                Assert.Equal(new DateTime(2022, 12, 31), prm.DateFinalList[0].DateValeur);
                // The current exercise ends in the future, so its end is brought back to now; only
                // the date part is compared because a time of day may remain.
                Assert.Equal(DateTime.Today, prm.DateFinalList[1].DateValeur.Date);
                Assert.Equal(new[] { 1, 1 }, prm.DateFinalList.Select(p => p.CodePeriode));
            }
        }

        // Les types, catégories et langues de documents dans la langue d'affichage, et l'erreur pour une autre
        [Fact]
        public void ListsTheDocumentTypesCategoriesAndLanguages()
        {
            string[][] attendus = {
                new[] { "Complet", "Déclaration mensuelle", "Comptes annuels", "Français" },
                new[] { "Vollständige", "Monatliche Erklärung", "Jahresabschluss", "Französisch" },
                new[] { "Complete", "Monthly declaration", "Annual accounts", "French" } };
            for (int langue = 1; langue <= 3; langue++)
            {
                // The lists need no database rows, so empty connection infos are enough.
                CAccessParams prm = new CAccessParams(langue, DataBaseZENSADEX.dbiHfSqlClassic, new InfosConnectZENSADEX(), new InfosConnectZENSADEX());
                Assert.Equal(11, prm.TypeDocumentList.Length);
                // Eleven document types are expected, the first three in category 1 and the
                // remaining eight in category 2.
                Assert.Equal(new[] { 1, 1, 1, 2, 2, 2, 2, 2, 2, 2, 2 }, prm.TypeDocumentList.Select(t => t.IDCategorie));
                Assert.Equal(attendus[langue - 1], new[] { prm.TypeDocumentList[0].Description, prm.TypeDocumentList[3].Description,
                    prm.CategorieDocsList[0].Description, prm.LangueDocumentList[0].Description });
                Assert.Equal(new[] { "FR", "DE", "EN" }, prm.LangueDocumentList.Select(l => l.Code));
            }
            // Language 4 is accepted by the constructor; each list property throws only when it is
            // read. LangueDocumentList reuses the message of TypeDocumentList.
            CAccessParams autre = new CAccessParams(4, DataBaseZENSADEX.dbiHfSqlClassic, new InfosConnectZENSADEX(), new InfosConnectZENSADEX());
            Assert.Equal("La langue des documents comptables n'a pas été défini!", Assert.Throws<Exception>(() => autre.TypeDocumentList).Message);
            Assert.Equal("La langue des catégories de documents n'a pas été défini!", Assert.Throws<Exception>(() => autre.CategorieDocsList).Message);
            Assert.Equal("La langue des documents comptables n'a pas été défini!", Assert.Throws<Exception>(() => autre.LangueDocumentList).Message);
        }
    }
}
