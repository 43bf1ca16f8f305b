/*
 * Estimates how many data items a document run will produce, for sizing a progress bar, by
 * counting rows in an Access database for the chosen year and document type. The constructor fixes
 * the year, the document type and three on/off sections. Each read of NombreDonnees opens a fresh
 * connection, runs the COUNT queries of the enabled sections and weights their results into one
 * total. Nothing is cached, so every read queries the database again.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace eCDFObjects.SqlData {
  /**** classe de l'estimation du nombre de données pour la barre de progression
    pour cdf

    CAccessLengthData:
  /*********************************************************************************/
  internal class CAccessLengthData : CAccessDataACCESS { /*class*/
    /* déclaration des zones de la classe */
    private readonly int annee;
    /// <summary>
    /// These flags from the constructor choose which sections add to the estimate; with all three
    /// false the total is only the fixed 20.
    /// </summary>
    private readonly bool ismakerubriquebl;
    private readonly bool ismakerubriquepp;
    private readonly bool ismakegrandlivre;
    /// <summary>
    /// Chooses the IDTypeDocument values used by the balance-sheet and profit-and-loss sections;
    /// the grand-livre section does not use it.
    /// </summary>
    private readonly ETypeDocumentCDF_CAN typedocument;
    /*******construction de la classe*******/
    public CAccessLengthData(string _nombddaccess, int _annee, ETypeDocumentCDF_CAN _typdocument, bool _ismakerubbl, bool _ismakerubpp, bool _ismakegrndl) : base (_nombddaccess) {
      annee = _annee;
      typedocument = _typdocument;
      ismakerubriquebl = _ismakerubbl;
      ismakerubriquepp = _ismakerubpp;
      ismakegrandlivre = _ismakegrndl;
    }
    #region Propriétés
    public int NombreDonnees {
      get {
        return GetNombreDonnees();
      }
    }
    /// <summary>
    /// Starts from a flat 20 for headers and adds weighted counts: 5 per balance-sheet rubric, 5
    /// per pair of sum items (the count is halved with integer division), 3 per chart-of-accounts
    /// line and 3 per grand-livre sum item. Example: balance sheet only, complete document, 40
    /// rubrics and 7 sum items gives 20 + 200 + 5*3 = 235.
    /// </summary>
    private int GetNombreDonnees() {
      int nbredonnees = 0;
      int idtypedocument = 0;
      OleDbDataReader dreader;
      OleDbConnection dbconnect = TheNewConnection();
      dbconnect.Open();
      try {
        /* intitaliser avec les en-têtes*/
        nbredonnees = 20;
        idtypedocument = 0;
        if (ismakerubriquebl) {
          // Complete, abridged and SoParFi map to IDTypeDocument 1, 2 and 3; any other value
          // throws before a query runs, and the finally block still closes the connection.
          switch (typedocument) {
            case ETypeDocumentCDF_CAN.ecanDocumentComplet:
              idtypedocument = 1;
              break;
            case ETypeDocumentCDF_CAN.ecanDocumentAbrege:
              idtypedocument = 2;
              break;
            case ETypeDocumentCDF_CAN.ecanDocumentSoParFi:
              idtypedocument = 3;
              break;
            default:
              throw new Exception("L'option de document n'est pas défini!");
          }
          /* rubrique bilan */
          OleDbCommand rubsbilancmd = new OleDbCommand(String.Format("SELECT COUNT(*) FROM RUBRIQUE_BILAN " +
            "WHERE (IDTypeDocument = {0}) AND (DebutValidite <= {1}) AND (FinValidite >= {1}) ", idtypedocument, annee), dbconnect);
          /* lire */
          dreader = rubsbilancmd.ExecuteReader();
          // COUNT(*) returns a single row, so the loop runs once; the year is written into the SQL
          // as a number, and a rubric counts only when DebutValidite <= annee <= FinValidite.
          while (dreader.Read()) {
            if (!dreader.IsDBNull(0)) {
              nbredonnees += 5 * dreader.GetInt32(0);
            }
          } /*while dreader.Read()*/
          dreader.Close();
          /* rubrique grand livre */
          OleDbCommand rubslggrndcmd = new OleDbCommand(String.Format("SELECT COUNT(*) AS Nombre " +
            "FROM RUBRIQUE_SUM RS " +
            "INNER JOIN RUBRIQUE_SUM_ITEM RSI ON RS.ID = RSI.IDRubriqueSum " +
            "WHERE (RS.IDTypeDocument = {0}) ", idtypedocument), dbconnect);
          /* lire */
          dreader = rubslggrndcmd.ExecuteReader();
          while (dreader.Read()) {
            if (!dreader.IsDBNull(0)) {
              // Integer division drops an odd remainder: 7 items count as 3 pairs, adding 15.
              nbredonnees += 5 * (dreader.GetInt32(0) / 2);
            }
          } /*while(dreader.Read())*/
          dreader.Close();
        } /*if ismakerubriquebl*/
        // Reset so a skipped section never reuses the previous section's id.
        idtypedocument = 0;
        if (ismakerubriquepp) {
          // Profit-and-loss ids follow the same order, offset by 3: 4, 5 and 6.
          switch (typedocument) {
            case ETypeDocumentCDF_CAN.ecanDocumentComplet:
              idtypedocument = 4;
              break;
            case ETypeDocumentCDF_CAN.ecanDocumentAbrege:
              idtypedocument = 5;
              break;
            case ETypeDocumentCDF_CAN.ecanDocumentSoParFi:
              idtypedocument = 6;
              break;
            default:
              throw new Exception("L'option de document n'est pas défini!");
          }
          /* rubrique profits et pertes */
          OleDbCommand rubspecmd = new OleDbCommand(String.Format("SELECT COUNT(*) FROM RUBRIQUE_BILAN " +
            "WHERE (IDTypeDocument = {0}) AND (DebutValidite <= {1}) AND (FinValidite >= {1}) ", idtypedocument, annee), dbconnect);
          /* lire */
          dreader = rubspecmd.ExecuteReader();
          // Counted from RUBRIQUE_BILAN with the same validity filter as above, only with the
          // profit-and-loss id.
          while (dreader.Read()) {
            if (!dreader.IsDBNull(0)) {
              nbredonnees += 5 * dreader.GetInt32(0);
            }
          } /*while dreader.Read()*/
          dreader.Close();
          /* rubrique grand livre */
          OleDbCommand rubslggrndcmd = new OleDbCommand(String.Format("SELECT COUNT(*) AS Nombre " +
            "FROM RUBRIQUE_SUM RS " +
            "INNER JOIN RUBRIQUE_SUM_ITEM RSI ON RS.ID = RSI.IDRubriqueSum " +
            "WHERE (RS.IDTypeDocument = {0}) ", idtypedocument), dbconnect);
          /* lire */
          dreader = rubslggrndcmd.ExecuteReader();
          while (dreader.Read()) {
            if (!dreader.IsDBNull(0)) {
              nbredonnees += 5 * (dreader.GetInt32(0) / 2);
            }
          } /*while(dreader.Read())*/
          dreader.Close();
        } /*if ismakerubriquepp*/
        idtypedocument = 0;
        if (ismakegrandlivre) {
          // The grand-livre section uses the fixed id 7 whatever the document type, so this branch
          // never throws on the document option.
          idtypedocument = 7;
          /* plan comptable */
          OleDbCommand plancmptcmd = new OleDbCommand(String.Format("SELECT COUNT(*) FROM PLAN_COMPTABLE " +
            "WHERE (IDTypeDocument = {0}) AND (DebutValidite <= {1}) AND (FinValidite >= {1}) ", idtypedocument, annee), dbconnect);
          /* lire */
          dreader = plancmptcmd.ExecuteReader();
          while (dreader.Read()) {
            if (!dreader.IsDBNull(0)) {
              nbredonnees += 3 * dreader.GetInt32(0);
            }
          } /*while dreader.Read()*/
          dreader.Close();
          /* rubrique grand livre */
          OleDbCommand rubslggrndcmd = new OleDbCommand(String.Format("SELECT COUNT(*) AS Nombre " +
            "FROM RUBRIQUE_SUM RS " +
            "INNER JOIN RUBRIQUE_SUM_ITEM RSI ON RS.ID = RSI.IDRubriqueSum " +
            "WHERE (RS.IDTypeDocument = {0}) ", idtypedocument), dbconnect);
          /* lire */
          dreader = rubslggrndcmd.ExecuteReader();
          while (dreader.Read()) {
            if (!dreader.IsDBNull(0)) {
              // Unlike the two rubric sections, sum items here are weighted 3 each and not halved.
              nbredonnees += 3 * dreader.GetInt32(0);
            }
          } /*while(dreader.Read())*/
          dreader.Close();
        } /*if ismakegrandlivre*/
      } finally {
        // Closed in finally so an exception from a query or from an unknown document type does not
        // leave the connection open.
        dbconnect.Close();
      }
      return nbredonnees;
    }/* GetNombreDonnees */
    #endregion
  } /*fin class*/
}
