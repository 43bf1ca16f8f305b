// Stand-in : remplace System.Data.OleDb, que Mono n'implémente pas, ainsi que les fournisseurs
// OLE DB (Microsoft Jet pour le fichier .mdb, HFSQL pour les bases comptables) introuvables ici.
// Chaque base est un fichier SQLite, ouvert par Mono.Data.Sqlite.

using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal readonly SqliteConnection sqlite;

        static OleDbConnection()
        {
            // Now() est appelée par les INSERT de l'historique
            SqliteFunction.RegisterFunction(typeof(NowFunction));
        }

        // Le fichier SQLite est nommé par Initial Catalog quand il n'est pas vide (le chemin du
        // dossier en HFSQL classique, le nom de la base en client/serveur), sinon par Data Source
        // (le chemin du .mdb).
        public OleDbConnection(string _connectionstring)
        {
            string datasource = "";
            string catalog = "";
            foreach (string part in _connectionstring.Split(';'))
            {
                int pos = part.IndexOf('=');
                if (pos < 0) continue;
                string key = part.Substring(0, pos).Trim();
                string value = part.Substring(pos + 1).Trim();
                if (String.Equals(key, "Data Source", StringComparison.OrdinalIgnoreCase)) datasource = value;
                if (String.Equals(key, "Initial Catalog", StringComparison.OrdinalIgnoreCase)) catalog = value;
            }
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = (catalog != "") ? catalog : datasource;
            builder.FailIfMissing = true;
            sqlite = new SqliteConnection(builder.ConnectionString);
        }

        public void Open()
        {
            sqlite.Open();
        }

        public void Close()
        {
            sqlite.Close();
        }

        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction(sqlite.BeginTransaction());
        }

        [SqliteFunction(Name = "Now", Arguments = 0, FuncType = FunctionType.Scalar)]
        private class NowFunction : SqliteFunction
        {
            public override object Invoke(object[] _args)
            {
                return DateTime.Now;
            }
        }
    }
}
