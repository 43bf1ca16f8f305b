/*
 * Builds the list of CRubriqueBP rubrics for one document type and year, each with an amount for
 * year N (annee) and for year N-1 (annee - 1). Rubric definitions come from an Access file through
 * CAccessDataACCESS. Amounts come from account balances read through CAccessDataDBXSQL, using a
 * second connection that maps each rubric code to account codes. CAccessBilanPP forwards to
 * CAccessRubriqueElement, which first adds the simple rubrics and pushes each amount up its parent
 * chain, then appends summed rubrics computed from entries already in the list.
 * CAccessRubriqueValeur caches balances and mapping on first use, and the CDF file object of the
 * CBilanPP gets progress and cancellation checks after each rubric.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using eCDFObjects;
using eCDFObjects.Data;

using System.Data.OleDb;

namespace eCDFObjects.SqlData
{
    /// <summary>
    /// Thin entry point: every setting is fixed at construction and handed to one
    /// CAccessRubriqueElement, which does all the reading and computing.
    /// </summary>
    class CAccessBilanPP
    {
        /// <summary>
        /// Created once in the constructor, so one CAccessBilanPP works on one year, document type,
        /// PCN configuration and option.
        /// </summary>
        private CAccessRubriqueElement MyAccessRubriqueElement;

        /// <summary>
        /// The Access file path and the year, type, config and option ids go to the rubric reader.
        /// Of the two InfosConnectZENSADEX, _datadb serves the balance queries and _commdb serves
        /// the rubric-to-account mapping query.
        /// </summary>
        internal CAccessBilanPP(string _fileaccessmdb, DataBaseZENSADEX _dbitype, InfosConnectZENSADEX _datadb, InfosConnectZENSADEX _commdb, int _annee, int _idtypedocument, int _idconfigpcn, int _idoptiondocument, bool _isconsolidate)
        {
            this.MyAccessRubriqueElement = new CAccessRubriqueElement(_fileaccessmdb, _annee, _idtypedocument, _idconfigpcn, _idoptiondocument, _isconsolidate, _dbitype, _datadb, _commdb);
        }

        /// <summary>
        /// The list is created only when a first rubric is added. When nothing is read it can come
        /// back null, so callers must handle null as well as an empty list.
        /// </summary>
        internal List<CRubriqueBP> GetRubricList(CBilanPP _bilanpp)
        {
            return this.MyAccessRubriqueElement.GetRubricList(_bilanpp);
        }

        /// <summary>
        /// Reads rubric definitions from the Access file given to the base class and asks
        /// MyAccessRubriqueValeur for the amounts to put in them.
        /// </summary>
        private class CAccessRubriqueElement : CAccessDataACCESS
        {
            /// <summary>
            /// Shared by every rubric of every pass. Its balance and mapping caches are filled on
            /// the first request and reused afterwards.
            /// </summary>
            private CAccessBilanPP.CAccessRubriqueValeur MyAccessRubriqueValeur;
            /// <summary>
            /// Year N of the document. Every N-1 amount is requested for annee - 1, and annee also
            /// filters rubric validity in the Access queries.
            /// </summary>
            private int annee;
            private int idconfigpcn;
            private int idtypedocument;
            /// <summary>
            /// Passed to the mapping query as its IDTypeDocument filter. In GetSimpleParamsABR the
            /// value 2 turns on the stock variation netting.
            /// </summary>
            private int idoptiondocument;

            internal CAccessRubriqueElement(string _nombddaccess, int _annee, int _idtypedocument, int _idconfigpcn, int _idoptiondocument, bool _isconsolidate,
                DataBaseZENSADEX _dbitype, InfosConnectZENSADEX _icidatainfos, InfosConnectZENSADEX _icicomminfos)
                : base(_nombddaccess)
            {
                this.annee = _annee;
                this.idconfigpcn = _idconfigpcn;
                this.idtypedocument = _idtypedocument;
                this.idoptiondocument = _idoptiondocument;
                this.MyAccessRubriqueValeur = new CAccessRubriqueValeur(_dbitype, _icidatainfos, _icicomminfos, _isconsolidate);
            }
            /// <summary>
            /// Adds the two amounts to the rubric whose Code equals _codeparent, then calls itself
            /// with that rubric's CodeParent, so a whole ancestor chain receives them. Example:
            /// child amounts 100 and 80 with parent Y whose parent is Z add 100 and 80 to both Y
            /// and Z. The walk stops when a parent code is empty or no list entry has it. A parent
            /// only receives amounts if it was added to the list before the child, which depends on
            /// the ORDER BY Code of the caller's query. With duplicate codes only the first match
            /// is updated.
            /// </summary>
            private void UpdateValeurParent(ref List<CRubriqueBP> _rubriclist, string _codeparent, decimal _valeurexercicen_0, decimal _valeurexercicen_1)
            {
                if (_rubriclist != null)
                {
                    CRubriqueBP rbppar = _rubriclist.Find(
                        delegate(CRubriqueBP rbp)
                        {
                            return rbp.Code == _codeparent;
                        }
                        );
                    if (rbppar != null)
                    {
                        rbppar.MontantValeurN_0 = rbppar.MontantValeurN_0 + _valeurexercicen_0;
                        rbppar.MontantValeurN_1 = rbppar.MontantValeurN_1 + _valeurexercicen_1;

                        // An empty CodeParent marks the top of a chain, and recursion stops there.
                        if (rbppar.CodeParent != "")
                        {
                            UpdateValeurParent(ref _rubriclist, rbppar.CodeParent, _valeurexercicen_0, _valeurexercicen_1);
                        }
                    }
                }
            }
            /// <summary>
            /// Handles document types 1 and 4. A year table first picks three result rubric codes.
            /// For every valid rubric row, the method then fetches the mapped balance, applies the
            /// result rules to those codes, pushes non-zero amounts to the parents and appends the
            /// rubric. _resultexern0 and _resultexern1 are the result figures already computed by
            /// GetSimpleParams.
            /// </summary>
            private void GetSimpleParamsCOM(CBilanPP _bilanpp, ref List<CRubriqueBP> _rubriclist, decimal _resultexern0, decimal _resultexern1)
            {
                // correspondance avec les noms résultats
                string oldresultatcodename = "";
                // Gets the positive-result rubric code, and resultatcodenameminus gets the
                // negative-result code. Both stay empty for years before 2011, because no case
                // below matches those years.
                string resultatcodenamepluss = "";
                string resultatcodenameminus = "";
                int pannee = this.annee;
                // Every year from 2016 onward uses the 2016 entry of the table.
                if (pannee >= 2016) pannee = 2016;
                switch (pannee)
                {
                    case 2011:
                        oldresultatcodename = "P106000";
                        resultatcodenamepluss = "PP11200";
                        resultatcodenameminus = "PP21000";
                        break;
                    case 2012:
                        oldresultatcodename = "P106000";
                        resultatcodenamepluss = "PP11200";
                        resultatcodenameminus = "PP21000";
                        break;
                    case 2013:
                        oldresultatcodename = "P106000";
                        resultatcodenamepluss = "PP11200";
                        resultatcodenameminus = "PP21000";
                        break;
                    case 2014:
                        oldresultatcodename = "P106000";
                        resultatcodenamepluss = "PP11300";
                        resultatcodenameminus = "PP21100";
                        break;
                    case 2015:
                        oldresultatcodename = "P106000";
                        resultatcodenamepluss = "PP11300";
                        resultatcodenameminus = "PP21100";
                        break;
                    case 2016:
                        oldresultatcodename = "P106000";
                        resultatcodenamepluss = "PP18000";
                        resultatcodenameminus = "PP18000";
                        // For 2016 the plus and minus codes are equal. The sign-splitting branches
                        // below then never run, so that single rubric gets the signed result and
                        // stays not mandatory.
                        break;
                }
                // remplir le tableau des rubriques de bil
                OleDbConnection resconn = TheNewConnection();
                // A new connection is opened for this pass and closed both at the end and on the
                // cancellation path.
                resconn.Open();
                // Selects rubrics of this document type valid for year N (DebutValidite <= annee
                // <= FinValidite). The Code order matters for parent propagation. The two ids are
                // integers formatted straight into the SQL text.
                OleDbCommand rescomm = new OleDbCommand(String.Format(
                    "SELECT Code, CodeParent, Libelle1, CodeReference, CodeTraiterExerciceN, CodeTraiterExerciceN_1, ValeurPositive, IDSensCalcul FROM RUBRIQUE_BILAN " +
                    "WHERE (IDTypeDocument = {0}) AND (DebutValidite <= {1}) AND (FinValidite >= {1}) ORDER BY Code ", idtypedocument, annee)
                    , resconn);
                OleDbDataReader resdr = rescomm.ExecuteReader();
                while (resdr.Read())
                {
                    string codebil = "";
                    // A null column falls back to "", false or tscNone, so a rubric with no
                    // direction reads as tscNone and CalcSoldeRubrique gives it 0.
                    if (!(resdr.IsDBNull(0))) codebil = resdr.GetString(0);
                    string codebilparent = "";
                    if (!(resdr.IsDBNull(1))) codebilparent = resdr.GetString(1);
                    string libelle = "";
                    if (!(resdr.IsDBNull(2))) libelle = resdr.GetString(2);
                    string codereference = "";
                    if (!(resdr.IsDBNull(3))) codereference = resdr.GetString(3);
                    string codetraiterexercicen = "";
                    if (!(resdr.IsDBNull(4))) codetraiterexercicen = resdr.GetString(4);
                    string codetraiterexercicen_1 = "";
                    if (!(resdr.IsDBNull(5))) codetraiterexercicen_1 = resdr.GetString(5);
                    bool valeurpositive = false;
                    if (!(resdr.IsDBNull(6))) valeurpositive = resdr.GetBoolean(6);
                    TypeSensCalcul typesenscalc = TypeSensCalcul.tscNone;
                    if (!(resdr.IsDBNull(7)))
                    {
                        // IDSensCalcul must be stored as a 16-bit integer for GetInt16. CBilanPP
                        // converts the id into the TypeSensCalcul used to sign the balance.
                        int idsenscalcul = resdr.GetInt16(7);
                        typesenscalc = _bilanpp.GetTypeSensCalc(idsenscalcul);
                    }

                    bool estobligatoire = false;
                    decimal myexern0 = 0;
                    decimal myexern1 = 0;
                    // Both ref values are overwritten: 0 when the rubric maps to no account,
                    // otherwise the signed balance of its mapped accounts for N and N-1.
                    MyAccessRubriqueValeur.GetSoldeRubrique(idconfigpcn, idoptiondocument, codebil, annee, ref myexern0, annee - 1, ref myexern1, typesenscalc);

                    // spécificités pour calcul du résultat de l'exercice
                    if (codebil == resultatcodenamepluss || codebil == resultatcodenameminus || codebil == oldresultatcodename)
                    {
                        int doresult = 1;
                        // For the plus and minus codes the mapped balance is dropped and replaced
                        // by the result. For oldresultatcodename the result is added on top of its
                        // own mapped balance.
                        if (codebil == resultatcodenamepluss || codebil == resultatcodenameminus)
                        {
                            myexern0 = 0;
                            myexern1 = 0;
                        }

                        if (doresult != 0)
                        {
                            myexern0 += _resultexern0;
                            myexern1 += _resultexern1;

                            // The profit rubric keeps only a positive result and is flagged
                            // mandatory. Example: result 1200 stays 1200, result -500 becomes 0.
                            if ((codebil == resultatcodenamepluss) && (resultatcodenamepluss != resultatcodenameminus))
                            {
                                estobligatoire = true;
                                if (myexern0 < 0) myexern0 = 0;
                                if (myexern1 < 0) myexern1 = 0;
                            }
                            // The loss rubric shows a negative result as a positive amount and
                            // zeroes a profit. Example: -500 becomes 500, 1200 becomes 0, and 0
                            // stays 0 through Math.Abs.
                            if ((codebil == resultatcodenameminus) && (resultatcodenamepluss != resultatcodenameminus))
                            {
                                estobligatoire = true;
                                if (myexern0 > 0) myexern0 = 0;
                                else myexern0 = Math.Abs(myexern0);
                                if (myexern1 > 0) myexern1 = 0;
                                else myexern1 = Math.Abs(myexern1);
                            }
                        }
                    }

                    // Only rubrics with a non-zero N or N-1 amount touch their parents. Every such
                    // rubric with a parent code reaches an UpdateValeurParent call through one
                    // branch or the other.
                    if ((myexern0 != 0) || (myexern1 != 0))
                    {
                        if (codebilparent != "")
                        {
                            if ((codebil == resultatcodenamepluss) || (codebil == resultatcodenameminus) || (codebil == oldresultatcodename) || (!valeurpositive))
                            {
                                UpdateValeurParent(ref _rubriclist, codebilparent, myexern0, myexern1);
                            }
                            else
                            {
                                if ((myexern0 != 0) || (myexern1 != 0))
                                {
                                    UpdateValeurParent(ref _rubriclist, codebilparent, myexern0, myexern1);
                                }
                            }
                        }
                    }

                    // The list is created lazily, so it stays null when the query returns no row.
                    if (_rubriclist == null) _rubriclist = new List<CRubriqueBP>();
                    // A rubric is appended after its own parent update. Children read later can
                    // still add to it through UpdateValeurParent, because Find searches the whole
                    // list.
                    _rubriclist.Add(new CRubriqueBP(codebil, libelle, codebilparent, codereference, codetraiterexercicen, codetraiterexercicen_1,
                        myexern0, myexern1, typesenscalc, estobligatoire, valeurpositive));

                    // The cancel hook runs before each IsCancelled check. On cancellation the
                    // reader and connection are closed and the rubrics added so far stay in the
                    // list.
                    _bilanpp.GetCDFFile().CancelWorkAction();
                    if (_bilanpp.GetCDFFile().IsCancelled) {resdr.Close(); resconn.Close(); return;}
                    // Progress advances by 4 for each rubric processed.
                    _bilanpp.GetCDFFile().UpdateJauge(4);

                }
                resdr.Close();
                resconn.Close();
            }
            /// <summary>
            /// Handles document types 2 and 5. It follows the same steps as GetSimpleParamsCOM,
            /// plus a netting of the two stock variation rubrics when idoptiondocument is 2. The
            /// year table therefore also picks those two codes.
            /// </summary>
            private void GetSimpleParamsABR(CBilanPP _bilanpp, ref List<CRubriqueBP> _rubriclist, decimal _resultexern0, decimal _resultexern1)
            {
                // correspondance avec les noms résultats
                string oldresultatcodename = "";
                string resultatcodenamepluss = "";
                string resultatcodenameminus = "";
                // The two stock variation rubrics whose amounts are netted against each other in
                // the option-2 branch below.
                string variationdesstockscodename_0 = "";
                string variationdesstockscodename_1 = "";
                int pannee = this.annee;
                if (pannee >= 2016) pannee = 2016;
                switch (pannee)
                {
                    case 2011:
                        oldresultatcodename = "P106000";
                        resultatcodenamepluss = "PP11200";
                        resultatcodenameminus = "PP21000";
                        variationdesstockscodename_0 = "PP10100";
                        variationdesstockscodename_1 = "PP20100";
                        break;
                    case 2012:
                        oldresultatcodename = "P106000";
                        resultatcodenamepluss = "PP11200";
                        resultatcodenameminus = "PP21000";
                        variationdesstockscodename_0 = "PP10100";
                        variationdesstockscodename_1 = "PP20100";
                        break;
                    case 2013:
                        oldresultatcodename = "P106000";
                        resultatcodenamepluss = "PP11200";
                        resultatcodenameminus = "PP21000";
                        variationdesstockscodename_0 = "PP10100";
                        variationdesstockscodename_1 = "PP20100";
                        break;
                    case 2014:
                        oldresultatcodename = "P106000";
                        resultatcodenamepluss = "PP11300";
                        resultatcodenameminus = "PP21100";
                        variationdesstockscodename_0 = "PP10100";
                        variationdesstockscodename_1 = "PP20100";
                        break;
                    case 2015:
                        oldresultatcodename = "P106000";
                        resultatcodenamepluss = "PP11300";
                        resultatcodenameminus = "PP21100";
                        variationdesstockscodename_0 = "PP10100";
                        variationdesstockscodename_1 = "PP20100";
                        break;
                    case 2016:
                        oldresultatcodename = "P106000";
                        resultatcodenamepluss = "PP18000";
                        resultatcodenameminus = "PP18000";
                        // From 2016 both variation names are empty, so no rubric with a non-empty
                        // code enters the netting.
                        variationdesstockscodename_0 = "";
                        variationdesstockscodename_1 = "";
                        break;
                }
                // remplir le tableau des rubriques de bil
                OleDbConnection resconn = TheNewConnection();
                resconn.Open();
                OleDbCommand rescomm = new OleDbCommand(String.Format(
                    "SELECT Code, CodeParent, Libelle1, CodeReference, CodeTraiterExerciceN, CodeTraiterExerciceN_1, ValeurPositive, IDSensCalcul FROM RUBRIQUE_BILAN " +
                    "WHERE (IDTypeDocument = {0}) AND (DebutValidite <= {1}) AND (FinValidite >= {1}) ORDER BY Code ", idtypedocument, annee)
                    , resconn);
                OleDbDataReader resdr = rescomm.ExecuteReader();
                while (resdr.Read())
                {
                    string codebil = "";
                    if (!(resdr.IsDBNull(0))) codebil = resdr.GetString(0);
                    string codebilparent = "";
                    if (!(resdr.IsDBNull(1))) codebilparent = resdr.GetString(1);
                    string libelle = "";
                    if (!(resdr.IsDBNull(2))) libelle = resdr.GetString(2);
                    string codereference = "";
                    if (!(resdr.IsDBNull(3))) codereference = resdr.GetString(3);
                    string codetraiterexercicen = "";
                    if (!(resdr.IsDBNull(4))) codetraiterexercicen = resdr.GetString(4);
                    string codetraiterexercicen_1 = "";
                    if (!(resdr.IsDBNull(5))) codetraiterexercicen_1 = resdr.GetString(5);
                    bool valeurpositive = false;
                    if (!(resdr.IsDBNull(6))) valeurpositive = resdr.GetBoolean(6);
                    TypeSensCalcul typesenscalc = TypeSensCalcul.tscNone;
                    if (!(resdr.IsDBNull(7)))
                    {
                        int idsenscalcul = resdr.GetInt16(7);
                        typesenscalc = _bilanpp.GetTypeSensCalc(idsenscalcul);
                    }

                    bool estobligatoire = false;
                    decimal myexern0 = 0;
                    decimal myexern1 = 0;

                    // As in the COM pass, the outputs are reset inside the call and hold the
                    // signed balance of the mapped accounts, or 0.
                    MyAccessRubriqueValeur.GetSoldeRubrique(idconfigpcn, idoptiondocument, codebil, annee, ref myexern0, annee - 1, ref myexern1, typesenscalc);

                    // spécificités pour calcul du résultat de l'exercice
                    if (codebil == resultatcodenamepluss || codebil == resultatcodenameminus || codebil == oldresultatcodename)
                    {
                        int doresult = 1;
                        if (codebil == resultatcodenamepluss || codebil == resultatcodenameminus)
                        {
                            myexern0 = 0;
                            myexern1 = 0;
                        }

                        if (doresult != 0)
                        {
                            myexern0 += _resultexern0;
                            myexern1 += _resultexern1;

                            if ((codebil == resultatcodenamepluss) && (resultatcodenamepluss != resultatcodenameminus))
                            {
                                estobligatoire = true;
                                if (myexern0 < 0) myexern0 = 0;
                                if (myexern1 < 0) myexern1 = 0;
                            }
                            if ((codebil == resultatcodenameminus) && (resultatcodenamepluss != resultatcodenameminus))
                            {
                                estobligatoire = true;
                                if (myexern0 > 0) myexern0 = 0;
                                else myexern0 = Math.Abs(myexern0);
                                if (myexern1 > 0) myexern1 = 0;
                                else myexern1 = Math.Abs(myexern1);
                            }
                        }
                    }

                    // pour les activités abregées on fait un cumul de la variation de stock dans le résultat
                    if (idoptiondocument == 2)
                    {
                        // The two variation rubrics are netted. The current rubric keeps its own
                        // balance, the other code's balance is fetched, and only the larger side
                        // gets the absolute difference while the other side gets 0. Example for N:
                        // first code 300, second code 120, so the first gets 180 and the second 0.
                        // Each year is decided on its own.
                        if ((codebil == variationdesstockscodename_0) || (codebil == variationdesstockscodename_1))
                        {
                            decimal aresult_n_0 = 0;
                            decimal aresult_n_1 = 0;
                            decimal valeurch_n_0 = 0;
                            decimal valeurch_n_1 = 0;

                            // The current rubric's own balance was signed with its row's
                            // direction. The fetched counterpart always uses a fixed direction:
                            // tscD_C for the first code and tscC_D for the second.
                            string codech = variationdesstockscodename_0;
                            bool tagcherche = false;
                            bool tagresult = false;
                            if (codebil == codech)
                            {
                                tagresult = true;
                                aresult_n_0 = myexern0;
                                aresult_n_1 = myexern1;
                            }
                            else
                            {
                                tagcherche = true;
                                valeurch_n_0 = myexern0;
                                valeurch_n_1 = myexern1;
                            }

                            // Cleared so that the losing side, or both sides on a tie, ends at 0.
                            myexern0 = 0;
                            myexern1 = 0;

                            // Runs only when the current rubric is the second code, and fills the
                            // first code's balance. GetSoldeRubrique zeroes these refs before
                            // computing.
                            if (tagcherche) MyAccessRubriqueValeur.GetSoldeRubrique(idconfigpcn, idoptiondocument, codech, annee, 
                                ref aresult_n_0, annee - 1, ref aresult_n_1,
                                TypeSensCalcul.tscD_C);
                            
                            string codech2 = variationdesstockscodename_1;
                            // Runs only when the current rubric is the first code, and fills the
                            // second code's balance.
                            if (tagresult) MyAccessRubriqueValeur.GetSoldeRubrique(idconfigpcn, idoptiondocument, codech2, annee, 
                                ref valeurch_n_0, annee - 1, ref valeurch_n_1,
                                TypeSensCalcul.tscC_D);

                            // adaptation du résultat
                            string codebilresult_n_0 = "";
                            // If the two N amounts are equal, the winner stays "" and no rubric
                            // matches it, so the N amount remains 0.
                            if (valeurch_n_0 > aresult_n_0) codebilresult_n_0 = codech2;
                            else if (aresult_n_0 > valeurch_n_0) codebilresult_n_0 = codech;
                            if (codebilresult_n_0 == codebil) myexern0 = Math.Abs(valeurch_n_0 - aresult_n_0);

                            string codebilresult_n_1 = "";
                            if (valeurch_n_1 > aresult_n_1) codebilresult_n_1 = codech2;
                            else if (aresult_n_1 > valeurch_n_1) codebilresult_n_1 = codech;
                            // N-1 is decided separately, so one code can win for N and the other
                            // for N-1.
                            if (codebilresult_n_1 == codebil) myexern1 = Math.Abs(valeurch_n_1 - aresult_n_1);
                        }
                    }

                    // The propagation and append below work exactly as in the COM pass, now using
                    // the netted amounts.
                    if ((myexern0 != 0) || (myexern1 != 0))
                    {
                        if (codebilparent != "")
                        {
                            if ((codebil == resultatcodenamepluss) || (codebil == resultatcodenameminus) || (codebil == oldresultatcodename) || (!valeurpositive))
                            {
                                UpdateValeurParent(ref _rubriclist, codebilparent, myexern0, myexern1);
                            }
                            else
                            {
                                if ((myexern0 != 0) || (myexern1 != 0))
                                {
                                    UpdateValeurParent(ref _rubriclist, codebilparent, myexern0, myexern1);
                                }
                            }
                        }
                    }

                    if (_rubriclist == null) _rubriclist = new List<CRubriqueBP>();
                    _rubriclist.Add(new CRubriqueBP(codebil, libelle, codebilparent, codereference, codetraiterexercicen, codetraiterexercicen_1,
                        myexern0, myexern1, typesenscalc, estobligatoire, valeurpositive));

                    // Same cancellation and progress handling as the COM pass: on cancellation the
                    // partial list is kept and the reader and connection are closed.
                    _bilanpp.GetCDFFile().CancelWorkAction();
                    if (_bilanpp.GetCDFFile().IsCancelled) {resdr.Close(); resconn.Close(); return;}
                    _bilanpp.GetCDFFile().UpdateJauge(4);

                }
                resdr.Close();
                resconn.Close();
            }
            /// <summary>
            /// Handles document types 3 and 6. There is no year table: four fixed codes always get
            /// the result figure instead of their mapped balance, and every other rubric is
            /// processed as in the other passes.
            /// </summary>
            private void GetSimpleParamsSPF(CBilanPP _bilanpp, ref List<CRubriqueBP> _rubriclist, decimal _resultexern0, decimal _resultexern1)
            {
                // remplir le tableau des rubriques de bil
                OleDbConnection resconn = TheNewConnection();
                resconn.Open();
                OleDbCommand rescomm = new OleDbCommand(String.Format(
                    "SELECT Code, CodeParent, Libelle1, CodeReference, CodeTraiterExerciceN, CodeTraiterExerciceN_1, ValeurPositive, IDSensCalcul FROM RUBRIQUE_BILAN " +
                    "WHERE (IDTypeDocument = {0}) AND (DebutValidite <= {1}) AND (FinValidite >= {1}) ORDER BY Code ", idtypedocument, annee)
                    , resconn);
                OleDbDataReader resdr = rescomm.ExecuteReader();
                while (resdr.Read())
                {
                    string codebil = "";
                    if (!(resdr.IsDBNull(0))) codebil = resdr.GetString(0);
                    string codebilparent = "";
                    if (!(resdr.IsDBNull(1))) codebilparent = resdr.GetString(1);
                    string libelle = "";
                    if (!(resdr.IsDBNull(2))) libelle = resdr.GetString(2);
                    string codereference = "";
                    if (!(resdr.IsDBNull(3))) codereference = resdr.GetString(3);
                    string codetraiterexercicen = "";
                    if (!(resdr.IsDBNull(4))) codetraiterexercicen = resdr.GetString(4);
                    string codetraiterexercicen_1 = "";
                    if (!(resdr.IsDBNull(5))) codetraiterexercicen_1 = resdr.GetString(5);
                    bool valeurpositive = false;
                    if (!(resdr.IsDBNull(6))) valeurpositive = resdr.GetBoolean(6);
                    TypeSensCalcul typesenscalc = TypeSensCalcul.tscNone;
                    if (!(resdr.IsDBNull(7)))
                    {
                        int idsenscalcul = resdr.GetInt16(7);
                        typesenscalc = _bilanpp.GetTypeSensCalc(idsenscalcul);
                    }

                    bool estobligatoire = false;
                    decimal myexern0 = 0;
                    decimal myexern1 = 0;
                    MyAccessRubriqueValeur.GetSoldeRubrique(idconfigpcn, idoptiondocument, codebil, annee, ref myexern0, annee - 1, ref myexern1, typesenscalc);

                    // spécificités pour calcul du résultat de l'exercice
                    if (codebil == "A600000" || codebil == "P600000" || codebil == "PP10400" || codebil == "PP20400")
                    {
                        // The mapped balance of the four codes is discarded and replaced by the
                        // result, so no own balance is added here.
                        myexern0 = 0;
                        myexern1 = 0;
                        myexern0 += _resultexern0;
                        myexern1 += _resultexern1;

                        // These two codes keep only a positive result and are mandatory. Example:
                        // 700 stays 700, -300 becomes 0.
                        if ((codebil == "P600000") || (codebil == "PP10400"))
                        {
                            estobligatoire = true;
                            if (myexern0 < 0) myexern0 = 0;
                            if (myexern1 < 0) myexern1 = 0;
                        }
                        // These two codes show a loss as a positive amount and zero a profit.
                        // Example: -300 becomes 300, 700 becomes 0.
                        if ((codebil == "A600000") || (codebil == "PP20400"))
                        {
                            estobligatoire = true;
                            if (myexern0 > 0) myexern0 = 0;
                            else myexern0 = Math.Abs(myexern0);
                            if (myexern1 > 0) myexern1 = 0;
                            else myexern1 = Math.Abs(myexern1);
                        }
                    }

                    if ((myexern0 != 0) || (myexern1 != 0))
                    {
                        if (codebilparent != "")
                        {
                            // The four result codes and rubrics whose ValeurPositive is false take
                            // the first branch. The other branch repeats the same update, because
                            // both amounts were already checked as non-zero.
                            if ((codebil == "A600000") || (codebil == "P600000") || (codebil == "PP10400") || (codebil == "PP20400") || (!valeurpositive))
                            {
                                UpdateValeurParent(ref _rubriclist, codebilparent, myexern0, myexern1);
                            }
                            else
                            {
                                if ((myexern0 != 0) || (myexern1 != 0))
                                {
                                    UpdateValeurParent(ref _rubriclist, codebilparent, myexern0, myexern1);
                                }
                            }
                        }
                    }

                    if (_rubriclist == null) _rubriclist = new List<CRubriqueBP>();
                    _rubriclist.Add(new CRubriqueBP(codebil, libelle, codebilparent, codereference, codetraiterexercicen, codetraiterexercicen_1,
                        myexern0, myexern1, typesenscalc, estobligatoire, valeurpositive));

                    // Same cancellation and progress handling as the other simple passes.
                    _bilanpp.GetCDFFile().CancelWorkAction();
                    if (_bilanpp.GetCDFFile().IsCancelled) {resdr.Close(); resconn.Close(); return;}
                    _bilanpp.GetCDFFile().UpdateJauge(4);

                }
                resdr.Close();
                resconn.Close();
            }
            /// <summary>
            /// Computes the result figure once for N and N-1, then runs the pass that matches the
            /// document type. Any other type only writes to the console, which leaves the list as
            /// it was passed in.
            /// </summary>
            private void GetSimpleParams(CBilanPP _bilanpp, ref List<CRubriqueBP> _rubriclist)
            {
                // trouver les soldes du résultat de l'exercice
                decimal resultatexern0 = 0;
                decimal resultatexern1 = 0;
                // GetSoldeResultat adds into these refs instead of assigning them, so they must
                // start at 0. Example: debits 800 and credits 1000 for year N give 200.
                MyAccessRubriqueValeur.GetSoldeResultat(annee, ref resultatexern0, annee - 1, ref resultatexern1);

                // lire les rubriques de bil simple et les elements de bil simple
                switch (idtypedocument)
                {
                    case 1:
                    case 4:
                        GetSimpleParamsCOM(_bilanpp, ref _rubriclist, resultatexern0, resultatexern1);
                        break;
                    case 2:
                    case 5:
                        GetSimpleParamsABR(_bilanpp, ref _rubriclist, resultatexern0, resultatexern1);
                        break;
                    case 3:
                    case 6:
                        GetSimpleParamsSPF(_bilanpp, ref _rubriclist, resultatexern0, resultatexern1);
                        break;
                    default:
                        Console.WriteLine("Non défini");
                        break;
                }
            }
            /// <summary>
            /// Appends summed rubrics from RUBRIQUE_SUM. The N amount of each sum is a signed total
            /// of the MontantValeurN_0 of list entries whose CodeExerciceN_0 appears in its
            /// RUBRIQUE_SUM_ITEM lists for CodeTraiterValeur1. The N-1 amount is built the same way
            /// from CodeTraiterValeur2. The lookup searches the whole current list, which includes
            /// sums appended earlier in this loop, so a sum can build on a sum whose code sorts
            /// before it.
            /// </summary>
            private void GetComplexParams(CBilanPP _bilanpp, ref List<CRubriqueBP> _rubriclist)
            {
                // remplir le tableau des rubriques de bil
                OleDbConnection resconn = TheNewConnection();
                resconn.Open();
                OleDbCommand rescomm = new OleDbCommand(String.Format(
                    "SELECT ID, Code, CodeTraiterValeur1, CodeTraiterValeur2, IDSensCalcul, DoitEtreAfficher, ValeurPositive FROM RUBRIQUE_SUM " +
                    "WHERE (IDTypeDocument = {0}) AND (DebutValidite <= {1}) AND (FinValidite >= {1}) ORDER BY Code ", idtypedocument, annee)
                    , resconn);
                OleDbDataReader resdr = rescomm.ExecuteReader();
                while (resdr.Read())
                {
                    int idrubsum = 0;
                    // The ID must be a 16-bit integer. A null ID stays 0, and the row is then
                    // skipped.
                    if (!(resdr.IsDBNull(0))) idrubsum = resdr.GetInt16(0);
                    string codersum = "";
                    if (!(resdr.IsDBNull(1))) codersum = resdr.GetString(1);
                    string codetrait1 = "";
                    if (!(resdr.IsDBNull(2))) codetrait1 = resdr.GetString(2);
                    string codetrait2 = "";
                    if (!(resdr.IsDBNull(3))) codetrait2 = resdr.GetString(3);
                    TypeSensCalcul typesenscalc = TypeSensCalcul.tscNone;
                    if (!(resdr.IsDBNull(4)))
                    {
                        int idsenscalcul = resdr.GetInt16(4);
                        typesenscalc = _bilanpp.GetTypeSensCalc(idsenscalcul);
                    }
                    bool doafficher = false;
                    if (!(resdr.IsDBNull(5))) doafficher = resdr.GetBoolean(5);
                    bool valpositive = false;
                    if (!(resdr.IsDBNull(6))) valpositive = resdr.GetBoolean(6);

                    // Rows with no positive ID, or with both codes empty, produce no entry at all.
                    if (idrubsum > 0)
                    {
                        if ((codetrait1 != "") || (codetrait2 != ""))
                        {
                            OleDbDataReader resitemdr;
                            decimal resultvaln0 = 0;
                            if (codetrait1 != "")
                            {
                                // The code is bound through the positional ? placeholder. OleDb
                                // binds parameters by order, so the @ name is only a label. The
                                // item reader shares the connection with the still-open outer
                                // reader.
                                OleDbCommand resitemcomm = new OleDbCommand(String.Format(
                                    "SELECT ListeRubriques FROM RUBRIQUE_SUM_ITEM " +
                                    "WHERE (IDRubriqueSum = {0}) AND (CodeTraiterValeur = ?) ", idrubsum)
                                    , resconn);
                                resitemcomm.Parameters.AddWithValue("@CodeTraiterValeur", codetrait1);
                                resitemdr = resitemcomm.ExecuteReader();
                                while (resitemdr.Read())
                                {
                                    string listerubriques = "";
                                    if (!(resitemdr.IsDBNull(0))) listerubriques = resitemdr.GetString(0);

                                    // Consumes a comma-separated list. Each item is trimmed, and a
                                    // '-' anywhere in an item makes it subtracted, with the code
                                    // taken from the text after the first '-'. Example: "X1, - X2
                                    // ,X3" gives +X1, -X2, +X3. Several item rows for the same sum
                                    // all add into the same total.
                                    while (listerubriques != "")
                                    {
                                        string codeRubriqueN_0 = "";
                                        if (listerubriques.IndexOf(',') >= 0)
                                        {
                                            codeRubriqueN_0 = listerubriques.Substring(0, listerubriques.IndexOf(','));
                                            listerubriques = listerubriques.Substring(listerubriques.IndexOf(',') + 1);
                                        }
                                        else
                                        {
                                            codeRubriqueN_0 = listerubriques;
                                            listerubriques = "";
                                        }
                                        codeRubriqueN_0 = codeRubriqueN_0.Trim();
                                        string signerubrique = "+";
                                        if (codeRubriqueN_0.IndexOf('-') >= 0)
                                        {
                                            signerubrique = "-";
                                            codeRubriqueN_0 = codeRubriqueN_0.Substring(codeRubriqueN_0.IndexOf('-') + 1);
                                            codeRubriqueN_0 = codeRubriqueN_0.Trim();
                                        }

                                        // Only the first entry with the code counts, and a code
                                        // missing from the list adds nothing.
                                        CRubriqueBP rbp = _rubriclist.Find(
                                            delegate(CRubriqueBP rubriquebp)
                                            {
                                                return rubriquebp.CodeExerciceN_0 == codeRubriqueN_0;
                                            }
                                            );
                                        if (rbp != null)
                                        {
                                            if (signerubrique == "-") resultvaln0 -= rbp.MontantValeurN_0;
                                            else resultvaln0 += rbp.MontantValeurN_0;
                                        }

                                        // Cancellation is checked after each list item. It closes
                                        // the item reader, the outer reader and the connection,
                                        // and leaves the sums appended so far.
                                        _bilanpp.GetCDFFile().CancelWorkAction();
                                        if (_bilanpp.GetCDFFile().IsCancelled) {resitemdr.Close(); resdr.Close(); resconn.Close(); return;}
                                    }
                                }
                                resitemdr.Close();
                            }
                            // The N-1 amount follows the same parsing, using codetrait2,
                            // CodeExerciceN_1 and MontantValeurN_1.
                            decimal resultval_n_1 = 0;
                            if (codetrait2 != "")
                            {
                                OleDbCommand resitemcomm = new OleDbCommand(String.Format(
                                    "SELECT ListeRubriques FROM RUBRIQUE_SUM_ITEM " +
                                    "WHERE (IDRubriqueSum = {0}) AND (CodeTraiterValeur = ?) ", idrubsum)
                                    , resconn);
                                resitemcomm.Parameters.AddWithValue("@CodeTraiterValeur", codetrait2);
                                resitemdr = resitemcomm.ExecuteReader();
                                while (resitemdr.Read())
                                {
                                    string listerubriques = "";
                                    if (!(resitemdr.IsDBNull(0))) listerubriques = resitemdr.GetString(0);

                                    while (listerubriques != "")
                                    {
                                        string codeRubriqueN_1 = "";
                                        if (listerubriques.IndexOf(',') >= 0)
                                        {
                                            codeRubriqueN_1 = listerubriques.Substring(0, listerubriques.IndexOf(','));
                                            listerubriques = listerubriques.Substring(listerubriques.IndexOf(',') + 1);
                                        }
                                        else
                                        {
                                            codeRubriqueN_1 = listerubriques;
                                            listerubriques = "";
                                        }
                                        codeRubriqueN_1 = codeRubriqueN_1.Trim();
                                        string signerubrique = "+";
                                        if (codeRubriqueN_1.IndexOf('-') >= 0)
                                        {
                                            signerubrique = "-";
                                            codeRubriqueN_1 = codeRubriqueN_1.Substring(codeRubriqueN_1.IndexOf('-') + 1);
                                            codeRubriqueN_1 = codeRubriqueN_1.Trim();
                                        }

                                        // Only the first entry whose CodeExerciceN_1 matches
                                        // counts, and a missing code adds nothing.
                                        CRubriqueBP rbp = _rubriclist.Find(
                                            delegate(CRubriqueBP rubriquebp)
                                            {
                                                return rubriquebp.CodeExerciceN_1 == codeRubriqueN_1;
                                            }
                                            );
                                        if (rbp != null)
                                        {
                                            if (signerubrique == "-") resultval_n_1 -= rbp.MontantValeurN_1;
                                            else resultval_n_1 += rbp.MontantValeurN_1;
                                        }

                                        _bilanpp.GetCDFFile().CancelWorkAction();
                                        if (_bilanpp.GetCDFFile().IsCancelled) {resitemdr.Close(); resdr.Close(); resconn.Close(); return;}
                                    }
                                }
                                resitemdr.Close();
                            }

                            if (_rubriclist == null) _rubriclist = new List<CRubriqueBP>();
                            // A summed rubric has no parent, so its amounts are never carried
                            // upward. DoitEtreAfficher is passed in the place that simple rubrics
                            // use for estobligatoire.
                            _rubriclist.Add(new CRubriqueBP(codersum, "", "", "", codetrait1, codetrait2, 
                                resultvaln0, resultval_n_1, typesenscalc, doafficher, valpositive));

                            // Progress and cancellation are updated once per summed rubric, after
                            // it has been appended.
                            _bilanpp.GetCDFFile().CancelWorkAction();
                            if (_bilanpp.GetCDFFile().IsCancelled) {resdr.Close(); resconn.Close(); return;}
                            _bilanpp.GetCDFFile().UpdateJauge(4);
                        }
                    }
                }
                resdr.Close();
                // The last cancellation check and the normal path both close the connection, so it
                // is released either way.
                _bilanpp.GetCDFFile().CancelWorkAction();
                if (_bilanpp.GetCDFFile().IsCancelled) {resconn.Close(); return;}
                resconn.Close();
            }
            #region acces externe
            /// <summary>
            /// The order is required: summed rubrics read the amounts of simple rubrics from the
            /// list, so the simple pass must run first. The list is passed by ref so that a lazily
            /// created list reaches the second pass and the caller.
            /// </summary>
            internal List<CRubriqueBP> GetRubricList(CBilanPP _bilanpp)
            {
                List<CRubriqueBP> rubriclist = null;

                // lire les rubriques de bil simple et les elements de bil simple
                GetSimpleParams(_bilanpp, ref rubriclist);

                // lire les rubriques de bil complexes
                GetComplexParams(_bilanpp, ref rubriclist);

                return rubriclist;
            }
            #endregion
        }
        /// <summary>
        /// Serves amounts from the data connection of its base class. Balances per account code and
        /// year are cached in valmontlist on first use, and a nested reader on the other connection
        /// supplies the rubric-to-account mapping.
        /// </summary>
        class CAccessRubriqueValeur : CAccessDataDBXSQL
        {
            /// <summary>
            /// Loads the rubric-to-account mapping rows once and answers lookups from memory.
            /// </summary>
            private class CAccessListeRubrique : CAccessDataDBXSQL
            {
                /// <summary>
                /// Once set, later calls reuse the first load even if they pass other config or
                /// option ids.
                /// </summary>
                private bool retrieved;
                private List<eCDFObjects.Data.CLabelCodeBP> lblcodelist;

                internal CAccessListeRubrique(DataBaseZENSADEX _dbitype, InfosConnectZENSADEX _icicomminfos)
                    : base(_dbitype, _icicomminfos)
                {
                    retrieved = false;
                }

                /// <summary>
                /// Loads every mapping row for one PCN configuration. The option id is compared
                /// with the IDTypeDocument column, and both ids are concatenated into the SQL text.
                /// </summary>
                private void GetAllCodes(int _idconfigpcn, int _idoptiondocument)
                {
                    if (retrieved) return;

                    string pszSql = "SELECT A.CodeBIL_PCN, B.Code AS CodeRUB_PCN " +
                        "FROM RUBRIQUE_BILAN_PCN_DETAIL A INNER JOIN RUBRIQUES_PCN B ON (A.IdftRUB_PCN = B.Idft) " +
                        "WHERE (A.IDConfigPCN = " + _idconfigpcn + ") AND (A.IDTypeDocument = " + _idoptiondocument + ") ";

                    OleDbConnection resconn = TheNewConnection();
                    resconn.Open();
                    OleDbCommand rescomm = new OleDbCommand(pszSql, resconn);
                    OleDbDataReader resdr = rescomm.ExecuteReader();
                    while (resdr.Read())
                    {
                        try
                        {
                            string codebil = "";
                            string coderub = "";
                            if (!(resdr.IsDBNull(0))) codebil = resdr.GetString(0);
                            if (!(resdr.IsDBNull(1))) coderub = resdr.GetString(1);

                            // The list is created with the first row. It stays null when the query
                            // finds nothing, and every lookup then returns null.
                            if (lblcodelist == null) lblcodelist = new List<CLabelCodeBP>();
                            lblcodelist.Add(new CLabelCodeBP(codebil, coderub));
                        }
                        catch (Exception excp)
                        {
                            throw excp;
                        }
                    }
                    resdr.Close();
                    resconn.Close();

                    // Set only after a complete read, so an exception while reading leaves it
                    // false and the next lookup reloads.
                    retrieved = true;
                }

                /// <summary>
                /// Scans the cached rows and returns every account code mapped to _codebil, in load
                /// order and keeping duplicates. It returns null rather than an empty list when
                /// nothing matches.
                /// </summary>
                internal List<string> GetListeRubriques(string _codebil, int _idconfigpcn, int _idoptiondocument)
                {
                    if (!retrieved) GetAllCodes(_idconfigpcn, _idoptiondocument);

                    List<string> coderublist = null;
                    if (lblcodelist != null)
                    {
                        foreach (CLabelCodeBP lbc in lblcodelist)
                        {
                            if (lbc.CodeBIL_PCN == _codebil)
                            {
                                if (coderublist == null) coderublist = new List<string>();
                                coderublist.Add(lbc.CodeRUB_PCN);
                            }
                        }
                    }
                    return coderublist;
                }
            }
            private bool retrieved;
            private bool isconsolidate;
            /// <summary>
            /// One entry per year and account code with debit and credit totals, filled by
            /// GetAllTheSolde. It stays null when no balance row exists.
            /// </summary>
            private List<CValMontantBP> valmontlist;
            private CAccessListeRubrique MyAccessListeRubriques;
            /// <summary>
            /// The base class gets the data connection for balances, and the nested mapping reader
            /// gets the other connection.
            /// </summary>
            internal CAccessRubriqueValeur(DataBaseZENSADEX _dbitype, InfosConnectZENSADEX _icidatainfos, InfosConnectZENSADEX _icicomminfos, bool _isconsolidate)
                : base(_dbitype, _icidatainfos)
            {
                this.retrieved = false;
                this.isconsolidate = _isconsolidate;
                this.MyAccessListeRubriques = new CAccessListeRubrique(_dbitype, _icicomminfos);
            }

            /// <summary>
            /// Loads debit and credit sums grouped by year and account code for both years in one
            /// query. Account codes 95, 96 and 97 are excluded, and CodePeriode is filtered to 0,
            /// 255 and 256. When consolidated, SLDCPT_CSD rows are added to SOLDE rows through
            /// UNION ALL before grouping. The cache does not record its years, so the years of the
            /// first call serve every later call.
            /// </summary>
            private void GetAllTheSolde(int _anneen0, int _anneen1)
            {
                if (this.retrieved) return;

                string pszRes = "";

				if (!isconsolidate)
				{
                    pszRes = "SELECT SO.Annee, PC.CodePCN, SUM(SO.MontantD) AS MontantValeurD, SUM(SO.MontantC) AS MontantValeurC " +
                        "FROM SOLDE SO INNER JOIN PLAN_COMPTABLE PC ON (SO.CodePC = PC.Idft) " +
                        "WHERE (SO.Annee IN (" + _anneen0 + ", " + _anneen1 + ")) AND " +
                        "      (SO.CodePeriode IN (0, 255, 256)) AND (PC.CodePCN NOT IN ('95', '96', '97')) " +
                        "GROUP BY SO.Annee, PC.CodePCN ";
				}
				else
				{
                    pszRes =
                        "SELECT AA.Annee, AA.CodePCN, SUM(AA.MontantD) AS MontantValeurD, SUM(AA.MontantC) AS MontantValeurC " +
                        " FROM ( " +
                        "         SELECT SO.Annee, PC.CodePCN, SO.MontantD AS MontantD, SO.MontantC AS MontantC " +
                        "         FROM SOLDE SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft) " +
                        "        WHERE (SO.Annee IN (" + _anneen0 + ", " + _anneen1 + ")) AND " +
                        "              (SO.CodePeriode IN (0, 255, 256)) AND (PC.CodePCN NOT IN ('95', '96', '97')) " +
                        "        UNION ALL " +
                        "         SELECT SO.Annee, PC.CodePCN, SO.MontantD AS MontantD, SO.MontantC AS MontantC " +
                        "         FROM SLDCPT_CSD SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft) " +
                        "        WHERE (SO.Annee IN (" + _anneen0 + ", " + _anneen1 + ")) AND " +
                        "              (SO.CodePeriode IN (0, 255, 256)) AND (PC.CodePCN NOT IN ('95', '96', '97')) " +
                        "      ) AS AA " +
                        " GROUP BY AA.Annee, AA.CodePCN ";
				}

                OleDbConnection resconn = TheNewConnection();
                resconn.Open();

                OleDbCommand rescomm = new OleDbCommand(pszRes, resconn);
                OleDbDataReader resdr = rescomm.ExecuteReader();
                while (resdr.Read())
                {
                    try
                    {
                        int annee = 0;
                        string codepcn = "";
                        decimal montant_n_d = 0;
                        decimal montant_n_c = 0;
                        // The year must come back as a 32-bit integer and the sums as doubles,
                        // which are then converted to decimal.
                        if (!(resdr.IsDBNull(0))) annee = resdr.GetInt32(0);
                        if (!(resdr.IsDBNull(1))) codepcn = resdr.GetString(1);
                        if (!(resdr.IsDBNull(2))) montant_n_d = (decimal)resdr.GetDouble(2);
                        if (!(resdr.IsDBNull(3))) montant_n_c = (decimal)resdr.GetDouble(3);

                        if (valmontlist == null) valmontlist = new List<CValMontantBP>();
                        valmontlist.Add(new CValMontantBP(codepcn, annee, montant_n_d, montant_n_c));
                    }
                    catch (Exception exp)
                    {
                        throw exp;
                    }
                }
                resdr.Close();
                resconn.Close();

                this.retrieved = true;
            }
            /// <summary>
            /// For each mapped account code it finds the cached entry for _annee and adds up debits
            /// and credits. It then signs the total: tscD_C gives D - C, tscC_D gives C - D, and
            /// any other direction gives 0. Example: D 1000 and C 400 give 600 with tscD_C and -600
            /// with tscC_D. A duplicated code in _paramslist is counted twice.
            /// </summary>
            private decimal CalcSoldeRubrique(List<string> _paramslist, int _annee, TypeSensCalcul _typesenscalc)
            {
                if (_paramslist == null || valmontlist == null) return 0;
                decimal montant_d = 0;
                decimal montant_c = 0;

                foreach (string strCodeRub in _paramslist)
                {
                    CValMontantBP vmbp = valmontlist.Find
                    (
                        delegate(CValMontantBP vmbp2)
                        {
                            return ((vmbp2.Code == strCodeRub) & (vmbp2.Exercice == _annee));
                        }
                    );
                    if (vmbp != null)
                    {
                        montant_d += vmbp.MontantValeurD;
                        montant_c += vmbp.MontantValeurC;
                    }
                }

                decimal montsolde = 0;
                if (_typesenscalc == TypeSensCalcul.tscD_C) montsolde = montant_d - montant_c;
                else if (_typesenscalc == TypeSensCalcul.tscC_D) montsolde = montant_c - montant_d;
                return montsolde;
            }
            /// <summary>
            /// Loads the balance cache if needed, looks up the accounts of _coderub, and always
            /// resets both outputs before computing. A rubric with no mapped account therefore gets
            /// 0 for both years.
            /// </summary>
            internal void GetSoldeRubrique(int _idconfigpcn, int _idoptiondocument, string _coderub, int _anneen0, ref decimal _valeurexern0, int _anneen1, ref decimal _valeurexern1, TypeSensCalcul _typesenscalc)
            {
                if (!this.retrieved) GetAllTheSolde(_anneen0, _anneen1);

                List<string> coderublist = this.MyAccessListeRubriques.GetListeRubriques(_coderub, _idconfigpcn, _idoptiondocument);
                _valeurexern0 = 0;
                _valeurexern1 = 0;
                if (coderublist != null)
                {
                    _valeurexern0 = this.CalcSoldeRubrique(coderublist, _anneen0, _typesenscalc);
                    _valeurexern1 = this.CalcSoldeRubrique(coderublist, _anneen1, _typesenscalc);
                }
            }
            /// <summary>
            /// Computes the result as credits minus debits over accounts with NumClasse 6 or 7, per
            /// year. This is not cached: every call runs the query. The consolidated variant also
            /// includes SLDCPT_CSD through UNION ALL.
            /// </summary>
            internal void GetSoldeResultat(int _anneen0, ref decimal _valeurexern0, int _anneen1, ref decimal _valeurexern1)
            {
                int annee;
                string pszRes = "";
				if (!isconsolidate)
				{
                    pszRes = "SELECT SO.Annee, SUM(SO.MontantD) AS MontantValeurD, SUM(SO.MontantC) AS MontantValeurC " +
                        "FROM SOLDE SO INNER JOIN PLAN_COMPTABLE PC ON (SO.CodePC = PC.Idft) " +
                        "WHERE (PC.NumClasse IN (6, 7)) AND " +
                        "       (SO.CodePeriode IN (0, 255, 256)) AND " +
                        "       (SO.Annee = " + _anneen0 + " OR SO.Annee = " + _anneen1 + ") " +
                        "GROUP BY SO.Annee ORDER BY SO.Annee ";
				}
				else
				{
                    pszRes = "SELECT AA.Annee, SUM(AA.MontantD) AS MontantValeurD, SUM(AA.MontantC) AS MontantValeurC " +
                        "FROM ( " +
                        "      SELECT SO.Annee, SO.MontantD, SO.MontantC " +
                        "     FROM SOLDE SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft) " +
                        "     WHERE (PC.NumClasse IN (6, 7)) AND " +
                        "           (SO.CodePeriode IN (0, 255, 256)) AND " +
                        "           (SO.Annee = " + _anneen0 + " OR SO.Annee = " + _anneen1 + ") " +
                        "     UNION ALL " +
                        "     SELECT SO.Annee, SO.MontantD, SO.MontantC " +
                        "     FROM SLDCPT_CSD SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft) " +
                        "     WHERE (PC.NumClasse IN (6, 7)) AND " +
                        "           (SO.CodePeriode IN (0, 255, 256)) AND " +
                        "           (SO.Annee = " + _anneen0 + " OR SO.Annee = " + _anneen1 + ") " +
                        "  ) AS AA " +
                        "GROUP BY AA.Annee ORDER BY AA.Annee ";
				}

                OleDbConnection resconn = TheNewConnection();
                resconn.Open();

                OleDbCommand rescomm = new OleDbCommand(pszRes, resconn);
                OleDbDataReader resdr = rescomm.ExecuteReader();
                while (resdr.Read())
                {
                    try
                    {
                        annee = 0;
                        decimal montant_n_d = 0;
                        decimal montant_n_c = 0;
                        if (!(resdr.IsDBNull(0))) annee = resdr.GetInt32(0);
                        if (!(resdr.IsDBNull(1))) montant_n_d = (decimal)resdr.GetDouble(1);
                        if (!(resdr.IsDBNull(2))) montant_n_c = (decimal)resdr.GetDouble(2);

                        // Each matching row adds C - D to the output instead of replacing it, and
                        // a year matching neither requested year is ignored.
                        if (annee == _anneen0) _valeurexern0 = _valeurexern0 + (montant_n_c - montant_n_d);
                        if (annee == _anneen1) _valeurexern1 = _valeurexern1 + (montant_n_c - montant_n_d);
                    }
                    catch (Exception exp)
                    {
                        throw exp;
                    }
                }
                resdr.Close();
                resconn.Close();
            }
        }
    }
}
