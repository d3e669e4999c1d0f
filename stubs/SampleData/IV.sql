-- IV.sql - sample institutions database (IV.MDF), written for this project.
-- Batches are separated by lines that contain only GO.
-- Read by InstitutionsDataManager: the select_<T> statements of DB_Institutionsdaten_V_1060.xml
-- (u_iv_AA, u_iv_BG, u_iv_BANK, u_iv_FA, u_iv_GM, u_iv_KRK + u_iv_KRG + u_iv_KRGADR, u_iv_VW) and
-- CopyKRGTablesFromIVDbToLocalDB (u_iv_KRG, u_iv_KRK, u_iv_KRGADR -> LuG_tbl_Mapping_KRB).
-- Health insurers: u_iv_KRK is the insurer (nr = Betriebsnummer der Kasse), u_iv_KRG its offices
-- (nr = Betriebsnummer der Geschäftsstelle, inst_id_hauptkrk -> u_iv_KRK.inst_id, the head office
-- included), u_iv_KRGADR the address of an office (inst_id -> u_iv_KRG.inst_id).
-- Numbers and names are sample data; they include every institution the sample backups refer to
-- (stubs/RzStore/1234567/1000x/Sicherung) and a few more that are not referred to.
CREATE SCHEMA TORDEREL
GO
CREATE TABLE TORDEREL.u_iv_KRK (
    nr int NOT NULL,
    inst_id int NOT NULL,
    BEZ_1 nvarchar(60),
    KK_ART nvarchar(4)
)
CREATE TABLE TORDEREL.u_iv_KRG (
    nr int NOT NULL,
    BEZ_1 nvarchar(60),
    inst_id int NOT NULL,
    inst_id_hauptkrk int NOT NULL
)
CREATE TABLE TORDEREL.u_iv_KRGADR (
    ort nvarchar(50),
    strasse nvarchar(50),
    plz nvarchar(10),
    inst_id int NOT NULL
)
CREATE TABLE TORDEREL.u_iv_BANK (
    NR nvarchar(8) NOT NULL,
    BIC nvarchar(11),
    BEZ_1 nvarchar(60),
    PLZ nvarchar(10),
    ORT nvarchar(50)
)
CREATE TABLE TORDEREL.u_iv_FA (
    NR int NOT NULL,
    BEZ_1 nvarchar(60),
    STRASSE nvarchar(50),
    PLZ nvarchar(10),
    ORT nvarchar(50)
)
CREATE TABLE TORDEREL.u_iv_AA (
    NR int NOT NULL,
    BEZ_1 nvarchar(60),
    STRASSE nvarchar(50),
    PLZ nvarchar(10),
    ORT nvarchar(50)
)
CREATE TABLE TORDEREL.u_iv_BG (
    NR int NOT NULL,
    BEZ_1 nvarchar(60),
    STRASSE nvarchar(50),
    PLZ nvarchar(10),
    ORT nvarchar(50)
)
CREATE TABLE TORDEREL.u_iv_GM (
    NR nvarchar(8) NOT NULL,
    BEZ_1 nvarchar(60),
    BUNDESLAND nvarchar(2)
)
CREATE TABLE TORDEREL.u_iv_VW (
    NR int NOT NULL,
    BEZ_1 nvarchar(60),
    STRASSE nvarchar(50),
    PLZ nvarchar(10),
    ORT nvarchar(50)
)
GO
INSERT INTO TORDEREL.u_iv_KRK (nr, inst_id, BEZ_1, KK_ART) VALUES
    (87800010, 1, N'AOK Bayern - Die Gesundheitskasse', N'AOK'),
    (15000011, 2, N'Techniker Krankenkasse', N'EK'),
    (42900013, 3, N'BARMER', N'EK'),
    (98000006, 4, N'Minijob-Zentrale (Knappschaft-Bahn-See)', N'KBS'),
    (48600001, 5, N'DAK-Gesundheit', N'EK')
INSERT INTO TORDEREL.u_iv_KRG (nr, BEZ_1, inst_id, inst_id_hauptkrk) VALUES
    (87800010, N'AOK Bayern Zentrale', 101, 1),
    (87800028, N'AOK Bayern Direktion Regensburg', 102, 1),
    (87800036, N'AOK Bayern Direktion Passau', 103, 1),
    (15000011, N'Techniker Krankenkasse', 201, 2),
    (42900013, N'BARMER', 301, 3),
    (42900021, N'BARMER Regensburg', 302, 3),
    (98000006, N'Minijob-Zentrale', 401, 4),
    (48600001, N'DAK-Gesundheit', 501, 5)
