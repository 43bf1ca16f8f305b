/*
 * Records one validation run in an OleDb database. It finds or creates a DOSSIER row for the
 * folder code, inserts a HISTORIQUE row linked to it, then adds one MESSAGE row per error string.
 * AddInHistory builds a private CAccessHistorique, derived from CAccessDataACCESS, for the given
 * database name and hands the work to its Validation method. Validation opens one connection and
 * one transaction and passes both to every helper, so all the inserts commit or roll back
 * together. It returns true on commit and false when a step inside the transaction throws.
 */
#region Using directives

using System;
using System.Data;
using eCDFObjects.Data;
using System.Data.OleDb;

#endregion

namespace eCDFObjects.SqlData
{
    //==========================================================================
    public class CValidHistorique
    {
        //----------------------------------------------------------------------
        public CValidHistorique()
        {

        }
        //----------------------------------------------------------------------
        public bool AddInHistory(string _nombddaccess, string _codedossier, string _nomdossier,
            int _idtypedocument, int _annee, string _periode, string _nomfichierhisto,
                bool _optcomptebl, bool _optcomptepp, bool _optcomptegl, string[] _errorslist)
        {
            // A new helper is built on each call, so no state carries over between calls.
            CAccessHistorique LaConn = new CAccessHistorique(_nombddaccess);
            // Failures inside the transaction come back as false, because Validation catches them.
            return LaConn.Validation(_codedossier, _nomdossier, _idtypedocument, _annee,
                    _periode, _nomfichierhisto, _optcomptebl, _optcomptepp, _optcomptegl, _errorslist);
        }
        //----------------------------------------------------------------------
        private class CAccessHistorique : CAccessDataACCESS
        {
            //..................................................................
            internal CAccessHistorique(string _nombddaccess) : base(_nombddaccess)
            {                
            }
            //..................................................................
            int GetIDDossier(OleDbConnection _connect, OleDbTransaction _transact, string _codedossier)
            {
                // Zero means not found. It remains when no row matches or the ID is NULL, and
                // AddDossier relies on this.
                int IDRetour = 0;
                string strsql = "SELECT ID FROM DOSSIER WHERE (Code = ?) ";

                OleDbCommand myCommand = new OleDbCommand(strsql, _connect, _transact);
                // A null code is sent as an empty string. OleDb binds parameters by the position
                // of each ? marker, so the @Code name plays no part in matching.
                myCommand.Parameters.AddWithValue("@Code", _codedossier ?? String.Empty);
                OleDbDataReader dr = myCommand.ExecuteReader();
                if (dr.Read())
                {
                    if (!dr.IsDBNull(0))
                    {
                        IDRetour = dr.GetInt32(0);
                    }
                }
                // Closing the reader frees the connection for the insert or lookup that AddDossier
                // runs next.
                dr.Close();
                return IDRetour;
            }
            //..................................................................
            int AddDossier(OleDbConnection _connect, OleDbTransaction _transact, string _codedossier, string _nomdossier)
            {
                // The code is looked up first, so a folder already stored is reused and no second
                // row is inserted. Any value above zero counts as found.
                int IDRetour = GetIDDossier(_connect, _transact, _codedossier);
                if (IDRetour <= 0)
                {

                    string strsql = "INSERT INTO DOSSIER (Code, Noms) VALUES ('{0}', '{1}') ";
                    // Values are written into the SQL text as literals, so single quotes are
                    // doubled. A null name or code throws here, which Validation turns into a
                    // rollback and a false result.
                    string vnomdossier = _nomdossier.Replace("'", "''");
                    string vcodedossier = _codedossier.Replace("'", "''");
                    strsql = String.Format(strsql, vcodedossier, vnomdossier);

                    OleDbCommand myCommand = new OleDbCommand(strsql, _connect, _transact);
                    myCommand.ExecuteNonQuery();

                    // The row is read back by code because the insert returns no ID. If it still
                    // isn't found, the result is 0.
                    IDRetour = GetIDDossier(_connect, _transact, _codedossier);
                }
                return IDRetour;
            }
            //..................................................................
            int GetIDHistorique(OleDbConnection _connect, OleDbTransaction _transact, int _iddossier, int _idtypedocument)
            {
                int IDRetour = 0;
                // MAX(ID) yields NULL when the folder has no history for this document type, and
                // the result then stays 0.
                string strsql = "SELECT MAX(ID) AS Valeur";
                strsql = strsql + " FROM HISTORIQUE ";
                // Both IDs are integers, so formatting them straight into the text needs no
                // quoting.
                strsql = strsql + String.Format("WHERE (IDDossier = {0}) AND (IDTypeDocument = {1}) ", _iddossier, _idtypedocument);

                OleDbCommand myCommand = new OleDbCommand(strsql, _connect, _transact);
                OleDbDataReader dr = myCommand.ExecuteReader();
                if (dr.Read())
                {
                    if (!dr.IsDBNull(0))
                    {
                        IDRetour = dr.GetInt32(0);
                    }
                }
                dr.Close();
                return IDRetour;
            }
            //..................................................................
            int AddHistorique(OleDbConnection _connect, OleDbTransaction _transact, int _iddossier, int _idtypedocument,
                int _annee, string _periode, string _nomfichierhisto,bool _optcomptebl, bool _optcomptepp, bool _optcomptegl)
            {
                // Each option flag is stored as 1 or 0. For example, bl=true, pp=false and gl=true
                // give 1, 0 and 1 for CompteBilan, ComptePP and PlanComptable.
                int vcomptebl = 0;
                if ( _optcomptebl )
                {
                    vcomptebl = 1;
                }

                int vcomptepp = 0;
                if ( _optcomptepp )
                {
                    vcomptepp = 1;
                }

                int vcomptegl = 0;
                if ( _optcomptegl )
                {
                    vcomptegl = 1;
                }

                // A null period is stored as an empty string. A null file name instead throws on
                // the next line and rolls the whole run back.
                string vperiode = (_periode ?? String.Empty).Replace("'", "''");
                string vnomfichierhisto = _nomfichierhisto.Replace("'", "''");
                // DateHisto comes from Now() evaluated in the SQL, not from a value passed in by
                // the caller.
                string strsql = "INSERT INTO HISTORIQUE (IDDossier, IDTypeDocument, DateHisto, Annee, Periode," +
                    "     FichierHisto, CompteBilan, ComptePP, PlanComptable)" +
                    String.Format("  VALUES ({0}, {1}, Now(), {2}, '{3}', '{4}', {5}, {6}, {7})",
                        _iddossier, _idtypedocument, _annee, vperiode, vnomfichierhisto, vcomptebl, vcomptepp, vcomptegl);

                OleDbCommand myCommand = new OleDbCommand(strsql, _connect, _transact);
                myCommand.ExecuteNonQuery();

                // The new row is found as the highest ID for this folder and document type, so
                // this relies on IDs increasing with each insert.
                return GetIDHistorique(_connect, _transact, _iddossier, _idtypedocument);
            }
            //..................................................................
            void AddErrorMessage(OleDbConnection _connect, OleDbTransaction _transact, int _idhistorique, string[] _errorslist)
            {
                // For a null list, the folder and history rows still commit with no messages, just
                // as they do for an empty array.
                if (_errorslist != null)
                {
                    string strsql = "INSERT INTO MESSAGE (IDHistorique, IDTypeMessage, DateMessage, TexteMessage)" +
                        " VALUES ({0}, {1}, Now(), '{2}')";
                
                    // Every message gets type 1 and the same history ID, with one INSERT per
                    // string in array order.
                    int idtypemessage = 1;
                    foreach (string errmess in _errorslist)
                    {
                        // A null entry in the array throws here and rolls back the folder and
                        // history inserts as well.
                        string vmess = errmess.Replace("'", "''");
                        string actsql = String.Format(strsql, _idhistorique, idtypemessage, vmess);
                        OleDbCommand myCommand = new OleDbCommand(actsql, _connect, _transact);
                        myCommand.ExecuteNonQuery();
                    }
                }
            }
            //..................................................................
            internal bool Validation(string _codedossier, string _nomdossier, int _idtypedocument, int _annee,
                string _periode, string _nomfichierhisto, bool _optcomptebl, bool _optcomptepp, 
                bool _optcomptegl, string[] _errorslist)
            {
                bool bRetour = true;
                               
                // Open and BeginTransaction sit outside the try, so a failure there reaches the
                // caller as an exception instead of false.
                OleDbConnection myConnection = TheNewConnection();
                myConnection.Open();
                OleDbTransaction transact = myConnection.BeginTransaction();

                // The steps must run in this order because each needs the ID from the one before:
                // the folder ID for the history row, and the history ID for the messages.
                try
                {
                    //... Dossier de la table DOSSIER
                    int iddossier = AddDossier(myConnection, transact, _codedossier, _nomdossier);

                    //... Donnees dans la table HISTORIQUE
                    int idhistorique = AddHistorique(myConnection, transact, iddossier, _idtypedocument, 
                        _annee, _periode, _nomfichierhisto, _optcomptebl, _optcomptepp, _optcomptegl);

                    //... Messages de la table MESSAGE
                    AddErrorMessage(myConnection, transact, idhistorique, _errorslist);

                    // Commit runs only after all three steps succeed, so their rows are kept or
                    // discarded together.
                    transact.Commit();                    
                }
                catch (Exception e)
                {
                    bRetour = false;                    
                    // Undoes any folder, history or message rows written by this call.
                    transact.Rollback();
                    // The exception is only written to the console; the caller sees just false.
                    Console.WriteLine("{0} Exception caught.", e);
                }
                finally
                {
                    // Runs on both paths, after either the commit or the rollback.
                    myConnection.Close();
                }
                return bRetour;
            }
        }
    }
}
