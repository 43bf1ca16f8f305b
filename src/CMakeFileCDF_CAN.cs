/////////////////////////////////////////////////////////////////////////
// Classe CMakeFileCDF_CAN : Contient toutes les méthodes pour faire la liasse CDF
/////////////////////////////////////////////////////////////////////////

using System;
using System.ComponentModel;
using eCDFObjects.Data;

namespace eCDFObjects
{

    // Classe de type objet
    public class CMakeFileCDF_CAN:BackgroundWorker
    {
        #region " VARIABLES "

        /// <summary>
        /// Progress count for the current run; DoWork resets it to 0 and AddValue never lets it
        /// pass nbdonneesmax.
        /// </summary>
        private int nbdonneespos;
        /// <summary>
        /// Total number of steps, taken from CAccessLengthData.NombreDonnees; AddValue divides by
        /// it, so it must be set to a nonzero value before the first AddValue call.
        /// </summary>
        private int nbdonneesmax;

        /// <summary>
        /// Set from the DoWork argument at the start of each run and nulled in its finally block;
        /// CFileCDF_CAN reads every parameter through this field.
        /// </summary>
        internal CParamsCDF_CAN eCDFParams_CAN;
        /// <summary>
        /// Event args of the current run; CancelWork sets Cancel on them and HasCancelled reads it
        /// back.
        /// </summary>
        private DoWorkEventArgs myeventcancel;

        #endregion

        #region " PROPRIETES "

        internal bool HasCancelled // Résultat
        {
            get 
            { 
                // False until a run has stored its event args, and afterwards whatever e.Cancel
                // holds.
                if (myeventcancel == null)
                {
                    return false;
                }
                return myeventcancel.Cancel;
            }
        }


        #endregion                

        #region " CONSTRUCTEUR "

        public CMakeFileCDF_CAN()
        {
            // Both flags are required, or ReportProgress and CancelAsync throw
            // InvalidOperationException.
            WorkerReportsProgress       = true;
            WorkerSupportsCancellation  = true;
            DoWork                      += new DoWorkEventHandler(makecdfworker_DoWork);
        }

        #endregion

        #region " METHODES "

        // Ajout de valeur pour le déroulement de la jauge
        internal void AddValue(int _value)
        {
            // Each progress step first turns a pending cancel request into e.Cancel.
            CancelWork();

            // Adds and then clamps, e.g. max 100, position 98 and value 5 give 103, stored as 100.
            if (nbdonneespos < nbdonneesmax)
            {
                nbdonneespos += _value;
                if (nbdonneespos > nbdonneesmax) 
                {
                    nbdonneespos = nbdonneesmax;
                }
            }

            // Pauses the worker thread for 10 ms on every step.
            System.Threading.Thread.Sleep(10);

            // Integer percentage that truncates: position 15 of 200 gives 1500 / 200 = 7.
            int pos = (nbdonneespos*100) / nbdonneesmax;
            ReportProgress(pos);            
        }

        // Ajout d'un message d'erreur
        internal void AddErrorInList(string _error)
        {
            // Messages are dropped before a run starts and after its finally block has nulled the
            // parameters.
            if (eCDFParams_CAN != null)
            {
                eCDFParams_CAN.AddErrorInList(_error);
            }
        }

        // Bouton ANNULER pour l'exécution
        internal void CancelWork()
        {           
            // CancellationPending is set by CancelAsync; it is copied to e.Cancel only while a
            // run's event args exist.
            if (CancellationPending && myeventcancel != null)
            {
                myeventcancel.Cancel = true;
            }
        }
        
        // Destruction du fichier temporaire
        private void DeleteXMLBuildFilename(bool _withexception, string _filename)
        {
            try
            {
                if (System.IO.File.Exists(_filename))
                {
                    System.IO.File.Delete(_filename);
                }
            }
            catch (Exception exc)
            {
                if (_withexception)
                {
                    // Only the message is kept; the original exception type and stack trace are
                    // lost.
                    throw new Exception(exc.Message);
                }
            }
        }

        #endregion

        #region " EVENEMENTS "

