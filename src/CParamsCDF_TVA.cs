/////////////////////////////////////////////////////////////////////////
// Classe CParamsCDF_TVA : Contient tous les paramètres nécessaires pour faire un document TVA
/////////////////////////////////////////////////////////////////////////

using System;
using System.Windows.Forms;
using eCDFObjects.SqlData;

namespace eCDFObjects
{

    // Classe de type objet
    public class CParamsCDF_TVA
    {
        #region " ATTRIBUTS "

        /// <summary>
        /// Parameters for one VAT document. The constructor sets every field once and afterwards
        /// they are only read, except the error list, which grows through AddErrorInList.
        /// </summary>
        private int                 exercice;
        private int                 idlangueaff;
        private InfosContribuable   lagent;
        private string              codelangue;
        private string              codedevise;
        private DateTime            datedebut;
        private DateTime            datefinal;
        private bool                isconsolidate;
        private int                 idtypedocument;

        // *** Variables pour messages d'erreurs ***
        private string[]            errorslist = null;

        // *** Information liées au fichier .XML de création CDF ***
        private string              filereference;

        // *** Informations liées à la base DATA ***
        private string              fileaccessmdb;
        private string              xmlfilenamedest;
        private string              xmlfilenametemp;
        private DataBaseZENSADEX         dbitypeofdb;
        private InfosContribuable   ledeclarant;
        private InfosConnectZENSADEX     iciinfosofdata;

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

        // Code langue pour les messages de la liasse
        internal string CodeLangue
        {
            get { return codelangue; }
        }


        // ** Gestion de la liste des erreurs d'exécution ***

        internal string[] ErrorsList
        {
            // This is the live array, not a copy. It stays null until the first error is added, so
            // callers must handle null as well as an empty list.
            get { return errorslist; }
        }

        // Identificatyeur de la langue d'affichage  
        internal int IDLangueAff
        {
            get { return idlangueaff; }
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
                // Maps the stored id to the document type: 1 is complete, 2 is abridged and 3 is
                // financial holding. Any other value, 0 included, throws on every read, so the
                // constructor must receive 1, 2 or 3.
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

        // Date de début d'exercice comptable
        internal DateTime DateDebut
        {
            get { return datedebut; }
        }

        // Date de fin d'exercice comptable
        internal DateTime DateFinal
        {
            get { return datefinal; }
        }
        
        // Données consolidées ou non consolidées
        internal bool IsConsolidate
        {
            get { return isconsolidate; }
        }

        // Type de base de donnée
        internal DataBaseZENSADEX DbiTypeOfDb
        {
            get { return dbitypeofdb; }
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

        // *** Information pour le declarant ***
        internal InfosContribuable LeDeclarant
        {
            get {return ledeclarant;}
        }

        #endregion

        // *** Gestion d'erreurs ***
        internal void AddErrorInList(string _error)
        {            
            // Grows the array by one on each call, so errors keep the order they were added in.
            // After three calls, for example, Length is 3 and index 2 holds the last message. The
            // copy costs one allocation per error.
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
        public CParamsCDF_TVA(DateTime _datedebut, DateTime _datefinal, DataBaseZENSADEX _dbitypeofdb, InfosConnectZENSADEX _iciinfosdata, 
                              int _exercice, int _idlangueaff, int _idtypedocument, 
                              string _fileaccessmdb, string _xmlfilenamedest, string _xmlfilenametemp, 
                              string _filereference, InfosContribuable _lagent, InfosContribuable _ledeclarant, 
                              string _codelangue, string _codedevise, bool _isconsolidate)
        {
            lagent          = _lagent;
            // A new parameter set starts with no errors. ErrorsList then returns null, not an
            // empty array.
            errorslist      = null;

            // Copie des paramètres de l'objet
            exercice        = _exercice;
            datedebut       = _datedebut;
            datefinal       = _datefinal;
            codelangue      = _codelangue;
            codedevise      = _codedevise;
            idlangueaff     = _idlangueaff;            
            dbitypeofdb     = _dbitypeofdb;
            ledeclarant     = _ledeclarant;
            isconsolidate   = _isconsolidate;
            iciinfosofdata  = _iciinfosdata;
            fileaccessmdb   = _fileaccessmdb;
            filereference   = _filereference;
            idtypedocument  = _idtypedocument;
            xmlfilenamedest = _xmlfilenamedest;
            xmlfilenametemp = _xmlfilenametemp;
        }

        #endregion
    }

} // fin du domaine eCDFObjects
