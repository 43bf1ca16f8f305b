/*
 * Loads CRubriqueGL accounts through CAccessGrandLivre and writes them as a CA_PLANCOMPTA
 * Declaration through the shared CFileCDF_CAN. That object also collects errors, signals
 * cancellation and takes progress updates. CDFBuildXMLElement must run first to fill the account
 * list. CDFCreateXMLElement sorts the list by CodeSoldeD and nets each account's D and C amounts
 * into one balance, written under CodeSoldeD or CodeSoldeC. It keeps six of those balances for the
 * year checks that run after the optional comment and employee-count elements. With a null list
 * every tracked balance stays zero, so those checks report nothing.
 */
using System;
using System.Collections.Generic;
using eCDFObjects.SqlData;

namespace eCDFObjects.Data
{
    class CGrandLivre
    {
        CFileCDF_CAN cdffile;

        #region Champs privés
        /// <summary>
        /// Null until CDFBuildXMLElement runs past its cancellation check.
        /// </summary>
        private List<CRubriqueGL> accountlist = null;
        #endregion

        #region Constructeurs
        internal CGrandLivre(CFileCDF_CAN _cdffile)
        {
            cdffile = _cdffile;
        }
        #endregion

        internal CFileCDF_CAN GetCDFFile()
        {
            return cdffile;
        }

        internal void CDFBuildXMLElement(string _fileaccessmdb, DataBaseZENSADEX _dbitype,
            InfosConnectZENSADEX _datadb, int _annee, bool _isconsolidate)
        {
            // The access object is built first, and the account list is fetched only if no cancel
            // is pending.
            CAccessGrandLivre cch = new CAccessGrandLivre(_fileaccessmdb, _dbitype, _datadb, _annee,  _isconsolidate);
            if (cdffile.IsCancelled)
            {
                return;
            }
            this.accountlist = cch.GetAccountList(this);
        }

        internal void CDFCreateXMLElement(string _codelangue, int _annee, DateTime _datedebut, DateTime _datefinal, string _codedevise, string _commentairegl, int _nbreemployes)
        {
            // The model attribute is fixed at 1 for every year.
            cdffile.CDFXMLWriteStartElement("Declaration", "type", "CA_PLANCOMPTA", "model", "1", "language", _codelangue);
            cdffile.CDFXMLWriteElement("Year", _annee);
            cdffile.CDFXMLWriteElement("Period", 1);
            cdffile.CDFXMLWriteStartElement("FormData");

            //obligatoire 26-07-2012
            cdffile.CDFXMLWriteElementID("01", _datedebut);
            cdffile.CDFXMLWriteElementID("02", _datefinal);
            cdffile.CDFXMLWriteElementID("03", _codedevise);

            // business logic
            decimal m0161n0 = 0.00m;
            // Balances kept for the year checks. Each stays 0.00 if its code never comes up, and a
            // later account with the same side code overwrites an earlier one.
            decimal m0162n0 = 0.00m;
            decimal m1111n0 = 0.00m;
            decimal m1112n0 = 0.00m;
            decimal m2257n0 = 0.00m;
            decimal m2258n0 = 0.00m;

            if (accountlist != null)
            {
                // sort before
                accountlist.Sort();

                foreach (CRubriqueGL rgl in accountlist)
                {
                    // Accounts with both amounts zero are skipped unless DoitEtreAffiche is set;
                    // skipped accounts leave the tracked balances untouched.
                    if (rgl.MontantValeurD != 0.00m || rgl.MontantValeurC != 0.00m || rgl.DoitEtreAffiche)
                    {
                        string strCodeSolde;
                        // The side comes from the larger amount, and a tie goes to CodeSoldeC. For
                        // example, D 300 and C 300 select CodeSoldeC with a balance of 0.
                        if (rgl.MontantValeurD > rgl.MontantValeurC)
                        {
                            strCodeSolde = rgl.CodeSoldeD;
                        }
                        else
                        {
                            strCodeSolde = rgl.CodeSoldeC;
                        }
                        // The balance is never negative, since the side code carries the
                        // direction. For example, D 120.50 and C 200.00 give 79.50 under
                        // CodeSoldeC.
                        decimal montantdiff = Math.Abs(rgl.MontantValeurD - rgl.MontantValeurC);
                        // A zero balance is written only when DoitEtreAffiche is set.
                        if (montantdiff != 0.00m || rgl.DoitEtreAffiche)
                        {
                            cdffile.CDFXMLWriteElementID(strCodeSolde, montantdiff);
                        }

                        #region Business logic

                        // Matched against the chosen side code, so a balance counts toward a
                        // tracked code only when it lands on that side. A zero balance that was
                        // not written still overwrites the tracked value.
                        if (strCodeSolde == "0161")
                        {
                            m0161n0 = montantdiff;
                        }
                        if (strCodeSolde == "0162")
                        {
                            m0162n0 = montantdiff;
                        }
                        if (strCodeSolde == "1111")
                        {
                            m1111n0 = montantdiff;
                        }
                        if (strCodeSolde == "1112")
                        {
                            m1112n0 = montantdiff;
                        }
                        if (strCodeSolde == "2257")
                        {
                            m2257n0 = montantdiff;
                        }
                        if (strCodeSolde == "2258")
                        {
                            m2258n0 = montantdiff;
                        }

                        #endregion
                    }

                    // Cancellation is polled after each account. A cancel returns at once,
                    // skipping the comment, the employee count, the checks and the closing calls.
                    cdffile.CancelWorkAction();
                    if (cdffile.IsCancelled)
                    {
                        return;
                    }
                    cdffile.UpdateJauge(1);
                }
            }

            // An empty comment writes nothing.
            if (_commentairegl != "")
            {
                cdffile.CDFXMLWriteElementID("2385", _commentairegl);
            }
            // The employee count is written only for years from 2019 and is written even when
            // zero.
            if (_annee >= 2019)
            {
                 cdffile.CDFXMLWriteElementID("2939", _nbreemployes);
            }
            #region Business logic

            // Checks from 2013 on: 0161 must equal 2257 and 0162 must equal 2258 at two decimals,
            // and 1111 and 1112 must be zero at two decimals.
            if (_annee >= 2013)
            {
                string errlogErr0 = "Le champ {0} doit ête vide.";
                string errlogErr6 = "Le champ {0} doit être identique au champ {1}";
                string errlogErr7 = "Le champ {0} ne respecte pas les critères de différence.";

                // Same cent-level comparison as the balance-sheet checks: two-decimal format with
                // any dot turned into a comma. The literal "0,00" below therefore matches zero in
                // any culture, and a value such as 0.004 also passes.
                string s0161n0 = string.Format("{0:0.00}", m0161n0).Replace(".", ",");
                string s2257 = string.Format("{0:0.00}", m2257n0);
                s2257 = s2257.Replace(".", ",");
                if (s0161n0 != s2257)
                {
                    cdffile.AddErrorMessage(String.Format(errlogErr6, "0161", "2257"));
                }

                string s0162n0 = string.Format("{0:0.00}", m0162n0).Replace(".", ",");
                string s2258 = string.Format("{0:0.00}", m2258n0);
                s2258 = s2258.Replace(".", ",");
                if (s0162n0 != s2258)
                {
                    cdffile.AddErrorMessage(String.Format(errlogErr6, "0162", "2258"));
                }

                string s1111n0 = string.Format("{0:0.00}", m1111n0).Replace(".", ",");
                if (s1111n0 != "0,00")
                {
                    cdffile.AddErrorMessage(String.Format(errlogErr0, "1111"));
                }

                string s1112n0 = string.Format("{0:0.00}", m1112n0).Replace(".", ",");
                if (s1112n0 != "0,00")
                {
                    cdffile.AddErrorMessage(String.Format(errlogErr7, "1112"));
                }
            }

            #endregion

            // Closes FormData, then Declaration.
            cdffile.CDFXMLWriteEndElement();
            cdffile.CDFXMLWriteEndElement();
        }

    }


