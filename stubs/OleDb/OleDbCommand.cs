// Stand-in : remplace la commande OLE DB, que Mono n'implémente pas, par une commande SQLite.

using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbCommand
    {
        private readonly SqliteCommand sqlite;
        private readonly OleDbParameterCollection parameters;

        public OleDbCommand(string _sql, OleDbConnection _connection) : this(_sql, _connection, null)
        {
        }

        public OleDbCommand(string _sql, OleDbConnection _connection, OleDbTransaction _transaction)
        {
            sqlite = new SqliteCommand(_sql, _connection.sqlite, (_transaction != null) ? _transaction.sqlite : null);
            parameters = new OleDbParameterCollection(sqlite);
        }

        public OleDbParameterCollection Parameters
        {
            get { return parameters; }
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(sqlite.ExecuteReader());
        }

        public int ExecuteNonQuery()
        {
            return sqlite.ExecuteNonQuery();
        }
    }

    public class OleDbParameterCollection
    {
        private readonly SqliteCommand sqlite;

        internal OleDbParameterCollection(SqliteCommand _sqlite)
        {
            sqlite = _sqlite;
        }

        // Comme en OLE DB, les paramètres se lient aux « ? » par position : le nom n'est qu'une
        // étiquette, et le paramètre SQLite reste donc sans nom.
        public void AddWithValue(string _name, object _value)
        {
            SqliteParameter param = new SqliteParameter();
            param.Value = _value;
            sqlite.Parameters.Add(param);
        }
    }
}
