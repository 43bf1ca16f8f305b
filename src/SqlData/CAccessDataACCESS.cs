using System;
using System.Data.OleDb;

namespace eCDFObjects.SqlData {
  /**** classe mère des objets de lecture de données pour cdf - base access de configuration

    CAccessDataACCESS:
      nom explicite
  
  /*********************************************************************************/
  public abstract class CAccessDataACCESS : CAccessData { /*class*/
    /* déclaration des zones de la classe */
    private string nombddaccess;
    /*******construction de la classe*******/
    protected CAccessDataACCESS(string _nombddaccess) {
      nombddaccess = _nombddaccess;
    }
    #region Connexions
    protected override string TheConnectionString() {
      /* chaine de connexion jet sur le fichier .mdb */
      return String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", nombddaccess);
    }
    #endregion
  } /*fin class*/
}
