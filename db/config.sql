-- Base de configuration (le fichier .mdb des paramètres : FileAccessMDB)

-- Rubriques du bilan (IDTypeDocument 1 à 3) et des profits et pertes (4 à 6)
CREATE TABLE RUBRIQUE_BILAN (
  Code TEXT, CodeParent TEXT, Libelle1 TEXT, CodeReference TEXT,
  CodeTraiterExerciceN TEXT, CodeTraiterExerciceN_1 TEXT,
  ValeurPositive BOOLEAN, IDSensCalcul SMALLINT,
  IDTypeDocument INTEGER, DebutValidite INTEGER, FinValidite INTEGER
);

-- Rubriques calculées, et leurs formules ("A1, -B2, C3")
CREATE TABLE RUBRIQUE_SUM (
  ID SMALLINT, Code TEXT, CodeTraiterValeur1 TEXT, CodeTraiterValeur2 TEXT,
  IDSensCalcul SMALLINT, DoitEtreAfficher BOOLEAN, ValeurPositive BOOLEAN,
  IDTypeDocument INTEGER, DebutValidite INTEGER, FinValidite INTEGER
);
CREATE TABLE RUBRIQUE_SUM_ITEM (
  IDRubriqueSum INTEGER, CodeTraiterValeur TEXT, ListeRubriques TEXT
);

-- Plan comptable du grand livre (IDTypeDocument 7)
CREATE TABLE PLAN_COMPTABLE (
  Code TEXT, CodeParent TEXT, CodeTraiterSoldeNetD TEXT, CodeTraiterSoldeNetC TEXT,
  DoitEtreAfficher BOOLEAN, IDTypeDocument INTEGER, DebutValidite INTEGER, FinValidite INTEGER
);

-- Historique des dépôts
CREATE TABLE DOSSIER (ID INTEGER PRIMARY KEY, Code TEXT, Noms TEXT);
CREATE TABLE HISTORIQUE (
  ID INTEGER PRIMARY KEY, IDDossier INTEGER, IDTypeDocument INTEGER, DateHisto DATE,
  Annee INTEGER, Periode TEXT, FichierHisto TEXT,
  CompteBilan BOOLEAN, ComptePP BOOLEAN, PlanComptable BOOLEAN
);
CREATE TABLE MESSAGE (
  ID INTEGER PRIMARY KEY, IDHistorique INTEGER, IDTypeMessage INTEGER, DateMessage DATE, TexteMessage TEXT
);