    /// <summary>
    /// One account with D and C amounts and one element code per balance side. Sorting orders
    /// accounts by CodeSoldeD.
    /// </summary>
    class CRubriqueGL : IComparable
    {
        #region Champs privés
        private string code;
        private string codeparent;
        private string codesolded;
        private string codesoldec;
        private bool doitetreaffiche;
        private decimal montantvaleurd;
        private decimal montantvaleurc;
        #endregion

        #region Propriétés publiques
        internal string Code { get { return code; } }
        internal string CodeParent { get { return codeparent; } }
        internal string CodeSoldeD { get { return codesolded; } }
        internal string CodeSoldeC { get { return codesoldec; } }
        /// <summary>
        /// The setters let the display flag and both amounts be changed after construction.
        /// </summary>
        internal bool DoitEtreAffiche { get { return this.doitetreaffiche; } set { this.doitetreaffiche = value; } }
        internal decimal MontantValeurD { get { return this.montantvaleurd; } set { this.montantvaleurd = value; } }
        internal decimal MontantValeurC { get { return this.montantvaleurc; } set { this.montantvaleurc = value; } }
        #endregion

        #region Constructeurs
        internal CRubriqueGL(string _code, string _codeparent, string _codesolded, string _codesoldec, decimal _montantvaleurd, decimal _montantvaleurc, bool _doitetreaffiche)
        {
            this.code = _code;
            this.codeparent = _codeparent;
            this.codesolded = _codesolded;
            this.codesoldec = _codesoldec;
            this.montantvaleurd = _montantvaleurd;
            this.montantvaleurc = _montantvaleurc;
            this.doitetreaffiche = _doitetreaffiche;
        }
        #endregion

        #region IComparable members
        /// <summary>
        /// Orders by CodeSoldeD using the culture-sensitive String.CompareTo. A null CodeSoldeD on
        /// this account throws NullReferenceException, and a null or non-CRubriqueGL argument
        /// throws ArgumentException.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj is CRubriqueGL)
            {
                return this.codesolded.CompareTo(((CRubriqueGL)obj).codesolded);
            }
            throw new ArgumentException("Object is not a CRubriqueGL");
        }

        #endregion
    }

    /// <summary>
    /// Per-code D and C amounts. Unlike CValMontantBP, both amounts can be changed after
    /// construction.
    /// </summary>
    class CValMontantGL
    {
        #region Champs privés
        private string code;
        private decimal montantvaleurd;
        private decimal montantvaleurc;
        #endregion

        #region Propriétés publiques
        internal string Code { get { return this.code; } }
        internal decimal MontantValeurD { get { return this.montantvaleurd; } set { this.montantvaleurd = value; } }
        internal decimal MontantValeurC { get { return this.montantvaleurc; } set { this.montantvaleurc = value; } }
        #endregion

        #region Constructeurs
        internal CValMontantGL(string _code, decimal _montantvaleurd, decimal _montantvaleurc)
        {
            this.code = _code;
            this.montantvaleurd = _montantvaleurd;
            this.montantvaleurc = _montantvaleurc;
        }
        #endregion

    }
}
