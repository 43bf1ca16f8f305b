/////////////////////////////////////////////////////////////////////////
// Exemple : la part du programme comptable qui appelle eCDFObjects
/////////////////////////////////////////////////////////////////////////

using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using eCDFObjects;
using eCDFObjects.SqlData;

namespace eCDFExemple
{
    /// <summary>
    /// Command-line client that reads one dossier's accounting parameters, builds the eCDF file in
    /// the background, then records the filing in the history of the configuration base.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Seven positional arguments in this order, with options allowed anywhere among them;
        /// printed to standard error when the positional count is wrong.
        /// </summary>
        const string usage = "usage : eCDFExemple.exe BASE_CONFIG BASE_COMMUNE DOSSIER ANNEE TYPE(1 complet, 2 abrégé, 3 S.P.F.) SECTIONS(bl,pp,gl) FICHIER.xml\n" +
            "  [--serveur HOTE:PORT] [--utilisateur NOM:MOTDEPASSE] [--langue 1|2|3] [--pcn ID] [--consolide] [--commentaire TEXTE] [--reference]";

        /// <summary>
        /// Exit codes: 2 for a wrong number of positional arguments; 1 when the year is not in the
        /// dossier, the build fails or is cancelled, or the history is not written; 0 otherwise.
        /// </summary>
        static int Main(string[] args)
        {
            // *** Arguments ***
            string[] positions = new string[7];
            // Counts every positional argument, even past the seventh, so too many arguments fail
            // the check below just as too few do.
            int npos = 0;
            // A null server selects classic HFSQL; the default user ":" splits into an empty login
            // and an empty password.
            string serveur = null, utilisateur = ":", commentaire = "";
            int idlangueaff = 1, idconfigpcn = 1;
            bool consolide = false, reference = false;
            // Options that take a value consume the following argument by advancing i.
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--serveur": serveur = args[++i]; break;
                    case "--utilisateur": utilisateur = args[++i]; break;
                    case "--langue": idlangueaff = int.Parse(args[++i]); break;
                    case "--pcn": idconfigpcn = int.Parse(args[++i]); break;
                    case "--consolide": consolide = true; break;
                    case "--commentaire": commentaire = args[++i]; break;
                    case "--reference": reference = true; break;
                    // Positional arguments beyond the seventh are counted but not stored.
                    default: if (npos < positions.Length) positions[npos] = args[i]; npos++; break;
                }
            }
            if (npos != positions.Length)
            {
                Console.Error.WriteLine(usage);
                return 2;
            }
            string baseconfig = positions[0], basecommune = positions[1], codedossier = positions[2];
            int annee = int.Parse(positions[3]);
            int typedocument = int.Parse(positions[4]);
            // The commas around the list make Contains match whole items: "BL,gl" becomes
            // ",bl,gl,", which contains ",bl," and ",gl," but not ",pp,".
            string sections = "," + positions[5].ToLower() + ",";
            // Resolved against the current directory; the .tmp working file is derived from this
            // full path.
            string fichier = Path.GetFullPath(positions[6]);

            // *** Base commune et base du dossier, en HFSQL classique ou client/serveur ***
            DataBaseZENSADEX dbitype = (serveur == null) ? DataBaseZENSADEX.dbiHfSqlClassic : DataBaseZENSADEX.dbiHfSqlCltSrvr;
            InfosConnectZENSADEX comm = new InfosConnectZENSADEX();
            if (serveur != null)
            {
                // "hote:4900" gives server "hote" and port "4900"; without a colon the port is
                // empty.
                comm.NomServeurBD = serveur.Split(':')[0];
                comm.NumeroPortBD = (serveur.IndexOf(':') >= 0) ? serveur.Substring(serveur.IndexOf(':') + 1) : "";
                comm.LoginSurLaBD = utilisateur.Split(':')[0];
                // Only the first colon separates the two parts: "nom:a:b" gives login "nom" and
                // password "a:b".
                comm.PasseSurLaBD = (utilisateur.IndexOf(':') >= 0) ? utilisateur.Substring(utilisateur.IndexOf(':') + 1) : "";
                // In client/server mode the common base is given by name, in classic mode by path.
                comm.NomBDDossier = basecommune;
            }
            else
            {
                comm.ChemnDossier = basecommune;
            }
            CAccessDossier dossiers = new CAccessDossier(dbitype, comm);
            Console.WriteLine("Dossiers : " + String.Join(", ", dossiers.DossierList ?? new string[0]));
            InfosConnectZENSADEX data = comm;
            // The dossier code is resolved through the common base, and the result goes into the
            // field that matches the mode.
            if (serveur != null) data.NomBDDossier = dossiers.GetDbDossier(codedossier);
            else data.ChemnDossier = dossiers.GetDbDossier(codedossier);
            Console.WriteLine("Base du dossier {0} : {1}", codedossier, (serveur != null) ? data.NomBDDossier : data.ChemnDossier);

            // *** Paramètres de la liasse ***
            CAccessParams prm = new CAccessParams(idlangueaff, dbitype, comm, data);
            Console.WriteLine("Société : {0}", prm.NomSociete);
            Console.WriteLine("Adresse : {0} / {1}", prm.Adr1Societe, prm.Adr2Societe);
            Console.WriteLine("Matricule : {0}  RCS : {1}  TVA : {2}", prm.Matricule, prm.RegistreCom, prm.NumeroTVA);
            Console.WriteLine("Agent : {0}  RCS : {1}  TVA : {2}  préfixe : {3}", prm.AgentNumMat, prm.AgentNumRCS, prm.AgentNumTVA, prm.AgentPrefix);
            Console.WriteLine("Devise : {0}  employés : {1}  langue : {2}", prm.CodeDevise, prm.NbreEmployes, prm.CodeLangueDefaut);
            // A null list counts as empty, so index becomes -1 and the run stops below after
            // printing the parameters.
            int[] exercices = prm.ExerciceList ?? new int[0];
            // The year's position also selects its start and end dates, which are read at the same
            // index from DateDebutList and DateFinalList.
            int index = Array.IndexOf(exercices, annee);
            for (int i = 0; i < exercices.Length; i++)
            {
                Console.WriteLine("Exercice {0} : {1} - {2}", exercices[i], prm.DateDebutList[i], prm.DateFinalList[i]);
            }
            foreach (CCategorieDocumentItem cat in prm.CategorieDocsList) Console.WriteLine("Catégorie {0} : {1}", cat.ID, cat);
            foreach (CTypeDocumentItem typ in prm.TypeDocumentList) Console.WriteLine("Type {0}.{1} : {2}", typ.IDCategorie, typ.ID, typ);
            foreach (CLangueDocumentItem lng in prm.LangueDocumentList) Console.WriteLine("Langue {0} : {1}", lng.Code, lng);
            // Checked only after the listing, so the user sees the years the dossier does have.
            if (index < 0)
            {
                Console.Error.WriteLine("L'exercice {0} n'existe pas dans le dossier.", annee);
                return 1;
            }

            // *** Construction du fichier ***
            InfosContribuable agent = new InfosContribuable();
            agent.NumeroMAT = prm.AgentNumMat;
            agent.NumeroRCS = prm.AgentNumRCS;
            agent.NumeroTVA = prm.AgentNumTVA;
            InfosContribuable declarant = new InfosContribuable();
            declarant.NumeroMAT = prm.Matricule;
            declarant.NumeroRCS = prm.RegistreCom;
            declarant.NumeroTVA = prm.NumeroTVA;
            bool isbl = sections.Contains(",bl,"), ispp = sections.Contains(",pp,"), isgl = sections.Contains(",gl,");
            CAccessPeriodeItem debut = prm.DateDebutList[index], fin = prm.DateFinalList[index];
            // The file reference is the agent prefix, then "X", then the local time to hundredths
            // of a second; the working file is the target with a .tmp extension, so "liasse.xml"
            // is built through "liasse.tmp".
            CParamsCDF_CAN paramscan = new CParamsCDF_CAN(debut, fin, dbitype, comm, data, annee, idlangueaff, idconfigpcn, typedocument,
                isbl, ispp, isgl, baseconfig, fichier, Path.ChangeExtension(fichier, ".tmp"),
                prm.AgentPrefix + "X" + DateTime.Now.ToString("yyyyMMdd'T'HHmmssff"), agent, declarant,
                prm.CodeLangueDefaut, prm.CodeDevise, commentaire, prm.NbreEmployes, reference, consolide);

            CMakeFileCDF_CAN makecdf = new CMakeFileCDF_CAN();
            // Blocks Main until the completion handler has run, whatever the outcome.
            ManualResetEvent termine = new ManualResetEvent(false);
            string[] messages = null;
            // Set only on the success branch; it decides whether the history is written.
            bool fait = false;
            makecdf.ProgressChanged += (s, e) => Console.WriteLine("Progression : {0} %", e.ProgressPercentage);
            // Each of the three branches ends by setting termine, so WaitOne below returns once
            // the worker completes.
            makecdf.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error != null) Console.WriteLine("Erreur : " + e.Error.Message);
                else if (e.Cancelled) Console.WriteLine("Annulé");
                else
                {
                    fait = true;
                    // The result is the list of control messages, kept for the history entry.
                    messages = (string[])e.Result;
                    foreach (string message in messages ?? new string[0]) Console.WriteLine("Contrôle : " + message);
                    Console.WriteLine("Fichier fait : " + fichier);
                }
                termine.Set();
            };
            // Ctrl+C : le bouton Annuler du programme
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; makecdf.CancelAsync(); };
            // Handlers are attached before the start so that no progress or completion event is
            // missed.
            makecdf.RunWorkerAsync(paramscan);
            termine.WaitOne();

            // *** Historique du dépôt ***
            if (!fait) return 1;
            // The period is written as the two period items joined by " - ".
            bool enregistre = new CValidHistorique().AddInHistory(baseconfig, codedossier, prm.NomSociete, typedocument, annee,
                debut + " - " + fin, fichier, isbl, ispp, isgl, messages);
            Console.WriteLine(enregistre ? "Dépôt enregistré dans l'historique" : "Dépôt non enregistré dans l'historique");
            return enregistre ? 0 : 1;
        }
    }
}
