/*
 * Loads a list of CRubriqueBP rows through CAccessBilanPP and writes them as one Declaration XML
 * element through the shared CFileCDF_CAN. That same object also collects error messages, reports
 * cancellation and takes progress updates. CDFBuildXMLElement must run first to fill the rubric
 * list. CDFCreateXMLElement then sorts that list by CodeExerciceN_0 and writes the header. It
 * writes each non-zero or EstObligatoire amount and checks its sign, then runs four pairwise
 * equality checks once every row is done. If the list was never built, only the header, the three
 * fixed fields and the closing tags are written.
 */
using System;
using System.Collections.Generic;
using eCDFObjects.SqlData;

namespace eCDFObjects.Data
{
    class CBilanPP
    {
        /// <summary>
        /// Shared writer, error sink and cancel flag for every step. It is set only by the
        /// constructor and is used without a null test, so a null argument makes the first write or
        /// cancel check throw.
        /// </summary>
        CFileCDF_CAN cdffile;

        #region Champs privés
        /// <summary>
        /// Stays null until CDFBuildXMLElement runs past its cancellation check;
        /// CDFCreateXMLElement takes null to mean there are no rubrics to write.
        /// </summary>
        private List<CRubriqueBP> rubriclist = null;
        #endregion

        #region Propriétés publiques
        /// <summary>
        /// Returns the list itself, so a caller that sorts or edits it changes what
        /// CDFCreateXMLElement writes.
        /// </summary>
        internal List<CRubriqueBP> RubricList { get { return rubriclist; } }
        #endregion

        #region Constructeurs
        internal CBilanPP(CFileCDF_CAN _cdffile)
        {
            cdffile = _cdffile;
        }
        #endregion

        internal CFileCDF_CAN GetCDFFile()
        {
            return cdffile;
        }

        /// <summary>
        /// Business logic
        /// </summary>
        private void CheckLogicError(string _coderubrique, bool _doitetrepositif, bool _estobligatoire, decimal _montantvaleur)
        {
            // The empty string marks "no error"; only a failed rule below replaces it, so each
            // call adds at most one message.
            string logerror = "";
            string errorformat = "Le champ {0} doit être numérique et positif";
            // Optional rows are only written when non-zero, so here zero also fails a positive
            // rule: 0.00 reports an error, 5.00 passes.
            if (!_estobligatoire)
            {
                if (_doitetrepositif && _montantvaleur <= 0.00m)
                {
                    logerror = string.Format(errorformat, _coderubrique);
                }
            }
            else
            {
                // Mandatory rows are written even when zero, so only a negative fails: 0.00
                // passes, -1.00 reports the same message.
                if (_doitetrepositif && _montantvaleur < 0.00m)
                {
                    logerror = string.Format(errorformat, _coderubrique);
                }
            }

            if (logerror != "")
            {
                cdffile.AddErrorMessage(logerror);
            }
        }

        /// <summary>
        /// Maps the numeric direction id to TypeSensCalcul: 1 gives tscD_C, 2 gives tscC_D, and
        /// every other value, including 0 and negatives, gives tscNone.
        /// </summary>
        internal TypeSensCalcul GetTypeSensCalc(int _idsenscalcul)
        {
            TypeSensCalcul tsc = TypeSensCalcul.tscNone;
            switch (_idsenscalcul)
            {
                case 1: tsc = TypeSensCalcul.tscD_C; break;
                case 2: tsc = TypeSensCalcul.tscC_D; break;
                default: tsc = TypeSensCalcul.tscNone; break;
            }
            return tsc;
        }

