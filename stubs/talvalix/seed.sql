-- Stand-in for the Talvalix ERP database, used for local runs and tests: sample data a try can start from.
-- Load after schema.sql (principal `dba`). Dates are relative to the load time (start.sh reloads on every start).
--
-- What is seeded (codes/ids the portal stand-in can match):
--   Units EinhDef (Einh = short name, AvalID = same text): 't' Tonne, 'm3' Kubikmeter, 'Stk' Stück.
--   Order types M00.InitDb (MandantKz 'dba', InitKz 'ConVgAArtBez'): all nine codes of TalvalixOrderType.cs:
--     S Entsorgung, H Entsorgung Sonderfahrt, W Selbstanlieferung, L Entsorgung Umsetzung, U Abholung,
--     T Abholung Sonderfahrt, I Abholung Umsetzung, O Sonstiges, X Behältertausch.
--   Materials Sorte: '1001' Boden und Steine (waste, AVV 170504, t), '1002' Baumischabfälle (waste, AVV 170904, t),
--     '2001' Mutterboden (bulk good ERD, m3), '2002' Rindenmulch (bulk good BM, m3),
--     '9001' Sonderabfall ohne AVV (REJECTED by ProductBuilder: AbfallJN='J' but no EakNr, so no product type).
--   Container types ConTyp: 'AM07' Absetzmulde 7 m³, 'AK10' Abrollcontainer 10 m³, 'BB01' Big Bag 1 m³.
--   Customers Kunde: '10001' Gartenbau Grünwald GmbH (PortalJN='J'), '10002' Bau & Boden Schmidt KG (PortalJN='J'),
--     '10003' Hausverwaltung Weber (PortalJN='N', not sent).
--   Delivery addresses LOrt (LOrtId -> Adresse.AdrId): 1 -> 4 Baustelle Alexanderplatz (10001), 2 -> 5 Lager Spandau (10001),
--     3 -> 6 Baustelle Marienplatz (10002), 4 -> 7 Baustelle Feldweg (10002, REJECTED by DeliveryAddressValidator:
--     no street and no coordinates).
--   Orders ConVg (LfsNr, CVgId): '500001' (1) S at LOrt 1, AM07, 1001, accepted 'G'; '500002' (2) U at LOrt 2, AK10, 1002,
--     executed 'F'; '500003' (3) X at LOrt 3, AM07, 2001 (m3), request 'A'; '500004' (4) S at LOrt 4, BB01, 2002,
--     REJECTED by OrderValidator (its delivery address 4 never gets a portal id). Container numbers in ConVgCon.
--   Containers at addresses ConOrt: 1 AM07 'M-0815' at LOrt 1; 2 AM07 'M-0701' at LOrt 3; 3 AK10 at LOrt 2 with
--     Anzahl 0 (picked up, not sent).
--   Weighing receipts Wgs: '900001' for order 500002 (3.42 t of 1002, plant A1, sent once the order, customer, product
--     and unit are linked); '900002' Status 'O' (open, not sent).
--   ExtId (portal links): only customer '10001', linked to portal customer 1 by an earlier run; the jobs fill the rest.

INSERT INTO dba.EinhDef (Einh, Bez, AvalID) VALUES
  ('t',   'Tonne',      't'),
  ('m3',  'Kubikmeter', 'm3'),
  ('Stk', 'Stück',      'Stk');

INSERT INTO M00.InitDb (MandantKz, InitKz, InitVal) VALUES
  ('dba', 'ConVgAArtBez',
   'S,Entsorgung;H,Entsorgung Sonderfahrt;W,Selbstanlieferung;L,Entsorgung Umsetzung;U,Abholung;T,Abholung Sonderfahrt;I,Abholung Umsetzung;O,Sonstiges;X,Behältertausch;');

INSERT INTO dba.Sorte (SrtNr, SrtGrpKz, AbfallJN, AvalID, Bez, FormTxt, Einh, EakNr, ArtNr, IOKz) VALUES
  ('1001', 'ERD', 'J', NULL, 'Boden und Steine',       'Boden und Steine ohne gefährliche Stoffe', 't',  '170504', 'A-1001', 'E'),
  ('1002', 'HW',  'J', NULL, 'Baumischabfälle',        'Gemischte Bau- und Abbruchabfälle',         't',  '170904', 'A-1002', 'E'),
  ('2001', 'ERD', 'N', NULL, 'Mutterboden',            'Gesiebter Mutterboden 0-20 mm',             'm3', NULL,     'V-2001', 'V'),
  ('2002', 'BM',  'N', NULL, 'Rindenmulch',            'Rindenmulch 10-40 mm',                      'm3', NULL,     'V-2002', 'V'),
  ('9001', 'SON', 'J', NULL, 'Sonderabfall ohne AVV',  'Abfall ohne AVV-Nummer',                    't',  NULL,     'A-9001', 'E');

