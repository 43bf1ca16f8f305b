using System;
using System.Data.OleDb;

namespace eCDFObjects.SqlData {
  /**** classe mère des objets de lecture de données pour cdf - base hfsql

    CAccessDataDBXSQL:
      nom explicite
  
  /*********************************************************************************/
  public abstract class CAccessDataDBXSQL : CAccessData { /*class*/
    /* déclaration des zones de la classe */
    protected DataBaseZENSADEX dbitype;
    private InfosConnectZENSADEX icidbinfos;
    /*******construction de la classe*******/
    protected CAccessDataDBXSQL(DataBaseZENSADEX _dbitype, InfosConnectZENSADEX _icidbinfos) {
      dbitype = _dbitype;
      icidbinfos = _icidbinfos;
    }
    #region Connexions
    protected override string TheConnectionString() {
      /* définition de la chaine de connexion type*/
      string strconnct;
      // The template depends on the database type. Classic mode opens a folder of data files;
      // client/server mode needs a host, a port and credentials.
      switch (dbitype) {
        case DataBaseZENSADEX.dbiHfSqlClassic:
          strconnct = "Provider=PCSoft.HFSQL;Data Source={0};Initial Catalog={1};Extended Properties=Language=ISO-8859-1";
          break;
        case DataBaseZENSADEX.dbiHfSqlCltSrvr:
          strconnct = "Provider=PCSoft.HFSQL;Data Source={0}:{1};User ID={2};Password={3};Initial Catalog={4}";
          break;
        default:
          strconnct = "";
          break;
      }
      /* définition de la chaine de connexion utilisée */
      string strcnxdb;
      // The placeholder order here must match the template chosen above. An unknown type yields an
      // empty string, so the connection fails when it is opened rather than here.
      switch (dbitype) {
        case DataBaseZENSADEX.dbiHfSqlClassic:
          strcnxdb = String.Format(strconnct,
            icidbinfos.LeFichAnaWDD, icidbinfos.ChemnDossier);
          break;
        case DataBaseZENSADEX.dbiHfSqlCltSrvr:
          strcnxdb = String.Format(strconnct,
            icidbinfos.NomServeurBD, icidbinfos.NumeroPortBD, icidbinfos.LoginSurLaBD, icidbinfos.PasseSurLaBD, icidbinfos.NomBDDossier);
          break;
        default:
          strcnxdb = "";
          break;
      }
      return strcnxdb;
    }
    #endregion
  } /*fin class*/
}
