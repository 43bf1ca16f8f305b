-- Base d'un dossier : la société, ses exercices et ses soldes

-- CodeLangue : 1 FR, 2 DE, 3 EN
CREATE TABLE SOCIETE (
  Matricule TEXT, NumeroTVA TEXT, Nom1 TEXT, Nom2 TEXT, CodeDevise TEXT,
  RegistreCom TEXT, Rue TEXT, CodePays TEXT, CodePostal TEXT, Localite TEXT,
  NbEmploye INTEGER, CodeLangue INTEGER
);

-- Dates en nombres aaaammjj (20230101)
CREATE TABLE EXERCICE_ENTETE (Annee INTEGER, Date_Debut DATE, Date_Fin DATE);

-- Comptes du dossier, avec leur code PCN et leur classe
CREATE TABLE PLAN_COMPTABLE (Idft INTEGER, CodePCN TEXT, NumClasse INTEGER);

-- Soldes par compte (CodePC ou IdftPC = PLAN_COMPTABLE.Idft) et période (0, 255 et 256 sont lues)
CREATE TABLE SOLDE (
  Annee INTEGER, CodePeriode INTEGER, CodePC INTEGER, IdftPC INTEGER, MontantD REAL, MontantC REAL
);

-- Soldes de consolidation, ajoutés aux soldes quand le document est consolidé
CREATE TABLE SLDCPT_CSD (
  Annee INTEGER, CodePeriode INTEGER, IdftPC INTEGER, MontantD REAL, MontantC REAL
);
