/*
 * Sets up the configuration, common and dossier databases for one test as SQLite files in a fresh
 * temporary folder, each built from a script under db beside the test binaries. The Rubrique,
 * Somme, Compte, Solde and Gl helpers add rows through Exec, which binds their values in order to
 * the ? markers. Params and Run then start the build the way the calling program does, Champs
 * reads the fields back from the XML written to Dest, and Dispose deletes the folder with
 * everything in it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using eCDFObjects;
using eCDFObjects.SqlData;
using Mono.Data.Sqlite;
using Xunit;

namespace eCDFObjects.Tests
{
    // Les trois bases faites depuis db/*.sql dans un dossier temporaire, et les lignes de chaque test
    internal class Bases : IDisposable
    {
        /// <summary>
        /// A new GUID in "N" form, 32 hex digits without hyphens, gives each instance its own
        /// folder, so no two tests share files.
        /// </summary>
        internal readonly string Dossier = Path.Combine(Path.GetTempPath(), "ecdf-" + Guid.NewGuid().ToString("N"));
        internal string Config { get { return Path.Combine(Dossier, "config.mdb"); } }
        internal string Commune { get { return Path.Combine(Dossier, "commune.db"); } }
        internal string DossierDb { get { return Path.Combine(Dossier, "dossier.db"); } }
        internal string Dest { get { return Path.Combine(Dossier, "liasse.xml"); } }
        internal string Temp { get { return Path.Combine(Dossier, "liasse.tmp"); } }

        /// <summary>
        /// Throws if the db folder or one of its three scripts is missing next to the test
        /// binaries.
        /// </summary>
        internal Bases()
        {
            Directory.CreateDirectory(Dossier);
            string scripts = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db");
            // Config keeps its .mdb name but is written as a SQLite file, like the other two.
            Exec(Config, File.ReadAllText(Path.Combine(scripts, "config.sql")));
            Exec(Commune, File.ReadAllText(Path.Combine(scripts, "common.sql")));
            Exec(DossierDb, File.ReadAllText(Path.Combine(scripts, "dossier.sql")));
        }

        /// <summary>
        /// Values bind to the ? markers by position only, since the parameters are unnamed; opening
        /// with a plain Data Source creates the file if it is absent, which is how the
        /// constructor's databases come into being.
        /// </summary>
        internal void Exec(string _base, string _sql, params object[] _values)
        {
            using (SqliteConnection cnx = new SqliteConnection("Data Source=" + _base))
            {
                cnx.Open();
                SqliteCommand cmd = new SqliteCommand(_sql, cnx);
                foreach (object value in _values) cmd.Parameters.Add(new SqliteParameter { Value = value });
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// GetValues returns the stored SQLite values, so integers come back as long, which is why
        /// the tests compare against 1L.
        /// </summary>
        internal List<object[]> Rows(string _base, string _sql)
        {
            List<object[]> rows = new List<object[]>();
            using (SqliteConnection cnx = new SqliteConnection("Data Source=" + _base))
            {
                cnx.Open();
                SqliteDataReader dr = new SqliteCommand(_sql, cnx).ExecuteReader();
                while (dr.Read())
                {
                    object[] row = new object[dr.FieldCount];
                    dr.GetValues(row);
                    rows.Add(row);
                }
            }
            return rows;
        }

        // Rubrique du bilan ou des profits et pertes; sens 1 débit - crédit, 2 crédit - débit
        internal void Rubrique(int _typedoc, string _code, string _parent, string _coden, string _coden1, int _sens,
            bool _positive = false, string _reference = "")
        {
            // Values follow the column order: code, parent, a label built from the code, reference
            // code, field codes for the year and the previous year, positive flag, sense and
            // document type, then two literal values.
            Exec(Config, "INSERT INTO RUBRIQUE_BILAN VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, 2011, 9999)",
                _code, _parent, "Libellé " + _code, _reference, _coden, _coden1, _positive, _sens, _typedoc);
        }

        // Rubrique calculée : formules des deux exercices
        internal void Somme(int _typedoc, int _id, string _code, string _coden, string _formulen, string _coden1, string _formulen1,
            bool _affiche = false, bool _positive = false)
        {
            Exec(Config, "INSERT INTO RUBRIQUE_SUM VALUES (?, ?, ?, ?, 1, ?, ?, ?, 2011, 9999)", _id, _code, _coden, _coden1, _affiche, _positive, _typedoc);
            Exec(Config, "INSERT INTO RUBRIQUE_SUM_ITEM VALUES (?, ?, ?)", _id, _coden, _formulen);
            // The second formula is written only when the previous-year code is not empty.
            if (_coden1 != "") Exec(Config, "INSERT INTO RUBRIQUE_SUM_ITEM VALUES (?, ?, ?)", _id, _coden1, _formulen1);
        }

        // Compte du dossier (classe), lié à la rubrique pour le type de document 1 à 3
        internal void Compte(int _idft, string _codepcn, int _classe, string _rubrique = null, int _typedoc = 1)
        {
            // The account always goes into the dossier plan; the links in the common base are
            // added only when a rubric is given.
            Exec(DossierDb, "INSERT INTO PLAN_COMPTABLE VALUES (?, ?, ?)", _idft, _codepcn, _classe);
            if (_rubrique == null) return;
            Exec(Commune, "INSERT INTO RUBRIQUES_PCN VALUES (?, ?)", _idft, _codepcn);
            Exec(Commune, "INSERT INTO RUBRIQUE_BILAN_PCN_DETAIL VALUES (1, ?, ?, ?)", _typedoc, _rubrique, _idft);
        }

        internal void Solde(int _annee, int _idft, double _debit, double _credit, string _table = "SOLDE")
        {
            // SOLDE receives the account id twice; any other table name writes to SLDCPT_CSD
            // instead.
            if (_table == "SOLDE") Exec(DossierDb, "INSERT INTO SOLDE VALUES (?, 0, ?, ?, ?, ?)", _annee, _idft, _idft, _debit, _credit);
            else Exec(DossierDb, "INSERT INTO SLDCPT_CSD VALUES (?, 0, ?, ?, ?)", _annee, _idft, _debit, _credit);
        }

        // Compte du plan du grand livre, avec ses codes de solde débiteur et créditeur
        internal void Gl(string _code, string _parent, string _coded, string _codec, bool _affiche = false)
        {
            Exec(Config, "INSERT INTO PLAN_COMPTABLE VALUES (?, ?, ?, ?, ?, 7, 2011, 9999)", _code, _parent, _coded, _codec, _affiche);
        }

        /// <summary>
        /// Classic-mode connection data, with only the path set.
        /// </summary>
        internal InfosConnectZENSADEX Infos(string _base)
        {
            InfosConnectZENSADEX ici = new InfosConnectZENSADEX();
            ici.ChemnDossier = _base;
            return ici;
        }

        /// <summary>
        /// The period runs from the first of January to the thirty-first of December of _annee; the
        /// agent and declarant numbers, file reference, language, currency and employee count are
        /// fixed, so tests can assert them in the output.
        /// </summary>
        internal CParamsCDF_CAN Params(int _typedoc, bool _bl, bool _pp, bool _gl, int _annee = 2023,
            bool _consolide = false, bool _reference = false, string _commentaire = "")
        {
            InfosContribuable agent = new InfosContribuable();
            agent.NumeroMAT = "19991234567";
            agent.NumeroRCS = "B100";
            agent.NumeroTVA = "LU111";
            InfosContribuable declarant = new InfosContribuable();
            declarant.NumeroMAT = "20001234567";
            declarant.NumeroRCS = "B200";
            declarant.NumeroTVA = "LU222";
            return new CParamsCDF_CAN(new CAccessPeriodeItem(_annee, 1, new DateTime(_annee, 1, 1)),
                new CAccessPeriodeItem(_annee, 1, new DateTime(_annee, 12, 31)), DataBaseZENSADEX.dbiHfSqlClassic,
                Infos(Commune), Infos(DossierDb), _annee, 1, 1, _typedoc, _bl, _pp, _gl, Config, Dest, Temp,
                "AG20230001", agent, declarant, "FR", "EUR", _commentaire, 12, _reference, _consolide);
        }

        // Lance la liasse comme le programme appelant et attend sa fin
        internal RunWorkerCompletedEventArgs Run(CParamsCDF_CAN _params, Action<CMakeFileCDF_CAN> _pendant = null)
        {
            // Works like the calling program: the completion handler keeps the event arguments and
            // releases the wait.
            CMakeFileCDF_CAN worker = new CMakeFileCDF_CAN();
            RunWorkerCompletedEventArgs fin = null;
            ManualResetEvent done = new ManualResetEvent(false);
            worker.RunWorkerCompleted += (s, e) => { fin = e; done.Set(); };
            worker.RunWorkerAsync(_params);
            // _pendant runs on the test thread while the worker is busy, for instance to answer a
            // window the build opens.
            if (_pendant != null) _pendant(worker);
            // Fails the test if the build has not completed within 60 seconds.
            Assert.True(done.WaitOne(60000));
            return fin;
        }

        // Champs (id -> valeur) de la déclaration du type donné dans le fichier produit
        internal Dictionary<string, string> Champs(string _type)
        {
            XNamespace ns = "http://www.ctie.etat.lu/2011/ecdf";
            // Single throws unless exactly one declaration of that type exists.
            XElement decl = XDocument.Load(Dest).Descendants(ns + "Declaration").Single(d => (string)d.Attribute("type") == _type);
            // ToDictionary throws on a repeated field id.
            return decl.Element(ns + "FormData").Elements().ToDictionary(f => (string)f.Attribute("id"), f => f.Value);
        }

        public void Dispose()
        {
            // Recursive delete of the folder and all three databases.
            Directory.Delete(Dossier, true);
        }
    }
}
