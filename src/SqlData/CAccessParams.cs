/*
 * Gathers the parameters a CDF run needs: company and fiscal-year data from the dossier database,
 * agent identifiers from the common database, and fixed document-type, category and language lists
 * in the user's language. Four small read-only holders carry the list items. CAccessParamsAgent
 * and CAccessParamsDossier each load all their fields in one pass on the first property read and
 * keep them for the life of the instance. CAccessParams owns one of each, built with separate
 * connection infos, forwards to them while trimming most strings, and builds the three fixed lists
 * on first read from idlangue, where 1, 2 and 3 select French, German and English.
 */
using System;
using System.Text;
using System.Data;
using System.Data.OleDb;

namespace eCDFObjects.SqlData{
  /*******classes accessoires - types documents de la base hfsql *******/
  /* classe contenant l'information d'une période, date et valeur */
  public class CAccessPeriodeItem {
    /// <summary>
    /// Year, period code and date are set once by the constructor and exposed read-only.
    /// </summary>
    private int annee;
    private int codeperiode;
    private DateTime datevaleur;
    public int Annee {
      get {
        return annee;
      }
    }
    public int CodePeriode {
      get {
        return codeperiode;
      }
    }
    public DateTime DateValeur {
      get {
        return datevaleur;
      }
    }
    /*******construction de la classe*******/
    public CAccessPeriodeItem(int _annee, int _codeperiode, DateTime _datevaleur) {
      annee = _annee;
      datevaleur = _datevaleur;
      codeperiode = _codeperiode;
    }
    /// <summary>
    /// Shows only the date as day/month/year; in a custom format '/' is replaced by the current
    /// culture's date separator.
    /// </summary>
    public override string ToString() {
      return String.Format("{0:dd/MM/yyyy}", datevaleur);
    }
  }
  /// <summary>
  /// ID alone is not unique: IDs 1 to 3 appear in category 1 and 1 to 8 in category 2, so the pair
  /// ID and IDCategorie identifies an entry.
  /// </summary>
  public class CTypeDocumentItem {
    private int id;
    private int idcategorie;
    private string description;
    public int ID {
      get {
        return id;
      }
    }
    public int IDCategorie {
      get {
        return idcategorie;
      }
    }
    public string Description {
      get {
        return description;
      }
    }
    /*******construction de la classe*******/
    public CTypeDocumentItem(int _id, int _idcategorie, string _description) {
      id = _id;
      idcategorie = _idcategorie;
      description = _description;
    }
    public override string ToString() {
      return description;
    }
  }
  /// <summary>
  /// Its ID matches the IDCategorie of the CTypeDocumentItem entries in the fixed lists: 1 for
  /// annual accounts, 2 for VAT.
  /// </summary>
  public class CCategorieDocumentItem {
    private int id;
    private string description;
    public int ID {
      get {
        return id;
      }
    }
    public string Description {
      get {
        return description;
      }
    }
    /*******construction de la classe*******/
    public CCategorieDocumentItem(int _id, string _description) {
      id = _id;
      description = _description;
    }
    public override string ToString() {
      return description;
    }
  }
  /// <summary>
  /// Code holds the two-letter language code (FR, DE, EN) and Description its name in the interface
  /// language.
  /// </summary>
  public class CLangueDocumentItem {
    private string code;
    private string description;
    public string Code {
      get {
        return code;
      }
    }
    public string Description {
      get {
        return description;
      }
    }
    /*******construction de la classe*******/
    public CLangueDocumentItem(string _code, string _description) {
      code = _code;
      description = _description;
    }
    public override string ToString() {
      return description;
    }
  }
  /* classe contenant les sous valeurs de paramètres du gestionnaire cdf */
  internal class CAccessParamsAgent: CAccessDataDBXSQL {
    /* déclaration des zones de la classe */
    private bool traitement;
    /// <summary>
    /// The four agent values are filled together by GetParamsList and stay empty strings when
    /// PARAMS_INTRASTAT has no row.
    /// </summary>
    private string agentnummat;
    private string agentnumrcs;
    private string agentnumtva;
    private string agentprefix;
    /*******construction de la classe*******/
    internal CAccessParamsAgent(DataBaseZENSADEX _dbitype, InfosConnectZENSADEX _datadb) : base(_dbitype, _datadb) {
      traitement = false;
    }
    #region Propriétés
    /// <summary>
    /// Each getter triggers the one-time load, so whichever property is read first pays for the
    /// query.
    /// </summary>
    internal string AgentNumMat {
      get {
        GetParamsList();
        return agentnummat;
      }
    }
    internal string AgentNumRCS {
      get {
        GetParamsList();
        return agentnumrcs;
      }
    }
    internal string AgentNumTVA {
      get {
        GetParamsList();
        return agentnumtva;
      }
    }
    internal string AgentPrefix {
      get {
        GetParamsList();
        return agentprefix;
      }
    }
    #endregion
    #region Traitements
    /* chargement des propriétés */
    private void GetParamsList() {
      // Runs the query only once per instance. If opening or reading throws, the exception leaves
      // before the flag is set, so the next property read tries again.
      if (!traitement) {
        /* data to read */
        OleDbDataReader dreader;
        OleDbConnection cnx = TheNewConnection();
        cnx.Open();
        try {
          /* init values */
          agentnummat = "";
          agentnumrcs = "";
          agentnumtva = "";
          agentprefix = "";
          /* get values */
          OleDbCommand parmscmd = new OleDbCommand("SELECT Matricule, RegistreCom, NumeroTVA, PrefixeCDF FROM PARAMS_INTRASTAT " , cnx);
          dreader = parmscmd.ExecuteReader();
          // Only the first row is used; further rows of PARAMS_INTRASTAT are ignored.
          if (dreader.Read()) { 
            agentnummat = dreader.GetString(0);
            agentnumrcs = dreader.GetString(1);
            agentnumtva = dreader.GetString(2);
            agentprefix = dreader.GetString(3);
          }
          dreader.Close();
        } finally {
          cnx.Close();
        }
      } /* if(!traitement) */
      traitement = true;
    }
    #endregion
  }
  /* classe contenant les sous valeurs de paramètres du gestionnaire cdf */
  internal class CAccessParamsDossier : CAccessDataDBXSQL{
    /* déclaration des zones de la classe */
    private bool traitement;
    private string matricule;
    private string numerotva;
    private int nbreemployes;
    private string codelangue;
    private string nomsociete;
    private string codedevise;
    private string registrecom;
    private string adr1societe;
    private string adr2societe;
    /// <summary>
    /// Year and period lists are grown one element per row and stay null, not empty, when no fiscal
    /// year matches.
    /// </summary>
    private int[] exercicelist;
    private CAccessPeriodeItem[] datedebutlist;
    private CAccessPeriodeItem[] datefinallist;
    /*******construction de la classe*******/
    internal CAccessParamsDossier(DataBaseZENSADEX _dbitype, InfosConnectZENSADEX _datadb) : base(_dbitype, _datadb) {
      traitement = false;
      exercicelist = null;
    }
    #region Propriétés
    internal string Matricule {
      get {
        GetParamsList();
        return matricule;
      }
    }
    internal string NumeroTVA {
      get {
        GetParamsList();
        return numerotva;
      }
    }
    internal string CodeLangue {
      get {
        GetParamsList();
        return codelangue.Trim();
      }
    }
    internal string NomSociete {
      get {
        GetParamsList();
        return nomsociete.Trim();
      }
    }
    internal string CodeDevise {
      get {
        GetParamsList();
        return codedevise;
      }
    }
    internal int NbreEmployes {
      get {
        GetParamsList();
        return nbreemployes;
      }
    }
    internal string RegistreCom {
      get {
        GetParamsList();
        return registrecom;
      }
    }
    internal string Adr1Societe {
      get {
        GetParamsList();
        return adr1societe;
      }
    }
    internal string Adr2Societe {
      get {
        GetParamsList();
        return adr2societe;
      }
    }
    internal int[] ExerciceList {
      get {
        GetParamsList();
        return exercicelist;
      }
    }
    public CAccessPeriodeItem[] DateDebutList {
      get {
        GetParamsList();
        return datedebutlist;
      }
    }
    public CAccessPeriodeItem[] DateFinalList {
      get {
        GetParamsList();
        return datefinallist;
      }
    }
    #endregion
    #region Traitements
    /* chargement des propriétés */
    private void GetParamsList() {
      // Loads company data, then the year list, then the period lists over one connection. The
      // flag is set only after the whole block finishes, so a failing query leaves it false and
      // the next read runs the load again.
      if (!traitement) {
        /* data to read */
        OleDbDataReader dreader;
        OleDbConnection cnx = TheNewConnection();
        cnx.Open();
        try {
          /* get values */
          OleDbCommand parmscmd = new OleDbCommand("SELECT " +
            "Matricule, NumeroTVA, " +
            "Nom1, Nom2, CodeDevise, " + 
            "RegistreCom, Rue, CodePays, CodePostal, Localite, " +
            "NbEmploye, CodeLangue " +
            "FROM SOCIETE" , cnx);
          dreader = parmscmd.ExecuteReader();
          // Only the first SOCIETE row is read; the company fields are assigned only inside this
          // branch.
          if (dreader.Read()) { 
            /* get data */
            matricule = dreader.GetString(0);
            numerotva = dreader.GetString(1);
            // Nom1 and Nom2 are joined with a space, so an empty Nom2 leaves a trailing space that
            // the getters trim: "Alpha" and "" give "Alpha ".
            nomsociete = dreader.GetString(2) + " " + dreader.GetString(3);
            codedevise = dreader.GetString(4);
            /* get data */
            registrecom = dreader.GetString(5);
            adr1societe = dreader.GetString(6);
            // Builds the second address line as country code, dash, postal code, two spaces,
            // locality: "L", "1234" and "Town" give "L-1234  Town".
            adr2societe = dreader.GetString(7) + "-" + dreader.GetString(8) + "  " + dreader.GetString(9);
            nbreemployes = dreader.GetInt32(10);
            // Maps the numeric language code to a letter code: 1 FR, 2 DE, 3 EN, and any other
            // value falls back to FR.
            switch (dreader.GetInt32(11)){
              case 1:
                codelangue="FR";
                break;
              case 2:
                codelangue="DE";
                break;
              case 3:
                codelangue="EN";
                break;
              default:
                codelangue="FR";
                break;
            }
          }
          dreader.Close();
          /* liste d'exercices */
          string strdatesysteme = String.Format("{0:yyyyMMdd}", DateTime.Now);
          OleDbCommand yearscmd = new OleDbCommand("SELECT Annee " +
            "FROM EXERCICE_ENTETE " +
            "WHERE (Annee >= 2011) AND (Date_Debut <= " + strdatesysteme + ")" + /* 2011 -> version 4 wde */
            "ORDER BY Annee", cnx);
          dreader = yearscmd.ExecuteReader();
          int i = 0;
          // Array.Resize allocates a new array and copies the old elements on each row, so the
          // list is built in ascending year order without knowing the row count beforehand.
          while (dreader.Read()) {
            i++;
            int thisyear = dreader.GetInt32(0);
            if (exercicelist == null) {
              exercicelist = new int[i];
            } else {
              Array.Resize<int>(ref exercicelist, i);
            }
            exercicelist[i-1] = thisyear;
          }//while(dreader.Read())
          dreader.Close();
          /* liste des exercices et périodes */
          OleDbCommand perscmd = new OleDbCommand("SELECT Annee, 1 AS CodePeriode, Date_Debut, Date_Fin " +
            "FROM EXERCICE_ENTETE " +
            "WHERE (Annee >= 2011) AND (Date_Debut <= " + strdatesysteme + ") " +
            "ORDER BY Annee", cnx);
          dreader = perscmd.ExecuteReader();
          i = 0;
          while (dreader.Read()) {
            i++;
            int thisyear = dreader.GetInt32(0);
            int thisperiodeid = dreader.GetInt32(1);
            DateTime thisdebut = dreader.GetDateTime(2);
            DateTime thisfinal = dreader.GetDateTime(3);
            // An end date in the future is capped at DateTime.Now, time of day included, so the
            // running year ends at the current moment.
            if (thisfinal > DateTime.Now) {
              thisfinal = DateTime.Now;
            }
            /* date valeur debut */
            if (datedebutlist == null) {
              datedebutlist = new CAccessPeriodeItem[i];
            } else {
              Array.Resize<CAccessPeriodeItem>(ref datedebutlist, i);
            }
            // Start and end lists grow together, so entry k of each describes the same year.
            datedebutlist[i-1] = new CAccessPeriodeItem(thisyear, thisperiodeid, thisdebut);
            /* date valeur fin */
            if (datefinallist == null) {
              datefinallist = new CAccessPeriodeItem[i];
            } else {
              Array.Resize<CAccessPeriodeItem>(ref datefinallist, i);
            }
            datefinallist[i-1] = new CAccessPeriodeItem(thisyear, thisperiodeid, thisfinal);
          }//while(dreader.Read())
          dreader.Close();
        } finally {
          /* fermer la connexion */
          cnx.Close();
        }
      } /* if(!traitement) */
      traitement = true;
    }
    #endregion
  }
  