        internal void CDFBuildXMLElement(string _fileaccessmdb, DataBaseZENSADEX _dbitype, InfosConnectZENSADEX _datadb, InfosConnectZENSADEX _commdb, int _annee, int _idtypedocument, int _idconfigpcn, int _idoptiondocument, bool _isconsolidate)
        {
            // The access object is built before the cancellation test, and the list is only
            // fetched when no cancel is pending. On a first call a cancel therefore leaves
            // rubriclist null.
            CAccessBilanPP cch = new CAccessBilanPP(_fileaccessmdb, _dbitype, _datadb, _commdb, _annee, _idtypedocument, _idconfigpcn, _idoptiondocument, _isconsolidate);
            if (cdffile.IsCancelled)
            {
                return;
            }
            // GetRubricList receives this instance; its result replaces any list from an earlier
            // call.
            this.rubriclist = cch.GetRubricList(this);
        }

        internal void CDFCreateXMLElement(string _typedecl, string _codelangue, int _annee, DateTime _datedebut, DateTime _datefinal, string _codedevise)
        {
            // Value for the Declaration's model attribute, chosen by year. 2011 gives 1, and 2012
            // and 2013 give 2. 2014 gives 1. 2016 gives 2 for CA_COMPP or CA_COMPPABR and 1 for
            // any other type. Any other year from 2011 on gives 1, and earlier years keep 0.
            int majeure = 0;
            switch (_annee)
            {
                case 2011: majeure = 1; break;
                case 2012: majeure = 2; break;
                case 2013: majeure = 2; break;
                case 2014: majeure = 1; break;
                case 2016: if (_typedecl == "CA_COMPP" || _typedecl == "CA_COMPPABR") { majeure = 2; } else { majeure = 1; } break;
                default: if (_annee >= 2011) { majeure = 1; } break;
            }
            string strmodel = majeure.ToString();

            // Opens Declaration and then FormData. The two end calls at the bottom of the method
            // close them in reverse order.
            cdffile.CDFXMLWriteStartElement("Declaration", "type", _typedecl, "model", strmodel, "language", _codelangue);
            cdffile.CDFXMLWriteElement("Year", _annee);
            cdffile.CDFXMLWriteElement("Period", 1);
            cdffile.CDFXMLWriteStartElement("FormData");

            //obligatoire 26-07-2012
            cdffile.CDFXMLWriteElementID("01", _datedebut);
            // The three fixed fields are written before any rubric and do not depend on the list
            // being built.
            cdffile.CDFXMLWriteElementID("02", _datefinal);
            cdffile.CDFXMLWriteElementID("03", _codedevise);

            // With no list, no rubric is written, and neither the sign checks nor the equality
            // checks run, so no error is reported.
            if (this.rubriclist != null)
            {
                // sort before
                rubriclist.Sort();

                string strcode;

                // Last amount seen for each tracked code. It stays 0.00 when the code never
                // appears, and a later row carrying the same code overwrites an earlier one.
                decimal v201n0 = 0.00m;
                decimal v202n0 = 0.00m;
                decimal v405n0 = 0.00m;
                decimal v406n0 = 0.00m;
                decimal v641n0 = 0.00m;
                decimal v642n0 = 0.00m;
                decimal v737n0 = 0.00m;
                decimal v738n0 = 0.00m;

                // Each row can write up to three elements: its N_0 amount, its N_1 amount and, for
                // years after 2011, its reference value.
                foreach (CRubriqueBP rbpp in rubriclist)
                {
                    // Set when either amount of this row was written; only then may the reference
                    // element follow.
                    bool hasRubrique = false;

                    // An amount is written and sign-checked when it is non-zero or the row is
                    // EstObligatoire; a zero on an optional row is neither written nor checked.
                    if (rbpp.MontantValeurN_0 != 0.00m || rbpp.EstObligatoire)
                    {
                        if (!hasRubrique)
                        {
                            hasRubrique = true;
                        }
                        cdffile.CDFXMLWriteElementID(rbpp.CodeExerciceN_0, rbpp.MontantValeurN_0);
                        this.CheckLogicError(rbpp.CodeExerciceN_0, rbpp.DoitEtrePositif, rbpp.EstObligatoire, rbpp.MontantValeurN_0);
                    }
                    if (rbpp.MontantValeurN_1 != 0.00m || rbpp.EstObligatoire)
                    {
                        if (!hasRubrique)
                        {
                            hasRubrique = true;
                        }
                        cdffile.CDFXMLWriteElementID(rbpp.CodeExerciceN_1, rbpp.MontantValeurN_1);
                        this.CheckLogicError(rbpp.CodeExerciceN_1, rbpp.DoitEtrePositif, rbpp.EstObligatoire, rbpp.MontantValeurN_1);
                    }
                    // The reference is written only for years after 2011 and only after an amount
                    // of the same row was written. Both CodeReference and ValeurReference must
                    // also be non-empty.
                    if (_annee > 2011)
                    {
                        if (hasRubrique)
                        {
                            if (rbpp.CodeReference != "")
                            {
                                if (rbpp.ValeurReference != "")
                                {
                                    cdffile.CDFXMLWriteElementID(rbpp.CodeReference, rbpp.ValeurReference);
                                }
                            }
                        }
                    }

                    // 201
                    strcode = "201";
                    // The code may sit in either column. When both columns carry it, the N_1
                    // amount wins because it is assigned second.
                    if (rbpp.CodeExerciceN_0 == strcode || rbpp.CodeExerciceN_1 == strcode)
                    {
                        if (rbpp.CodeExerciceN_0 == strcode)
                        {
                            v201n0 = rbpp.MontantValeurN_0;
                        }
                        if (rbpp.CodeExerciceN_1 == strcode)
                        {
                            v201n0 = rbpp.MontantValeurN_1;
                        }
                    }
                    // 202
                    strcode = "202";
                    if (rbpp.CodeExerciceN_0 == strcode || rbpp.CodeExerciceN_1 == strcode)
                    {
                        if (rbpp.CodeExerciceN_0 == strcode)
                        {
                            v202n0 = rbpp.MontantValeurN_0;
                        }
                        if (rbpp.CodeExerciceN_1 == strcode)
                        {
                            v202n0 = rbpp.MontantValeurN_1;
                        }
                    }
                    // 405
                    strcode = "405";
                    if (rbpp.CodeExerciceN_0 == strcode || rbpp.CodeExerciceN_1 == strcode)
                    {
                        if (rbpp.CodeExerciceN_0 == strcode)
                        {
                            v405n0 = rbpp.MontantValeurN_0;
                        }
                        if (rbpp.CodeExerciceN_1 == strcode)
                        {
                            v405n0 = rbpp.MontantValeurN_1;
                        }
                    }
                    // 406
                    strcode = "406";
                    if (rbpp.CodeExerciceN_0 == strcode || rbpp.CodeExerciceN_1 == strcode)
                    {
                        if (rbpp.CodeExerciceN_0 == strcode)
                        {
                            v406n0 = rbpp.MontantValeurN_0;
                        }
                        if (rbpp.CodeExerciceN_1 == strcode)
                        {
                            v406n0 = rbpp.MontantValeurN_1;
                        }
                    }
                    // 641
                    strcode = "641";
                    if (rbpp.CodeExerciceN_0 == strcode || rbpp.CodeExerciceN_1 == strcode)
                    {
                        if (rbpp.CodeExerciceN_0 == strcode)
                        {
                            v641n0 = rbpp.MontantValeurN_0;
                        }
                        if (rbpp.CodeExerciceN_1 == strcode)
                        {
                            v641n0 = rbpp.MontantValeurN_1;
                        }
                    }
                    // 642
                    strcode = "642";
                    if (rbpp.CodeExerciceN_0 == strcode || rbpp.CodeExerciceN_1 == strcode)
                    {
                        if (rbpp.CodeExerciceN_0 == strcode)
                        {
                            v642n0 = rbpp.MontantValeurN_0;
                        }
                        if (rbpp.CodeExerciceN_1 == strcode)
                        {
                            v642n0 = rbpp.MontantValeurN_1;
                        }
                    }
                    // 737
                    strcode = "737";
                    if (rbpp.CodeExerciceN_0 == strcode || rbpp.CodeExerciceN_1 == strcode)
                    {
                        if (rbpp.CodeExerciceN_0 == strcode)
                        {
                            v737n0 = rbpp.MontantValeurN_0;
                        }
                        if (rbpp.CodeExerciceN_1 == strcode)
                        {
                            v737n0 = rbpp.MontantValeurN_1;
                        }
                    }
                    // 738
                    strcode = "738";
                    if (rbpp.CodeExerciceN_0 == strcode || rbpp.CodeExerciceN_1 == strcode)
                    {
                        if (rbpp.CodeExerciceN_0 == strcode)
                        {
                            v738n0 = rbpp.MontantValeurN_0;
                        }
                        if (rbpp.CodeExerciceN_1 == strcode)
                        {
                            v738n0 = rbpp.MontantValeurN_1;
                        }
                    }

                    // Cancellation is polled after every row. A cancel returns at once, which
                    // skips the equality checks and the two closing calls.
                    cdffile.CancelWorkAction();
                    if (cdffile.IsCancelled)
                    {
                        return;
                    }
                    // Progress advances by one for each processed row, whether or not it wrote
                    // anything.
                    cdffile.UpdateJauge(1);
                }

                #region Business logic

                // Each pair is compared as two-decimal strings, with any dot turned into a comma
                // on both sides, so only cent-level differences count. For example, 100.004
                // against 100.00 gives 100,00 twice and passes, while 100.01 against 100.00
                // reports an error.
                string errlogErr6 = "Le champ {0} doit être identique au champ {1}";

                string s201n0 = string.Format("{0:0.00}", v201n0).Replace(".", ",");
                string s405 = string.Format("{0:0.00}", v405n0);
                s405 = s405.Replace(".", ",");
                if (s201n0 != s405)
                {
                    cdffile.AddErrorMessage(String.Format(errlogErr6, 201, 405));
                }
                string s202n0 = string.Format("{0:0.00}", v202n0).Replace(".", ",");
                string s406 = string.Format("{0:0.00}", v406n0);
                s406 = s406.Replace(".", ",");
                if (s202n0 != s406)
                {
                    cdffile.AddErrorMessage(String.Format(errlogErr6, 202, 406));
                }

                string s641n0 = string.Format("{0:0.00}", v641n0).Replace(".", ",");
                string s737 = string.Format("{0:0.00}", v737n0);
                s737 = s737.Replace(".", ",");
                if (s641n0 != s737)
                {
                    cdffile.AddErrorMessage(String.Format(errlogErr6, 641, 737));
                }
                string s642n0 = string.Format("{0:0.00}", v642n0).Replace(".", ",");
                string s738 = string.Format("{0:0.00}", v738n0);
                s738 = s738.Replace(".", ",");
                if (s642n0 != s738)
                {
                    cdffile.AddErrorMessage(String.Format(errlogErr6, 642, 738));
                }


                #endregion

            }

            // Closes FormData, then Declaration.
            cdffile.CDFXMLWriteEndElement();
            cdffile.CDFXMLWriteEndElement();
        }
    }

