// Stand-in : remplace la transaction OLE DB, que Mono n'implémente pas, par une transaction SQLite.

using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbTransaction
    {
        internal readonly SqliteTransaction sqlite;

        internal OleDbTransaction(SqliteTransaction _sqlite)
        {
            sqlite = _sqlite;
        }

        public void Commit()
        {
            sqlite.Commit();
        }

        public void Rollback()
        {
            sqlite.Rollback();
        }
    }
}