  /* classe contenant les toutes les informations de paramètres du gestionnaire cdf */
  public class CAccessParams {
    /* déclaration des zones de la classe */
    /* infos supplémentaires */
    private int idlangue;
    /* sous classe */
    private CAccessParamsAgent MyParamsAgent;
    /// <summary>
    /// Agent and dossier loaders are created in the constructor and hold no data until one of their
    /// properties is first read.
    /// </summary>
    private CAccessParamsDossier MyParamsDossier;
    /// <summary>
    /// Fixed lists are built lazily on first read and cached; callers receive the cached array
    /// itself, so changing its elements changes what later reads return.
    /// </summary>
    private CTypeDocumentItem[] typedocumentlist;
    private CLangueDocumentItem[] languedocumentlist;
    private CCategorieDocumentItem[] categoriedocslist;
    /*******construction de la classe*******/
    public CAccessParams(int _idlangue, DataBaseZENSADEX _dbitype, InfosConnectZENSADEX _commdb, InfosConnectZENSADEX _datadb) {
      // idlangue is only checked when one of the fixed lists is first read; an unsupported value
      // does not fail here.
      idlangue = _idlangue;
      // Agent values come from the common database and company values from the dossier database,
      // each through its own connection info.
      MyParamsAgent = new CAccessParamsAgent(_dbitype, _commdb);
      MyParamsDossier = new CAccessParamsDossier(_dbitype, _datadb);
    }
    #region Propriétés
    /// <summary>
    /// Matricule and NumeroTVA are passed on untrimmed, unlike the other company strings.
    /// </summary>
    public string Matricule {
      get {
        return MyParamsDossier.Matricule;
      }
    }
    public string NumeroTVA {
      get {
        return MyParamsDossier.NumeroTVA;
      }
    }
    public string NomSociete {
      get {
        return MyParamsDossier.NomSociete.Trim();
      }
    }
    /// <summary>
    /// Reading any dossier property loads all dossier fields at once; later reads come from memory.
    /// </summary>
    public int NbreEmployes {
      get {
        return MyParamsDossier.NbreEmployes;
      }
    }
    public string CodeDevise {
      get {
        return MyParamsDossier.CodeDevise.Trim();
      }
    }
    public string RegistreCom {
      get {
        return MyParamsDossier.RegistreCom.Trim();
      }
    }
    public string Adr1Societe {
      get {
        return MyParamsDossier.Adr1Societe.Trim();
      }
    }
    public string Adr2Societe {
      get {
        return MyParamsDossier.Adr2Societe.Trim();
      }
    }
    public string AgentNumMat {
      get {
        return MyParamsAgent.AgentNumMat.Trim();
      }
    }
    public string AgentNumRCS {
      get {
        return MyParamsAgent.AgentNumRCS.Trim();
      }
    }
    public string AgentNumTVA {
      get {
        return MyParamsAgent.AgentNumTVA.Trim();
      }
    }
    public string AgentPrefix {
      get {
        return MyParamsAgent.AgentPrefix.Trim();
      }
    }
    /// <summary>
    /// The dossier's own language as FR, DE or EN, independent of idlangue, which only picks the
    /// language of the fixed lists.
    /// </summary>
    public string CodeLangueDefaut {
      get {
        return MyParamsDossier.CodeLangue.Trim();
      }
    }
    /// <summary>
    /// Returned as held by the loader: null when no fiscal year matched, and the same array on
    /// every read.
    /// </summary>
    public int[] ExerciceList {
      get {
        return MyParamsDossier.ExerciceList;
      }
    }
    public CAccessPeriodeItem[] DateDebutList {
      get {
        return MyParamsDossier.DateDebutList;
      }
    }
    public CAccessPeriodeItem[] DateFinalList {
      get {
        return MyParamsDossier.DateFinalList;
      }
    }
    public CTypeDocumentItem[] TypeDocumentList {
      /* charger la liste des paramètres pour les documents */
      get {
        // Built once and cached. An unsupported language throws on every read: the array is
        // dropped before the throw, so no null slots stay cached.
        if (typedocumentlist == null) {
          // Eleven entries: three annual-account types in category 1, then eight VAT declaration
          // and statement types in category 2.
          typedocumentlist = new CTypeDocumentItem[11];
          // Codes 1, 2 and 3 select French, German or English labels; IDs and categories are the
          // same in every language.
          switch (idlangue) {
            case 1: //FR
              typedocumentlist[0 ] = new CTypeDocumentItem(1, 1, "Complet");
              typedocumentlist[1 ] = new CTypeDocumentItem(2, 1, "Abrégé");
              typedocumentlist[2 ] = new CTypeDocumentItem(3, 1, "S.P.F. - art. 31 L. 19/12/2002");
              typedocumentlist[3 ] = new CTypeDocumentItem(1, 2, "Déclaration mensuelle");
              typedocumentlist[4 ] = new CTypeDocumentItem(2, 2, "Déclaration trimestrielle");
              typedocumentlist[5 ] = new CTypeDocumentItem(3, 2, "Déclaration annuelle");
              typedocumentlist[6 ] = new CTypeDocumentItem(4, 2, "Déclaration annuelle simplifiée");
              typedocumentlist[7 ] = new CTypeDocumentItem(5, 2, "Etat récapitulatif (livraisons) mensuel");
              typedocumentlist[8 ] = new CTypeDocumentItem(6, 2, "Etat récapitulatif (livraisons) trimestriel");
              typedocumentlist[9 ] = new CTypeDocumentItem(7, 2, "Etat récapitulatif (prestations) mensuel");
              typedocumentlist[10] = new CTypeDocumentItem(8, 2, "Etat récapitulatif (prestations) trimestriel");
              break;
            case 2: //DE
              typedocumentlist[0 ] = new CTypeDocumentItem(1, 1, "Vollständige");
              typedocumentlist[1 ] = new CTypeDocumentItem(2, 1, "Verkürzte");
              typedocumentlist[2 ] = new CTypeDocumentItem(3, 1, "S.P.F. – Art.31 G. 19/12/2002");
              typedocumentlist[3 ] = new CTypeDocumentItem(1, 2, "Monatliche Erklärung");
              typedocumentlist[4 ] = new CTypeDocumentItem(2, 2, "Vierteljährliche Erklärung");
              typedocumentlist[5 ] = new CTypeDocumentItem(3, 2, "Jährliche Erklärung");
              typedocumentlist[6 ] = new CTypeDocumentItem(4, 2, "Jährliche vereinfachte Erklärung");
              typedocumentlist[7 ] = new CTypeDocumentItem(5, 2, "Monatliche Zusammenfassende Aufstellung (Lieferungen)");
              typedocumentlist[8 ] = new CTypeDocumentItem(6, 2, "Vierteljärliche Zusammenfassende Aufstellung (Lieferungen)");
              typedocumentlist[9 ] = new CTypeDocumentItem(7, 2, "Monatliche Zusammenfassende Aufstellung (Dienstleistungen)");
              typedocumentlist[10] = new CTypeDocumentItem(8, 2, "Vierteljärliche Zusammenfassende Aufstellung (Dienstleistungen)");
              break;
            case 3: //EN
              typedocumentlist[0 ] = new CTypeDocumentItem(1, 1, "Complete");
              typedocumentlist[1 ] = new CTypeDocumentItem(2, 1, "Abridged");
              typedocumentlist[2 ] = new CTypeDocumentItem(3, 1, "S.P.F. - Art. 31 Law of 19/12/2002");
              typedocumentlist[3 ] = new CTypeDocumentItem(1, 2, "Monthly declaration");
              typedocumentlist[4 ] = new CTypeDocumentItem(2, 2, "Quaterly declaration");
              typedocumentlist[5 ] = new CTypeDocumentItem(3, 2, "Annual declaration");
              typedocumentlist[6 ] = new CTypeDocumentItem(4, 2, "Simplified annual declaration");
              typedocumentlist[7 ] = new CTypeDocumentItem(5, 2, "Monthly recapitulative statement of intracommunity of goods");
              typedocumentlist[8 ] = new CTypeDocumentItem(6, 2, "Quaterly recapitulative statement of intracommunity of goods");
              typedocumentlist[9 ] = new CTypeDocumentItem(7, 2, "Monthly recapitulative statement of intracommunity of services");
              typedocumentlist[10] = new CTypeDocumentItem(8, 2, "Quaterly recapitulative statement of intracommunity of services");
              break;
            default:
              typedocumentlist = null;
              throw new Exception("La langue des documents comptables n'a pas été défini!");
          }
        }
        return typedocumentlist;
      }
    } /*class CTypeDocumentItem TypeDocumentList*/

