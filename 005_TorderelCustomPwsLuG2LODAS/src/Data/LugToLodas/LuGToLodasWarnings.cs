/*
 * Runs a fixed series of SQL checks against the work database before payroll data is moved to the
 * target system, and gathers every check that finds rows into a list of DataTables.
 * GetWarningDataTableList builds each query and its heading, then hands both to
 * FillWarningDataTableList. That method runs the query, keeps the result only when it has rows,
 * and stores the HTML heading in the table's TableName. The checks run strictly in sequence, and
 * the first failure ends the run. The list is created only when the first check finds something,
 * so a run that finds nothing returns a null list with success set.
 */
using De.Torderel.CPWS.Framework.Utils.DB;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;

using Torderel.Custom.Pws.LuG2LODAS.Business;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;


namespace Torderel.Custom.Pws.LuG2LODAS.Data.LugToLodas
{
	/// <summary>
	/// Holds no state between calls apart from the two readonly helpers set in the constructor, so
	/// one instance can run GetWarningDataTableList repeatedly; every call starts with a fresh null
	/// list.
	/// </summary>
	public class LuGToLodasWarnings
	{
	    /// <summary>
	    /// Both helpers are fixed here and never replaced, so every check of every call goes to the
	    /// same database object and the same XML query source.
	    /// </summary>
	    public LuGToLodasWarnings()
        {
            // Every SQL check, including the one whose text comes from the XML source, is executed
            // through this DBFunctions instance from Common.AppWorkDb.
            this._db = Common.AppWorkDb;
            // Used only for the check whose SQL is read from an XML document under the key
            // select_LST_Zeitraum_Unterschied, and only when metaData.LSTDataToLODAS is set.
            this._xmlDataContext = new XmlDataContext();
        }

        /// <summary>
        /// Creates a Data table list with possible data issues.
        /// <para>
        /// DataTable Name will show the tile in the DLG
        /// </para>
        /// </summary>
        /// <param name="warningExportDataTableList"></param>
        /// <returns></returns>
        public Result GetWarningDataTableList(out List<DataTable> warningExportDataTableList, MetaData metaData)
        {
            // The result starts as failed and becomes a success only at the very end, after every
            // check has run. Any early return or exception therefore leaves OpSucceeded false.
            Result retVal = new Result();
            retVal.OpSucceeded = false;
            // The out parameter must be assigned before any return. It stays null until
            // FillWarningDataTableList finds a first non-empty result, so callers must treat null
            // as "no warnings", not as an error.
            warningExportDataTableList = null;

            // This outer catch handles exceptions thrown outside FillWarningDataTableList, which
            // catches its own. Examples are a null metaData while the query strings are built, or
            // a failure inside GetSqlQueryFromXmlDoc.
            try
            {
                // The advisor and client values from metaData (BeraterLuG, MandantLuG) are written
                // straight into the SQL text, so each check sees only that client's rows. The
                // column aliases become the DataTable column names, and these are the column
                // headers the user sees.
                string query = $@"SELECT PNr as Personalnummer,LK_Monat as Monat, Gesamt_VWL as 'VWL Gesamt',Gesamt_Brutto as 'Gesamtbrutto',Netto_Bezuege as 'Nettobezüge', Netto_Abzuege as 'Nettoabzüge'  FROM TORDEREL.LuG_qry_xx_Analyse_Brutto_Netto_VWL WHERE LuGBerater = {metaData.BeraterLuG} AND LuGMandant={metaData.MandantLuG}";
                // The table name is HTML. An underlined, bold, italic heading comes first, then
                // <br>, then advice text. The dialog shows this as the title of the table, so keep
                // the markup balanced when editing.
                string tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Brutto/ Netto/ VWL</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte im Bereich Brutto/Netto/ VWL. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
                // The list is passed by ref so that the helper can create it on first use and the
                // caller sees that new instance through the out parameter.
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                // Every check follows the same stop-on-failure pattern. The failed Result, with
                // its ErrMsg, is returned as is, and the tables gathered by earlier checks stay in
                // the out list. For example, if the third check throws, the caller gets
                // OpSucceeded false and at most two tables.
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }

                // Lists cost-centre numbers whose description is missing, per the heading. The
                // single column is aliased to Kostenstelle.
                query = $@"SELECT Kostenstelle_Nr as Kostenstelle FROM TORDEREL.LuG_qry_xx_Analyse_Kostenstelle_leer WHERE LuGBerater = {metaData.BeraterLuG} AND LuGMandant={metaData.MandantLuG}";
                tableName = "<u><b><i>Kostenstellenbezeichnung fehlt</i></b></u><br>In den folgenden Kostenstellen wurden keine Kostenstellenbezeichnungen gefunden. Ergänzen Sie die fehlenden Kostenstellenbezeichnungen.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }

                // The same check as the one before it, applied to the Kostentraeger numbers.
                query = $@"SELECT Kostentraeger_Nr as 'Kostenträger' FROM TORDEREL.LuG_qry_xx_Analyse_Kostentraeger_leer WHERE LuGBerater = {metaData.BeraterLuG} AND LuGMandant={metaData.MandantLuG}";
                tableName = "<u><b><i>Kostenträgerbezeichnung fehlt</i></b></u><br>In den folgenden Kostenträgern wurden keine Kostenträgerbezeichnungen gefunden. Ergänzen Sie die fehlenden Kostenträgerbezeichnungen.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }

                // Each negative-value check returns the personnel number and the month (LK_Monat),
                // so the user can find the exact month to correct. The remaining columns are the
                // amounts of that area.
                query = $@"SELECT PNr as Personalnummer,LK_Monat as Monat,BAV_Gesamt as 'BAV Gesamt',Betrag_StPfl  as steuerpflichtig,Betrag_Pauschal as 'pauschal versteuert' FROM TORDEREL.LuG_qry_xx_Analyse_LKVortrag_BAV_negativ WHERE LuGBerater = {metaData.BeraterLuG} AND LuGMandant={metaData.MandantLuG}";
                tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Betriebliche Altersvorsorge</i></b></u><br>Für folgende Mitarbeiter existieren für die betriebliche Altersvorsorge negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }

