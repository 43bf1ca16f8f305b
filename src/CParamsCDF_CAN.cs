/////////////////////////////////////////////////////////////////////////
// Classe CParamsCDF_CAN : Contient tous les paramètres nécessaires pour faire un CDF
/////////////////////////////////////////////////////////////////////////

using System;
using System.Windows.Forms;
using eCDFObjects.SqlData;

namespace eCDFObjects
{

    // Classe de type objet
    public class CParamsCDF_CAN
    {
        #region " ATTRIBUTS "

        /// <summary>
        /// Parameters for the annual-accounts filing, passed as the DoWork argument. Fields are
        /// read-only after construction, except the error list.
        /// </summary>
        private int                 exercice;        
        private int                 idlangueaff;
        private int                 idconfigpcn;
        private int                 nbreemployes;
        private InfosContribuable   lagent;
        private string              codelangue;
        private string              codedevise;
        private bool                isconsolidate;
        private int                 idtypedocument;

        // *** Variables pour messages d'erreurs ***
        private string[]            errorslist = null;

        // *** Information liées au fichier .XML de création CDF ***
        private string              filereference;
        private string              commentairegl;
        private string              fileaccessmdb;
        private bool                isajoutreference;
        private bool                ismakerubriquebl;
        private bool                ismakerubriquepp;
        private bool                ismakegrandlivre;
        private string              xmlfilenamedest;
        private string              xmlfilenametemp;

        // *** Informations liées à la base COMM ***
        private DataBaseZENSADEX         dbitypeofdb;
        private InfosContribuable   ledeclarant;
        private InfosConnectZENSADEX     iciinfosofcomm;
        private InfosConnectZENSADEX     iciinfosofdata;
        
        // *** Informations liées aux  période comptable d'exercie comptable  ***
        private CAccessPeriodeItem  apidatedebut;
        private CAccessPeriodeItem  apidatefinal;

        #endregion

        #region " PROPRIETES "

        // *** Informations sur l'exercice comptable ***

        // Ancienneté de l'exercice comptable
        internal int Exercice
        {
            get { return exercice; }
        }

        // Code devise pour l'exercice comptable
        internal string CodeDevise
        {
            get { return codedevise; }
        }

        // Nbre d'employés pour l'exercice comptable
        internal int NbreEmployes
        {
            get { return nbreemployes; }
        }

        // Code langue pour les messages de la liasse
        internal string CodeLangue
        {
            get { return codelangue; }
        }


        // ** Gestion de la liste des erreurs d'exécution ***

        internal string[] ErrorsList
        {
            // This is the live array. It stays null until the first error, and DoWork returns it
            // as the Result.
            get { return errorslist; }
        }

        // Identificatyeur de la langue d'affichage  
        internal int IDLangueAff
        {
            get { return idlangueaff; }
        }

        // Identificateur de la configuration du PCN
        internal int IDConfigPCN
        {
            get { return idconfigpcn; }
        }

        // Ajout de la référence pour corriger le total des bilans
        internal bool IsAjoutReference
        {
            // Acted on only when Exercice is greater than 2011 and at least the balance sheet or
            // the profit and loss section is built.
            get { return isajoutreference; }
        }

        // Type de document comptable
        internal int IDTypeDocument
        {
            get { return idtypedocument; }
        }          

        // Type de document (Complet, Abregé ou société de participation financière)
        internal ETypeDocumentCDF_CAN TypeDocumentCdfCAN
        {
            get
            {
                // Id 1 is complete, 2 is abridged and 3 is financial holding. Any other value
                // throws each time the type is read, which stops both the length count and the
                // build.
                switch (idtypedocument)
                {
                    case 1: 
                        return ETypeDocumentCDF_CAN.ecanDocumentComplet;

                    case 2:                         
                        return ETypeDocumentCDF_CAN.ecanDocumentAbrege;

                    case 3:                        
                        return ETypeDocumentCDF_CAN.ecanDocumentSoParFi;

                    default : 
                        throw new Exception("Le type de document (complet, abrégé, ...) n'a pas été défini!!!");
                }
            }
        }

        // Numéro de la période de début d'exercice comptable
        internal int CodePeriodeDebut
        {
            // Reads through the period item, so a null item passed to the constructor throws here
            // on first use instead of at construction.
            get { return apidatedebut.CodePeriode; }
        }

        // Date de début d'exercice comptable
        internal DateTime DateDebut
        {
            get { return apidatedebut.DateValeur; }
        }

        // Numéro de la période de fin d'exercice comptable
        internal int CodePeriodeFinal
        {
            get { return apidatefinal.CodePeriode; }
        }

        // Date de fin d'exercice comptable
        internal DateTime DateFinal
        {
            get { return apidatefinal.DateValeur; }
        }        
        
        // Données consolidées ou non consolidées
        internal bool IsConsolidate
        {
            get { return isconsolidate; }
        }

