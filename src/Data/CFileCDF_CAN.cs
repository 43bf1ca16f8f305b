/*
 * Builds the eCDF XML declaration file for annual accounts, made of balance sheet, profit and loss
 * and general ledger sections. Every parameter is read through the worker's eCDFParams_CAN, which
 * that worker sets only while a run is in progress. The worker first calls CDFBuildDocument, where
 * each selected section loads its data. It then calls CDFCreateDocument, which opens an
 * XmlTextWriter and has the same sections write themselves through the CDFXMLWrite helpers. Those
 * helpers do nothing while no writer is open, and progress, error messages and cancellation are
 * passed back to the worker.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using eCDFObjects.SqlData;

namespace eCDFObjects.Data
{

	// Tous le contenu du fichier CDF
    internal class CFileCDF_CAN
    {        
        /// <summary>
        /// Back-reference to the running worker; every parameter property below dereferences it and
        /// its eCDFParams_CAN, so they throw once the worker's finally block has nulled the
        /// parameters.
        /// </summary>
        private CMakeFileCDF_CAN makecdffiles;

        /// <summary>
        /// The balance sheet and profit and loss sections share the CBilanPP class and differ only
        /// by the document type code and declaration name passed to them in the build and create
        /// phases.
        /// </summary>
        private CBilanPP    bilan;                        
        private CBilanPP    profitperte;                        
        private CGrandLivre grandlivre;

        /// <summary>
        /// Non-null only inside CDFCreateDocument, so the null checks in the write helpers turn any
        /// call made outside that window into a no-op.
        /// </summary>
        private XmlTextWriter   eCDFXmlTextWriter;

        #region " PROPRIETES "

        /// <summary>
        /// Mirrors the worker's DoWorkEventArgs.Cancel; both document methods test it between
        /// sections, so a cancel request stops work only at a section boundary.
        /// </summary>
        internal bool IsCancelled
        {
            get {return makecdffiles.HasCancelled;}
        }

        // *** Information generale ***
        private string FileReference
        {
            get {return makecdffiles.eCDFParams_CAN.FileReference;}
        }

        /// <summary>
        /// Constant written into the header element eCDFFileVersion.
        /// </summary>
        private string eCDFFileVersion
        {
            get {return "1.1";}
        }

        private string Interface
        {
            get {return "CIGL3";}
        }

        // *** Information pour l'agent ***

        private string AgentNumMat
        {
            get {return makecdffiles.eCDFParams_CAN.L_Agent.NumeroMAT;}
        }

        private string AgentNumRCS
        {
            get {return makecdffiles.eCDFParams_CAN.L_Agent.NumeroRCS;}
        }    

        private string AgentNumTVA
        {
            get {return makecdffiles.eCDFParams_CAN.L_Agent.NumeroTVA;}
        }

        // *** Information pour le declarant ***

        private string DeclarantNumMat
        {
            get {return makecdffiles.eCDFParams_CAN.LeDeclarant.NumeroMAT;}            
        }       
 
        private string DeclarantNumRCS
        {
            get {return makecdffiles.eCDFParams_CAN.LeDeclarant.NumeroRCS;}
        }

        private string DeclarantNumTVA
        {
            get {return makecdffiles.eCDFParams_CAN.LeDeclarant.NumeroTVA;}
        }

        // *** Information sur l'exercice comptable ***

        // Code pays langue pour les messages de la liasse
        private string CodeLangue
        {
            get { return makecdffiles.eCDFParams_CAN.CodeLangue; }
        }

        // Ancienneté de l'exercice comptable
        private int Exercice
        {
            get { return makecdffiles.eCDFParams_CAN.Exercice; }
        }

        // Données consolidées ou non consolidées
        private bool IsConsolidate
        {
            get { return makecdffiles.eCDFParams_CAN.IsConsolidate; }
        }

        // Date de début d'exercice comptable
        private DateTime DateDebutExercice
        {
            get {return makecdffiles.eCDFParams_CAN.DateDebut;}
        }

        // Date de fin d'exercice comptable
        private DateTime DateFinalExercice
        {
            get { return makecdffiles.eCDFParams_CAN.DateFinal; }
        }

        // Code devise pour l'exercice comptable
        private string CodeDevise
        {
            get { return makecdffiles.eCDFParams_CAN.CodeDevise; }
        }

        // Nbre d'employés pour l'exercice comptable
        private int NbreEmployes
        {
            get { return makecdffiles.eCDFParams_CAN.NbreEmployes; }
        }


        // *** Commentaire pour le grand livre pour l'exercice comptable ***
        private string CommentaireGL
        {
            // Trim requires a non-null comment in the parameters.
            get {return makecdffiles.eCDFParams_CAN.CommentaireGL.Trim();}
        }


        // Type de document (complet, abregé ou société de participation financière)
        private ETypeDocumentCDF_CAN TypeDocument
        {
            get
            {
                // The parameters' getter throws for any type id other than 1, 2 or 3, so the
                // switches below only ever see these three values.
                return makecdffiles.eCDFParams_CAN.TypeDocumentCdfCAN;
            }
        }

        // Identificateur de la configuration du PCN
        private int IDConfigPCN
        {
            get { return makecdffiles.eCDFParams_CAN.IDConfigPCN; }
        }

        // Type de document comptable
        private int IDTypeDocument
        {
            get { return makecdffiles.eCDFParams_CAN.IDTypeDocument; }
        }

        #endregion        

        #region " CONSTRUCTEUR "

        /// <summary>
        /// The worker creates one such object per DoWork run, so each section object starts empty
        /// for every file.
        /// </summary>
        internal CFileCDF_CAN(CMakeFileCDF_CAN _makecdffiles)
        {
            bilan           = new CBilanPP(this);
            makecdffiles    = _makecdffiles;
            profitperte     = new CBilanPP(this);            
            grandlivre      = new CGrandLivre(this);
        }
        #endregion

        #region " METHODES "

        /// <summary>
        /// Each call adds to the worker's gauge and also polls for cancellation, because AddValue
        /// calls CancelWork first.
        /// </summary>
        internal void UpdateJauge(int _value)
        {
            makecdffiles.AddValue(_value);
        }

        /// <summary>
        /// Messages are dropped by the worker when no run is active.
        /// </summary>
        internal void AddErrorMessage(string _error)
        {
            makecdffiles.AddErrorInList(_error);
        }

        internal void CancelWorkAction()
        {
            makecdffiles.CancelWork();
        }

        internal void CDFXMLWriteStartElement(string _balisename)
        {
            if (eCDFXmlTextWriter != null)
            {
                eCDFXmlTextWriter.WriteStartElement(_balisename);
            }
        }

        /// <summary>
        /// Always writes exactly three attributes, in the order given.
        /// </summary>
        internal void CDFXMLWriteStartElement(string _balisename, 
                                              string _attributname1, string _attributvalue1, 
                                              string _attributname2, string _attributvalue2,
                                              string _attributname3, string _attributvalue3)
        {
            if (eCDFXmlTextWriter != null)
            {
                eCDFXmlTextWriter.WriteStartElement(_balisename);
                eCDFXmlTextWriter.WriteAttributeString(_attributname1, _attributvalue1);
                eCDFXmlTextWriter.WriteAttributeString(_attributname2, _attributvalue2);
                eCDFXmlTextWriter.WriteAttributeString(_attributname3, _attributvalue3);
            }
        }

        /// <summary>
        /// Writes &lt;name id="value"&gt;text&lt;/name&gt;; every typed TextField and NumericField
        /// overload ends up here.
        /// </summary>
        private void CDFXMLWriteElementID(string _balisename, string _attributvalue, string _strbalisevalue)
        {
            if (eCDFXmlTextWriter != null)
            {
                eCDFXmlTextWriter.WriteStartElement(_balisename);
                eCDFXmlTextWriter.WriteAttributeString("id", _attributvalue);

                // If the value contains any of & < > ' or ", it is escaped here and written raw.
                // Otherwise WriteString does the escaping itself. The ampersand is replaced first
                // so that the entities added afterwards are not escaped twice: "A&B<C" becomes
                // "A&amp;B&lt;C". A null value throws on IndexOf.
                bool bisspecialchar = false;
                string newstring = _strbalisevalue;
                if (newstring.IndexOf("&") != -1)
                {
                    if (!bisspecialchar) {bisspecialchar = true;}
                    newstring = newstring.Replace("&", "&amp;");
                }

                if (newstring.IndexOf("<") != -1)
                {
                    if (!bisspecialchar) {bisspecialchar = true;}
                    newstring = newstring.Replace("<", "&lt;");
                }

                if (newstring.IndexOf(">") != -1)
                {
                    if (!bisspecialchar) {bisspecialchar = true;}
                    newstring = newstring.Replace(">", "&gt;");
                }

                if (newstring.IndexOf("'") != -1)
                {
                    if (!bisspecialchar) {bisspecialchar = true;}
                    newstring = newstring.Replace("'", "&apos;");
                }

                if (newstring.IndexOf("\"") != -1)
                {
                    if (!bisspecialchar) {bisspecialchar = true;}
                    newstring = newstring.Replace("\"", "&quot;");
                }

                // WriteRaw emits the already escaped text as is; passing it to WriteString would
                // escape it again and turn "&amp;" into "&amp;amp;".
                if (bisspecialchar)
                {
                    eCDFXmlTextWriter.WriteRaw(newstring);
                }
                else
                {
                    // No special character was found, so the original text is written and
                    // WriteString handles any other escaping.
                    eCDFXmlTextWriter.WriteString(_strbalisevalue);
                }
                eCDFXmlTextWriter.WriteEndElement();
            }
        }

        // TextField
        internal void CDFXMLWriteElementID(string _attributvalue, string _strbalisevalue)
        {
            if (eCDFXmlTextWriter != null)
            {
                // Text is written in a TextField element.
                CDFXMLWriteElementID("TextField", _attributvalue, _strbalisevalue);
            }
        }

        // TextField        
        internal void CDFXMLWriteElementID(string _attributvalue, DateTime _dtebalisevalue)
        {
            if (eCDFXmlTextWriter != null)
            {
		        string strdate;
		        // DateTime.MinValue is treated as no date and gives an empty TextField.
		        if (_dtebalisevalue == DateTime.MinValue) 
		        {
			        strdate	= "";
		        }
		        else
		        {
			        // Day, month and year, as in 31/12/2012, whatever the culture of the machine:
			        // the invariant culture keeps "/" as the separator and the Gregorian calendar.
			        strdate = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:dd/MM/yyyy}", _dtebalisevalue);
		        }
		        CDFXMLWriteElementID("TextField", _attributvalue, strdate);
            }
        }

        // NumericField avec le séparateur décimal ","
        internal void CDFXMLWriteElementID(string _attributvalue, double _dblbalisevalue)
        {
            if (eCDFXmlTextWriter != null)
            {
                // The format has no group separator and rounds to two decimals, then the point
                // becomes a comma: 1234.5 gives "1234.50" and then "1234,50". Under a culture that
                // already uses a comma, no point is present and the text is left as is.
                string valeur = String.Format("{0:0.00}", _dblbalisevalue);
                valeur = valeur.Replace(".", ",");
                CDFXMLWriteElementID("NumericField", _attributvalue, valeur);
            }
        }

        // NumericField avec le séparateur décimal ","
        internal void CDFXMLWriteElementID(string _attributvalue, decimal _decbalisevalue)
        {                        
            // No writer check is needed here, because the private helper checks it before writing.
            string valeur = String.Format("{0:0.00}", _decbalisevalue);
            valeur = valeur.Replace(".", ",");
            CDFXMLWriteElementID("NumericField", _attributvalue, valeur);
        }

        // NumericField sans décimales
        internal void CDFXMLWriteElementID(string _attributvalue, int _decbalisevalue)
        {
            // Integers are written with no decimals and no grouping, e.g. 1500 gives "1500".
            string valeur = String.Format("{0:0}", _decbalisevalue);
            CDFXMLWriteElementID("NumericField", _attributvalue, valeur);
        }

        internal void CDFXMLWriteElement(string _balisename, string _strbalisevalue)
        {
            if (eCDFXmlTextWriter != null)
            {
                // WriteElementString escapes the value itself.
                eCDFXmlTextWriter.WriteElementString(_balisename, _strbalisevalue);
            }
        }

        internal void CDFXMLWriteElement(string _balisename, int _intbalisevalue)
        {
            if (eCDFXmlTextWriter != null)
            {        
                // The integer is converted to text and written through the string overload as a
                // plain element.
                string value = Convert.ToString(_intbalisevalue);
                CDFXMLWriteElement(_balisename, value);
            }
        }

        internal void CDFXMLWriteEndElement()
        {
            if (eCDFXmlTextWriter != null)
            {
	            eCDFXmlTextWriter.WriteEndElement();
            }
        }


        // Création de l'entête du fichier Xml
        private void CreateHeaderXMLElement()
        {
            if (eCDFXmlTextWriter != null)
            {
                // Header order is FileReference, eCDFFileVersion and Interface, then an Agent
                // element holding its matriculation, RCS and VAT numbers.
                eCDFXmlTextWriter.WriteElementString("FileReference", FileReference);
                eCDFXmlTextWriter.WriteElementString("eCDFFileVersion", eCDFFileVersion);
                eCDFXmlTextWriter.WriteElementString("Interface", Interface);
                eCDFXmlTextWriter.WriteStartElement("Agent");
                eCDFXmlTextWriter.WriteElementString("MatrNbr", AgentNumMat);
                eCDFXmlTextWriter.WriteElementString("RCSNbr", AgentNumRCS);
                eCDFXmlTextWriter.WriteElementString("VATNbr", AgentNumTVA);
                eCDFXmlTextWriter.WriteEndElement();
            }
        }

        // Création du fichier qui sera envoyé à l'ETAT
        internal void CDFCreateDocument(string _xmlfilename)
        {
            // Only the catch block clears this flag, so the finally block deletes the file only
            // after an exception and never after a normal return or a cancel return.
            bool bcreated = true;
            try
            {                                
                // The writer creates or overwrites the file at the given path.
                eCDFXmlTextWriter = new XmlTextWriter(_xmlfilename, System.Text.Encoding.UTF8);
                eCDFXmlTextWriter.Formatting = Formatting.Indented;
                eCDFXmlTextWriter.WriteStartDocument();

                // The root element is opened with its namespace; the Declarations and Declarer
                // elements below stay open while the sections write into them.
                eCDFXmlTextWriter.WriteStartElement("eCDFDeclarations", "http://www.ctie.etat.lu/2011/ecdf");

                CreateHeaderXMLElement();

                eCDFXmlTextWriter.WriteStartElement("Declarations");
                
                // Au nom du déclarant
                eCDFXmlTextWriter.WriteStartElement("Declarer");
                eCDFXmlTextWriter.WriteElementString("MatrNbr", DeclarantNumMat);
                eCDFXmlTextWriter.WriteElementString("RCSNbr", DeclarantNumRCS);
                eCDFXmlTextWriter.WriteElementString("VATNbr", DeclarantNumTVA);
                
                // On a cancel return the finally block still closes the writer and keeps the
                // incomplete file, because bcreated stays true; the worker then skips its copy
                // step and removes the temporary file if it differs from the destination.
                if (IsCancelled) {return;}

                string strtypedecl;
                // Balance sheet declaration name by document type: complete gives CA_BILAN,
                // abridged gives CA_BILANABR, and the financial participation company type gives
                // CA_BILANSOPARFI.
                if (makecdffiles.eCDFParams_CAN.IsMakeRubriqueBL)
                {
                    strtypedecl = "";
                    switch (TypeDocument)
                    {
                        case ETypeDocumentCDF_CAN.ecanDocumentComplet:
                            strtypedecl = "CA_BILAN";
                            break;

                        case ETypeDocumentCDF_CAN.ecanDocumentAbrege:
                            strtypedecl = "CA_BILANABR";
                            break;

                        case ETypeDocumentCDF_CAN.ecanDocumentSoParFi:
                            strtypedecl = "CA_BILANSOPARFI";
                            break;
                    }
                    bilan.CDFCreateXMLElement(strtypedecl, CodeLangue, Exercice, DateDebutExercice, DateFinalExercice, CodeDevise);
                }

                if (IsCancelled) {return;}

                // Profit and loss names follow the same pattern with the CA_COMPP prefix.
                if (makecdffiles.eCDFParams_CAN.IsMakeRubriquePP)
                {
                    strtypedecl = "";
                    switch (TypeDocument)
                    {
                        case ETypeDocumentCDF_CAN.ecanDocumentComplet:
                            strtypedecl = "CA_COMPP";
                            break;

                        case ETypeDocumentCDF_CAN.ecanDocumentAbrege:
                            strtypedecl = "CA_COMPPABR";
                            break;

                        case ETypeDocumentCDF_CAN.ecanDocumentSoParFi:
                            strtypedecl = "CA_COMPPSOPARFI";
                            break;
                    }
                    profitperte.CDFCreateXMLElement(strtypedecl, CodeLangue, Exercice, DateDebutExercice, DateFinalExercice, CodeDevise);
                }

                if (IsCancelled) {return;}

                // The general ledger has no type variants; it also receives the trimmed comment
                // and the employee count.
                if (makecdffiles.eCDFParams_CAN.IsMakeGrandLivre)
                {
                    grandlivre.CDFCreateXMLElement(CodeLangue, Exercice, DateDebutExercice, DateFinalExercice, CodeDevise, CommentaireGL, NbreEmployes);                    
                }
                
                // These two calls close Declarer and then Declarations; WriteEndDocument closes
                // the still open root element.
                eCDFXmlTextWriter.WriteEndElement();
                eCDFXmlTextWriter.WriteEndElement();

                // Fin du fichier
                eCDFXmlTextWriter.WriteEndDocument();

                return;
            }
            catch (Exception exc)
            {
                // The exception is rethrown with its message only; its original type and stack
                // trace are not kept.
                bcreated = false;
                throw new Exception(exc.Message);
            }
            finally
            {
                // The writer is closed before any deletion is tried, since an open writer still
                // holds the file.
                if (eCDFXmlTextWriter != null)
                {
                    eCDFXmlTextWriter.Flush();
                    eCDFXmlTextWriter.Close();
                }

                // Once cleared, the write helpers do nothing until the next CDFCreateDocument
                // call.
                eCDFXmlTextWriter = null;
                
                if (!bcreated) 
                {
                    if (System.IO.File.Exists(_xmlfilename))
                    {
                        try
                        {
                            System.IO.File.Delete(_xmlfilename);
                        }
                        catch (Exception exc)                        
                        {
                            // A failed delete is only written to the console, and the original
                            // exception still propagates.
                            Console.WriteLine(exc.Message);
                        }
                    }
                }
            }
        }

        // Création du fichier temporaire pour les différentes rubriques impactées
        internal void CDFBuildDocument(string _fileaccessmdb, DataBaseZENSADEX _dbitype, InfosConnectZENSADEX _icicomminfos, InfosConnectZENSADEX _icidatainfos)
        {            
            try
            {
                // Set only when a balance sheet or profit and loss section was built; a general
                // ledger alone leaves it false, which keeps the reference dialog from opening.
                bool bisvalid = false;

                if (IsCancelled) {return;}
                
                if (makecdffiles.eCDFParams_CAN.IsMakeRubriqueBL)
                {
                    // Balance sheet type codes are 1 to 3 and profit and loss codes are 4 to 6, so
                    // an abridged document gives 2 here and 5 below.
                    int documenttype = 0;
                    switch (TypeDocument)
                    {
                        case ETypeDocumentCDF_CAN.ecanDocumentComplet:
                            documenttype = 1;
                            break;

                        case ETypeDocumentCDF_CAN.ecanDocumentAbrege:
                            documenttype = 2;
                            break;

                        case ETypeDocumentCDF_CAN.ecanDocumentSoParFi:
                            documenttype = 3;
                            break;
                    }
                    // The data connection is passed before the communication connection, the
                    // reverse of this method's parameter order.
                    bilan.CDFBuildXMLElement(_fileaccessmdb, _dbitype, _icidatainfos, _icicomminfos, Exercice, documenttype, IDConfigPCN, IDTypeDocument, IsConsolidate);
                    if (!bisvalid) {bisvalid = true;}
                }

                if (IsCancelled) {return;}

                if (makecdffiles.eCDFParams_CAN.IsMakeRubriquePP)
                {
                    int documenttype = 0;
                    switch (TypeDocument)
                    {
                        case ETypeDocumentCDF_CAN.ecanDocumentComplet:
                            documenttype = 4;
                            break;

                        case ETypeDocumentCDF_CAN.ecanDocumentAbrege:
                            documenttype = 5;
                            break;

                        case ETypeDocumentCDF_CAN.ecanDocumentSoParFi:
                            documenttype = 6;
                            break;
                    }
                    profitperte.CDFBuildXMLElement(_fileaccessmdb, _dbitype, _icidatainfos, _icicomminfos, Exercice, documenttype, IDConfigPCN, IDTypeDocument, IsConsolidate);
                    if (!bisvalid) {bisvalid = true;}
                }

                if (IsCancelled) {return;}
                
                if (makecdffiles.eCDFParams_CAN.IsMakeGrandLivre)
                {
                    // The general ledger receives neither the communication connection nor a
                    // document type.
                    grandlivre.CDFBuildXMLElement(_fileaccessmdb, _dbitype, _icidatainfos, Exercice, IsConsolidate);
                }
                                
                // Ajout la valeur du total bilan pour corriger les écartes de total lorsqu'il n'y a pas d'arrondis avec les valeurs à 0.5 ...
                if ((Exercice > 2011) && (bisvalid) && makecdffiles.eCDFParams_CAN.IsAjoutReference)
                {
                    // Opens a modal dialog from the worker thread. It blocks the build until
                    // closed and receives both rubric lists, including the list of any section
                    // that was not built. A closed modal dialog is not disposed by itself.
                    AddReferForm frmaddrefer = new AddReferForm(bilan.RubricList, profitperte.RubricList);
                    // Reached only for an exercise after 2011, with the reference option set and
                    // at least one of the balance sheet or profit and loss built: an exercise of
                    // 2012 qualifies and 2011 does not.
                    frmaddrefer.ShowDialog();
                    frmaddrefer.Dispose();
                }
            }
            catch (Exception exc)
            {
                // The message is rethrown alone; the worker's catch block then deletes the
                // destination and temporary files.
                throw new Exception(exc.Message);
            }
        }

        #endregion
    }

} // fin du domaine eCDFObjects.Data
