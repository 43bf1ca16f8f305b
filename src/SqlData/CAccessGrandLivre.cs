/*
 * Builds the ledger row list for one year. Rows come from the PLAN_COMPTABLE and RUBRIQUE_SUM
 * tables through one connection. Their debit and credit amounts come from summed SOLDE rows, plus
 * SLDCPT_CSD rows when consolidated, read through a second data access object. CAccessGrandLivre
 * only forwards to CAccessCompteElement, which owns a CAccessCompteValeur; that object loads all
 * balances on the first request and afterwards answers lookups by code from its cache. Simple rows
 * are read first and push their balances up to parent rows already in the list; formula rows are
 * read second and add or subtract amounts of rows already present, while a cancel flag on the
 * ledger's file object is polled between rows to end the work early.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Windows.Forms;

using System.Data.OleDb;

using eCDFObjects.Data;

namespace eCDFObjects.SqlData
{
    /// <summary>
    /// Entry point used by the ledger: holds a single CAccessCompteElement created in the
    /// constructor and passes every list request to it.
    /// </summary>
    internal class CAccessGrandLivre
    {
        #region Attributes

        //
        // private attributes
        //

        /// <summary>
        /// Fonction principale de récupération des éléments du grand-livre
        /// </summary>
        private CAccessCompteElement MyAccessCompteElement;

        #endregion Attributes

        #region Constructors

        //
        // constructors of the object
        //
        internal CAccessGrandLivre
            (
                string _fileaccessmdb,
                DataBaseZENSADEX _dbitype, InfosConnectZENSADEX _datadb,
                int _annee, bool _isconsolidate
            )
        {
            // The Access file path goes to the row reader, while the database type and connection
            // data go on to the balance reader it creates; the year and the consolidation flag are
            // given to both.
            MyAccessCompteElement = new CAccessCompteElement(_fileaccessmdb, _annee, _isconsolidate, _dbitype, _datadb);
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Fonction principale de récupération du grand-livre
        /// </summary>
        /// <param name="_grandlivre"></param>
        /// <returns></returns>
        internal List<CRubriqueGL> GetAccountList(CGrandLivre _grandlivre)
        {
            // Each call re-reads the rows, but balances are cached in the inner balance reader, so
            // a second call reuses the amounts loaded by the first. The result is null when no row
            // is added.
            return MyAccessCompteElement.GetAccountList(_grandlivre);
        }

        #endregion Public Methods

        #region Private classes

        /// <summary>
        /// Reads ledger rows from the Access file and attaches amounts to them; GetAccountList is
        /// its only non-private member and fixes the order of the two loading passes.
        /// </summary>
        private class CAccessCompteElement : CAccessDataACCESS
        {
            #region Attributes

            /// <summary>
            /// Year used to keep only rows whose validity range contains it; it is written directly
            /// into both SELECT statements of this class.
            /// </summary>
            private int annee;

            /// <summary>
            /// Evaluation du Grand-Live
            /// </summary>
            private CAccessCompteValeur MyAccessCompteValeur;

            #endregion Attributes

            #region Constructors

            //
            // constructors of the object
            //
            internal CAccessCompteElement
                (
                    string _nombddaccess,
                    int _annee, bool _isconsolidate,
                    DataBaseZENSADEX _dbitype, InfosConnectZENSADEX _datadb
                )
                : base(_nombddaccess)
            {
                annee = _annee;

                // Created once per element reader, so its cached balances live as long as this
                // object.
                MyAccessCompteValeur = new CAccessCompteValeur(_dbitype, _datadb, _annee, _isconsolidate);
            }

            #endregion Constructors

            #region Private Methods

            /// <summary>
            /// Mise à jour des valeurs des rubriques parents
            /// </summary>
            /// <param name="_accountlist"></param>
            /// <param name="_codeparent"></param>
            /// <param name="_valeursolded"></param>
            /// <param name="_valeursoldec"></param>
            private void UpdateValeurParent(ref List<CRubriqueGL> _accountlist, string _codeparent, decimal _valeursolded, decimal _valeursoldec)
            {
                // A null list means no row has been added yet, so there is no parent to update.
                if (_accountlist != null)
                {
                    // Certaines rubriques n'existent peut-être pas dans l'état affiché, on passe le test
                    CRubriqueGL rubparent = _accountlist.Find(rgl => rgl.Code == _codeparent);

                    // When the parent code is not in the list the climb stops here, so ancestors
                    // above a missing parent receive nothing. Because simple rows arrive ordered
                    // by Code and the child is added only after this call, only parents read
                    // earlier can be found.
                    if (rubparent != null)
                    {
                        // The child's amounts are added on top of what the parent already holds,
                        // which includes the parent's own balance set when it was created.
                        rubparent.MontantValeurD = rubparent.MontantValeurD + _valeursolded;
                        rubparent.MontantValeurC = rubparent.MontantValeurC + _valeursoldec;

                        if ((_valeursolded != 0.00M) || (_valeursoldec != 0.00M))
                        {
                            // Le compte a des mouvements => on l'affiche
                            if (rubparent.DoitEtreAffiche == false)
                                rubparent.DoitEtreAffiche = true;
                        }

                        // Recursion climbs one level per call with the same child amounts, so each
                        // reachable ancestor receives them once; example: a child at 100/0 under
                        // B, itself under A, adds 100 to the debit of both B and A.
                        if (rubparent.CodeParent != "")
                            UpdateValeurParent(ref _accountlist, rubparent.CodeParent, _valeursolded, _valeursoldec);
                    }
                }
            }

            /// <summary>
            /// Récupération des rubriques simples (sans calcul)
            /// </summary>
            /// <param name="_grandlivre"></param>
            /// <param name="_accountlist"></param>
            /// <param name="_idtypedocument"></param>
            private void GetSimpleParams(CGrandLivre _grandlivre, ref List<CRubriqueGL> _accountlist, int _idtypedocument)
            {
                // A fresh connection is opened for this pass and closed on both exit paths below,
                // normal end and cancel.
                OleDbConnection myoleconnection = TheNewConnection();

                myoleconnection.Open();

                // Validity bounds are inclusive: for annee 2013 a row with DebutValidite 2010 and
                // FinValidite 2013 is kept. ORDER BY Code decides which parents already exist when
                // a child is processed.
                OleDbCommand mycommand = new OleDbCommand(
                    string.Format("SELECT Code, CodeParent, CodeTraiterSoldeNetD, CodeTraiterSoldeNetC, DoitEtreAfficher FROM PLAN_COMPTABLE WHERE (IDTypeDocument = {0}) AND (DebutValidite <= {1}) AND (FinValidite >= {1}) ORDER BY Code ", _idtypedocument, annee),
                    myoleconnection);

                OleDbDataReader mydatareader = mycommand.ExecuteReader();

                while (mydatareader.Read())
                {
                    // Null columns fall back to empty strings and false, so a row with a null
                    // CodeParent is treated as a top-level row.
                    string code = "";
                    if (!mydatareader.IsDBNull(0)) code = mydatareader.GetString(0);

                    string codeparent = "";
                    if (!mydatareader.IsDBNull(1)) codeparent = mydatareader.GetString(1);

                    string coderubd = "";
                    if (!mydatareader.IsDBNull(2)) coderubd = mydatareader.GetString(2);

                    string coderubc = "";
                    if (!mydatareader.IsDBNull(3)) coderubc = mydatareader.GetString(3);

                    bool doitetreaffiche = false;
                    if (!mydatareader.IsDBNull(4)) doitetreaffiche = mydatareader.GetBoolean(4);

                    decimal valeursolded = 0.00M;
                    decimal valeursoldec = 0.00M;
                    // The first call here triggers the full balance load; codes without a summed
                    // balance get 0 for both amounts.
                    MyAccessCompteValeur.GetSoldeRubrique(code, ref valeursolded, ref valeursoldec);

                    // Zero balances are not propagated, so parents of rows without movement keep
                    // their own amounts and display flag.
                    if ((valeursolded != 0.00M) || (valeursoldec != 0.00M))
                    {
                        if (codeparent != "")
                            UpdateValeurParent(ref _accountlist, codeparent, valeursolded, valeursoldec);
                    }

                    if (_accountlist == null)
                        _accountlist = new List<CRubriqueGL>();

                    // The row is added after its amounts were pushed upward, so its own balance is
                    // not counted twice; later rows naming this code as parent will find it here.
                    _accountlist.Add(new CRubriqueGL(code, codeparent, coderubd, coderubc, valeursolded, valeursoldec, doitetreaffiche));

                    // contrôle de l'utilisateur
                    _grandlivre.GetCDFFile().CancelWorkAction();
                    // On cancel the reader and connection are closed and the method returns, leaving
                    // the list partly filled. The caller still receives that partial list.
                    if (_grandlivre.GetCDFFile().IsCancelled == true) {mydatareader.Close(); myoleconnection.Close(); return;}

                    // mise à jour de la barre de progression
                    _grandlivre.GetCDFFile().UpdateJauge(2);
                }

                // Normal end of the pass: the reader is closed before the connection.
                mydatareader.Close();

                myoleconnection.Close();
            }

            /// <summary>
            /// Récupération des rubriques avec calcul
            /// </summary>
            /// <param name="_grandlivre"></param>
            /// <param name="_accountlist"></param>
            /// <param name="_idtypedocument"></param>
            private void GetComplexParams(CGrandLivre _grandlivre, ref List<CRubriqueGL> _accountlist, int _idtypedocument)
            {
                // Runs after GetSimpleParams, so formula terms can refer to simple rows and to
                // formula rows whose codes sort earlier.
                OleDbConnection myoleconnection = TheNewConnection();

                myoleconnection.Open();

                OleDbCommand mycommand = new OleDbCommand(
                    string.Format("SELECT ID, Code, CodeTraiterValeur1, CodeTraiterValeur2, DoitEtreAfficher FROM RUBRIQUE_SUM WHERE (IDTypeDocument = {0}) AND (DebutValidite <= {1}) AND (FinValidite >= {1}) ORDER BY Code ", _idtypedocument, annee),
                    myoleconnection);

                OleDbDataReader mydatareader = mycommand.ExecuteReader();

                while (mydatareader.Read())
                {
                    int id = 0;
                    // ID is read as a 16-bit integer; GetInt16 does not convert, so the column
                    // must hold that type.
                    if (!mydatareader.IsDBNull(0)) id = mydatareader.GetInt16(0);

                    string code = "";
                    if (!mydatareader.IsDBNull(1)) code = mydatareader.GetString(1);

                    string codeaffichage = "";
                    if (!mydatareader.IsDBNull(2)) codeaffichage = mydatareader.GetString(2);

                    string codeaffichageval2 = "";
                    if (!mydatareader.IsDBNull(3)) codeaffichageval2 = mydatareader.GetString(3);

                    bool doitetreaffiche = false;
                    if (!mydatareader.IsDBNull(4)) doitetreaffiche = mydatareader.GetBoolean(4);

                    // Rows with a null or non-positive ID or an empty CodeTraiterValeur1 are
                    // skipped entirely: they are not added and give no progress update.
                    if ((id > 0) && (codeaffichage != ""))
                    {
                        decimal montantD = 0.00M;
                        decimal montantC = 0.00M;

                        // Requête des rubriques liées à cette rubrique par son equation

                        OleDbCommand commanditem = new OleDbCommand(
                            string.Format("SELECT ListeRubriques FROM RUBRIQUE_SUM_ITEM WHERE (IDRubriqueSum = {0}) AND (CodeTraiterValeur = ?) ", id),
                            myoleconnection);
                        // The item lookup matches both the sum row's ID and its CodeTraiterValeur1
                        // value; when several items match, the terms of all of them accumulate
                        // into the same two totals.
                        commanditem.Parameters.AddWithValue("?", codeaffichage);

                        OleDbDataReader readeritem = commanditem.ExecuteReader();

                        while (readeritem.Read())
                        {
                            string listerubrique = "";
                            if (!readeritem.IsDBNull(0)) listerubrique = readeritem.GetString(0);

                            // recherches des rubriques impliquées (par default additionnées)
                            while (listerubrique != "")
                            {
                                string sCodeRubrique = "";
                                // Terms are peeled off left to right at each comma, and the last
                                // term, having no comma, empties the list. Example: "A1, -B2,C3"
                                // yields A1, -B2 and C3.
                                if (listerubrique.IndexOf(',') >= 0)
                                {
                                    sCodeRubrique = listerubrique.Substring(0, listerubrique.IndexOf(','));
                                    listerubrique = listerubrique.Substring(listerubrique.IndexOf(',') + 1);
                                }
                                else
                                {
                                    sCodeRubrique = listerubrique;
                                    listerubrique = "";
                                }
                                sCodeRubrique = sCodeRubrique.Trim();

                                string sSigneRubrique = "+";
                                // Any hyphen in the term makes it negative, and everything up to
                                // and including the first hyphen is dropped, so " - B2" becomes
                                // B2, subtracted.
                                if (sCodeRubrique.IndexOf('-') >= 0)
                                {
                                    sSigneRubrique = "-";
                                    sCodeRubrique = sCodeRubrique.Substring(sCodeRubrique.IndexOf('-') + 1);
                                    sCodeRubrique = sCodeRubrique.Trim();
                                }

                                CRubriqueGL c = null;
                                // Only rows already in the list can be used, and an unknown code
                                // adds nothing. Find returns the first row with that code.
                                if (_accountlist != null)
                                    c = _accountlist.Find(rgl => rgl.Code == sCodeRubrique);

                                if (c != null)
                                {
                                    // Example: the terms A and -B, with A at 100/20 and B at 30/5,
                                    // give montantD 70 and montantC 15.
                                    if (sSigneRubrique == "-")
                                    {
                                        montantD -= c.MontantValeurD;
                                        montantC -= c.MontantValeurC;
                                    }
                                    else
                                    {
                                        montantD += c.MontantValeurD;
                                        montantC += c.MontantValeurC;
                                    }
                                }

                                // contrôle de l'utilisateur
                                _grandlivre.GetCDFFile().CancelWorkAction();
                                // Cancel is polled after each term; on cancel the item reader, the
                                // row reader and the connection are closed, and the current sum
                                // row is not added.
                                if (_grandlivre.GetCDFFile().IsCancelled == true) {readeritem.Close(); mydatareader.Close(); myoleconnection.Close(); return;}
                            }

                        }

                        readeritem.Close();

                        if (_accountlist == null)
                            _accountlist = new List<CRubriqueGL>();

                        // Sum rows get an empty parent, so their totals are not pushed upward
                        // here. CodeTraiterValeur2 is stored with the row but takes no part in the
                        // calculation.
                        _accountlist.Add(new CRubriqueGL(code, "", codeaffichage, codeaffichageval2, montantD, montantC, doitetreaffiche));

                        // contrôle de l'utilisateur
                        _grandlivre.GetCDFFile().CancelWorkAction();
                        if (_grandlivre.GetCDFFile().IsCancelled == true) {mydatareader.Close(); myoleconnection.Close(); return;}

                        // mise à jour de la barre de progression
                        _grandlivre.GetCDFFile().UpdateJauge(2);
                    }
                }

                // After the last row, cancel is checked once more, and both exits close the
                // connection.
                mydatareader.Close();

                // contrôle de l'utilisateur
                _grandlivre.GetCDFFile().CancelWorkAction();
                if (_grandlivre.GetCDFFile().IsCancelled == true) {myoleconnection.Close(); return;}

                myoleconnection.Close();
            }

            internal List<CRubriqueGL> GetAccountList(CGrandLivre _grandlivre)
            {
                int idtypedocument = 7;  // 7 = Grand-livre

                List<CRubriqueGL> returnvalue = null;

                // Simple rows must be loaded first because the formula pass looks up their amounts
                // in the same list. That list is created on the first add and stays null if
                // nothing is added.
                GetSimpleParams(_grandlivre, ref returnvalue, idtypedocument);
                // No cancel check sits between the two passes, so GetComplexParams is called even
                // when the first pass stopped early.
                GetComplexParams(_grandlivre, ref returnvalue, idtypedocument);

                return returnvalue;
            }

            #endregion Private Methods
        }

        /// <summary>
        /// Loads summed debit and credit balances per CodePCN for the year in one pass and keeps
        /// them in memory for lookups by code.
        /// </summary>
        private class CAccessCompteValeur : CAccessDataDBXSQL
        {
            #region Attributes

            /// <summary>
            /// L'année est celle de la session de l'utilisateur
            /// </summary>
            private int annee;

            /// <summary>
            /// Set only at the very end of GetAllTheSolde, so a load that throws leaves it false
            /// and the next lookup tries again.
            /// </summary>
            private bool retrieved;

            /// <summary>
            /// Chooses the query shape: false reads SOLDE alone, true adds SLDCPT_CSD rows with
            /// UNION ALL.
            /// </summary>
            private bool isconsolidate;

            /// <summary>
            /// Holds one entry per CodePCN group, plus possibly an appended "142" entry; stays null
            /// when no group is read and no entry is appended.
            /// </summary>
            private List<CValMontantGL> valmontlist;

            #endregion Attributes

            #region Constructors

            //
            // constructors of the object
            //
            internal CAccessCompteValeur
                (
                    DataBaseZENSADEX _dbitype, InfosConnectZENSADEX _datadb,
                    int _annee, bool _isconsolidate
                )
                : base(_dbitype, _datadb)
            {
                annee = _annee;
                retrieved = false;
                valmontlist = null;

                isconsolidate = _isconsolidate;
            }

            #endregion Constructors

            #region Internal Methods

            internal void GetSoldeRubrique(string _coderub, ref decimal _valeursolded, ref decimal _valeursoldec)
            {
                // The load happens on the first lookup; later calls only search the cache.
                if (retrieved == false) GetAllTheSolde();

                // recherche……
                CValMontantGL v = null;
                // First match wins. A code with no entry, or an empty cache, yields 0 for both
                // outputs, which overwrite whatever the caller passed in.
                if (valmontlist != null)
                    v = valmontlist.Find(rvml => rvml.Code == _coderub);

                decimal solded = 0.00M;
                decimal soldec = 0.00M;

                if (v != null)
                {
                    solded = v.MontantValeurD;
                    soldec = v.MontantValeurC;
                }

                _valeursolded = solded;
                _valeursoldec = soldec;
            }

            #endregion Internal Methods

            #region Private Methods

            private void GetAllTheSolde()
            {
                if (retrieved == true) return;

                string myoleselect = "";

                OleDbDataReader mydatareader;

                OleDbConnection myoleconnection = TheNewConnection();

                myoleconnection.Open();

                // ajout du résultat d'exploitation
                decimal sumresultatd = 0.00M;
                decimal sumresultatc = 0.00M;
                // Before year 2013 no class total is computed, and the "142" group keeps its own
                // summed amounts.
                if (annee >= 2013)
                {
                    // Si c'est les comptes ordinaires, on la sélection la relation directe vers le PC
                    // Si c'est un consolidé, c'est par l'intermédiare d'un CSD que l'on trouve correctement les valeurs
                    if (isconsolidate == false)
                    {
                        // Both variants return a single row of debit and credit totals over
                        // PLAN_COMPTABLE classes 6 and 7, for the same period codes as the main
                        // query. The consolidated variant joins on IdftPC instead of CodePC.
                        myoleselect = "SELECT SUM(SO.MontantD) AS SumResultatD, SUM(SO.MontantC) AS SumResultatC"
                                    + " FROM SOLDE SO INNER JOIN PLAN_COMPTABLE PC ON (SO.CodePC = PC.Idft)"
                                    + " WHERE (SO.Annee = " + annee + ")"
                                    + " AND       (PC.NumClasse IN (6, 7))"
                                    + " AND       (SO.CodePeriode IN (0, 255, 256)) ";
                    }
                    else
                    {
                        myoleselect = "SELECT SUM(AA.MontantD) AS SumResultatD, SUM(AA.MontantC) AS SumResultatC"
                                    + " FROM (" +
                                    "        SELECT SO.MontantD, SO.MontantC " +
                                    "        FROM SOLDE SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft)" +
                                    "        WHERE (SO.Annee = " + annee + ")" +
                                    "                 AND (PC.NumClasse IN (6, 7))" +
                                    "                   AND (SO.CodePeriode IN (0, 255, 256))" +
                                    "        UNION ALL " +
                                    "        SELECT SO.MontantD, SO.MontantC " +
                                    "        FROM SLDCPT_CSD SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft)" +
                                    "        WHERE (SO.Annee = " + annee + ")" +
                                    "              AND (PC.NumClasse IN (6, 7))" +
                                    "              AND (SO.CodePeriode IN (0, 255, 256))"
                                    + "      ) AS AA  ";
                    }

                    OleDbCommand mycommand = new OleDbCommand(myoleselect, myoleconnection);
                    mydatareader = mycommand.ExecuteReader();

                    // SUM over no rows gives null, which leaves the totals at zero. Values are
                    // read as doubles and cast to decimal, so the provider must return them as
                    // double.
                    if (mydatareader.Read() == true)
                    {
                        try
                        {
                            if (!mydatareader.IsDBNull(0)) sumresultatd = (decimal)mydatareader.GetDouble(0);
                            if (!mydatareader.IsDBNull(1)) sumresultatc = (decimal)mydatareader.GetDouble(1);
                        }
                        catch (Exception e)
                        {
                            throw (e);
                        }
                    }

                    mydatareader.Close();
                }

                bool isaddedresultat = false;

                // Si c'est les comptes ordinaires, on la sélection la relation directe vers le PC
                // Si c'est un consolidé, c'est par l'intermédiare d'un CSD que l'on trouve correctement les valeurs
                if (isconsolidate == false)
                {
                    // Groups balances by CodePCN, excluding the codes 95, 96 and 97. The
                    // consolidated variant concatenates SOLDE and SLDCPT_CSD rows before grouping,
                    // so each code gets one summed entry.
                    myoleselect = "SELECT PC.CodePCN, SUM(SO.MontantD) AS SumValeurD, SUM(SO.MontantC) AS SumValeurC "
                                + " FROM SOLDE SO INNER JOIN PLAN_COMPTABLE PC ON (SO.CodePC = PC.Idft)"
                                + " WHERE (SO.Annee = " + annee + ")"
                                + " AND       (SO.CodePeriode IN (0, 255, 256)) AND (PC.CodePCN NOT IN ('95', '96', '97')) GROUP BY PC.CodePCN ";
                }
                else
                {
                    myoleselect = "SELECT AA.CodePCN, SUM(AA.MontantD) AS SumValeurD, SUM(AA.MontantC) AS SumValeurC "
                                + " FROM (" +
                                "         SELECT PC.CodePCN, SO.MontantD AS MontantD, SO.MontantC AS MontantC" +
                                "         FROM SOLDE SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft)" +
                                "        WHERE (SO.Annee = " + annee + ")" +
                                "              AND (SO.CodePeriode IN (0, 255, 256)) AND (PC.CodePCN NOT IN ('95', '96', '97'))" +
                                "        UNION ALL " +
                                "         SELECT PC.CodePCN, SO.MontantD AS MontantD, SO.MontantC AS MontantC" +
                                "         FROM SLDCPT_CSD SO INNER JOIN PLAN_COMPTABLE PC ON (SO.IdftPC = PC.Idft)" +
                                "        WHERE (SO.Annee = " + annee + ")" +
                                "              AND (SO.CodePeriode IN (0, 255, 256)) AND (PC.CodePCN NOT IN ('95', '96', '97'))" +
                                      "      ) AS AA  GROUP BY AA.CodePCN ";
                }

                OleDbCommand mycommandall = new OleDbCommand(myoleselect, myoleconnection);
                mydatareader = mycommandall.ExecuteReader();
                while (mydatareader.Read() == true)
                {
                    try
                    {
                        string codepcn = "";
                        decimal sommervaleurd = 0.00M;
                        decimal sommervaleurc = 0.00M;

                        if (!mydatareader.IsDBNull(0)) codepcn = mydatareader.GetString(0);
                        if (!mydatareader.IsDBNull(1)) sommervaleurd = (decimal)mydatareader.GetDouble(1);
                        if (!mydatareader.IsDBNull(2)) sommervaleurc = (decimal)mydatareader.GetDouble(2);

                        // From 2013 on, the "142" group's own sums are discarded and replaced by
                        // the class totals. Example: for year 2014, class totals of 500/800 and a
                        // "142" group at 10/0 store 500/800.
                        if ((codepcn == "142") && (annee >= 2013))
                        {
                            isaddedresultat = true;
                            sommervaleurd = sumresultatd;
                            sommervaleurc = sumresultatc;
                        }

                        if (valmontlist == null)
                            valmontlist = new List<CValMontantGL>();

                        valmontlist.Add(new CValMontantGL(codepcn, sommervaleurd, sommervaleurc));
                    }
                    catch (Exception e)
                    {
                        throw (e);
                    }
                }
                mydatareader.Close();


                // on vérifie que les montants du résultat d'exploitation ne sont pas encore récupérés
                // sinon on l'ajoute à la liste des valeurs
                if ((annee >= 2013) && (!isaddedresultat))
                {
                    isaddedresultat = true;

                    if (valmontlist == null)
                        valmontlist = new List<CValMontantGL>();

                    valmontlist.Add(new CValMontantGL("142", sumresultatd, sumresultatc));
                }

                myoleconnection.Close();

                // Marked as loaded only after the cache is complete and the connection is closed.
                retrieved = true;
            }

            #endregion Private Methods
        }
        #endregion Private classes
    }
}