                // Columns Beitrag_KV, Beitrag_PV and Beitrag_RV are not aliased, so they appear in
                // the table under these raw names.
                query = $@"SELECT PNr as Personalnummer,LK_Monat as Monat,Beitrag_KV,Beitrag_PV,Beitrag_RV FROM TORDEREL.LuG_qry_xx_Analyse_LKVortrag_KUG_negativ WHERE LuGBerater = {metaData.BeraterLuG} AND LuGMandant={metaData.MandantLuG}";
                tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| KUG</i></b></u><br>Für folgende Mitarbeiter existieren im Bereich KUG negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }


                // From here on, each check reads its own analysis source with its own set of
                // amount columns. The heading path names the input mask where the user can correct
                // the values.
                query = $@"SELECT PNr as Personalnummer,LK_Monat as Monat,Abfindung_Steuer as 'Steuer Abfindung',Abfindung_LSt as 'Lohnsteuer Abfindung',Abfindung_KiSt as 'Kirchensteuer Abfindung', Abfindung_Soli as 'Soli Abfindung'  FROM TORDEREL.LuG_qry_xx_Analyse_Lohnsteuer_Abfindung WHERE LuGBerater = {metaData.BeraterLuG} AND LuGMandant={metaData.MandantLuG}";
                tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Steuer| Lohnsteuer</i></b></u><br>Für folgende Mitarbeiter existieren im Bereich Steuer/Abfindungen negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }


                // The widest negative-value check. Each aliased column is one kind of tax-free
                // payment from the tax certificate area.
                query = $@"SELECT PNr as Personalnummer,LK_Monat as Monat, LB_StFr_Gesamt as 'Steuerfr. Bezüge',LB_Stfr_DBA as 'Bezüge nach DBA',LB_Stfr_ATE as 'Auslandstätigkeitserlass',LB_Stfr_Verpflegung as 'Verpflegungszuschuss',LB_Stfr_Fahrkosten as 'Fahrtkosten',LB_Stfr_Bundesseuchengesetz as 'Bundesseuchenges',LB_Stfr_dopp_Haushaltsfuerung as 'Doppelte Haushaltsführung',LB_Stfr_KiGa_Zuschuss as 'KiGa-Zuschuss' FROM TORDEREL.LuG_qry_xx_Analyse_Lohnsteuer_Bescheinigung_negativ WHERE LuGBerater = {metaData.BeraterLuG} AND LuGMandant={metaData.MandantLuG}";
                tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Steuer| Lst-Bescheinigung</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte im Bereich Steuer|Lst-Bescheinigung. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }

                // This check and the next two share the same heading text. They differ only in the
                // (j), (lfd) and (mj) suffixes of the column aliases, which is how the user tells
                // the three tables apart.
                query = $@"SELECT PNr as Personalnummer,LK_Monat as Monat,Steuer_Brutto_jhrl as 'StBrutto (j)',LSt_jhrl  as 'Lohnsteuer (j)',KiSt_jhrl  as 'Kirchensteuer (j)',Soli_jhrl as 'Soli (j)',Versorg_jhrl as 'Versorungsbezug (j)',Sterbegeld_jhrl as 'Sterbegeld (j)' FROM TORDEREL.LuG_qry_xx_Analyse_Lohnsteuer_jaehrlich_negativ WHERE LuGBerater = {metaData.BeraterLuG} AND LuGMandant={metaData.MandantLuG}";
                tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Steuer</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }

                // Same heading as the check before it. The columns come from the _lfd fields.
                query = $@"SELECT PNr as Personalnummer,LK_Monat as Monat,Steuer_Brutto_lfd as 'StBrutto (lfd)',LSt_lfd  as 'Lohnsteuer (lfd)',KiSt_lfd  as 'Kirchensteuer (lfd)',Soli_lfd as 'Soli (lfd)',Versorg_lfd as 'Versorungsbezug (lfd)' FROM TORDEREL.LuG_qry_xx_Analyse_Lohnsteuer_laufend_negativ WHERE LuGBerater = {metaData.BeraterLuG} AND LuGMandant={metaData.MandantLuG}";
                tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Steuer</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }

                // Same heading again. The columns come from the _mehrj fields, plus
                // Kapitalausz_Mehrj.
                query = $@"SELECT PNr as Personalnummer,LK_Monat as Monat,Steuer_Brutto_mehrj as 'StBrutto (mj)',LSt_mehrj  as 'Lohnsteuer (mj)',KiSt_mehrj  as 'Kirchensteuer (mj)',Soli_mehrj as 'Soli (mj)',Versorg_mehrj as 'Versorungsbezug (mj)', Kapitalausz_Mehrj as 'Kapitalauszahlung' FROM TORDEREL.LuG_qry_xx_Analyse_Lohnsteuer_mehrjaehrig_negativ WHERE LuGBerater = {metaData.BeraterLuG} AND LuGMandant={metaData.MandantLuG}";
                tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Steuer</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }

                // The aliases with % and parentheses must stay inside single quotes, or the SQL
                // will not parse.
                query = $@"SELECT PNr as Personalnummer,LK_Monat as Monat,Pauschal_2_Proz_Arbeitslohn as 'Arbeitslohn (p) 2%',Pauschal_2_Proz_Steuer as '2% ggf. beschäftigt',Pauschal_Bezuege as 'Pauschalbezüge',Pauschal_LSt as 'Lohnsteuer (p)',Pauschal_KiSt as 'Kirchensteuer (p)',Pauschal_Soli  as 'Soli (p)',Pauschal_Fahrkosten  as 'Fahrtkosten (p)' FROM TORDEREL.LuG_qry_xx_Analyse_Lohnsteuer_Pauschal WHERE LuGBerater = {metaData.BeraterLuG} AND LuGMandant={metaData.MandantLuG}";
                tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Steuer| Pauschalsteuer</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }

                // Returns only the personnel number and the Resturlaub value, because no month is
                // involved. The heading says negative values are not allowed in the target.
                query = $@"SELECT PNr as Personalnummer,Resturlaub FROM TORDEREL.LuG_qry_xx_Analyse_Resturlaub_negativ WHERE LuGBerater = {metaData.BeraterLuG} AND LuGMandant={metaData.MandantLuG}";
                tableName = "<u><b><i>Negativer Resturlaub</i></b></u><br>Für folgende Mitarbeiter existiert ein negativer Resturlaubswert. Negative Werte für den Resturlaub sind in LODAS nicht erlaubt.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }

                // The first of six social-insurance checks. Each one reads its own analysis
                // source, and the heading path names the sub-mask that holds the values.
                query = $@"SELECT PNr as Personalnummer,LK_Monat as Monat,AV_Gesamt as 'AV Gesamt',AV_AG as 'AV AG',AV_AN as 'AV AN',PV_Gesamt as 'PV Gesamt',PV_AG  as 'PV AG',PV_AN  as 'PV AN',UV_Brutto as 'UV Brutto' FROM TORDEREL.LuG_qry_xx_Analyse_Sozialversicherung_AVPV WHERE LuGBerater = {metaData.BeraterLuG} AND LuGMandant={metaData.MandantLuG}";
                tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Sozialversicherung| SV-Werte| SV-Werte (gesetzliche Vers.)</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }

                // Shares the KV AG, KV Gesamt, PV AG and PV Gesamt aliases with other checks, but
                // comes from a different source and has its own heading.
                query = $@"SELECT PNr as Personalnummer,LK_Monat as Monat,KV_KUG as 'KV KUG',PV_KUG as 'PV KUG',KV_AG as 'KV AG',KV_Gesamt as 'KV Gesamt',PV_AG as 'PV AG',PV_Gesamt as 'PV Gesamt' FROM TORDEREL.LuG_qry_xx_Analyse_Sozialversicherung_freiwillig WHERE LuGBerater = {metaData.BeraterLuG} AND LuGMandant={metaData.MandantLuG}";
                tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Sozialversicherung| SV-Werte| SV-Werte (freiwillige Vers.)</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }

                // Its heading is word for word the same as the one two checks earlier. The two
                // tables differ only in their columns.
                query = $@"SELECT PNr as Personalnummer,LK_Monat as Monat,KV_Gesamt as 'KV Gesamt',KV_AG as 'KV AG',KV_AN as 'KV AN',RV_Gesamt as 'RV Gesamt',RV_AG  as 'RV AG',RV_AN  as 'RV AN' FROM TORDEREL.LuG_qry_xx_Analyse_Sozialversicherung_KVRV WHERE LuGBerater = {metaData.BeraterLuG} AND LuGMandant={metaData.MandantLuG}";
                tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Sozialversicherung| SV-Werte| SV-Werte (gesetzliche Vers.)</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }

                // The _lfd and _jhrl columns are aliased with "lfd" and "jährl." so that the parts
                // of the employer share stay separate in the table.
                query = $@"SELECT PNr as Personalnummer,LK_Monat as Monat,KV_Gesamt as 'KV Gesamt',KV_AG as 'KV AG',KV_AG_lfd  as 'KV AG lfd',KV_AG_jhrl as 'KV AG jährl.',PV_Gesamt as 'PV Gesamt',PV_AG as 'PV AG',PV_AG_lfd as 'PV AG lfd',PV_AG_jhrl as 'PV AG jährl.' FROM TORDEREL.LuG_qry_xx_Analyse_Sozialversicherung_privat WHERE LuGBerater = {metaData.BeraterLuG} AND LuGMandant={metaData.MandantLuG}";
                tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Sozialversicherung| SV-Werte| SV-Werte private Vers.)</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }

                // Tats_* columns are listed under the insurance branch they belong to.
                query = $@"SELECT PNr as Personalnummer,LK_Monat as Monat,Tats_KV as 'Krankenversicherung',Tats_PV as 'Pflegeversicherung',Tats_AV as 'Arbeitslosenversicherung',Tats_RV as 'Rentenversicherung' FROM TORDEREL.LuG_qry_xx_Analyse_Sozialversicherung_Tatsaechlich WHERE LuGBerater = {metaData.BeraterLuG} AND LuGMandant={metaData.MandantLuG}";
                tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Sozialversicherung| SV-Werte| SV-Werte gesetzliche Vers.| Tatsächliches Arbeitsentgelt)</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }

                // Lists the employer-side amounts, with separate columns for the West and Ost
                // variants.
                query = $@"SELECT PNr as Personalnummer,LK_Monat as Monat,VW_AG_Beitrag as 'AG-Anteil',VW_AG_WertG_West as 'AG-Anteil WGH alte BL',VW_AG_WertG_Ost as 'AG-Anteil WGH neue BL',VW_AG_Zuschuss_KUG as 'AG-Zuschuss KUG',VW_AG_Zuschuss_ATZ as 'AG-Zuschuss Altersteilzeit' FROM TORDEREL.LuG_qry_xx_Analyse_Sozialversicherung_Versorgungswerk WHERE LuGBerater = {metaData.BeraterLuG} AND LuGMandant={metaData.MandantLuG}";
                tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Sozialversicherung| SV-Werte| SV-Werte gesetzliche Vers.| Arbeitgeberzuschuss Versorgungswerk)</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }


                // Unlike the checks above, this query reads the table
                // LuG_tbl_Konvertierungsproblem with no advisor or client filter, so every row
                // present is listed. The rows are sorted by personnel number and then field. Per
                // the heading, these are values that were set to 0 in the target because they did
                // not fit its range.
                query = $@"SELECT Personalnummer,Lohnkontomonat as Monat, Feld ,Wert from TORDEREL.LuG_tbl_Konvertierungsproblem order by Personalnummer, Feld";
                tableName = "<u><b><i>Wert in Lohn und Gehalt ist größer als maximal zulässiger Wert in LODAS</i></b></u><br>In folgender Auflistung finden Sie Daten, die in LODAS aufgrund des eingeschränkten Wertebereiches im Programm nicht übernommen werden konnten. Die Werte wurden in LODAS mit 0 angelegt, da sonst die Datenübernahme nicht möglich gewesen wäre. In der Auflistung erhalten Sie eine Auflistung der in Lohn und Gehalt hinterlegten Werte. Ergänzen Sie die Werte in LODAS.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }


                // This source is filtered by temp_berater and temp_mandant instead of the
                // LuGBerater and LuGMandant columns used elsewhere, and it lists personnel numbers
                // whose BAV value differs from the payroll-account value.
                query = $@"select PNr as Personalnummer, BAV_stfrei as BAV_Wert, LSB_Lkto as Lohnkontowert from TORDEREL.LuG_qry_xx_Analyse_BAV_Lkto_Stfrei where temp_berater = {metaData.BeraterLuG} and temp_mandant = {metaData.MandantLuG}";
                tableName = "<u><b><i>Lohnkontowert BAV in der Maske Lohnkonto Ergebniswerte| Betriebliche Altersvorsorge| Davon st.frei Pensionskasse/ Pensionsfonds/ DirektVers/ Direktzusage/ Unterstützungskasse</i></b></u><br>Für die betriebliche Altersvorsorge wurden steuerfreie Bezüge ermittelt. Die erbrachten BAV-Werte folgender Personalnummern weichen allerdings von den Werten für die steuerfreien Bezüge aus dem Lohnkonto ab. Korrigieren Sie diese Werte.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }

                // A verbatim string lets the query span several lines, and the whitespace is
                // harmless to SQL. The columns show the site and company numbers with name and
                // address, so the user can create the site by hand.
                query = $@"SELECT BeschaeftNr as Beschaeftigungsbetriebsnummer,
                                           BetriebsNr as Betriebsnummer,
                                           BB_Ort as Ort,
                                           BB_PLZ as PLZ,
                                           BB_Strasse as Strasse, 
                                           BB_Name as Bezeichnung
                                          FROM TORDEREL.LuG_qry_xx_Analyse_MDT_Beschaeftigungsbetrieb where LugBerater = {metaData.BeraterLuG} and LugMandant = {metaData.MandantLuG} ";
                tableName = "<u><b><i>Mandantendaten| Sozialversicherung| Beschäftigungsbetriebe</i></b></u><br>Für folgende Beschäftigungsbetriebe wurden fünfstellige Beschätfigungsbetriebsnummern in Lohn und Gehalt hinterlegt. Diese fünfstelligen Nummern kann LODAS nicht verarbeiten. Legen Sie den Beschäftigungsbetrieb manuell in LODAS an.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }

                // The same five-digit-number check as the one before it, applied to the
                // Betriebsstaette source, with the address columns in a different order.
                query = $@"SELECT  BetriebsNr_Lfd as Betriebsstaettenummer
                                          , BetriebsNr as Betriebsnummer
                                          , BS_Name as Bezeichnung
                                          , BS_Strasse as Strasse
                                          , BS_PLZ as PLZ
                                          , BS_Ort as Ort
                                      FROM TORDEREL.LuG_qry_xx_Analyse_MDT_Betriebsstaette where  LugBerater = {metaData.BeraterLuG} and LugMandant = {metaData.MandantLuG} ";
                tableName = "<u><b><i>Mandantendaten| Sozialversicherung| Betriebsstätte</i></b></u><br>Für folgende Betriebsstätte wurden fünfstellige Betriebsstättenummern in Lohn und Gehalt hinterlegt. Diese fünfstelligen Nummern kann LODAS nicht verarbeiten. Legen Sie die Betriebsstätte manuell in LODAS an.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }

                // Bracketed aliases are used here because several names contain spaces, hyphens or
                // dots.
                query = $@"SELECT KK_Betriebsnummer as [Krankenkasse Betriebsnummer]
                                      ,BA_halb as [AV halb]
                                      ,BA_voll as [AV voll]
                                      ,KV_U1 as [Umlage-Krankheit]
                                      ,KV_U2 as [Umlage-Mutterschaft]
                                      ,Insolvenzumlage as [Umlage-Insolvenz]
                                      ,KV_allg as [KV allg]
                                      ,KV_erm as [KV erm]
                                      ,KV_geringf as [KV geringfuegig]
                                      ,RV_voll as [RV voll] 
                                      ,RV_halb as [RV halb]
                                      ,ZBF as [Zusatzbetrag frw.]
                                      ,PV_freiw as [PV freiwilig]
                                      ,PV 
                                      ,ZBP as [Zusatzbeitrag pfl.]
                                      ,PauschSt as Pauschalsteuer
                                      ,RV_geringf as [RV geringfuegig]
                                      ,KV_freiw as [KV freiwilig]
                                      ,Grund_Bezeichnung as [Grund Bezeichnung]
                                      ,KrankenkasseNr as Krankenkassenummer
                                      ,BeschaeftNr as Beschaeftigungsbetriebsnummer  
                                  FROM TORDEREL.LuG_qry_xx_Analyse_MDT_Beitragsnachweis_BeschBetr where  LugBerater = {metaData.BeraterLuG} and LugMandant = {metaData.MandantLuG} ";
                // This heading text is the same as the one used for the next check, so the two
                // tables appear with identical titles.
                tableName = "<u><b><i>Mandantendaten| Krankenkassen | Voraussuchtliche Beitragsschuld</i></b></u><br>Für folgende Beschäftigungsbetriebe wurden fünfstellige Beschätfigungsbetriebsnummern in Lohn und Gehalt hinterlegt. Diese fünfstelligen Nummern kann LODAS nicht verarbeiten. Legen Sie den Beschäftigungsbetrieb manuell in LODAS an.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }

                // Reads the ...Differenz_BeschBetr source with largely the same columns as the
                // check before it, but the employment site and health-insurance numbers come
                // first.
                query = $@"SELECT 
                                       BeschaeftNr as Beschaeftigungsbetriebsnummer
                                      ,KrankenkasseNr as Krankenkassenummer
                                      ,KV_allg as [KV allg]
                                      ,KV_erm as [KV erm]
                                      ,ZBP as [Zusatzbetrag pfl.]
                                      ,KV_geringf as [KV geringfuegig] 
                                      ,RV_voll as [RV voll] 
                                      ,RV_halb as [RV halb]
                                      ,RV_geringf as [RV geringfuegig]
                                      ,BA_voll as [AV voll]
                                      ,BA_halb as [AV halb]
                                      ,PV as PV
                                      ,KV_U1 as [Umlage-Krankheit]
                                      ,KV_U2 as [Umlage-Mutterschaft]
                                      ,Insolvenzumlage as [Umlage-Insolvenz]
                                      ,PauschSt as Pauschalsteuer
                                      ,KV_freiw as [KV frw.]
                                      ,ZBF as [Zusatzbeitrag frw.]
                                      ,PV_freiw as [PV freiwillig]
                                  FROM TORDEREL.LuG_qry_xx_Analyse_MDT_BeitragsnachweisDifferenz_BeschBetr where LugBerater = {metaData.BeraterLuG} and LugMandant = {metaData.MandantLuG} ";
                tableName = "<u><b><i>Mandantendaten| Krankenkassen | Voraussuchtliche Beitragsschuld</i></b></u><br>Für folgende Beschäftigungsbetriebe wurden fünfstellige Beschätfigungsbetriebsnummern in Lohn und Gehalt hinterlegt. Diese fünfstelligen Nummern kann LODAS nicht verarbeiten. Legen Sie den Beschäftigungsbetrieb manuell in LODAS an.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }


                // Lists, per personnel number, the employment data that is tied to a five-digit
                // employment site. Several columns keep their source names, because only some have
                // an alias.
                query = $@"SELECT PNr as Personalnummer
                                  ,BESCHAEFTIGUNGSBETRIEB as Beschaeftigungsbetriebnummer
                                  ,Ausg_Taetigkeit as [Ausgeuebte Taetigkeit]
                                  ,Schulabschluss 
                                  ,Ausbildungsabschluss
                                  ,Zeitarbeit
                                  ,Vertragsform
                                  ,BerufsBez
                                  ,Arbeitnehmertyp
                                  ,Personengruppenschluessel
                                  ,Abteilungsnummer
                                  ,Stammkostenstelle
                                  ,Stammkostentraeger
                                  ,Ausbildung_Beginn as Ausbildungsbeginn
                                  ,Ausbildung_Ende as Ausbildungsende
                                  , Ausbildung_Ende_Tatsaechlich as [Tatsaechliches Ausbildungsende]
                              FROM TORDEREL.LuG_qry_xx_Analyse_MDT_Taetigkeit_BeschBetr
                            where LugBerater = {metaData.BeraterLuG} and LugMandant = {metaData.MandantLuG} ";
                tableName = "<u><b><i>Personaldaten| Beschaeftigung | Taetigkeit </i></b></u><br>Für die folgenden Personalnummern wurden fünfstellige Beschätfigungsbetriebsnummern in Lohn und Gehalt hinterlegt. Diese fünfstelligen Nummern kann LODAS nicht verarbeiten. Legen Sie den Beschäftigungsbetrieb manuell in LODAS an.";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }



                // The next three checks run only when metaData.LSTDataToLODAS is set. When it is
                // false, the checks go straight on to the final one.
                if (metaData.LSTDataToLODAS)
                {
                    // This query has no advisor or client filter, so it lists every row in the
                    // source.
                    query = "select * FROM TORDEREL.LuG_qry_xx_Analyse_LST_Bescheinigungen_Konfessionen";
                    tableName = "<u><b><i>Lohnsteueranmeldung einer länderspezifischen Konfession</i></b></u><br>Sie übernehmen ein Mandat, für das eine quartalsweise bzw. eine jährliche Lohnsteueranmeldung erfolgen muss. Bei diesem Mandat ist mindestens ein Mitarbeiter beschäftigt, der eine länderspezifische Konfession geschlüsselt hat. Überprüfen Sie, ob für diese Konfession eine Lohnsteueranmeldung der Kirchensteuer in dem Bundesland des Arbeitgebers gültig ist und ergänzen Sie die Werte unter Mandantendaten| Steuer| Allgemeine Daten| Nebenbuchführung im Feld Eingabe länderspezifischer Werte.";
                    retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                    if (!retVal.OpSucceeded)
                    {
                        return retVal;
                    }

                    // Per the heading, this check lists the Bundesland of a client whose chamber
                    // contributions must be entered by hand.
                    query = $@"select Bundesland from TORDEREL.LuG_qry_xx_Analyse_LST_Bescheinigungen_KammerBL where LuGBerater = {metaData.BeraterLuG} and LuGMandant = {metaData.MandantLuG}";
                    tableName = "<u><b><i>Bundesland mit Kammerbeiträgen</i></b></u><br>Sie übernehmen ein Mandat, für das unter <b>Mandant| Steuer| Allgemeine Daten</b> der Länderschlüssel Bremen oder das Saarland geschlüsselt wurde.<br>Für die Lohnsteuerquartalsmeldung bzw. Lohnsteuerjahresmeldung können die Kammerbeiträge in der aktuellen Version von TORDEREL Datenübernahme nach LODAS nicht ermittelt werden.<br>Fügen Sie deshalb die Kammerbeiträge manuell unter <b>Mandant| Steuer| Allgemeine Daten| Nebenbuchführung</b> ein.<br>Ermitteln Sie zuerst die für den aktuellen Lohnsteueranmeldungszeitraum angefallenen Kammerbeiträge und wählen anschließend im Feld <b>Eingabe länderspezifischer Werte</b> den Wert <b>Beiträge zur Arbeitskammer</b>. Ergänzen Sie sodann den EUR-Betrag.";
                    retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                    if (!retVal.OpSucceeded)
                    {
                        return retVal;
                    }

                    // Filled by GetSqlQueryFromXmlDoc through an out parameter. It stays null when
                    // no query could be built.
                    StringBuilder query2;
                    // retVal is overwritten with the result of the XML lookup. A failed lookup ends
                    // the run; otherwise the branch below is chosen by whether query2 was produced.
                    retVal = _xmlDataContext.GetSqlQueryFromXmlDoc("select_LST_Zeitraum_Unterschied", metaData, null, out query2);
                    if (!retVal.OpSucceeded)
                    {
                        return retVal;
                    }
                    // When no query text was returned, this check is skipped and the run goes on.
                    // The last check then replaces retVal anyway.
                    if (query2 != null)
                    {
                        query = query2.ToString();
                        tableName = "<u><b><i>Lohnsteueranmeldungsdaten konnten nicht ermittelt werden</i></b></u><br>Sie übernehmen ein Mandat, für das eine quartalsweise bzw. eine jährliche Lohnsteueranmeldung erfolgen muss. Bei diesem Mandat ist ein Wechsel des Anmeldezeitraums erfolgt. Deshalb können die Anmeldedaten für die Lohnsteuer nicht ermittelt werden.<br>Ermitteln Sie die Werte für die Lohnsteueranmeldung manuell und tragen Sie die Werte in die Maske Mandantendaten| Steuer| Allgemeine Daten| Nebenbuchführung ein.";
                        retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                        if (!retVal.OpSucceeded)
                        {
                            return retVal;
                        }
                    }
                }

                // The last check runs for every call and reads all rows of its source, since it
                // has no filter.
                query = $@"SELECT * FROM TORDEREL.LuG_qry_xx_Analyse_AnoMitarbeiter ";
                tableName = "<u><b><i>In Lohn und Gehalt wurde der Mandant für Arbeitnehmer online freigeschaltet.</i></b></u><br>Die Registrierung muss in LODAS erneut unter Mandantendaten | Auswertungsdaten | Arbeitnehmer online durchgeführt werden. Informationen finden Sie auch in der Informationsdatenbank im Dokument 1080833. Die folgenden Personalnummern\u00A0besitzen in Lohn und Gehalt eine gültige Arbeitnehmer Online Registrierung:";
                retVal = FillWarningDataTableList(query, tableName, ref warningExportDataTableList);
                if (!retVal.OpSucceeded)
                {
                    return retVal;
                }


                // Reached only when every check returned success. An empty or null list with
                // OpSucceeded true means no warnings were found.
                retVal.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                // Only the exception message reaches the caller through ErrMsg. The same message
                // is logged at error level.
                retVal.ErrMsg = ex.Message;
                LoggingService.Log(LogLevelEnum.LL_ERROR, "GetWarningExportDataTableList(...) failed : " + ex.Message);
            }
            
            // Returns the Result from the last assignment. On success the out list holds, in check
            // order, only the tables that had rows.
            return retVal;
        }

        /// <summary>
        /// Runs one check. It adds the query's result to the list only when there are rows, and
        /// reports through the returned Result whether the query itself could be run. The list is
        /// created on demand, so passing null is allowed.
        /// </summary>
        private Result FillWarningDataTableList(string query, string tableName, ref List<DataTable> warningExportDataTableList)
        {
            // Defaults to failure, so an exception in GetDataTable is reported as failed.
            Result retVal = new Result() { OpSucceeded = false }; ;
            try
            {
                // Runs the SQL text exactly as given. All filtering is already in the query.
                DataTable warningDataTable = _db.GetDataTable(query);
                // A null table and a table with zero rows are both "nothing to warn about".
                // Neither counts as an error, and neither is added. For example, if three checks
                // return 0, 4 and 0 rows, only one table ends up in the list.
                if (warningDataTable != null && warningDataTable.Rows.Count > 0)
                {
                    // The table is renamed to the HTML heading, so the result table itself carries
                    // both the column data and its display title.
                    warningDataTable.TableName = tableName;
                    // The list is created only here, on the first table with rows. This is why the
                    // out list stays null when no check finds anything.
                    if (warningExportDataTableList == null)
                    {
                        warningExportDataTableList = new List<DataTable>();
                    }
                    // Tables are appended in call order, so the list follows the order of the
                    // checks in GetWarningDataTableList.
                    warningExportDataTableList.Add(warningDataTable);
                }

                // Success means the query ran, whether or not it found rows.
                retVal.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                // The exception is turned into a failed Result and is not rethrown. The caller
                // must check OpSucceeded to stop further checks.
                retVal.ErrMsg = ex.Message;
                LoggingService.Log(LogLevelEnum.LL_ERROR, "FillWarningExportDataTableList(...) failed : " + ex.Message);
            }

            // The list is changed through the ref parameter, so the only thing returned here is
            // the status.
            return retVal;
        }



        // Members
        private readonly DBFunctions _db;
        /// <summary>
        /// Supplies the SQL text for the check that cannot be written as a fixed string here. It is
        /// read under a key together with metaData.
        /// </summary>
        private readonly XmlDataContext _xmlDataContext;

	}
}
