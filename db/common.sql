-- Base commune : les dossiers, l'agent, et le lien entre rubriques et comptes du PCN

-- Dossiers (TypePlan 4 : mono-entreprise); CheminDonnees en HFSQL classique, NomDeLaBase en client/serveur
CREATE TABLE SOCIETE (Code TEXT, TypePlan INTEGER, CheminDonnees TEXT, NomDeLaBase TEXT);

-- Agent qui dépose le fichier
CREATE TABLE PARAMS_INTRASTAT (Matricule TEXT, RegistreCom TEXT, NumeroTVA TEXT, PrefixeCDF TEXT);

-- Comptes du PCN de chaque rubrique, par configuration (IDConfigPCN) et type de document (1 à 3)
CREATE TABLE RUBRIQUE_BILAN_PCN_DETAIL (
  IDConfigPCN INTEGER, IDTypeDocument INTEGER, CodeBIL_PCN TEXT, IdftRUB_PCN INTEGER
);
CREATE TABLE RUBRIQUES_PCN (Idft INTEGER, Code TEXT);
