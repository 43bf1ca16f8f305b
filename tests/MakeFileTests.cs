/*
 * Runs the whole build against small SQLite bases and checks the XML it writes. The first test
 * fills a balance sheet, a profit and loss account and a general ledger for 2023 with the previous
 * year beside it, then compares every field of the three declarations and the control messages
 * with expected values. The second test checks that the period dates keep their slashes under a
 * culture whose dates use dots. Parallel runs are turned off for the assembly because that second
 * test changes the default thread culture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Xunit;

// La culture des threads est changée par un test : les tests ne tournent pas en parallèle
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace eCDFObjects.Tests
{
    public class MakeFileTests
    {
        // Bilan, profits et pertes et grand livre complets de 2023, comme les lance le programme appelant
        [Fact]
        public void BuildsTheAnnualAccountsFile()
        {
            using (Bases b = new Bases())
            {
                // Document type 1 holds the balance-sheet rubrics and type 4 those of the profit
                // and loss account; P200 is flagged positive.
                b.Rubrique(1, "A", "", "201", "202", 1);
                b.Rubrique(1, "A100", "A", "101", "102", 1);
                b.Rubrique(1, "P", "", "405", "406", 2);
                b.Rubrique(1, "P100", "P", "301", "302", 2);
                b.Rubrique(1, "P106000", "P", "321", "322", 2);
                b.Rubrique(1, "P200", "P", "311", "312", 2, true);
                b.Rubrique(4, "PP1", "", "641", "642", 1);
                b.Rubrique(4, "PP10", "PP1", "601", "602", 1);
                b.Rubrique(4, "PP18000", "PP1", "669", "670", 1);
                b.Rubrique(4, "PP2", "", "737", "738", 2);
                b.Rubrique(4, "PP20", "PP2", "701", "702", 2);
                b.Compte(1, "2", 2, "A100");
                b.Compte(2, "10", 1, "P100");
                b.Compte(3, "60", 6, "PP10");
                b.Compte(4, "70", 7, "PP20");
                b.Compte(5, "40", 4, "P200");
                // Sense 1 is debit minus credit and sense 2 credit minus debit: account 1 gives
                // 101 = 1000, account 2 gives 301 = 600, and account 5 gives 311 = 0 - 50 = -50,
                // hence the positivity message.
                b.Solde(2023, 1, 1000, 0);
                b.Solde(2023, 2, 0, 600);
                b.Solde(2023, 3, 300, 0);
                b.Solde(2023, 4, 0, 700);
                b.Solde(2023, 5, 50, 0);
                // The 2022 balances feed the previous-year fields: 102 = 800 and 302 = 800.
                b.Solde(2022, 1, 800, 0);
                b.Solde(2022, 2, 0, 800);
                b.Gl("2", "", "0101", "0102");
                b.Gl("10", "", "0201", "0202");
                b.Gl("142", "", "0301", "0302");

                var fin = b.Run(b.Params(1, true, true, true, _commentaire: "Exercice & bilan"));

                Assert.Null(fin.Error);
                // Message order is part of the expected result; 405 = 600 - 50 + 400 = 950 differs
                // from 201 = 1000.
                Assert.Equal(new[] { "Le champ 311 doit être numérique et positif", "Le champ 201 doit être identique au champ 405" },
                    (string[])fin.Result);
                XNamespace ns = "http://www.ctie.etat.lu/2011/ecdf";
                XElement racine = XDocument.Load(b.Dest).Root;
                Assert.Equal("AG20230001", (string)racine.Element(ns + "FileReference"));
                Assert.Equal("19991234567", (string)racine.Element(ns + "Agent").Element(ns + "MatrNbr"));
                Assert.Equal("20001234567", (string)racine.Element(ns + "Declarations").Element(ns + "Declarer").Element(ns + "MatrNbr"));
                Assert.True(File.Exists(b.Dest));
                // The working file no longer exists once the target is written.
                Assert.False(File.Exists(b.Temp));
                Assert.Equal(new Dictionary<string, string> {
                    { "01", "01/01/2023" }, { "02", "31/12/2023" }, { "03", "EUR" },
                    { "101", "1000,00" }, { "102", "800,00" }, { "201", "1000,00" }, { "202", "800,00" },
                    { "301", "600,00" }, { "302", "800,00" }, { "311", "-50,00" }, { "321", "400,00" },
                    { "405", "950,00" }, { "406", "800,00" } }, b.Champs("CA_BILAN"));
                Assert.Equal(new Dictionary<string, string> {
                    { "01", "01/01/2023" }, { "02", "31/12/2023" }, { "03", "EUR" },
                    { "601", "300,00" }, { "641", "700,00" }, { "669", "400,00" },
                    { "701", "700,00" }, { "737", "700,00" } }, b.Champs("CA_COMPP"));
                // The comment comes through XML escaping unchanged, and 2939 carries the employee
                // count of 12 set in Params.
                Assert.Equal(new Dictionary<string, string> {
                    { "01", "01/01/2023" }, { "02", "31/12/2023" }, { "03", "EUR" },
                    { "0101", "1000,00" }, { "0202", "600,00" }, { "0302", "400,00" },
                    { "2385", "Exercice & bilan" }, { "2939", "12" } }, b.Champs("CA_PLANCOMPTA"));
            }
        }

        // Sur une machine dont la culture sépare les dates par des points, les dates restent jj/mm/aaaa
        [Fact]
        public void DatesKeepTheirSlashesWhateverTheCulture()
        {
            // The previous default is kept so that finally can restore it for later tests.
            CultureInfo culture = CultureInfo.DefaultThreadCurrentCulture;
            // Applies to threads that have not set their own culture, the build's worker included.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (Bases b = new Bases())
                {
                    b.Rubrique(1, "A", "", "201", "202", 1);
                    Assert.Null(b.Run(b.Params(1, true, false, false)).Error);
                    Assert.Equal("01/01/2023", b.Champs("CA_BILAN")["01"]);
                    Assert.Equal("31/12/2023", b.Champs("CA_BILAN")["02"]);
                }
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }
    }
}