    /// <summary>
    /// One rubric row with two amounts, each written under its own element code. Sorting orders
    /// rows by CodeExerciceN_0.
    /// </summary>
    class CRubriqueBP : IComparable
    {
        #region Champs privés
        private string code;
        private string libelle;
        private string codeparent;
        private bool estobligatoire;
        private bool doitetrepositif;
        private string codereference;
        private string valeurreference;
        private string codeexercicen_0;
        private string codeexercicen_1;
        private decimal montantvaleurn_0;
        private decimal montantvaleurn_1;
        private TypeSensCalcul typesenscalc;
        #endregion

        #region Propriétés publiques
        internal string Code { get { return this.code; } }
        internal string Libelle { get { return this.libelle; } }
        internal string CodeParent { get { return this.codeparent; } }
        internal bool EstObligatoire { get { return this.estobligatoire; } }
        internal bool DoitEtrePositif { get { return this.doitetrepositif; } }
        internal string CodeReference { get { return this.codereference; } }
        /// <summary>
        /// The setters let the reference value and both amounts be changed after construction.
        /// </summary>
        internal string ValeurReference { get { return this.valeurreference; } set { this.valeurreference = value; } }
        internal string CodeExerciceN_0 { get { return this.codeexercicen_0; } }
        internal string CodeExerciceN_1 { get { return this.codeexercicen_1; } }
        internal decimal MontantValeurN_0 { get { return this.montantvaleurn_0; } set { this.montantvaleurn_0 = value; } }
        internal decimal MontantValeurN_1 { get { return this.montantvaleurn_1; } set { this.montantvaleurn_1 = value; } }
        internal TypeSensCalcul TypeSensCalc { get { return this.typesenscalc; } }
        #endregion