INSERT INTO dba.ConTyp (ConTyp, Bez, InfoText, AvalID, Volumen, LadeGew, DeckelJN, KlappeJN, TuerJN) VALUES
  ('AM07', 'Absetzmulde 7 m³',      'Absetzmulde',     NULL, 7.000,  10.000, 'N', 'J', 'N'),
  ('AK10', 'Abrollcontainer 10 m³', 'Abrollcontainer', NULL, 10.000, 12.000, 'J', 'N', 'J'),
  ('BB01', 'Big Bag 1 m³',          NULL,              NULL, 1.000,  0.000,  'N', 'N', 'N');

INSERT INTO dba.Adresse (AdrId, Bez, Name1, Name2, Name3, LndKz, Plz, Ort, Ortsteil, Strasse, HausNr, LonDec, LatDec, IsLOrt) VALUES
  (1, 'Gartenbau Grünwald GmbH',  'Gartenbau Grünwald GmbH', NULL, NULL, 'D',  '10115', 'Berlin',   'Mitte',    'Invalidenstraße',   '12', 13.38000000, 52.53000000, 'N'),
  (2, 'Bau & Boden Schmidt KG',   'Bau & Boden',  'Schmidt KG', NULL,    'DE', '80331', 'München',  'Altstadt', 'Sendlinger Straße', '20', 11.56700000, 48.13500000, 'N'),
  (3, 'Hausverwaltung Weber',     'Hausverwaltung Weber',    NULL, NULL, 'D',  '04109', 'Leipzig',  'Zentrum',  'Markt',             '1',  NULL,        NULL,        'N'),
  (4, 'Baustelle Alexanderplatz', 'Gartenbau Grünwald GmbH', NULL, NULL, 'D',  '10178', 'Berlin',   'Mitte',    'Alexanderplatz',    '3',  13.41320000, 52.52190000, 'J'),
  (5, 'Lager Spandau',            'Gartenbau Grünwald GmbH', NULL, NULL, 'D',  '13599', 'Berlin',   'Spandau',  'Am Juliusturm',     '10', NULL,        NULL,        'J'),
  (6, 'Baustelle Marienplatz',    'Bau & Boden',  'Schmidt KG', NULL,    'D',  '80331', 'München',  'Altstadt', 'Marienplatz',       '8',  11.57550000, 48.13740000, 'J'),
  (7, 'Baustelle Feldweg',        'Bau & Boden',  'Schmidt KG', NULL,    'D',  '85748', 'Garching', NULL,       NULL,                NULL, NULL,        NULL,        'J');

INSERT INTO dba.AdrTelefon (AdrTelId, AdrId, BAnrede, Ansprech, Telefon, Email) VALUES
  (1, 1, 'Herr', 'Max Grünwald',      '030 1234567',  'info@gruenwald.example'),
  (2, 1, 'Frau', 'Erika Grünwald',    '030 1234568',  NULL),
  (3, 2, 'Herr', 'Stefan Schmidt',    '089 7654321',  'schmidt@bauundboden.example'),
  (4, 4, 'Herr', 'Polier Becker',     '0170 1111111', NULL),
  (5, 6, 'Frau', 'Bauleiterin Huber', '0171 2222222', 'huber@bauundboden.example');

INSERT INTO dba.Kunde (KndNr, ExKndNr, PortalJN, AuStopJN, KuAdrId, LastAnPortal, UpdDatum) VALUES
  ('10001', 'K-10001', 'J', 'N', 1, NULL, NOW()),
  ('10002', 'K-10002', 'J', 'N', 2, NULL, NOW()),
  ('10003', 'K-10003', 'N', 'N', 3, NULL, NOW());

INSERT INTO dba.LOrt (LOrtId, LoAdrId, KndNr, LoLfdNr, LoFertigJN, FremdKz, MaxBreite, MaxHoehe, InfoText, StellplatzJN, LastAnPortal, UpdDatum) VALUES
  (1, 4, '10001', 1, 'N', 'KST-4711',       300.00, 400.00, 'Zufahrt über Karl-Liebknecht-Straße', 'J', NULL, NOW()),
  (2, 5, '10001', 2, 'N', NULL,             0.00,   0.00,   NULL,                                  'N', NULL, NOW()),
  (3, 6, '10002', 1, 'N', 'BV Marienplatz', 250.00, 350.00, 'Anlieferung nur 7-10 Uhr',            'J', NULL, NOW()),
  (4, 7, '10002', 2, 'N', NULL,             NULL,   NULL,   NULL,                                  'N', NULL, NOW());