        // Faire la rubrique Bilan
        internal bool IsMakeRubriqueBL
        {
            // These three flags choose which sections are read from the databases, which are
            // written to the XML, and what the progress length counts.
            get { return ismakerubriquebl; }
        }

        // Faire la rubrique Profit et pertes
        internal bool IsMakeRubriquePP
        {
            get { return ismakerubriquepp; }
        }

        // Faire la rubrique Grand livre
        internal bool IsMakeGrandLivre
        {
            get { return ismakegrandlivre; }
        }

        // Type de base de donnée
        internal DataBaseZENSADEX DbiTypeOfDb
        {
            get { return dbitypeofdb; }            
        }

        // Informations de connexion pour la base de données de communication
        internal InfosConnectZENSADEX IciInfoOfComm
        {
            get { return iciinfosofcomm; }            
        }
        
        // Informations de connexion pour la base de données des données financières
        internal InfosConnectZENSADEX IciInfoOfData
        {
            get { return iciinfosofdata; }
        }

        // Nom du fichier .MDB
        internal string FileAccessMDB
        {
            get {return fileaccessmdb;}
        }

        // Fichier .XML de destination
        internal string XMLFileNameDest
        {
            get {return xmlfilenamedest;}            
        }
        
        // Nom du fichier temporaire
        internal string XMLFileNameTemp
        {
            get {return xmlfilenametemp;}            
        }
            
        // *** Information pour le contribuable agent ***
        internal InfosContribuable L_Agent
        {
            get {return lagent;}
        }    

        // *** Reference pour le fichier CDF ***
        internal string FileReference
        {
            get {return filereference;}
        }

        // *** Commentaire pour le grand livre  ***
        internal string CommentaireGL
        {
            // CFileCDF_CAN trims this value, but only while the general ledger is being written. A
            // null comment therefore fails only when IsMakeGrandLivre is set.
            get {return commentairegl;}
        }

        // *** Information pour le declarant ***
        internal InfosContribuable LeDeclarant
        {
            get {return ledeclarant;}
        }

        #endregion

        // *** Gestion d'erreurs ***
        internal void AddErrorInList(string _error)
        {            
            // Grows the array by one per call and keeps the order of the calls. After two errors,
            // for example, Length is 2 and index 1 holds the latest.
            int count = 0;            
            if (errorslist == null)
            {
                count++;
                errorslist = new string[count];
            }
            else
            {
                count = errorslist.Length + 1;
                Array.Resize(ref errorslist, count);
            }

            errorslist[count-1] = _error;
        }

        #region " CONSTRUCTEURS "

        // Constructeur
        public CParamsCDF_CAN(CAccessPeriodeItem _apidatedebut, CAccessPeriodeItem _apidatefinal, DataBaseZENSADEX _dbitypeofdb, 
                              InfosConnectZENSADEX _iciinfoscomm, InfosConnectZENSADEX _iciinfosdata, 
                              int _exercice, int _idlangueaff, int _idconfigpcn, int _idtypedocument, 
                              bool _ismakerubbl, bool _ismakerubpp, bool _ismakegrndl, string _fileaccessmdb, string _xmlfilenamedest, string _xmlfilenametemp, 
                              string _filereference, InfosContribuable _lagent, InfosContribuable _ledeclarant, 
                              string _codelangue, string _codedevise, string _commentairegl, 
                              int _nbreemployes, bool _isajoutreference, bool _isconsolidate)
        {
            lagent          = _lagent;
            // A new parameter set starts with no errors, and ErrorsList returns null until the
            // first one is added.
            errorslist      = null;

            // Copie des paramètres de l'objet
            exercice        = _exercice;            
            codelangue      = _codelangue;
            codedevise      = _codedevise;
            idlangueaff     = _idlangueaff;            
            dbitypeofdb     = _dbitypeofdb;
            idconfigpcn     = _idconfigpcn;
            ledeclarant     = _ledeclarant;
            apidatedebut    = _apidatedebut;
            apidatefinal    = _apidatefinal;
            nbreemployes    = _nbreemployes;
            isconsolidate   = _isconsolidate;
            iciinfosofcomm  = _iciinfoscomm;
            iciinfosofdata  = _iciinfosdata;
            fileaccessmdb   = _fileaccessmdb;
            filereference   = _filereference;
            commentairegl   = _commentairegl;
            ismakerubriquebl = _ismakerubbl;
            ismakerubriquepp = _ismakerubpp;
            ismakegrandlivre = _ismakegrndl;
            idtypedocument  = _idtypedocument;
            xmlfilenamedest = _xmlfilenamedest;
            xmlfilenametemp = _xmlfilenametemp;
            isajoutreference = _isajoutreference;
        }

        #endregion
    }

} // fin du domaine eCDFObjects
