#region Using directives

using System;
using eCDFObjects.Data;
using System.Data.OleDb;

#endregion

namespace eCDFObjects.SqlData
{
    //-------------------------------------------------------
    // Infos de connexion au serveur de la base de données/
    //-------------------------------------------------------
    public struct InfosConnectZENSADEX
    {
        /// <summary>
        /// Connection details are kept as plain strings, including the port number.
        /// </summary>
        public string LoginSurLaBD;
        public string PasseSurLaBD;
        public string NomBDDossier;
        public string NomServeurBD;
        public string NumeroPortBD;
        public string LeFichAnaWDD;
        /// <summary>
        /// A struct, so copies are independent; an unset field is null.
        /// </summary>
        public string ChemnDossier;
    }
    //--------------------------------------------------------------------------------------
    // Définition de la base de données ZENSADEX
    // et l'outil de base sera toujours Sql-Server Desktop, pour
    // la création des Dossiers et le calcul des Ecarts
    //--------------------------------------------------------------------------------------
    public enum DataBaseZENSADEX
    {
        /// <summary>
        /// dbiNone is 0, so an unset value of this enum means the database is unknown.
        /// </summary>
        dbiNone,                //... Base de données inconnue
        dbiHfSqlClassic,        //... HF 10i Version classique
        dbiHfSqlCltSrvr         //... HF 10i Version client serveur
    };
    //--------------------------------------------------------------------------------------
    // Infos sur le client utilisant les TDF
    //--------------------------------------------------------------------------------------
    public struct InfosContribuable
    {
        /// <summary>
        /// Identifying numbers of the taxpayer, kept as strings; an unset field is null.
        /// </summary>
        public string NumeroMAT;
        public string NumeroRCS;
        public string NumeroTVA;
    }
    //--------------------------------------------------------------------------------------
}