        #region Constructeurs
        internal CRubriqueBP(string _code, string _libelle, string _codeparent, string _codereference,
            string _codeexercicen_0, string _codeexercicen_1, decimal _montantvaleurn_0,
            decimal _montantvaleurn_1, TypeSensCalcul _typesenscalc, bool _estobligatoire, bool _doitetrepositif)
        {
            this.code = _code;
            this.libelle = _libelle;
            // Starts as an empty string rather than null, so the non-empty test in
            // CDFCreateXMLElement skips the reference until a value is set.
            this.valeurreference = "";
            this.codeparent = _codeparent;
            this.typesenscalc = _typesenscalc;
            this.codereference = _codereference;
            this.estobligatoire = _estobligatoire;
            this.doitetrepositif = _doitetrepositif;
            this.codeexercicen_0 = _codeexercicen_0;
            this.codeexercicen_1 = _codeexercicen_1;
            this.montantvaleurn_0 = _montantvaleurn_0;
            this.montantvaleurn_1 = _montantvaleurn_1;
        }
        #endregion

        #region IComparable members
        /// <summary>
        /// Orders by CodeExerciceN_0 using the culture-sensitive String.CompareTo. A null code on
        /// this row throws NullReferenceException, and a null or non-CRubriqueBP argument throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj is CRubriqueBP)
            {
                return this.codeexercicen_0.CompareTo(((CRubriqueBP)obj).codeexercicen_0);
            }
            throw new ArgumentException("Object is not a CRubriqueGL");
        }

