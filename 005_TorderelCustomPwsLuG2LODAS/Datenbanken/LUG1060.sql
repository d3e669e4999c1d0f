-- LUG1060.sql - the empty LuG database of LuG version 1060, written for this project.
-- Readable source of Datenbanken\LUG1060.zip (LUG.MDF): schema TORDEREL, the tables that a LuG
-- backup (shuttle file) fills, the institution tables that the institution copy fills
-- (DB_Institutionsdaten_V_1060.xml) and the table-valued functions TORDEREL.L2L_* that
-- LuGTVFDataManager and LuGDbProvider call.
--
-- Batches are separated by lines that contain only GO (as in SQL Server tools); every
-- CREATE FUNCTION stands in a batch of its own.
--
-- Conventions
--  * Every backup table starts with Beraternr, MDT_Nr (advisor and client of LuG); the backup
--    loads a table by column position (TRUNCATE + bulk copy), so the order of the columns here
--    is the order of the columns of the table's CSV stream.
--  * TORDEREL.k714 holds the client's master data (address, tax, social insurance) and feeds
--    L2L_MDT_ADR_DATEN, L2L_MDT_STEUER, L2L_MDT_SV and L2L_MDT_LST_ANMELDUNG_ZEITRAUM. Every other
--    staging area TORDEREL.TBL_TMP_<area> of the work database has its own LuG table
--    TORDEREL.<area> (exception: TBL_TMP_MDT_Bank_Zahlungsarten <- MDT_ZAHLUNGSARTEN).
--  * Each L2L_<area> returns temp_berater, temp_mandant, then the table's data columns in table
--    order, then looked-up institution names (from the ZI* tables), exactly in the column order
--    of the staging table TORDEREL.TBL_TMP_<area> (the caller runs
--    insert TBL_TMP_<area> select * from [<LUG.MDF>].TORDEREL.L2L_<area>(...)).
--  * Parameters and their order are those LuGTVFDataManager passes:
--      (@Berater, @Mandant) | (@ToDate, @Berater, @Mandant) | (@FromDate, @ToDate, @Berater, @Mandant)
--    Date filters: wage-account tables (LK_Monat) return the months from @FromDate to @ToDate;
--    employees (PSD_MITARBEITER) those who joined by @ToDate and had not left before @FromDate;
--    monthly client values (Abr_Monat/Abr_Datum) those up to @ToDate; master data is not filtered.
CREATE SCHEMA TORDEREL
GO
-- ============================================================ client master data
CREATE TABLE TORDEREL.k714 (
    Beraternr int,
    MDT_Nr int,
    Mandantenname nvarchar(60),
    Name_Zusatz nvarchar(60),
    Strasse nvarchar(50),
    Hausnummer nvarchar(10),
    PLZ nvarchar(10),
    Ort nvarchar(50),
    Telefon nvarchar(30),
    Email nvarchar(80),
    Ansprechpartner nvarchar(50),
    Steuernummer nvarchar(20),
    FA_Nr int,
    Bundesland nvarchar(2),
    LSt_Anm_zeitraum nvarchar(4),
    Betriebsnummer nvarchar(15),
    AA_Nr int,
    Umlagepflicht_U1 bit
)
GO
-- ============================================================ backup tables, one per staging area
-- feeds TORDEREL.TBL_TMP_MDT_ABTEILUNG
CREATE TABLE TORDEREL.MDT_ABTEILUNG (
    Beraternr int,
    MDT_Nr int,
    Abteilungsnummer int,
    Abteilung_Name nvarchar(50)
)
-- feeds TORDEREL.TBL_TMP_MDT_ANOBEMERKUNG
CREATE TABLE TORDEREL.MDT_ANOBEMERKUNG (
    Beraternr int,
    MDT_Nr int,
    ANO_Freigeschaltet bit,
    ANO_Bemerkung nvarchar(200)
)
-- feeds TORDEREL.TBL_TMP_MDT_ARBEITSZEIT_SONST
CREATE TABLE TORDEREL.MDT_ARBEITSZEIT_SONST (
    Beraternr int,
    MDT_Nr int,
    Wochenstunden_Vollzeit decimal(18,2),
    Arbeitstage_Woche int,
    Urlaubstage_Jahr decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_MDT_AZK
CREATE TABLE TORDEREL.MDT_AZK (
    Beraternr int,
    MDT_Nr int,
    AZK_Aktiv bit,
    AZK_Bezeichnung nvarchar(50),
    AZK_Grenze_Plus decimal(18,2),
    AZK_Grenze_Minus decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_MDT_BANKVERBINDUNG
CREATE TABLE TORDEREL.MDT_BANKVERBINDUNG (
    Beraternr int,
    MDT_Nr int,
    Bank_lfd_Nr int,
    Kontoinhaber nvarchar(60),
    IBAN nvarchar(34),
    BIC nvarchar(11),
    BLZ nvarchar(8),
    Kontonummer nvarchar(10)
)
-- feeds TORDEREL.TBL_TMP_MDT_BETRIEBSSTAETTE
CREATE TABLE TORDEREL.MDT_BETRIEBSSTAETTE (
    Beraternr int,
    MDT_Nr int,
    BetriebsNr_Lfd int,
    BetriebsNr nvarchar(15),
    BS_Name nvarchar(60),
    BS_Strasse nvarchar(50),
    BS_PLZ nvarchar(10),
    BS_Ort nvarchar(50)
)
-- feeds TORDEREL.TBL_TMP_MDT_BNW
CREATE TABLE TORDEREL.MDT_BNW (
    Beraternr int,
    MDT_Nr int,
    Abr_Monat datetime,
    BeschaeftNr int,
    KrankenkasseNr int,
    KK_Betriebsnummer int,
    KV_allg decimal(18,2),
    KV_erm decimal(18,2),
    KV_freiw decimal(18,2),
    KV_geringf decimal(18,2),
    ZBP decimal(18,2),
    ZBF decimal(18,2),
    RV_voll decimal(18,2),
    RV_halb decimal(18,2),
    RV_geringf decimal(18,2),
    BA_voll decimal(18,2),
    BA_halb decimal(18,2),
    PV decimal(18,2),
    PV_freiw decimal(18,2),
    KV_U1 decimal(18,2),
    KV_U2 decimal(18,2),
    Insolvenzumlage decimal(18,2),
    PauschSt decimal(18,2),
    Grund_Bezeichnung nvarchar(60)
)
-- feeds TORDEREL.TBL_TMP_MDT_BNW_Differenz
CREATE TABLE TORDEREL.MDT_BNW_Differenz (
    Beraternr int,
    MDT_Nr int,
    Abr_Monat datetime,
    BeschaeftNr int,
    KrankenkasseNr int,
    KK_Betriebsnummer int,
    KV_allg decimal(18,2),
    KV_erm decimal(18,2),
    KV_freiw decimal(18,2),
    KV_geringf decimal(18,2),
    ZBP decimal(18,2),
    ZBF decimal(18,2),
    RV_voll decimal(18,2),
    RV_halb decimal(18,2),
    RV_geringf decimal(18,2),
    BA_voll decimal(18,2),
    BA_halb decimal(18,2),
    PV decimal(18,2),
    PV_freiw decimal(18,2),
    KV_U1 decimal(18,2),
    KV_U2 decimal(18,2),
    Insolvenzumlage decimal(18,2),
    PauschSt decimal(18,2),
    Grund_Bezeichnung nvarchar(60)
)
-- feeds TORDEREL.TBL_TMP_MDT_FIBU_KONTEN_BASIS
CREATE TABLE TORDEREL.MDT_FIBU_KONTEN_BASIS (
    Beraternr int,
    MDT_Nr int,
    SKR nvarchar(4),
    Konto_Lohn int,
    Konto_Verb_FA int,
    Konto_Verb_KK int,
    Konto_Verb_Lohn int,
    Konto_Bank int
)
-- feeds TORDEREL.TBL_TMP_MDT_FIBU_SONSTKONTEN
CREATE TABLE TORDEREL.MDT_FIBU_SONSTKONTEN (
    Beraternr int,
    MDT_Nr int,
    Kontoart nvarchar(30),
    Kontonummer int,
    Gegenkonto int
)
-- feeds TORDEREL.TBL_TMP_MDT_FIBUKONTO
CREATE TABLE TORDEREL.MDT_FIBUKONTO (
    Beraternr int,
    MDT_Nr int,
    Kontonummer int,
    Kontobezeichnung nvarchar(60)
)
-- feeds TORDEREL.TBL_TMP_MDT_FIBULOHNART
CREATE TABLE TORDEREL.MDT_FIBULOHNART (
    Beraternr int,
    MDT_Nr int,
    LA_Nr int,
    Konto_Soll int,
    Konto_Haben int
)
-- feeds TORDEREL.TBL_TMP_MDT_FIRMENWAGEN
CREATE TABLE TORDEREL.MDT_FIRMENWAGEN (
    Beraternr int,
    MDT_Nr int,
    Kfz_Nr int,
    Kennzeichen nvarchar(15),
    Fabrikat nvarchar(50),
    Listenpreis decimal(18,2),
    Erstzulassung datetime
)
-- feeds TORDEREL.TBL_TMP_MDT_KOSTENSTELLE
CREATE TABLE TORDEREL.MDT_KOSTENSTELLE (
    Beraternr int,
    MDT_Nr int,
    Kostenstelle_Nr int,
    Kostenstelle_Name nvarchar(50)
)
-- feeds TORDEREL.TBL_TMP_MDT_KOSTENTRAEGER
CREATE TABLE TORDEREL.MDT_KOSTENTRAEGER (
    Beraternr int,
    MDT_Nr int,
    Kostentraeger_Nr int,
    Kostentraeger_Name nvarchar(50)
)
-- feeds TORDEREL.TBL_TMP_MDT_KRANKENKASSE_GESAMT
CREATE TABLE TORDEREL.MDT_KRANKENKASSE_GESAMT (
    Beraternr int,
    MDT_Nr int,
    KrankenkasseNr int,
    KK_Betriebsnummer int,
    KK_Gesch_stellen_Nr int,
    KK_Art nvarchar(4),
    KK_GF nvarchar(1),
    KK_Beitragskontonummer nvarchar(20),
    Zahlungsart nvarchar(1),
    KK_Konto nvarchar(10),
    KK_BLZ nvarchar(8),
    KK_IBAN nvarchar(34),
    KK_BIC nvarchar(11),
    UmlageArt nvarchar(1),
    VW nvarchar(1),
    VB nvarchar(1)
)
-- feeds TORDEREL.TBL_TMP_MDT_KRANKENKASSE_VB
CREATE TABLE TORDEREL.MDT_KRANKENKASSE_VB (
    Beraternr int,
    MDT_Nr int,
    KK_Betriebsnummer int,
    KK_Gesch_stellen_Nr int,
    Zahlstellennummer nvarchar(15)
)
-- feeds TORDEREL.TBL_TMP_MDT_KRANKENKASSE_VW
CREATE TABLE TORDEREL.MDT_KRANKENKASSE_VW (
    Beraternr int,
    MDT_Nr int,
    VW_Nr int,
    Mitgliedsnummer_AG nvarchar(20)
)
-- feeds TORDEREL.TBL_TMP_MDT_LOHNSTEUERBESCHEINIGUNG
CREATE TABLE TORDEREL.MDT_LOHNSTEUERBESCHEINIGUNG (
    Beraternr int,
    MDT_Nr int,
    Abr_Jahr int,
    Anzahl_Bescheinigungen int,
    Uebermittelt_am datetime
)
-- feeds TORDEREL.TBL_TMP_MDT_LST_ANMELDEZEITRAUM
CREATE TABLE TORDEREL.MDT_LST_ANMELDEZEITRAUM (
    Beraternr int,
    MDT_Nr int,
    Abr_Datum datetime,
    LSt_An_zeitr nvarchar(4)
)
-- feeds TORDEREL.TBL_TMP_MDT_LST_ANMELDUNG
CREATE TABLE TORDEREL.MDT_LST_ANMELDUNG (
    Beraternr int,
    MDT_Nr int,
    Abr_Monat datetime,
    Anzahl_AN int,
    LSt_Summe decimal(18,2),
    Soli_Summe decimal(18,2),
    KiSt_ev decimal(18,2),
    KiSt_rk decimal(18,2),
    Pausch_LSt decimal(18,2),
    Pausch_KiSt decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_MDT_LST_MITARBEITER_ANZAHL
CREATE TABLE TORDEREL.MDT_LST_MITARBEITER_ANZAHL (
    Beraternr int,
    MDT_Nr int,
    Abr_Monat datetime,
    Anzahl_Mitarbeiter int
)
-- feeds TORDEREL.TBL_TMP_MDT_UMLAGE
CREATE TABLE TORDEREL.MDT_UMLAGE (
    Beraternr int,
    MDT_Nr int,
    KK_Betriebsnummer int,
    U1_Satz decimal(9,4),
    U1_Erstattung decimal(9,4),
    U2_Satz decimal(9,4),
    Insolvenz_Satz decimal(9,4)
)
-- feeds TORDEREL.TBL_TMP_MDT_UNFALLVERSICHERUNG
CREATE TABLE TORDEREL.MDT_UNFALLVERSICHERUNG (
    Beraternr int,
    MDT_Nr int,
    BG_Nr int,
    Mitgliedsnummer nvarchar(20),
    Gefahrtarifstelle nvarchar(10)
)
-- feeds TORDEREL.TBL_TMP_MDT_Bank_Zahlungsarten
CREATE TABLE TORDEREL.MDT_ZAHLUNGSARTEN (
    Beraternr int,
    MDT_Nr int,
    Zahlungsart_Nr int,
    Zahlungsart nvarchar(30),
    Bank_lfd_Nr int
)
-- feeds TORDEREL.TBL_TMP_MDT_ZAHLUNGSERSTELLUNG
CREATE TABLE TORDEREL.MDT_ZAHLUNGSERSTELLUNG (
    Beraternr int,
    MDT_Nr int,
    Zahlungsverfahren nvarchar(10),
    Ausfuehrung_Tag int,
    Sammelueberweisung bit
)
-- feeds TORDEREL.TBL_TMP_PSD_ALTERSTEILZEIT
CREATE TABLE TORDEREL.PSD_ALTERSTEILZEIT (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    ATZ_Beginn datetime,
    ATZ_Ende datetime,
    ATZ_Modell nvarchar(20),
    Aufstockung_Proz decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_ANOREGISTRIERUNG
CREATE TABLE TORDEREL.PSD_ANOREGISTRIERUNG (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    ANO_Registriert bit,
    Registriert_am datetime
)
-- feeds TORDEREL.TBL_TMP_PSD_ARBEITSZEIT_REGELM
CREATE TABLE TORDEREL.PSD_ARBEITSZEIT_REGELM (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Wochenstunden decimal(18,2),
    Tage_Woche int,
    Gueltig_ab datetime
)
-- feeds TORDEREL.TBL_TMP_PSD_AZK_MONATSWERTE
CREATE TABLE TORDEREL.PSD_AZK_MONATSWERTE (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    LK_Monat datetime,
    Soll_Std decimal(18,2),
    Ist_Std decimal(18,2),
    Saldo decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_AZK_SALDOVORTRAEGE
CREATE TABLE TORDEREL.PSD_AZK_SALDOVORTRAEGE (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Stand datetime,
    Saldovortrag decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_BAV_DV
CREATE TABLE TORDEREL.PSD_BAV_DV (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Vertragsnr nvarchar(30),
    Vertragsart int,
    BAVName nvarchar(50),
    Versorgungstraeger nvarchar(60),
    Beginn datetime,
    Beitrag_AN decimal(18,2),
    Beitrag_AG decimal(18,2),
    Stfrei_3_63 bit,
    Pauschal_40b bit
)
-- feeds TORDEREL.TBL_TMP_PSD_BAV_DZ
CREATE TABLE TORDEREL.PSD_BAV_DZ (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Vertragsnr nvarchar(30),
    Vertragsart int,
    BAVName nvarchar(50),
    Versorgungstraeger nvarchar(60),
    Beginn datetime,
    Beitrag_AN decimal(18,2),
    Beitrag_AG decimal(18,2),
    Stfrei_3_63 bit,
    Pauschal_40b bit
)
-- feeds TORDEREL.TBL_TMP_PSD_BAV_PF
CREATE TABLE TORDEREL.PSD_BAV_PF (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Vertragsnr nvarchar(30),
    Vertragsart int,
    BAVName nvarchar(50),
    Versorgungstraeger nvarchar(60),
    Beginn datetime,
    Beitrag_AN decimal(18,2),
    Beitrag_AG decimal(18,2),
    Stfrei_3_63 bit,
    Pauschal_40b bit
)
-- feeds TORDEREL.TBL_TMP_PSD_BAV_PK
CREATE TABLE TORDEREL.PSD_BAV_PK (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Vertragsnr nvarchar(30),
    Vertragsart int,
    BAVName nvarchar(50),
    Versorgungstraeger nvarchar(60),
    Beginn datetime,
    Beitrag_AN decimal(18,2),
    Beitrag_AG decimal(18,2),
    Stfrei_3_63 bit,
    Pauschal_40b bit
)
-- feeds TORDEREL.TBL_TMP_PSD_BAV_UK
CREATE TABLE TORDEREL.PSD_BAV_UK (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Vertragsnr nvarchar(30),
    Vertragsart int,
    BAVName nvarchar(50),
    Versorgungstraeger nvarchar(60),
    Beginn datetime,
    Beitrag_AN decimal(18,2),
    Beitrag_AG decimal(18,2),
    Stfrei_3_63 bit,
    Pauschal_40b bit
)
-- feeds TORDEREL.TBL_TMP_PSD_BAV_VertrUebergreifend
CREATE TABLE TORDEREL.PSD_BAV_VertrUebergreifend (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Abr_Jahr int,
    BAV_stfrei_Gesamt decimal(18,2),
    Pauschal_40b_Gesamt decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_DARLEHEN
CREATE TABLE TORDEREL.PSD_DARLEHEN (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Darlehen_Nr int,
    Betrag decimal(18,2),
    Zinssatz decimal(9,4),
    Tilgung_mtl decimal(18,2),
    Beginn datetime
)
-- feeds TORDEREL.TBL_TMP_PSD_ENTLOHNUNG_FB
CREATE TABLE TORDEREL.PSD_ENTLOHNUNG_FB (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    LA_Nr int,
    LA_Name nvarchar(50),
    Betrag decimal(18,2),
    Gueltig_ab datetime
)
-- feeds TORDEREL.TBL_TMP_PSD_ENTLOHNUNG_NETTO
CREATE TABLE TORDEREL.PSD_ENTLOHNUNG_NETTO (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    NBA_Nr int,
    NBA_Name nvarchar(50),
    Art nvarchar(1),
    Betrag decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_ENTLOHNUNG_STD_LOHN
CREATE TABLE TORDEREL.PSD_ENTLOHNUNG_STD_LOHN (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    LA_Nr int,
    LA_Name nvarchar(50),
    Stundenlohn decimal(18,2),
    Stunden decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_FIRMENWAGEN
CREATE TABLE TORDEREL.PSD_FIRMENWAGEN (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Kfz_Nr int,
    Listenpreis decimal(18,2),
    Entfernung_km int,
    Privatnutzung nvarchar(10)
)
-- feeds TORDEREL.TBL_TMP_PSD_FREIBETRAG
CREATE TABLE TORDEREL.PSD_FREIBETRAG (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Freibetrag_jaehrlich decimal(18,2),
    Freibetrag_monatlich decimal(18,2),
    Hinzurechnung decimal(18,2),
    Gueltig_ab datetime
)
-- feeds TORDEREL.TBL_TMP_PSD_INDIVIDUELLEFELDER
CREATE TABLE TORDEREL.PSD_INDIVIDUELLEFELDER (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Feld_Nr int,
    Feld_Bezeichnung nvarchar(50),
    Feld_Wert nvarchar(100)
)
-- feeds TORDEREL.TBL_TMP_PSD_KSTELLEN_VERTEIL
CREATE TABLE TORDEREL.PSD_KSTELLEN_VERTEIL (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Kostenstelle_Nr int,
    Prozent decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_KINDERVERWALTUNG
CREATE TABLE TORDEREL.PSD_KINDERVERWALTUNG (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Kind_Nr int,
    Vorname nvarchar(50),
    Geburtsdatum datetime,
    Kinderfreibetrag decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_KURZARBEIT
CREATE TABLE TORDEREL.PSD_KURZARBEIT (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    LK_Monat datetime,
    Soll_Entgelt decimal(18,2),
    Ist_Entgelt decimal(18,2),
    KUG decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_LK_BAV
CREATE TABLE TORDEREL.PSD_LK_BAV (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    LK_Monat datetime,
    BAV_Gesamt decimal(18,2),
    Betrag_StPfl decimal(18,2),
    Betrag_Pauschal decimal(18,2),
    BAV_stfrei decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_LK_ALTERSVORSORGE
CREATE TABLE TORDEREL.PSD_LK_ALTERSVORSORGE (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    LK_Monat datetime,
    AV_Beitrag_AN decimal(18,2),
    AV_Beitrag_AG decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_LK_KUG_WAG
CREATE TABLE TORDEREL.PSD_LK_KUG_WAG (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    LK_Monat datetime,
    KUG decimal(18,2),
    WAG decimal(18,2),
    Beitrag_KV decimal(18,2),
    Beitrag_PV decimal(18,2),
    Beitrag_RV decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_LK_BRUTTO_NETTO_VWL
CREATE TABLE TORDEREL.PSD_LK_BRUTTO_NETTO_VWL (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    LK_Monat datetime,
    Gesamt_Brutto decimal(18,2),
    Gesamt_VWL decimal(18,2),
    Netto_Bezuege decimal(18,2),
    Netto_Abzuege decimal(18,2),
    Auszahlung decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_LK_SOZIALVERS
CREATE TABLE TORDEREL.PSD_LK_SOZIALVERS (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    LK_Monat datetime,
    KK_Betriebsnummer int,
    SV_Brutto_KV decimal(18,2),
    SV_Brutto_RV decimal(18,2),
    KV_Gesamt decimal(18,2),
    KV_AG decimal(18,2),
    KV_AN decimal(18,2),
    RV_Gesamt decimal(18,2),
    RV_AG decimal(18,2),
    RV_AN decimal(18,2),
    AV_Gesamt decimal(18,2),
    AV_AG decimal(18,2),
    AV_AN decimal(18,2),
    PV_Gesamt decimal(18,2),
    PV_AG decimal(18,2),
    PV_AN decimal(18,2),
    UV_Brutto decimal(18,2),
    Tats_KV decimal(18,2),
    Tats_PV decimal(18,2),
    Tats_AV decimal(18,2),
    Tats_RV decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_LK_SOZIALVERS_VW
CREATE TABLE TORDEREL.PSD_LK_SOZIALVERS_VW (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    LK_Monat datetime,
    VW_AG_Beitrag decimal(18,2),
    VW_AG_WertG_West decimal(18,2),
    VW_AG_WertG_Ost decimal(18,2),
    VW_AG_Zuschuss_KUG decimal(18,2),
    VW_AG_Zuschuss_ATZ decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_LK_STEUER_BESCHEINIGUNGEN
CREATE TABLE TORDEREL.PSD_LK_STEUER_BESCHEINIGUNGEN (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    LK_Monat datetime,
    Konfession nvarchar(4),
    Konfession_Ehegatte nvarchar(4),
    LB_StFr_Gesamt decimal(18,2),
    LB_Stfr_DBA decimal(18,2),
    LB_Stfr_ATE decimal(18,2),
    LB_Stfr_Verpflegung decimal(18,2),
    LB_Stfr_Fahrkosten decimal(18,2),
    LB_Stfr_Bundesseuchengesetz decimal(18,2),
    LB_Stfr_dopp_Haushaltsfuerung decimal(18,2),
    LB_Stfr_KiGa_Zuschuss decimal(18,2),
    LSB_Lkto decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_LK_STEUER_LST
CREATE TABLE TORDEREL.PSD_LK_STEUER_LST (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    LK_Monat datetime,
    Steuerklasse int,
    Konfession nvarchar(4),
    Steuer_Brutto_lfd decimal(18,2),
    LSt_lfd decimal(18,2),
    KiSt_lfd decimal(18,2),
    Soli_lfd decimal(18,2),
    Versorg_lfd decimal(18,2),
    Steuer_Brutto_jhrl decimal(18,2),
    LSt_jhrl decimal(18,2),
    KiSt_jhrl decimal(18,2),
    Soli_jhrl decimal(18,2),
    Versorg_jhrl decimal(18,2),
    Sterbegeld_jhrl decimal(18,2),
    Steuer_Brutto_mehrj decimal(18,2),
    LSt_mehrj decimal(18,2),
    KiSt_mehrj decimal(18,2),
    Soli_mehrj decimal(18,2),
    Versorg_mehrj decimal(18,2),
    Kapitalausz_Mehrj decimal(18,2),
    Abfindung_Steuer decimal(18,2),
    Abfindung_LSt decimal(18,2),
    Abfindung_KiSt decimal(18,2),
    Abfindung_Soli decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_LK_STEUER_PAUSCHAL
CREATE TABLE TORDEREL.PSD_LK_STEUER_PAUSCHAL (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    LK_Monat datetime,
    Pauschal_2_Proz_Arbeitslohn decimal(18,2),
    Pauschal_2_Proz_Steuer decimal(18,2),
    Pauschal_Bezuege decimal(18,2),
    Pauschal_LSt decimal(18,2),
    Pauschal_KiSt decimal(18,2),
    Pauschal_Soli decimal(18,2),
    Pauschal_Fahrkosten decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_LK_SV_FRW_SV_WERTE
CREATE TABLE TORDEREL.PSD_LK_SV_FRW_SV_WERTE (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    LK_Monat datetime,
    KV_KUG decimal(18,2),
    PV_KUG decimal(18,2),
    KV_AG decimal(18,2),
    KV_Gesamt decimal(18,2),
    PV_AG decimal(18,2),
    PV_Gesamt decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_LK_SV_PRIV_SV_WERTE
CREATE TABLE TORDEREL.PSD_LK_SV_PRIV_SV_WERTE (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    LK_Monat datetime,
    KV_Gesamt decimal(18,2),
    KV_AG decimal(18,2),
    KV_AG_lfd decimal(18,2),
    KV_AG_jhrl decimal(18,2),
    PV_Gesamt decimal(18,2),
    PV_AG decimal(18,2),
    PV_AG_lfd decimal(18,2),
    PV_AG_jhrl decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_MA_BANK
CREATE TABLE TORDEREL.PSD_MA_BANK (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Kontoinhaber nvarchar(60),
    IBAN nvarchar(34),
    BIC nvarchar(11),
    BLZ nvarchar(8),
    Kontonummer nvarchar(10)
)
-- feeds TORDEREL.TBL_TMP_PSD_MEHRFACHBESCHAEFTIGUNG
CREATE TABLE TORDEREL.PSD_MEHRFACHBESCHAEFTIGUNG (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Mehrfach bit,
    Arbeitgeber_Name nvarchar(60),
    Entgelt decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_MITARBEITER
CREATE TABLE TORDEREL.PSD_MITARBEITER (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Nachname nvarchar(50),
    Vorname nvarchar(50),
    Geburtsdatum datetime,
    Geschlecht nvarchar(1),
    Strasse nvarchar(50),
    Hausnummer nvarchar(10),
    PLZ nvarchar(10),
    Ort nvarchar(50),
    Staatsangehoerigkeit nvarchar(3),
    Eintritt datetime,
    Austritt datetime,
    Resturlaub decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_PFAENDUNG
CREATE TABLE TORDEREL.PSD_PFAENDUNG (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Rang int,
    Glaeubiger nvarchar(60),
    Betrag decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_PRIV_VERSICHERUNG
CREATE TABLE TORDEREL.PSD_PRIV_VERSICHERUNG (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    PKV_Beitrag_KV decimal(18,2),
    PKV_Beitrag_PV decimal(18,2),
    AG_Zuschuss bit
)
-- feeds TORDEREL.TBL_TMP_PSD_SBA
CREATE TABLE TORDEREL.PSD_SBA (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    LA_Nr int,
    LA_Name nvarchar(50),
    Betrag decimal(18,2),
    Monat datetime
)
-- feeds TORDEREL.TBL_TMP_PSD_SOZIALVERSICHERUNG
CREATE TABLE TORDEREL.PSD_SOZIALVERSICHERUNG (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    SV_Nummer nvarchar(12),
    Personengruppe int,
    Beitragsgruppe nvarchar(4),
    KK_Betriebsnummer int,
    KK_Gesch_stellen_Nr int,
    Versorgungswerk_Nr int,
    Umlagepflicht bit
)
-- feeds TORDEREL.TBL_TMP_PSD_STEUER
CREATE TABLE TORDEREL.PSD_STEUER (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Steuer_IdNr nvarchar(11),
    Steuerklasse int,
    Faktor decimal(9,4),
    Kinderfreibetraege decimal(18,2),
    Konfession nvarchar(4),
    Konfession_Ehegatte nvarchar(4),
    Gemeinde_Nr nvarchar(8),
    Gueltig_ab datetime
)
-- feeds TORDEREL.TBL_TMP_PSD_STEUER_NSF
CREATE TABLE TORDEREL.PSD_STEUER_NSF (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Art nvarchar(30),
    Betrag decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_STEUER_PAUSCHAL
CREATE TABLE TORDEREL.PSD_STEUER_PAUSCHAL (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    Pauschalierung nvarchar(10),
    Pausch_Satz decimal(9,4)
)
-- feeds TORDEREL.TBL_TMP_PSD_SV_VERSBEZ
CREATE TABLE TORDEREL.PSD_SV_VERSBEZ (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    VB_Zahlstelle nvarchar(15),
    VB_Beginn datetime,
    VB_Betrag decimal(18,2)
)
-- feeds TORDEREL.TBL_TMP_PSD_TAETIGKEIT
CREATE TABLE TORDEREL.PSD_TAETIGKEIT (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    BESCHAEFTIGUNGSBETRIEB int,
    Ausg_Taetigkeit nvarchar(5),
    Schulabschluss int,
    Ausbildungsabschluss int,
    Zeitarbeit int,
    Vertragsform int,
    BerufsBez nvarchar(60),
    Arbeitnehmertyp int,
    Personengruppenschluessel int,
    Abteilungsnummer int,
    Stammkostenstelle int,
    Stammkostentraeger int,
    Ausbildung_Beginn datetime,
    Ausbildung_Ende datetime,
    Ausbildung_Ende_Tatsaechlich datetime
)
-- feeds TORDEREL.TBL_TMP_PSD_VERMOEGENSBILDUNG
CREATE TABLE TORDEREL.PSD_VERMOEGENSBILDUNG (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    VWL_Vertragsnr nvarchar(20),
    VWL_Betrag decimal(18,2),
    AG_Anteil decimal(18,2),
    Empfaenger nvarchar(60),
    IBAN nvarchar(34)
)
-- feeds TORDEREL.TBL_TMP_PSD_MUTTERSCHUTZ
CREATE TABLE TORDEREL.PSD_MUTTERSCHUTZ (
    Beraternr int,
    MDT_Nr int,
    PNr int,
    MS_Beginn datetime,
    Entbindung datetime,
    MS_Ende datetime
)
GO
-- ============================================================ institution tables
-- Filled after the backup import by the institution copy (DB_Institutionsdaten_V_1060.xml):
-- OBJECTID is the running number the copy hands out (from 900000). ZIBV holds the bank
-- connections of institutions (here: the client's health-insurer accounts), the others the
-- institutions the client's data refers to, copied from the institutions database (IV):
-- ZIAA Agentur für Arbeit, ZIBG Berufsgenossenschaft, ZIBK Bank (NR = BLZ), ZIFA Finanzamt,
-- ZIGM Gemeinde (NR = amtlicher Gemeindeschlüssel), ZIKK Krankenkasse (NR = Betriebsnummer
-- der Kasse, GS_NR = Betriebsnummer der Geschäftsstelle), ZIVW Versorgungswerk.
CREATE TABLE TORDEREL.ZIBV (
    OBJECTID int,
    INST_ART nvarchar(4),
    INST_NR int,
    KONTO nvarchar(10),
    BLZ nvarchar(8),
    BIC nvarchar(11),
    IBAN nvarchar(34)
)
CREATE TABLE TORDEREL.ZIAA (
    OBJECTID int,
    NR int,
    BEZ_1 nvarchar(60),
    STRASSE nvarchar(50),
    PLZ nvarchar(10),
    ORT nvarchar(50)
)
CREATE TABLE TORDEREL.ZIBG (
    OBJECTID int,
    NR int,
    BEZ_1 nvarchar(60),
    STRASSE nvarchar(50),
    PLZ nvarchar(10),
    ORT nvarchar(50)
)
CREATE TABLE TORDEREL.ZIBK (
    OBJECTID int,
    NR nvarchar(8),
    BIC nvarchar(11),
    BEZ_1 nvarchar(60),
    PLZ nvarchar(10),
    ORT nvarchar(50)
)
CREATE TABLE TORDEREL.ZIFA (
    OBJECTID int,
    NR int,
    BEZ_1 nvarchar(60),
    STRASSE nvarchar(50),
    PLZ nvarchar(10),
    ORT nvarchar(50)
)
CREATE TABLE TORDEREL.ZIGM (
    OBJECTID int,
    NR nvarchar(8),
    BEZ_1 nvarchar(60),
    BUNDESLAND nvarchar(2)
)
CREATE TABLE TORDEREL.ZIKK (
    OBJECTID int,
    NR int,
    GS_NR int,
    BEZ_1 nvarchar(60),
    GS_BEZ nvarchar(60),
    KK_ART nvarchar(4),
    STRASSE nvarchar(50),
    PLZ nvarchar(10),
    ORT nvarchar(50)
)
CREATE TABLE TORDEREL.ZIVW (
    OBJECTID int,
    NR int,
    BEZ_1 nvarchar(60),
    STRASSE nvarchar(50),
    PLZ nvarchar(10),
    ORT nvarchar(50)
)
GO
-- ============================================================ table-valued functions
-- Wage-tax filing period of the client: one row with col0 'vjhl' (quarterly) or 'jhl' (yearly)
-- when the client files quarterly or yearly, so that LuGDbProvider.UpdateMetaDataWithLsDate
-- derives the LSt period; no row for monthly filing ('mtl'): then no LSt data go to LODAS.
CREATE FUNCTION TORDEREL.L2L_MDT_LST_ANMELDUNG_ZEITRAUM(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.LSt_Anm_zeitraum AS LSt_Anm_zeitraum
    FROM TORDEREL.k714 AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND t.LSt_Anm_zeitraum IN ('vjhl', 'jhl')
)
GO
-- -> TORDEREL.TBL_TMP_MDT_ABTEILUNG
CREATE FUNCTION TORDEREL.L2L_MDT_ABTEILUNG(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.Abteilungsnummer,
           t.Abteilung_Name
    FROM TORDEREL.MDT_ABTEILUNG AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_ADR_DATEN
CREATE FUNCTION TORDEREL.L2L_MDT_ADR_DATEN(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.Mandantenname,
           t.Name_Zusatz,
           t.Strasse,
           t.Hausnummer,
           t.PLZ,
           t.Ort,
           t.Telefon,
           t.Email,
           t.Ansprechpartner
    FROM TORDEREL.k714 AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_ANOBEMERKUNG
CREATE FUNCTION TORDEREL.L2L_MDT_ANOBEMERKUNG(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.ANO_Freigeschaltet,
           t.ANO_Bemerkung
    FROM TORDEREL.MDT_ANOBEMERKUNG AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_ARBEITSZEIT_SONST
CREATE FUNCTION TORDEREL.L2L_MDT_ARBEITSZEIT_SONST(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.Wochenstunden_Vollzeit,
           t.Arbeitstage_Woche,
           t.Urlaubstage_Jahr
    FROM TORDEREL.MDT_ARBEITSZEIT_SONST AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_AZK
CREATE FUNCTION TORDEREL.L2L_MDT_AZK(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.AZK_Aktiv,
           t.AZK_Bezeichnung,
           t.AZK_Grenze_Plus,
           t.AZK_Grenze_Minus
    FROM TORDEREL.MDT_AZK AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_BANKVERBINDUNG
CREATE FUNCTION TORDEREL.L2L_MDT_BANKVERBINDUNG(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.Bank_lfd_Nr,
           t.Kontoinhaber,
           t.IBAN,
           t.BIC,
           t.BLZ,
           t.Kontonummer,
           bk.BEZ_1 AS Bankname
    FROM TORDEREL.MDT_BANKVERBINDUNG AS t
    LEFT JOIN TORDEREL.ZIBK AS bk ON bk.NR = t.BLZ
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_BETRIEBSSTAETTE
CREATE FUNCTION TORDEREL.L2L_MDT_BETRIEBSSTAETTE(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.BetriebsNr_Lfd,
           t.BetriebsNr,
           t.BS_Name,
           t.BS_Strasse,
           t.BS_PLZ,
           t.BS_Ort
    FROM TORDEREL.MDT_BETRIEBSSTAETTE AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_BNW
CREATE FUNCTION TORDEREL.L2L_MDT_BNW(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.Abr_Monat,
           t.BeschaeftNr,
           t.KrankenkasseNr,
           t.KK_Betriebsnummer,
           t.KV_allg,
           t.KV_erm,
           t.KV_freiw,
           t.KV_geringf,
           t.ZBP,
           t.ZBF,
           t.RV_voll,
           t.RV_halb,
           t.RV_geringf,
           t.BA_voll,
           t.BA_halb,
           t.PV,
           t.PV_freiw,
           t.KV_U1,
           t.KV_U2,
           t.Insolvenzumlage,
           t.PauschSt,
           t.Grund_Bezeichnung
    FROM TORDEREL.MDT_BNW AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND (t.Abr_Monat IS NULL OR t.Abr_Monat <= @ToDate)
)
GO
-- -> TORDEREL.TBL_TMP_MDT_BNW_Differenz
CREATE FUNCTION TORDEREL.L2L_MDT_BNW_Differenz(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.Abr_Monat,
           t.BeschaeftNr,
           t.KrankenkasseNr,
           t.KK_Betriebsnummer,
           t.KV_allg,
           t.KV_erm,
           t.KV_freiw,
           t.KV_geringf,
           t.ZBP,
           t.ZBF,
           t.RV_voll,
           t.RV_halb,
           t.RV_geringf,
           t.BA_voll,
           t.BA_halb,
           t.PV,
           t.PV_freiw,
           t.KV_U1,
           t.KV_U2,
           t.Insolvenzumlage,
           t.PauschSt,
           t.Grund_Bezeichnung
    FROM TORDEREL.MDT_BNW_Differenz AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND (t.Abr_Monat IS NULL OR t.Abr_Monat <= @ToDate)
)
GO
-- -> TORDEREL.TBL_TMP_MDT_FIBU_KONTEN_BASIS
CREATE FUNCTION TORDEREL.L2L_MDT_FIBU_KONTEN_BASIS(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.SKR,
           t.Konto_Lohn,
           t.Konto_Verb_FA,
           t.Konto_Verb_KK,
           t.Konto_Verb_Lohn,
           t.Konto_Bank
    FROM TORDEREL.MDT_FIBU_KONTEN_BASIS AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_FIBU_SONSTKONTEN
CREATE FUNCTION TORDEREL.L2L_MDT_SONSTKOSTEN(@Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.Kontoart,
           t.Kontonummer,
           t.Gegenkonto
    FROM TORDEREL.MDT_FIBU_SONSTKONTEN AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_FIBUKONTO
CREATE FUNCTION TORDEREL.L2L_MDT_FIBUKONTO(@Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.Kontonummer,
           t.Kontobezeichnung
    FROM TORDEREL.MDT_FIBUKONTO AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_FIBULOHNART
CREATE FUNCTION TORDEREL.L2L_MDT_FIBULOHNART(@Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.LA_Nr,
           t.Konto_Soll,
           t.Konto_Haben
    FROM TORDEREL.MDT_FIBULOHNART AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_FIRMENWAGEN
CREATE FUNCTION TORDEREL.L2L_MDT_FIRMENWAGEN(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.Kfz_Nr,
           t.Kennzeichen,
           t.Fabrikat,
           t.Listenpreis,
           t.Erstzulassung
    FROM TORDEREL.MDT_FIRMENWAGEN AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_KOSTENSTELLE
CREATE FUNCTION TORDEREL.L2L_MDT_KOSTENSTELLE(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.Kostenstelle_Nr,
           t.Kostenstelle_Name
    FROM TORDEREL.MDT_KOSTENSTELLE AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_KOSTENTRAEGER
CREATE FUNCTION TORDEREL.L2L_MDT_KOSTENTRAEGER(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.Kostentraeger_Nr,
           t.Kostentraeger_Name
    FROM TORDEREL.MDT_KOSTENTRAEGER AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_KRANKENKASSE_GESAMT
CREATE FUNCTION TORDEREL.L2L_MDT_KRANKENKASSE_GESAMT(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.KrankenkasseNr,
           t.KK_Betriebsnummer,
           t.KK_Gesch_stellen_Nr,
           t.KK_Art,
           t.KK_GF,
           t.KK_Beitragskontonummer,
           t.Zahlungsart,
           t.KK_Konto,
           t.KK_BLZ,
           t.KK_IBAN,
           t.KK_BIC,
           t.UmlageArt,
           t.VW,
           t.VB,
           kk.BEZ_1 AS KK_Name,
           kk.GS_BEZ AS KK_GS_Name,
           bk.BEZ_1 AS KK_Bankname,
           CASE WHEN t.KK_IBAN IS NULL THEN 0 ELSE 1 END AS KK_IBANkorrekt
    FROM TORDEREL.MDT_KRANKENKASSE_GESAMT AS t
    LEFT JOIN TORDEREL.ZIKK AS kk ON kk.NR = t.KK_Betriebsnummer AND kk.GS_NR = t.KK_Gesch_stellen_Nr
    LEFT JOIN TORDEREL.ZIBK AS bk ON bk.NR = t.KK_BLZ
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_KRANKENKASSE_VB
CREATE FUNCTION TORDEREL.L2L_MDT_KRANKENKASSE_VB(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.KK_Betriebsnummer,
           t.KK_Gesch_stellen_Nr,
           t.Zahlstellennummer
    FROM TORDEREL.MDT_KRANKENKASSE_VB AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_KRANKENKASSE_VW
CREATE FUNCTION TORDEREL.L2L_MDT_KRANKENKASSE_VW(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.VW_Nr,
           t.Mitgliedsnummer_AG,
           vw.BEZ_1 AS VW_Name
    FROM TORDEREL.MDT_KRANKENKASSE_VW AS t
    LEFT JOIN TORDEREL.ZIVW AS vw ON vw.NR = t.VW_Nr
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_LOHNSTEUERBESCHEINIGUNG
CREATE FUNCTION TORDEREL.L2L_MDT_LOHNSTEUERBESCHEINIGUNG(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.Abr_Jahr,
           t.Anzahl_Bescheinigungen,
           t.Uebermittelt_am
    FROM TORDEREL.MDT_LOHNSTEUERBESCHEINIGUNG AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_LST_ANMELDEZEITRAUM
CREATE FUNCTION TORDEREL.L2L_MDT_LST_ANMELDEZEITRAUM(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.Abr_Datum,
           t.LSt_An_zeitr
    FROM TORDEREL.MDT_LST_ANMELDEZEITRAUM AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND (t.Abr_Datum IS NULL OR t.Abr_Datum <= @ToDate)
)
GO
-- -> TORDEREL.TBL_TMP_MDT_LST_ANMELDUNG
CREATE FUNCTION TORDEREL.L2L_MDT_LST_ANMELDUNG(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.Abr_Monat,
           t.Anzahl_AN,
           t.LSt_Summe,
           t.Soli_Summe,
           t.KiSt_ev,
           t.KiSt_rk,
           t.Pausch_LSt,
           t.Pausch_KiSt
    FROM TORDEREL.MDT_LST_ANMELDUNG AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND t.Abr_Monat >= @FromDate
      AND t.Abr_Monat <= @ToDate
)
GO
-- -> TORDEREL.TBL_TMP_MDT_LST_MITARBEITER_ANZAHL
CREATE FUNCTION TORDEREL.L2L_MDT_LST_MITARBEITER_ANZAHL(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.Abr_Monat,
           t.Anzahl_Mitarbeiter
    FROM TORDEREL.MDT_LST_MITARBEITER_ANZAHL AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND (t.Abr_Monat IS NULL OR t.Abr_Monat <= @ToDate)
)
GO
-- -> TORDEREL.TBL_TMP_MDT_STEUER
CREATE FUNCTION TORDEREL.L2L_MDT_STEUER(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.Steuernummer,
           t.FA_Nr,
           t.Bundesland,
           t.LSt_Anm_zeitraum,
           fa.BEZ_1 AS FA_Name
    FROM TORDEREL.k714 AS t
    LEFT JOIN TORDEREL.ZIFA AS fa ON fa.NR = t.FA_Nr
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_SV
CREATE FUNCTION TORDEREL.L2L_MDT_SV(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.Betriebsnummer,
           t.AA_Nr,
           t.Umlagepflicht_U1,
           aa.BEZ_1 AS AA_Name
    FROM TORDEREL.k714 AS t
    LEFT JOIN TORDEREL.ZIAA AS aa ON aa.NR = t.AA_Nr
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_UMLAGE
CREATE FUNCTION TORDEREL.L2L_MDT_UMLAGE(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.KK_Betriebsnummer,
           t.U1_Satz,
           t.U1_Erstattung,
           t.U2_Satz,
           t.Insolvenz_Satz
    FROM TORDEREL.MDT_UMLAGE AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_UNFALLVERSICHERUNG
CREATE FUNCTION TORDEREL.L2L_MDT_UNFALLVERSICHERUNG(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.BG_Nr,
           t.Mitgliedsnummer,
           t.Gefahrtarifstelle,
           bg.BEZ_1 AS BG_Name
    FROM TORDEREL.MDT_UNFALLVERSICHERUNG AS t
    LEFT JOIN TORDEREL.ZIBG AS bg ON bg.NR = t.BG_Nr
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_Bank_Zahlungsarten
CREATE FUNCTION TORDEREL.L2L_MDT_ZAHLUNGSARTEN(@Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.Zahlungsart_Nr,
           t.Zahlungsart,
           t.Bank_lfd_Nr
    FROM TORDEREL.MDT_ZAHLUNGSARTEN AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_MDT_ZAHLUNGSERSTELLUNG
CREATE FUNCTION TORDEREL.L2L_MDT_ZAHLUNGSERSTELLUNG(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.Zahlungsverfahren,
           t.Ausfuehrung_Tag,
           t.Sammelueberweisung
    FROM TORDEREL.MDT_ZAHLUNGSERSTELLUNG AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_ALTERSTEILZEIT
CREATE FUNCTION TORDEREL.L2L_PSD_ALTERSTEILZEIT(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.ATZ_Beginn,
           t.ATZ_Ende,
           t.ATZ_Modell,
           t.Aufstockung_Proz
    FROM TORDEREL.PSD_ALTERSTEILZEIT AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_ANOREGISTRIERUNG
CREATE FUNCTION TORDEREL.L2L_PSD_ANOREGISTRIERUNG(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.ANO_Registriert,
           t.Registriert_am
    FROM TORDEREL.PSD_ANOREGISTRIERUNG AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_ARBEITSZEIT_REGELM
CREATE FUNCTION TORDEREL.L2L_PSD_ARBEITSZEIT_REGELM(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Wochenstunden,
           t.Tage_Woche,
           t.Gueltig_ab
    FROM TORDEREL.PSD_ARBEITSZEIT_REGELM AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_AZK_MONATSWERTE
CREATE FUNCTION TORDEREL.L2L_PSD_AZK_MONATSWERTE(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.LK_Monat,
           t.Soll_Std,
           t.Ist_Std,
           t.Saldo
    FROM TORDEREL.PSD_AZK_MONATSWERTE AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND t.LK_Monat >= @FromDate
      AND t.LK_Monat <= @ToDate
)
GO
-- -> TORDEREL.TBL_TMP_PSD_AZK_SALDOVORTRAEGE
CREATE FUNCTION TORDEREL.L2L_PSD_AZK_SALDOVORTRAEGE(@ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Stand,
           t.Saldovortrag
    FROM TORDEREL.PSD_AZK_SALDOVORTRAEGE AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_BAV_DV
CREATE FUNCTION TORDEREL.L2L_PSD_BAV_DV(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Vertragsnr,
           t.Vertragsart,
           t.BAVName,
           t.Versorgungstraeger,
           t.Beginn,
           t.Beitrag_AN,
           t.Beitrag_AG,
           t.Stfrei_3_63,
           t.Pauschal_40b
    FROM TORDEREL.PSD_BAV_DV AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_BAV_DZ
CREATE FUNCTION TORDEREL.L2L_PSD_BAV_DZ(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Vertragsnr,
           t.Vertragsart,
           t.BAVName,
           t.Versorgungstraeger,
           t.Beginn,
           t.Beitrag_AN,
           t.Beitrag_AG,
           t.Stfrei_3_63,
           t.Pauschal_40b
    FROM TORDEREL.PSD_BAV_DZ AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_BAV_PF
CREATE FUNCTION TORDEREL.L2L_PSD_BAV_PF(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Vertragsnr,
           t.Vertragsart,
           t.BAVName,
           t.Versorgungstraeger,
           t.Beginn,
           t.Beitrag_AN,
           t.Beitrag_AG,
           t.Stfrei_3_63,
           t.Pauschal_40b
    FROM TORDEREL.PSD_BAV_PF AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_BAV_PK
CREATE FUNCTION TORDEREL.L2L_PSD_BAV_PK(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Vertragsnr,
           t.Vertragsart,
           t.BAVName,
           t.Versorgungstraeger,
           t.Beginn,
           t.Beitrag_AN,
           t.Beitrag_AG,
           t.Stfrei_3_63,
           t.Pauschal_40b
    FROM TORDEREL.PSD_BAV_PK AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_BAV_UK
CREATE FUNCTION TORDEREL.L2L_PSD_BAV_UK(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Vertragsnr,
           t.Vertragsart,
           t.BAVName,
           t.Versorgungstraeger,
           t.Beginn,
           t.Beitrag_AN,
           t.Beitrag_AG,
           t.Stfrei_3_63,
           t.Pauschal_40b
    FROM TORDEREL.PSD_BAV_UK AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_BAV_VertrUebergreifend
CREATE FUNCTION TORDEREL.L2L_PSD_BAV_VertrUebergreifend(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Abr_Jahr,
           t.BAV_stfrei_Gesamt,
           t.Pauschal_40b_Gesamt
    FROM TORDEREL.PSD_BAV_VertrUebergreifend AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_DARLEHEN
CREATE FUNCTION TORDEREL.L2L_PSD_DARLEHEN(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Darlehen_Nr,
           t.Betrag,
           t.Zinssatz,
           t.Tilgung_mtl,
           t.Beginn
    FROM TORDEREL.PSD_DARLEHEN AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_ENTLOHNUNG_FB
CREATE FUNCTION TORDEREL.L2L_PSD_ENTLOHNUNG_FB(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.LA_Nr,
           t.LA_Name,
           t.Betrag,
           t.Gueltig_ab
    FROM TORDEREL.PSD_ENTLOHNUNG_FB AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_ENTLOHNUNG_NETTO
CREATE FUNCTION TORDEREL.L2L_PSD_ENTLOHNUNG_NETTO(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.NBA_Nr,
           t.NBA_Name,
           t.Art,
           t.Betrag
    FROM TORDEREL.PSD_ENTLOHNUNG_NETTO AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_ENTLOHNUNG_STD_LOHN
CREATE FUNCTION TORDEREL.L2L_PSD_ENTLOHNUNG_STD_LOHN(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.LA_Nr,
           t.LA_Name,
           t.Stundenlohn,
           t.Stunden
    FROM TORDEREL.PSD_ENTLOHNUNG_STD_LOHN AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_FIRMENWAGEN
CREATE FUNCTION TORDEREL.L2L_PSD_FIRMENWAGEN(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Kfz_Nr,
           t.Listenpreis,
           t.Entfernung_km,
           t.Privatnutzung
    FROM TORDEREL.PSD_FIRMENWAGEN AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_FREIBETRAG
CREATE FUNCTION TORDEREL.L2L_PSD_FREIBETRAG(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Freibetrag_jaehrlich,
           t.Freibetrag_monatlich,
           t.Hinzurechnung,
           t.Gueltig_ab
    FROM TORDEREL.PSD_FREIBETRAG AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_INDIVIDUELLEFELDER
CREATE FUNCTION TORDEREL.L2L_PSD_INDIVIDUELLEFELDER(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Feld_Nr,
           t.Feld_Bezeichnung,
           t.Feld_Wert
    FROM TORDEREL.PSD_INDIVIDUELLEFELDER AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_KSTELLEN_VERTEIL
CREATE FUNCTION TORDEREL.L2L_PSD_KSTELLEN_VERTEIL(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Kostenstelle_Nr,
           t.Prozent
    FROM TORDEREL.PSD_KSTELLEN_VERTEIL AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_KINDERVERWALTUNG
CREATE FUNCTION TORDEREL.L2L_PSD_KINDERVERWALTUNG(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Kind_Nr,
           t.Vorname,
           t.Geburtsdatum,
           t.Kinderfreibetrag
    FROM TORDEREL.PSD_KINDERVERWALTUNG AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_KURZARBEIT
CREATE FUNCTION TORDEREL.L2L_PSD_KURZARBEIT(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.LK_Monat,
           t.Soll_Entgelt,
           t.Ist_Entgelt,
           t.KUG
    FROM TORDEREL.PSD_KURZARBEIT AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND t.LK_Monat >= @FromDate
      AND t.LK_Monat <= @ToDate
)
GO
-- -> TORDEREL.TBL_TMP_PSD_LK_BAV
CREATE FUNCTION TORDEREL.L2L_PSD_LK_BAV(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.LK_Monat,
           t.BAV_Gesamt,
           t.Betrag_StPfl,
           t.Betrag_Pauschal,
           t.BAV_stfrei
    FROM TORDEREL.PSD_LK_BAV AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND t.LK_Monat >= @FromDate
      AND t.LK_Monat <= @ToDate
)
GO
-- -> TORDEREL.TBL_TMP_PSD_LK_ALTERSVORSORGE
CREATE FUNCTION TORDEREL.L2L_PSD_LK_ALTERSVORSORGE(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.LK_Monat,
           t.AV_Beitrag_AN,
           t.AV_Beitrag_AG
    FROM TORDEREL.PSD_LK_ALTERSVORSORGE AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND t.LK_Monat >= @FromDate
      AND t.LK_Monat <= @ToDate
)
GO
-- -> TORDEREL.TBL_TMP_PSD_LK_KUG_WAG
CREATE FUNCTION TORDEREL.L2L_PSD_LK_KUG_WAG(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.LK_Monat,
           t.KUG,
           t.WAG,
           t.Beitrag_KV,
           t.Beitrag_PV,
           t.Beitrag_RV
    FROM TORDEREL.PSD_LK_KUG_WAG AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND t.LK_Monat >= @FromDate
      AND t.LK_Monat <= @ToDate
)
GO
-- -> TORDEREL.TBL_TMP_PSD_LK_BRUTTO_NETTO_VWL
CREATE FUNCTION TORDEREL.L2L_PSD_LK_BRUTTO_NETTO_VWL(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.LK_Monat,
           t.Gesamt_Brutto,
           t.Gesamt_VWL,
           t.Netto_Bezuege,
           t.Netto_Abzuege,
           t.Auszahlung
    FROM TORDEREL.PSD_LK_BRUTTO_NETTO_VWL AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND t.LK_Monat >= @FromDate
      AND t.LK_Monat <= @ToDate
)
GO
-- -> TORDEREL.TBL_TMP_PSD_LK_SOZIALVERS
CREATE FUNCTION TORDEREL.L2L_PSD_LK_SOZIALVERS(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.LK_Monat,
           t.KK_Betriebsnummer,
           t.SV_Brutto_KV,
           t.SV_Brutto_RV,
           t.KV_Gesamt,
           t.KV_AG,
           t.KV_AN,
           t.RV_Gesamt,
           t.RV_AG,
           t.RV_AN,
           t.AV_Gesamt,
           t.AV_AG,
           t.AV_AN,
           t.PV_Gesamt,
           t.PV_AG,
           t.PV_AN,
           t.UV_Brutto,
           t.Tats_KV,
           t.Tats_PV,
           t.Tats_AV,
           t.Tats_RV
    FROM TORDEREL.PSD_LK_SOZIALVERS AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND t.LK_Monat >= @FromDate
      AND t.LK_Monat <= @ToDate
)
GO
-- -> TORDEREL.TBL_TMP_PSD_LK_SOZIALVERS_VW
CREATE FUNCTION TORDEREL.L2L_PSD_LK_SOZIALVERS_VW(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.LK_Monat,
           t.VW_AG_Beitrag,
           t.VW_AG_WertG_West,
           t.VW_AG_WertG_Ost,
           t.VW_AG_Zuschuss_KUG,
           t.VW_AG_Zuschuss_ATZ
    FROM TORDEREL.PSD_LK_SOZIALVERS_VW AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND t.LK_Monat >= @FromDate
      AND t.LK_Monat <= @ToDate
)
GO
-- -> TORDEREL.TBL_TMP_PSD_LK_STEUER_BESCHEINIGUNGEN
CREATE FUNCTION TORDEREL.L2L_PSD_LK_STEUER_BESCHEINIGUNGEN(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.LK_Monat,
           t.Konfession,
           t.Konfession_Ehegatte,
           t.LB_StFr_Gesamt,
           t.LB_Stfr_DBA,
           t.LB_Stfr_ATE,
           t.LB_Stfr_Verpflegung,
           t.LB_Stfr_Fahrkosten,
           t.LB_Stfr_Bundesseuchengesetz,
           t.LB_Stfr_dopp_Haushaltsfuerung,
           t.LB_Stfr_KiGa_Zuschuss,
           t.LSB_Lkto
    FROM TORDEREL.PSD_LK_STEUER_BESCHEINIGUNGEN AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND t.LK_Monat >= @FromDate
      AND t.LK_Monat <= @ToDate
)
GO
-- -> TORDEREL.TBL_TMP_PSD_LK_STEUER_LST
CREATE FUNCTION TORDEREL.L2L_PSD_LK_STEUER_LST(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.LK_Monat,
           t.Steuerklasse,
           t.Konfession,
           t.Steuer_Brutto_lfd,
           t.LSt_lfd,
           t.KiSt_lfd,
           t.Soli_lfd,
           t.Versorg_lfd,
           t.Steuer_Brutto_jhrl,
           t.LSt_jhrl,
           t.KiSt_jhrl,
           t.Soli_jhrl,
           t.Versorg_jhrl,
           t.Sterbegeld_jhrl,
           t.Steuer_Brutto_mehrj,
           t.LSt_mehrj,
           t.KiSt_mehrj,
           t.Soli_mehrj,
           t.Versorg_mehrj,
           t.Kapitalausz_Mehrj,
           t.Abfindung_Steuer,
           t.Abfindung_LSt,
           t.Abfindung_KiSt,
           t.Abfindung_Soli
    FROM TORDEREL.PSD_LK_STEUER_LST AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND t.LK_Monat >= @FromDate
      AND t.LK_Monat <= @ToDate
)
GO
-- -> TORDEREL.TBL_TMP_PSD_LK_STEUER_PAUSCHAL
CREATE FUNCTION TORDEREL.L2L_PSD_LK_STEUER_PAUSCHAL(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.LK_Monat,
           t.Pauschal_2_Proz_Arbeitslohn,
           t.Pauschal_2_Proz_Steuer,
           t.Pauschal_Bezuege,
           t.Pauschal_LSt,
           t.Pauschal_KiSt,
           t.Pauschal_Soli,
           t.Pauschal_Fahrkosten
    FROM TORDEREL.PSD_LK_STEUER_PAUSCHAL AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND t.LK_Monat >= @FromDate
      AND t.LK_Monat <= @ToDate
)
GO
-- -> TORDEREL.TBL_TMP_PSD_LK_SV_FRW_SV_WERTE
CREATE FUNCTION TORDEREL.L2L_PSD_LK_SV_FRW_SV_WERTE(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.LK_Monat,
           t.KV_KUG,
           t.PV_KUG,
           t.KV_AG,
           t.KV_Gesamt,
           t.PV_AG,
           t.PV_Gesamt
    FROM TORDEREL.PSD_LK_SV_FRW_SV_WERTE AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND t.LK_Monat >= @FromDate
      AND t.LK_Monat <= @ToDate
)
GO
-- -> TORDEREL.TBL_TMP_PSD_LK_SV_PRIV_SV_WERTE
CREATE FUNCTION TORDEREL.L2L_PSD_LK_SV_PRIV_SV_WERTE(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.LK_Monat,
           t.KV_Gesamt,
           t.KV_AG,
           t.KV_AG_lfd,
           t.KV_AG_jhrl,
           t.PV_Gesamt,
           t.PV_AG,
           t.PV_AG_lfd,
           t.PV_AG_jhrl
    FROM TORDEREL.PSD_LK_SV_PRIV_SV_WERTE AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND t.LK_Monat >= @FromDate
      AND t.LK_Monat <= @ToDate
)
GO
-- -> TORDEREL.TBL_TMP_PSD_MA_BANK
CREATE FUNCTION TORDEREL.L2L_PSD_MA_BANK(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Kontoinhaber,
           t.IBAN,
           t.BIC,
           t.BLZ,
           t.Kontonummer,
           bk.BEZ_1 AS Bankname
    FROM TORDEREL.PSD_MA_BANK AS t
    LEFT JOIN TORDEREL.ZIBK AS bk ON bk.NR = t.BLZ OR (t.BLZ IS NULL AND bk.BIC = t.BIC)
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_MEHRFACHBESCHAEFTIGUNG
CREATE FUNCTION TORDEREL.L2L_PSD_MEHRFACHBESCHAEFTIGUNG(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Mehrfach,
           t.Arbeitgeber_Name,
           t.Entgelt
    FROM TORDEREL.PSD_MEHRFACHBESCHAEFTIGUNG AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_MITARBEITER
CREATE FUNCTION TORDEREL.L2L_PSD_MITARBEITER(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Nachname,
           t.Vorname,
           t.Geburtsdatum,
           t.Geschlecht,
           t.Strasse,
           t.Hausnummer,
           t.PLZ,
           t.Ort,
           t.Staatsangehoerigkeit,
           t.Eintritt,
           t.Austritt,
           t.Resturlaub
    FROM TORDEREL.PSD_MITARBEITER AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
      AND t.Eintritt <= @ToDate
      AND (t.Austritt IS NULL OR t.Austritt >= @FromDate)
)
GO
-- -> TORDEREL.TBL_TMP_PSD_PFAENDUNG
CREATE FUNCTION TORDEREL.L2L_PSD_PFAENDUNG(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Rang,
           t.Glaeubiger,
           t.Betrag
    FROM TORDEREL.PSD_PFAENDUNG AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_PRIV_VERSICHERUNG
CREATE FUNCTION TORDEREL.L2L_PSD_PRIV_VERSICHERUNG(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.PKV_Beitrag_KV,
           t.PKV_Beitrag_PV,
           t.AG_Zuschuss
    FROM TORDEREL.PSD_PRIV_VERSICHERUNG AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_SBA
CREATE FUNCTION TORDEREL.L2L_PSD_SBA(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.LA_Nr,
           t.LA_Name,
           t.Betrag,
           t.Monat
    FROM TORDEREL.PSD_SBA AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_SOZIALVERSICHERUNG
CREATE FUNCTION TORDEREL.L2L_PSD_SOZIALVERSICHERUNG(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.SV_Nummer,
           t.Personengruppe,
           t.Beitragsgruppe,
           t.KK_Betriebsnummer,
           t.KK_Gesch_stellen_Nr,
           t.Versorgungswerk_Nr,
           t.Umlagepflicht
    FROM TORDEREL.PSD_SOZIALVERSICHERUNG AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_STEUER
CREATE FUNCTION TORDEREL.L2L_PSD_STEUER(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Steuer_IdNr,
           t.Steuerklasse,
           t.Faktor,
           t.Kinderfreibetraege,
           t.Konfession,
           t.Konfession_Ehegatte,
           t.Gemeinde_Nr,
           t.Gueltig_ab
    FROM TORDEREL.PSD_STEUER AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_STEUER_NSF
CREATE FUNCTION TORDEREL.L2L_PSD_STEUER_NSF(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Art,
           t.Betrag
    FROM TORDEREL.PSD_STEUER_NSF AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_STEUER_PAUSCHAL
CREATE FUNCTION TORDEREL.L2L_PSD_STEUER_PAUSCHAL(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.Pauschalierung,
           t.Pausch_Satz
    FROM TORDEREL.PSD_STEUER_PAUSCHAL AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_SV_VERSBEZ
CREATE FUNCTION TORDEREL.L2L_PSD_SV_VERSBEZ(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.VB_Zahlstelle,
           t.VB_Beginn,
           t.VB_Betrag
    FROM TORDEREL.PSD_SV_VERSBEZ AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_TAETIGKEIT
CREATE FUNCTION TORDEREL.L2L_PSD_TAETIGKEIT(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.BESCHAEFTIGUNGSBETRIEB,
           t.Ausg_Taetigkeit,
           t.Schulabschluss,
           t.Ausbildungsabschluss,
           t.Zeitarbeit,
           t.Vertragsform,
           t.BerufsBez,
           t.Arbeitnehmertyp,
           t.Personengruppenschluessel,
           t.Abteilungsnummer,
           t.Stammkostenstelle,
           t.Stammkostentraeger,
           t.Ausbildung_Beginn,
           t.Ausbildung_Ende,
           t.Ausbildung_Ende_Tatsaechlich
    FROM TORDEREL.PSD_TAETIGKEIT AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_VERMOEGENSBILDUNG
CREATE FUNCTION TORDEREL.L2L_PSD_VERMOEGENSBILDUNG(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.VWL_Vertragsnr,
           t.VWL_Betrag,
           t.AG_Anteil,
           t.Empfaenger,
           t.IBAN
    FROM TORDEREL.PSD_VERMOEGENSBILDUNG AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
-- -> TORDEREL.TBL_TMP_PSD_MUTTERSCHUTZ
CREATE FUNCTION TORDEREL.L2L_PSD_MUTTERSCHUTZ(@FromDate datetime, @ToDate datetime, @Berater int, @Mandant int)
RETURNS TABLE
AS
RETURN
(
    SELECT t.Beraternr AS temp_berater,
           t.MDT_Nr AS temp_mandant,
           t.PNr,
           t.MS_Beginn,
           t.Entbindung,
           t.MS_Ende
    FROM TORDEREL.PSD_MUTTERSCHUTZ AS t
    WHERE t.Beraternr = @Berater
      AND t.MDT_Nr = @Mandant
)
GO