    /* charger la liste des paramètres pour les catégories de documents */
    public CCategorieDocumentItem[] CategorieDocsList {
      get {
        // Cached like the other lists. An unknown language throws on every read, and leaves no
        // array of nulls behind it.
        if (categoriedocslist == null) {
          // Two categories, IDs 1 and 2, matching IDCategorie in TypeDocumentList.
          categoriedocslist = new CCategorieDocumentItem[2];
          switch (idlangue) {
            case 1: //FR
              categoriedocslist[0] = new CCategorieDocumentItem(1, "Comptes annuels");
              categoriedocslist[1] = new CCategorieDocumentItem(2, "Taxes sur la valeur ajoutée (TVA)");
              break;
            case 2: //DE
              categoriedocslist[0] = new CCategorieDocumentItem(1, "Jahresabschluss");
              categoriedocslist[1] = new CCategorieDocumentItem(2, "Mehrwertsteuer (MwSt.)");
              break;
            case 3: //EN
              categoriedocslist[0] = new CCategorieDocumentItem(1, "Annual accounts");
              categoriedocslist[1] = new CCategorieDocumentItem(2, "Value Added Tax (VAT)");
              break;
            default:
              categoriedocslist = null;
              throw new Exception("La langue des catégories de documents n'a pas été défini!");
          }
        }
        return categoriedocslist;
      }
    } /*class CCategorieDocumentItem CategorieDocsList*/