        #endregion
    }

    /// <summary>
    /// Read-only holder of a code, an Exercice number and separate D and C amounts.
    /// </summary>
    class CValMontantBP
    {
        #region Champs privés
        private string code;
        private int exercice;
        private decimal montantvaleurd;
        private decimal montantvaleurc;
        #endregion

        #region Propriétés publiques
        internal string Code { get { return this.code; } }
        internal int Exercice { get { return this.exercice; } }
        internal decimal MontantValeurD { get { return this.montantvaleurd; } }
        internal decimal MontantValeurC { get { return this.montantvaleurc; } }
        #endregion

        #region Constructeurs
        internal CValMontantBP(string _code, int _exercice, decimal _montantvaleurd, decimal _montantvaleurc)
        {
            this.code = _code;
            this.exercice = _exercice;
            this.montantvaleurd = _montantvaleurd;
            this.montantvaleurc = _montantvaleurc;
        }
        #endregion

    }

    /// <summary>
    /// Read-only pair of two codes, CodeBIL_PCN and CodeRUB_PCN.
    /// </summary>
    class CLabelCodeBP
    {
        #region Champs privés
        private string codebil_pcn;
        private string coderub_pcn;
        #endregion

        #region Propriétés publiques
        internal string CodeBIL_PCN { get { return this.codebil_pcn; } }
        internal string CodeRUB_PCN { get { return this.coderub_pcn; } }
        #endregion

        #region Constructeurs
        internal CLabelCodeBP(string _codebil_pcn, string _coderub_pcn)
        {
            this.codebil_pcn = _codebil_pcn;
            this.coderub_pcn = _coderub_pcn;
        }
        #endregion
    }
}