        // Exécution de la tache de travail pour la création du fichier
        private void makecdfworker_DoWork(object sender, DoWorkEventArgs e)
        {
            nbdonneespos = 0;

            // Fichier CDF à construire
            CFileCDF_CAN myeCDF = null;

            // Récupération des paramètres de la tache de travail
            eCDFParams_CAN  = (CParamsCDF_CAN)e.Argument;
            
            try
            {                
                // Stored before the file object is created, so cancellation checks made during the
                // build already see these args.
                myeventcancel   = e;
                myeCDF          = new CFileCDF_CAN(this);
                                
                // Each phase runs only if no cancel was recorded; the gauge steps add up to 5 + 6
                // + 3 + 6 = 20.
                if (!e.Cancel)
                {
                    // Calcul du nombre de pas de cumul pour la jauge
                    SqlData.CAccessLengthData adata = new SqlData.CAccessLengthData(  eCDFParams_CAN.FileAccessMDB, 
                                                                                      eCDFParams_CAN.Exercice,
                                                                                      eCDFParams_CAN.TypeDocumentCdfCAN,
                                                                                      eCDFParams_CAN.IsMakeRubriqueBL,
                                                                                      eCDFParams_CAN.IsMakeRubriquePP,
                                                                                      eCDFParams_CAN.IsMakeGrandLivre);
                    nbdonneesmax = adata.NombreDonnees;
                    AddValue(5);
                }

                if (!e.Cancel)
                {
                    // Extraction de données dans la base access de configuration
                    myeCDF.CDFBuildDocument(eCDFParams_CAN.FileAccessMDB, eCDFParams_CAN.DbiTypeOfDb, eCDFParams_CAN.IciInfoOfComm, eCDFParams_CAN.IciInfoOfData);                    
                    AddValue(6);
                }

                if (!e.Cancel)
                {
                    // Création du fichier CDF XML
                    myeCDF.CDFCreateDocument(eCDFParams_CAN.XMLFileNameTemp);                    
                    AddValue(3);
                }                    

                // On déplace le fichier XML à sa place définitive
                if (!e.Cancel)
                {
                    // Compared trimmed and case-insensitively; when both names match, the file was
                    // written in place and only the gauge advances.
                    if (eCDFParams_CAN.XMLFileNameDest.Trim().ToLower() != eCDFParams_CAN.XMLFileNameTemp.Trim().ToLower())
                    {
                        // The destination is deleted first because File.Copy without overwrite
                        // throws when the target exists; the temporary file is removed only after
                        // the copy succeeds.
                        DeleteXMLBuildFilename(true, eCDFParams_CAN.XMLFileNameDest);
                        System.IO.File.Copy(eCDFParams_CAN.XMLFileNameTemp, eCDFParams_CAN.XMLFileNameDest);
                        DeleteXMLBuildFilename(true, eCDFParams_CAN.XMLFileNameTemp);
                    }
                    AddValue(6);
                }

                // Récupération des messages d'erreurs pour les afficher
                e.Result = eCDFParams_CAN.ErrorsList;
                return;
            }
            catch (Exception exc)
            {
                // Both files are removed without rethrowing delete errors, then the message is
                // rethrown and reaches RunWorkerCompleted as its Error.
                DeleteXMLBuildFilename(false, eCDFParams_CAN.XMLFileNameDest);                
                DeleteXMLBuildFilename(false, eCDFParams_CAN.XMLFileNameTemp);
                
                e.Cancel = true;
                throw new Exception(exc.Message);
            }
            finally
            {
                // Runs after success, cancel or failure, so a temporary file distinct from the
                // destination never remains; File.Exists makes a repeated delete harmless.
                if (eCDFParams_CAN.XMLFileNameDest.Trim().ToLower() != eCDFParams_CAN.XMLFileNameTemp.Trim().ToLower())
                {
                    DeleteXMLBuildFilename(false, eCDFParams_CAN.XMLFileNameTemp);
                }
                myeCDF = null;
                // After this, AddErrorInList drops messages and the file object's parameter
                // properties throw.
                eCDFParams_CAN = null;
            }
        }

        #endregion

    } // fin de la classe

} // fin du domaine eCDFObjects
