using System;
using System.Text;
using System.Data;
using System.Data.OleDb;

namespace eCDFObjects.SqlData{
  /**** classe des valeurs de paramètres généraux pour cdf - base hfsql

    CAccessDossier:
      nom explicite
  
  /*********************************************************************************/
  public class CAccessDossier: CAccessDataDBXSQL { /*class*/
    /* déclaration des zones de la classe */
    private bool bTraitement;
    private string[] dossierlist;
    /*******construction de la classe*******/
    public CAccessDossier(DataBaseZENSADEX _dbitype, InfosConnectZENSADEX _icicommdb) : base(_dbitype, _icicommdb) {
      dossierlist = null;
      bTraitement = false;
    }
    #region Propriétés
    /* Liste des dossiers disponibles dans l'application */
    public string[] DossierList {
      // Every read calls the loader, but the query only runs once per instance. Later reads return
      // the cached array.
      get{ 
        GetDossierList();
        return dossierlist;
      }
    }
    /* Nom de la Base de Données du dossier indiqué en code */
    public string GetDbDossier(string _codedossier) {
      string code = "";
      /* ouvrir la connexion */
      OleDbConnection cnx = TheNewConnection();
      cnx.Open();

      try {
        OleDbDataReader dreader;
        string sql = "";
        // Classic mode stores a data path per company, while client/server mode stores a database
        // name. Both are read from column 0 as a string.
        switch (dbitype) {
          case DataBaseZENSADEX.dbiHfSqlClassic:
            sql = "SELECT CheminDonnees FROM SOCIETE WHERE (Code = ?)";
            break;
          case DataBaseZENSADEX.dbiHfSqlCltSrvr:
            sql = "SELECT NomDeLaBase FROM SOCIETE WHERE (Code = ?)";
            break;
        }
        if (sql != "") { 
          OleDbCommand command = new OleDbCommand(sql, cnx);
          command.Parameters.AddWithValue("@Code", _codedossier ?? "");
          dreader = command.ExecuteReader();
          if (dreader.Read()) {
            code = dreader.GetString(0);
          }
          dreader.Close();
        } /* sql<>"" */
      } finally {
        /* fermer la connexion */
        cnx.Close();
      }
      return code;
    }
    #endregion
    #region Traitements
    /// <summary>
    /// Only companies with TypePlan 4 are listed, in code order. With no rows the array stays null,
    /// not empty, and callers must handle that.
    /// </summary>
    private void GetDossierList() {
      if (!bTraitement) {
        OleDbConnection cnx = TheNewConnection();
        cnx.Open();
        try {
          OleDbCommand command = new OleDbCommand("SELECT Code " +
            "FROM SOCIETE " +
            "WHERE (TypePlan = 4) " + //TP_MONOENT
            "ORDER BY Code ", cnx);
          OleDbDataReader dreader = command.ExecuteReader();
          /* préparer le tableau à retourner */
          int i = 0;
          while (dreader.Read()) {
            // The array grows by one slot per row, so it always holds exactly the rows read.
            i++;
            /* ajuster la longueur du tableau */
            if (dossierlist == null) {
              dossierlist = new string[i];
            } else {
              Array.Resize<string>(ref dossierlist, i);
            }
            /* exploiter le résultat*/
            dossierlist[i-1] = dreader.GetString(0);
          } /* while(dreader.Read()) */
          dreader.Close();
        } finally {
          cnx.Close();
        }
      } /*if(!bTraitement)*/
      // The flag is set even if nothing was found. A second read then returns null without
      // querying again.
      bTraitement = true;
    }
    #endregion
  } /*fin class*/
}