    /* charger la liste des paramètres pour les langues des documents */
    public CLangueDocumentItem[] LangueDocumentList {
      get {
        // The language codes are fixed at FR, DE and EN; only the display names follow idlangue.
        // An unknown language throws on every read and leaves no nulls cached.
        if (languedocumentlist == null) {
          // One entry per supported language, always in the order FR, DE, EN.
          languedocumentlist = new CLangueDocumentItem[3];
          switch (idlangue) {
            case 1: //FR
              languedocumentlist[0]  = new CLangueDocumentItem("FR", "Français");
              languedocumentlist[1]  = new CLangueDocumentItem("DE", "Allemand");
              languedocumentlist[2]  = new CLangueDocumentItem("EN", "Anglais");
              break;
            case 2: //DE
              languedocumentlist[0]  = new CLangueDocumentItem("FR", "Französisch");
              languedocumentlist[1]  = new CLangueDocumentItem("DE", "Deutsch");
              languedocumentlist[2]  = new CLangueDocumentItem("EN", "Englisch");
              break;
            case 3: //EN
              languedocumentlist[0]  = new CLangueDocumentItem("FR", "French");
              languedocumentlist[1]  = new CLangueDocumentItem("DE", "German");
              languedocumentlist[2]  = new CLangueDocumentItem("EN", "English");
              break;
            default:
              languedocumentlist = null;
              throw new Exception("La langue des documents comptables n'a pas été défini!");
          }
        }
        return languedocumentlist;
      }
    } /*class CLangueDocumentItem LangueDocumentList*/

  #endregion
} /*class CAccessParams*/
}
