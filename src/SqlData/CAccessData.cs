using System;
using System.Data.OleDb;

namespace eCDFObjects.SqlData {
  /**** classe mère de tous les objets de lecture de données pour cdf

    CAccessData:
      nom explicite
  
  /*********************************************************************************/
  public abstract class CAccessData { /*class*/
    #region Connexions
    /* chaine de connexion propre à chaque base */
    protected abstract string TheConnectionString();
    /* nouvelle connexion, non ouverte, sur la base */
    protected OleDbConnection TheNewConnection() {
      return new OleDbConnection(TheConnectionString());
    }
    #endregion
  } /*fin class*/
}