INSERT INTO TORDEREL.u_iv_KRGADR (ort, strasse, plz, inst_id) VALUES
    (N'München', N'Carl-Wery-Straße 28', N'81739', 101),
    (N'Regensburg', N'Bahnhofstraße 20', N'93047', 102),
    (N'Passau', N'Neuburger Straße 97', N'94036', 103),
    (N'Hamburg', N'Bramfelder Straße 140', N'22305', 201),
    (N'Berlin', N'Axel-Springer-Straße 44', N'10969', 301),
    (N'Regensburg', N'Maximilianstraße 9', N'93047', 302),
    (N'Essen', N'Hollestraße 7a', N'45127', 401),
    (N'Hamburg', N'Nagelsweg 27-31', N'20097', 501)
INSERT INTO TORDEREL.u_iv_BANK (NR, BIC, BEZ_1, PLZ, ORT) VALUES
    (N'75050000', N'BYLADEM1RBG', N'Sparkasse Regensburg', N'93047', N'Regensburg'),
    (N'75090000', N'GENODEF1R01', N'Volksbank Regensburg', N'93047', N'Regensburg'),
    (N'74050000', N'BYLADEM1PAS', N'Sparkasse Passau', N'94032', N'Passau'),
    (N'70050000', N'BYLADEMMXXX', N'Bayerische Landesbank', N'80333', N'München'),
    (N'20050550', N'HASPDEHHXXX', N'Hamburger Sparkasse', N'20095', N'Hamburg'),
    (N'33050000', N'WUPSDE33XXX', N'Stadtsparkasse Wuppertal', N'42103', N'Wuppertal'),
    (N'36070050', N'DEUTDEDEXXX', N'Deutsche Bank Essen', N'45127', N'Essen'),
    (N'12030000', N'BYLADEM1001', N'Deutsche Kreditbank Berlin', N'10117', N'Berlin'),
    (N'76050101', N'SSKNDE77XXX', N'Sparkasse Nürnberg', N'90402', N'Nürnberg')
INSERT INTO TORDEREL.u_iv_FA (NR, BEZ_1, STRASSE, PLZ, ORT) VALUES
    (9244, N'Finanzamt Regensburg', N'Landshuter Straße 4', N'93047', N'Regensburg'),
    (9153, N'Finanzamt Passau', N'Innstraße 36', N'94032', N'Passau'),
    (9181, N'Finanzamt München', N'Deroystraße 18', N'80335', N'München')
INSERT INTO TORDEREL.u_iv_AA (NR, BEZ_1, STRASSE, PLZ, ORT) VALUES
    (843, N'Agentur für Arbeit Regensburg', N'Galgenbergstraße 24', N'93053', N'Regensburg'),
    (831, N'Agentur für Arbeit Passau', N'Innstraße 30', N'94032', N'Passau')
INSERT INTO TORDEREL.u_iv_BG (NR, BEZ_1, STRASSE, PLZ, ORT) VALUES
    (63800001, N'Berufsgenossenschaft Nahrungsmittel und Gastgewerbe', N'Dynamostraße 7-11', N'68165', N'Mannheim'),
    (37900001, N'Berufsgenossenschaft Holz und Metall', N'Isaac-Fulda-Allee 18', N'55124', N'Mainz'),
    (70200001, N'Verwaltungs-Berufsgenossenschaft', N'Massaquoipassage 1', N'22305', N'Hamburg')
INSERT INTO TORDEREL.u_iv_GM (NR, BEZ_1, BUNDESLAND) VALUES
    (N'09362000', N'Regensburg', N'BY'),
    (N'09375162', N'Lappersdorf', N'BY'),
    (N'09375180', N'Pentling', N'BY'),
    (N'09262000', N'Passau', N'BY'),
    (N'09275118', N'Salzweg', N'BY'),
    (N'09162000', N'München', N'BY')
INSERT INTO TORDEREL.u_iv_VW (NR, BEZ_1, STRASSE, PLZ, ORT) VALUES
    (900101, N'Bayerische Ärzteversorgung', N'Denninger Straße 37', N'81925', N'München'),
    (900102, N'Bayerische Architektenversorgung', N'Denninger Straße 37', N'81925', N'München')
GO
