-- Stand-in for the Talvalix ERP database, used for local runs and tests: the tables and columns that
-- 001_GarteniaVelroNexCore/src/Talvalix/** reads and writes, in MariaDB syntax. Types are inferred from the
-- code (not taken from the real product): keys read with GetInt32 are INT, amounts/coordinates read with
-- GetDecimal are DECIMAL, times cast to TimeSpan are TIME, *JN flags are 'J'/'N'.
-- Identity columns must be signed INT: DatabaseAdapter.Insert casts the returned id with (int).
-- Principal (DbPrincipalName) = database `dba`; `M00` holds InitDb (hard-coded schema in OrderTypeRepository).
-- Relations (no FOREIGN KEYs, to keep it plain): Kunde.KuAdrId -> Adresse.AdrId; LOrt.LoAdrId -> Adresse.AdrId
-- (the key join the proxy adds); LOrt.KndNr -> Kunde; AdrTelefon.AdrId -> Adresse; ConVg.KndNr/LOrtId/ConTyp/
-- SrtNr/SrtEinh -> Kunde/LOrt/ConTyp/Sorte/EinhDef; ConVgCon.CVgId -> ConVg; Sorte.Einh -> EinhDef;
-- ConOrt.LOrtId/ConTyp -> LOrt/ConTyp; Wgs -> ConVg(LfsNr)/Kunde/LOrt/Sorte/EinhDef/Anlage; ExtId.IntId -> each table's key as text.
-- Loading this drops and recreates both databases.

DROP DATABASE IF EXISTS dba;
DROP DATABASE IF EXISTS M00;
CREATE DATABASE dba CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE DATABASE M00 CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

-- Link table: one row per (ERP row, portal object). TableName: 'Kunde','LOrt','ConVg','ConVgExt','EinhDef','Sorte',
-- 'ConTyp','ConOrt','Wgs','InitDb.ConVgAArtBez'. ExtBez: 'ESALES.Customer','ESALES.Address','ESALES.Order',...
CREATE TABLE dba.ExtId (
  Id        INT NOT NULL AUTO_INCREMENT PRIMARY KEY,   -- returned by every link insert
  TableName VARCHAR(40) NOT NULL,
  IntId     VARCHAR(40) NOT NULL,                      -- ERP key as text
  ExtId     VARCHAR(40),                               -- portal id as text
  ExtBez    VARCHAR(40) NOT NULL,
  KEY ExtId_lookup (TableName, ExtBez, IntId));

CREATE TABLE dba.EinhDef (
  Einh   VARCHAR(10) NOT NULL PRIMARY KEY,
  Bez    VARCHAR(60),
  AvalID VARCHAR(60));

CREATE TABLE dba.Adresse (
  AdrId    INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Bez      VARCHAR(100),
  Name1    VARCHAR(100),
  Name2    VARCHAR(100),
  Name3    VARCHAR(100),
  LndKz    VARCHAR(3),
  Plz      VARCHAR(10),
  Ort      VARCHAR(60),
  Ortsteil VARCHAR(60),
  Strasse  VARCHAR(100),
  HausNr   VARCHAR(10),
  LonDec   DECIMAL(12,8),
  LatDec   DECIMAL(12,8),
  IsLOrt   CHAR(1));

CREATE TABLE dba.AdrTelefon (
  AdrTelId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  AdrId    INT NOT NULL,
  BAnrede  VARCHAR(20),
  Ansprech VARCHAR(100),
  Telefon  VARCHAR(40),
  Email    VARCHAR(100));

CREATE TABLE dba.Kunde (
  KndNr        VARCHAR(10) NOT NULL PRIMARY KEY,
  ExKndNr      VARCHAR(20),
  PortalJN     CHAR(1),
  AuStopJN     CHAR(1),
  KuAdrId      INT,
  LastAnPortal DATETIME,
  UpdDatum     DATETIME);

CREATE TABLE dba.LOrt (
  LOrtId       INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  LoAdrId      INT NOT NULL,
  KndNr        VARCHAR(10) NOT NULL,
  LoLfdNr      INT,
  LoFertigJN   CHAR(1),
  FremdKz      VARCHAR(40),
  MaxBreite    DECIMAL(10,2),
  MaxHoehe     DECIMAL(10,2),
  InfoText     VARCHAR(2000),
  StellplatzJN CHAR(1),
  LastAnPortal DATETIME,
  UpdDatum     DATETIME);

CREATE TABLE dba.ConTyp (
  ConTyp   VARCHAR(10) NOT NULL PRIMARY KEY,
  Bez      VARCHAR(60),
  InfoText VARCHAR(2000),
  AvalID   VARCHAR(60),
  Volumen  DECIMAL(10,3),
  LadeGew  DECIMAL(10,3),
  DeckelJN CHAR(1),
  KlappeJN CHAR(1),
  TuerJN   CHAR(1));

CREATE TABLE dba.Sorte (
  SrtNr    VARCHAR(10) NOT NULL PRIMARY KEY,
  SrtGrpKz VARCHAR(5),
  AbfallJN CHAR(1),
  AvalID   VARCHAR(60),
  Bez      VARCHAR(60),
  FormTxt  VARCHAR(2000),
  Einh     VARCHAR(10),
  EakNr    VARCHAR(6),
  ArtNr    VARCHAR(20),
  IOKz     VARCHAR(2));

CREATE TABLE dba.ConVg (
  CVgId         INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  LfsNr         VARCHAR(10) NOT NULL UNIQUE,
  AddDatum      DATETIME,
  KndNr         VARCHAR(10) NOT NULL,
  InfoText      VARCHAR(2000),
  FremdKz       VARCHAR(40),
  LOrtId        INT NOT NULL,
  APvorOrt      VARCHAR(100),
  APTelefon     VARCHAR(40),
  AArtKz        VARCHAR(2),
  ConTyp        VARCHAR(10),
  SrtNr         VARCHAR(10),
  SrtEinh       VARCHAR(10),
  SrtMe         DECIMAL(12,3),
  PlanMe        DECIMAL(12,3),
  LiefDatumSoll DATE,
  SollLiefZeitV TIME,
  SollLiefZeitB TIME,
  LiefDatum     DATE,
  LiefZeitV     TIME,
  LiefZeitB     TIME,
  CVgStatus     VARCHAR(2),
  BestDurch     VARCHAR(100),
  BestDatum     DATE,
  LastAnPortal  DATETIME,
  UpdDatum      DATETIME);

CREATE TABLE dba.ConVgCon (
  CVgId  INT NOT NULL,
  PosNr  INT NOT NULL,
  ConNrS VARCHAR(60),   -- container put down
  ConNrH VARCHAR(60),   -- container picked up
  PRIMARY KEY (CVgId, PosNr));

-- Order requests written by OrderRequestRepository (ExtTyp 'MEN'); date/time values arrive as CHAR text.
CREATE TABLE dba.ConVgExt (
  CVgMsgId   INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  LfsNr      VARCHAR(10),
  ExtLfsNr   VARCHAR(40),
  ExtTyp     VARCHAR(3),
  LiefDatum  DATE,
  LiefZeitV  TIME,
  LiefZeitB  TIME,
  BestDatum  DATE,
  BestDurch  VARCHAR(100),
  AArtKz     VARCHAR(2),
  ConTyp     VARCHAR(10),
  ConNr      VARCHAR(60),
  ConAnz     INT,
  KndNr      VARCHAR(10),
  LoLfdNr    INT,
  InfoText   VARCHAR(2000),
  SrtNr      VARCHAR(10),
  SrtMe      DECIMAL(12,3),
  SrtEinh    VARCHAR(10),
  FremdKz    VARCHAR(40),
  LoAnsprech VARCHAR(100),
  LoTelefon  VARCHAR(40));

-- Containers standing at delivery addresses.
CREATE TABLE dba.ConOrt (
  ConOrtId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  LOrtId   INT,
  ConTyp   VARCHAR(10),
  ConNr    VARCHAR(60),
  LfsNrS   VARCHAR(10),
  Anzahl   INT);

CREATE TABLE dba.Anlage (
  AnlgNr VARCHAR(10) NOT NULL PRIMARY KEY,
  Bez    VARCHAR(60));

CREATE TABLE dba.AnlgSorte (
  AnlgNr    VARCHAR(10) NOT NULL,
  SrtNr     VARCHAR(10) NOT NULL,
  Verfahren VARCHAR(10),
  PRIMARY KEY (AnlgNr, SrtNr));

-- Weighing receipts.
CREATE TABLE dba.Wgs (
  WgsId        INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  WgsNr        VARCHAR(10) NOT NULL UNIQUE,
  LfsNr        VARCHAR(10),
  KndNr        VARCHAR(10),
  LOrtId       INT,
  SrtNr        VARCHAR(10),
  SrtEinh      VARCHAR(10),
  AnlgNr       VARCHAR(10),
  Wnetto       DECIMAL(12,3),
  Datum        DATE,
  Zeit         TIME,
  WgArt        CHAR(1),
  Status       CHAR(1),
  LastAnPortal DATETIME,
  UpdDatum     DATETIME);

-- System configuration; order types: MandantKz = principal, InitKz 'ConVgAArtBez', InitVal 'Code,Name;Code,Name;'.
CREATE TABLE M00.InitDb (
  MandantKz VARCHAR(10) NOT NULL,
  InitKz    VARCHAR(40) NOT NULL,
  InitVal   VARCHAR(2000),
  PRIMARY KEY (MandantKz, InitKz));
