/*
 * Checks the eCDF annual accounts declarations produced from a fixture database. Each test
 * declares rubriques and computed sums (Rubrique, Somme), accounts linked to rubriques (Compte),
 * yearly balances (Solde) and general ledger lines (Gl). It then runs the generation with
 * b.Run(b.Params(...)) and reads the written field values per declaration type with b.Champs.
 * Amounts are expected with a comma separator and two decimals. The run result exposes Error,
 * Result (an array of check messages) and Cancelled. Modeles writes a file directly through
 * CFileCDF_CAN and reads the model attributes back from the XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using eCDFObjects.Data;
using Xunit;

namespace eCDFObjects.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Header fields expected in every declaration when Params is called without a year, as the
        /// tests using it show.
        /// </summary>
        private static readonly Dictionary<string, string> entete2023 = new Dictionary<string, string> {
            { "01", "01/01/2023" }, { "02", "31/12/2023" }, { "03", "EUR" } };

        /// <summary>
        /// Copies the header so the shared static dictionary is never modified, then adds the
        /// key/value pairs in order. An odd number of values throws IndexOutOfRangeException, and a
        /// key already present throws ArgumentException from Dictionary.Add.
        /// </summary>
        private static Dictionary<string, string> Avec(Dictionary<string, string> _entete, params string[] _champs)
        {
            Dictionary<string, string> tous = new Dictionary<string, string>(_entete);
            for (int i = 0; i < _champs.Length; i += 2) tous.Add(_champs[i], _champs[i + 1]);
            return tous;
        }

        // Forme abrégée avant 2016 : le résultat est réparti en bénéfice et perte, et les variations de stock sont compensées
        [Fact]
        public void AbridgedFormSplitsTheResultAndNetsTheStockVariations()
        {
            using (Bases b = new Bases())
            {
                // In 2015, charges of 500 and products of 300 net to 200 on the charge field 601.
                // In 2014, 100 and 400 net to 300 on the product field 702, so 602 and 701 are not
                // written. The 2015 loss of 200 goes to 761 and the 2014 profit of 300 to 662,
                // with 0,00 on their counterparts.
                b.Rubrique(5, "PP10100", "", "601", "602", 1);
                b.Rubrique(5, "PP11300", "", "661", "662", 1);
                b.Rubrique(5, "PP20100", "", "701", "702", 2);
                b.Rubrique(5, "PP21100", "", "761", "762", 2);
                b.Compte(1, "6061", 6, "PP10100", 2);
                b.Compte(2, "7061", 7, "PP20100", 2);
                b.Solde(2015, 1, 500, 0);
                b.Solde(2015, 2, 0, 300);
                b.Solde(2014, 1, 100, 0);
                b.Solde(2014, 2, 0, 400);

                Assert.Null(b.Run(b.Params(2, false, true, false, 2015)).Error);
                Assert.Equal(new Dictionary<string, string> { { "01", "01/01/2015" }, { "02", "31/12/2015" }, { "03", "EUR" },
                    { "601", "200,00" }, { "661", "0,00" }, { "662", "300,00" }, { "702", "300,00" }, { "761", "200,00" }, { "762", "0,00" } },
                    b.Champs("CA_COMPPABR"));
            }
        }

        // Société de participation financière : le résultat va en perte (A600000, PP20400) ou en bénéfice (P600000, PP10400)
        [Fact]
        public void FinancialHoldingFormSplitsTheResult()
        {
            using (Bases b = new Bases())
            {
                // The 2023 charge of 800 is a loss: 1691 on the balance sheet and 4201 in profit
                // and loss. The 2022 product of 100 is a profit: 1694 and 4102. Every other result
                // field is 0,00.
                b.Rubrique(3, "A600000", "", "1691", "1692", 1);
                b.Rubrique(3, "P600000", "", "1693", "1694", 2);
                b.Rubrique(6, "PP10400", "", "4101", "4102", 1);
                b.Rubrique(6, "PP20400", "", "4201", "4202", 2);
                b.Compte(1, "60", 6);
                b.Compte(2, "70", 7);
                b.Solde(2023, 1, 800, 0);
                b.Solde(2022, 2, 0, 100);

                Assert.Null(b.Run(b.Params(3, true, true, false)).Error);
                Assert.Equal(Avec(entete2023, "1691", "800,00", "1692", "0,00", "1693", "0,00", "1694", "100,00"), b.Champs("CA_BILANSOPARFI"));
                Assert.Equal(Avec(entete2023, "4101", "0,00", "4102", "100,00", "4201", "800,00", "4202", "0,00"), b.Champs("CA_COMPPSOPARFI"));
            }
        }

        // Les parents cumulent leurs enfants sur toute la chaîne, et les rubriques calculées suivent leurs formules ("-" retranche)
        [Fact]
        public void ParentsSumTheirChildrenAndSumsFollowTheirFormulas()
        {
            using (Bases b = new Bases())
            {
                // Trace for 2023: A11 takes 700 from account 21 and A1 repeats it as 700. A2 takes
                // 300 from account 22, so A = 1000. S1 is 201 minus 121, 1000 − 300 = 700. Spaces
                // around the commas and the minus sign are ignored, as "202 ,- 122" gives 100 − 30
                // = 70.
                b.Rubrique(1, "A", "", "201", "202", 1);
                b.Rubrique(1, "A1", "A", "111", "112", 1);
                b.Rubrique(1, "A11", "A1", "101", "102", 1);
                b.Rubrique(1, "A2", "A", "121", "122", 1);
                b.Somme(1, 1, "S1", "901", "201, -121", "902", "202 ,- 122");
                b.Compte(1, "21", 2, "A11");
                b.Compte(2, "22", 2, "A2");
                b.Solde(2023, 1, 700, 0);
                b.Solde(2023, 2, 300, 0);
                b.Solde(2022, 1, 70, 0);
                b.Solde(2022, 2, 30, 0);
                b.Gl("2", "", "0091", "0092");
                b.Gl("21", "2", "0101", "0102");
                b.Gl("22", "2", "0111", "0112");
                b.Gl("23", "2", "0121", "0122", true);
                b.Somme(7, 2, "G1", "0501", "21, -22", "0502", "");

                Assert.Null(b.Run(b.Params(1, true, false, true)).Error);
                Assert.Equal(Avec(entete2023, "101", "700,00", "102", "70,00", "111", "700,00", "112", "70,00", "121", "300,00", "122", "30,00",
                    "201", "1000,00", "202", "100,00", "901", "700,00", "902", "70,00"), b.Champs("CA_BILAN"));
                Assert.Equal(Avec(entete2023, "0091", "1000,00", "0101", "700,00", "0111", "300,00", "0122", "0,00", "0501", "400,00", "2939", "12"),
                    b.Champs("CA_PLANCOMPTA"));
            }
        }

        // Consolidé : les soldes de SLDCPT_CSD s'ajoutent à ceux de SOLDE, pour les rubriques, le résultat et le grand livre
        [Fact]
        public void ConsolidatedBalancesAddTheConsolidationBalances()
        {
            using (Bases b = new Bases())
            {
                b.Rubrique(1, "A11", "", "101", "102", 1);
                b.Rubrique(1, "P106000", "", "321", "322", 2);
                b.Compte(1, "21", 2, "A11");
                b.Compte(2, "60", 6);
                b.Solde(2023, 1, 700, 0);
                b.Solde(2023, 1, 100, 0, "SLDCPT_CSD");
                b.Solde(2023, 2, 50, 0, "SLDCPT_CSD");
                b.Gl("21", "", "0101", "0102");
                b.Gl("142", "", "0301", "0302");

                Assert.Null(b.Run(b.Params(1, true, false, true, _consolide: true)).Error);
                Assert.Equal(Avec(entete2023, "101", "800,00", "321", "-50,00"), b.Champs("CA_BILAN"));
                Assert.Equal(Avec(entete2023, "0101", "800,00", "0301", "50,00", "2939", "12"), b.Champs("CA_PLANCOMPTA"));
            }
        }

        // Dès 2013, le compte de résultat 142 du grand livre prend les totaux des classes 6 et 7 à la place de son propre solde
        [Fact]
        public void GeneralLedgerResultAccountTakesTheClass6And7Totals()
        {
            using (Bases b = new Bases())
            {
                // Account 142's own 999 is ignored. Products of 700 minus charges of 300 give 400,
                // written to 0302 alone.
                b.Compte(1, "142", 1);
                b.Compte(2, "60", 6);
                b.Compte(3, "70", 7);
                b.Solde(2023, 1, 999, 0);
                b.Solde(2023, 2, 300, 0);
                b.Solde(2023, 3, 0, 700);
                b.Gl("142", "", "0301", "0302");

                Assert.Null(b.Run(b.Params(1, false, false, true)).Error);
                Assert.Equal(Avec(entete2023, "0302", "400,00", "2939", "12"), b.Champs("CA_PLANCOMPTA"));
            }
        }

        // Contrôles du bilan et des profits et pertes : paires comparées à deux décimales, champs qui doivent être positifs
        [Fact]
        public void BalanceSheetAndProfitAndLossChecks()
        {
            using (Bases b = new Bases())
            {
                // Current amounts 10.004 and 10.001 both round to 10,00, so 201 and 405 pass. S
                // sets 901 to −201 = −10,00; its two true flags demand a positive value, yet the
                // value is still written. Previous 202 = 20 against 406 = 25 fails, and 641 = 5
                // against 737 = 6 fails. 642 and 738 both equal 7 and pass. The messages are
                // expected in that order.
                b.Rubrique(1, "A", "", "201", "202", 1);
                b.Rubrique(1, "P", "", "405", "406", 2);
                b.Somme(1, 1, "S", "901", "-201", "902", "202", true, true);
                b.Rubrique(4, "PP1", "", "641", "642", 1);
                b.Rubrique(4, "PP2", "", "737", "738", 2);
                b.Compte(1, "21", 2, "A");
                b.Compte(2, "11", 1, "P");
                b.Compte(3, "61", 4, "PP1");
                b.Compte(4, "71", 4, "PP2");
                b.Solde(2023, 1, 10.004, 0);
                b.Solde(2023, 2, 0, 10.001);
                b.Solde(2022, 1, 20, 0);
                b.Solde(2022, 2, 0, 25);
                b.Solde(2023, 3, 5, 0);
                b.Solde(2023, 4, 0, 6);
                b.Solde(2022, 3, 7, 0);
                b.Solde(2022, 4, 0, 7);

                var fin = b.Run(b.Params(1, true, true, false));
                Assert.Equal(new[] { "Le champ 901 doit être numérique et positif", "Le champ 202 doit être identique au champ 406",
                    "Le champ 641 doit être identique au champ 737" }, (string[])fin.Result);
                Assert.Equal("-10,00", b.Champs("CA_BILAN")["901"]);
            }
        }

        // Contrôles du grand livre dès 2013 : 0161 = 2257 et 0162 = 2258 à deux décimales, 1111 et 1112 à zéro
        [Fact]
        public void GeneralLedgerChecks()
        {
            using (Bases b = new Bases())
            {
                // Accounts 1 and 2 hold credits, so 0162 and 2258 both round to 10,00 and match.
                // Debits of 5 on 0161 and 6 on 2257 differ. Account 5 puts 1 into 1111, which must
                // stay empty. Account 6 puts 2 into 1112, which fails its difference rule.
                string[] comptes = { "1", "2", "3", "4", "5", "6" };
                for (int i = 0; i < comptes.Length; i++) b.Compte(i + 1, comptes[i], 1);
                b.Gl("1", "", "0161", "0162");
                b.Gl("2", "", "2257", "2258");
                b.Gl("3", "", "0161", "0163");
                b.Gl("4", "", "2257", "2259");
                b.Gl("5", "", "1111", "1110");
                b.Gl("6", "", "1113", "1112");
                b.Solde(2023, 1, 0, 10.004);
                b.Solde(2023, 2, 0, 10.001);
                b.Solde(2023, 3, 5, 0);
                b.Solde(2023, 4, 6, 0);
                b.Solde(2023, 5, 1, 0);
                b.Solde(2023, 6, 0, 2);

                var fin = b.Run(b.Params(1, false, false, true));
                Assert.Equal(new[] { "Le champ 0161 doit être identique au champ 2257", "Le champ 1111 doit ête vide.",
                    "Le champ 1112 ne respecte pas les critères de différence." }, (string[])fin.Result);
                Assert.Equal("10,00", b.Champs("CA_PLANCOMPTA")["0162"]);
                Assert.Equal("10,00", b.Champs("CA_PLANCOMPTA")["2258"]);
            }
        }

        // Fichier écrit sans données : le numéro de modèle de chaque déclaration selon l'année
        private static Dictionary<string, string> Modeles(Bases _b, int _typedoc, int _annee, string _commentaire = "")
        {
            // All three boolean flags are set, so each declaration of the document type appears.
            // The result maps each Declaration's type to its model attribute. Two declarations of
            // the same type would make ToDictionary throw.
            CMakeFileCDF_CAN maker = new CMakeFileCDF_CAN();
            maker.eCDFParams_CAN = _b.Params(_typedoc, true, true, true, _annee, _commentaire: _commentaire);
            new CFileCDF_CAN(maker).CDFCreateDocument(_b.Dest);
            XNamespace ns = "http://www.ctie.etat.lu/2011/ecdf";
            return XDocument.Load(_b.Dest).Descendants(ns + "Declaration").ToDictionary(d => (string)d.Attribute("type"), d => (string)d.Attribute("model"));
        }

        [Fact]
        public void ModelNumberFollowsTheYear()
        {
            using (Bases b = new Bases())
            {
                // Expected CA_BILAN models: 0 in 2010, 1 in 2011, 2 in 2012 and 2013, then 1 from
                // 2014. CA_COMPP matches except 2016, which uses 2.
                int[] annees = { 2010, 2011, 2012, 2013, 2014, 2015, 2016, 2017 };
                Assert.Equal(new[] { "0", "1", "2", "2", "1", "1", "1", "1" }, annees.Select(a => Modeles(b, 1, a)["CA_BILAN"]));
                Assert.Equal(new[] { "0", "1", "2", "2", "1", "1", "2", "1" }, annees.Select(a => Modeles(b, 1, a)["CA_COMPP"]));
                Assert.Equal("1", Modeles(b, 1, 2010)["CA_PLANCOMPTA"]);
                Assert.Equal(new[] { "1", "2" }, new[] { Modeles(b, 2, 2016)["CA_BILANABR"], Modeles(b, 2, 2016)["CA_COMPPABR"] });
                Assert.Equal("1", Modeles(b, 3, 2016)["CA_COMPPSOPARFI"]);
            }
        }

        // Les caractères & < > ' " des champs texte sont échappés dans le fichier
        [Fact]
        public void TextFieldsEscapeSpecialCharacters()
        {
            using (Bases b = new Bases())
            {
                // The comment ends up in CA_PLANCOMPTA field 2385. The file must contain the
                // entity-escaped text, while Champs returns the original characters.
                Modeles(b, 1, 2023, "<a & 'b' \"c\">");
                Assert.Contains(">&lt;a &amp; &apos;b&apos; &quot;c&quot;&gt;</TextField>", File.ReadAllText(b.Dest));
                Assert.Equal("<a & 'b' \"c\">", b.Champs("CA_PLANCOMPTA")["2385"]);
            }
        }

        // Annulation (CancelAsync) : Cancelled, et aucun fichier ne reste
        [Fact]
        public void CancelledRunLeavesNoFile()
        {
            using (Bases b = new Bases())
            {
                // The second argument receives the worker before it completes; requesting
                // CancelAsync must end the run as Cancelled with neither the destination nor the
                // temporary file left.
                var fin = b.Run(b.Params(1, true, true, true), w => w.CancelAsync());
                Assert.True(fin.Cancelled);
                Assert.False(File.Exists(b.Dest));
                Assert.False(File.Exists(b.Temp));
            }
        }

        // Un type de document inconnu fait échouer la liasse : Error, et les fichiers, même un ancien, sont effacés
        [Fact]
        public void FailedRunReportsTheErrorAndLeavesNoFile()
        {
            using (Bases b = new Bases())
            {
                // A file already at the destination must be removed as well when type 9, which is
                // unknown, makes the run fail with the given message.
                File.WriteAllText(b.Dest, "ancienne liasse");
                var fin = b.Run(b.Params(9, true, true, true));
                Assert.Equal("Le type de document (complet, abrégé, ...) n'a pas été défini!!!", fin.Error.Message);
                Assert.False(File.Exists(b.Dest));
                Assert.False(File.Exists(b.Temp));
            }
        }
    }
}