INSERT INTO dba.ConVg (CVgId, LfsNr, AddDatum, KndNr, InfoText, FremdKz, LOrtId, APvorOrt, APTelefon, AArtKz, ConTyp, SrtNr, SrtEinh,
                       SrtMe, PlanMe, LiefDatumSoll, SollLiefZeitV, SollLiefZeitB, LiefDatum, LiefZeitV, LiefZeitB, CVgStatus, BestDurch,
                       BestDatum, LastAnPortal, UpdDatum) VALUES
  (1, '500001', NOW() - INTERVAL 3 DAY, '10001', 'Bitte vor 9 Uhr stellen', 'KST-4711', 1, 'Polier Becker', '0170 1111111', 'S', 'AM07', '1001', 't',
   NULL, 5.000, CURDATE() + INTERVAL 2 DAY, '07:00:00', '12:00:00', CURDATE() + INTERVAL 2 DAY, '08:00:00', '10:00:00', 'G', 'Max Grünwald',
   CURDATE() - INTERVAL 3 DAY, NULL, NOW()),
  (2, '500002', NOW() - INTERVAL 10 DAY, '10001', NULL, NULL, 2, NULL, NULL, 'U', 'AK10', '1002', 't',
   3.420, 4.000, CURDATE() - INTERVAL 1 DAY, NULL, NULL, CURDATE() - INTERVAL 1 DAY, '09:00:00', '11:00:00', 'F', 'Erika Grünwald',
   CURDATE() - INTERVAL 10 DAY, NULL, NOW()),
  (3, '500003', NOW() - INTERVAL 1 DAY, '10002', 'Mulde tauschen', 'BV Marienplatz', 3, NULL, NULL, 'X', 'AM07', '2001', 'm3',
   NULL, 6.000, CURDATE() + INTERVAL 5 DAY, '10:00:00', '14:00:00', NULL, NULL, NULL, 'A', 'Stefan Schmidt',
   CURDATE() - INTERVAL 1 DAY, NULL, NOW()),
  (4, '500004', NOW() - INTERVAL 1 DAY, '10002', NULL, NULL, 4, NULL, NULL, 'S', 'BB01', '2002', 'm3',
   NULL, 1.000, CURDATE() + INTERVAL 7 DAY, NULL, NULL, NULL, NULL, NULL, 'A', 'Stefan Schmidt',
   CURDATE() - INTERVAL 1 DAY, NULL, NOW());

INSERT INTO dba.ConVgCon (CVgId, PosNr, ConNrS, ConNrH) VALUES
  (1, 1, 'M-0815', NULL),
  (2, 1, NULL,     'AK-4711'),
  (3, 1, 'M-0816', 'M-0701');

INSERT INTO dba.ConOrt (ConOrtId, LOrtId, ConTyp, ConNr, LfsNrS, Anzahl) VALUES
  (1, 1, 'AM07', 'M-0815',  '500001', 1),
  (2, 3, 'AM07', 'M-0701',  '500003', 1),
  (3, 2, 'AK10', 'AK-4711', '500002', 0);

INSERT INTO dba.Anlage (AnlgNr, Bez) VALUES
  ('A1', 'Recyclinghof Nord'),
  ('A2', 'Bodenbörse Süd');

INSERT INTO dba.AnlgSorte (AnlgNr, SrtNr, Verfahren) VALUES
  ('A1', '1002', 'R5'),
  ('A2', '1001', 'R10');

INSERT INTO dba.Wgs (WgsId, WgsNr, LfsNr, KndNr, LOrtId, SrtNr, SrtEinh, AnlgNr, Wnetto, Datum, Zeit, WgArt, Status, LastAnPortal, UpdDatum) VALUES
  (1, '900001', '500002', '10001', 2, '1002', 't', 'A1', 3.420, CURDATE() - INTERVAL 1 DAY, '10:15:00', 'E', 'F', NULL, NOW()),
  (2, '900002', '500002', '10001', 2, '1002', 't', 'A1', 0.780, CURDATE(),                  '08:05:00', 'E', 'O', NULL, NOW());

INSERT INTO dba.ExtId (TableName, IntId, ExtId, ExtBez) VALUES ('Kunde', '10001', '1', 'ESALES.Customer');
