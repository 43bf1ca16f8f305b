// Stand-in : remplace le lecteur OLE DB, que Mono n'implémente pas, par le lecteur SQLite, qui
// convertit les colonnes selon leur type déclaré (SMALLINT, BOOLEAN, REAL, DATE ...).

using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbDataReader
    {
        private readonly SqliteDataReader sqlite;

        internal OleDbDataReader(SqliteDataReader _sqlite)
        {
            sqlite = _sqlite;
        }

        public bool Read()
        {
            return sqlite.Read();
        }

        public bool IsDBNull(int _ordinal)
        {
            return sqlite.IsDBNull(_ordinal);
        }

        public string GetString(int _ordinal)
        {
            return sqlite.GetString(_ordinal);
        }

        public short GetInt16(int _ordinal)
        {
            return sqlite.GetInt16(_ordinal);
        }

        public int GetInt32(int _ordinal)
        {
            return sqlite.GetInt32(_ordinal);
        }

        public bool GetBoolean(int _ordinal)
        {
            return sqlite.GetBoolean(_ordinal);
        }

        public double GetDouble(int _ordinal)
        {
            return sqlite.GetDouble(_ordinal);
        }

        public DateTime GetDateTime(int _ordinal)
        {
            return sqlite.GetDateTime(_ordinal);
        }

        public void Close()
        {
            sqlite.Close();
        }
    }
}
