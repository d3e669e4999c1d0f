/*
 * Moves one client's payroll data from the source database into record tables shaped for the
 * target system, using the single SQL connection of the injected DBFunctions. GetLuGMappingTables
 * refills the mapping tables from source views and returns select and update commands whose
 * parameters bind to the displayed column aliases, so target numbers the user enters can be saved
 * back. GetLStDate writes the tax-registration period and flags into MetaData, and
 * GetLuGImportTableList and GetWarningDataTableList read them, so it must run before both. Each
 * import table is converted by GetMappingDataLuGToLodas from the rows of the mapping definition
 * table, and values too large for the target are logged in a problem table that the warning list
 * reports afterwards. TruncateTempTables and DeleteTempTables clear the temporary and mapping
 * tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using De.Torderel.CPWS.Framework;
using De.Torderel.CPWS.Framework.Utils;

using Torderel.Custom.Pws.LuG2LODAS.Properties;
using Torderel.Custom.Pws.LuG2LODAS.Business;
using Torderel.Custom.Pws.LuG2LODAS.Presentation;

namespace Torderel.Custom.Pws.LuG2LODAS.Data
{
	/// <summary>
	/// Public methods catch exceptions, log them and report failure through Result.OpSucceeded and
	/// ErrMsg, or return null, so callers must check those values instead of relying on exceptions.
	/// Most SQL is assembled with string.Format from integers and fixed names; free text is
	/// embedded only through ToSqlText or an equivalent quote doubling.
	/// </summary>
	public class DbLugToLodas
	{

		/// <summary>
		/// The five mapping tables live under the fixed schema prefix. TruncateTempTables and
		/// DeleteTempTables find them through the LuG_map_ part of their names, so a renamed table
		/// must keep that part to still be cleared.
		/// </summary>
		private const string KKMapTable = "TORDEREL.LuG_map_KK";
		private const string LAMapTable = "TORDEREL.LuG_map_LA";
		private const string NBAMapTable = "TORDEREL.LuG_map_NBA";
		private const string BAVMapTable = "TORDEREL.LuG_map_BAV";
		private const string LASonstigeMapTable = "TORDEREL.LuG_map_LAsonstige";

		/// <summary>
		/// Column lists for the INSERT INTO ... SELECT in UpdateTable. The insert is positional, so
		/// the count and order of these columns must match the SELECT that GetLuGMappingTables
		/// builds for the same table; for this list the KK SELECT names the same nineteen columns
		/// in the same order.
		/// </summary>
		private const string KKTableColumns = "LuGBerater, LuGMandant, KK_Betriebsnummer, KK_Gesch_stellen_Nr, KK_Art, KK_Name, KK_GS_Name, KK_GF, KK_Beitragskontonummer, "
									+ "Zahlungsart, KK_Konto, KK_BLZ, KK_Bankname, KK_IBAN, KK_BIC, KK_IBANkorrekt, UmlageArt, VW, VB ";
		private const string LATableColumns = "LuGBerater, LuGMandant, LuGLANummer, LuGLAName";
		private const string NBATableColumns = "LuGBerater, LuGMandant, LuGNBANummer, LuGNBAName";
		private const string BAVTableColumns = "LuGBerater, LuGMandant, BAVName, Vertragsart ";

		#region Members
		/// <summary>
		/// Every query, reader, statement and truncate goes through this object, and its connection
		/// is the one the mapping commands are bound to.
		/// </summary>
		private DBFunctions _db;
		/// <summary>
		/// Taken once in the constructor from _db. Assigning GetDB later does not refresh it, so
		/// commands built by GetLuGMappingTables keep using the first connection.
		/// </summary>
		private SqlConnection _sqlConnection;

		/// <summary>
		/// GetConnection reads through this property, so setting it changes later GetConnection
		/// results and every method that uses _db, but not _sqlConnection.
		/// </summary>
		public DBFunctions GetDB
		{
			get 
			{
				return this._db;
			}
			set
			{
				this._db = value;
			}
		}

		/// <summary>
		/// Returns SQL text for a named query through a StringBuilder out parameter, filled from
		/// MetaData and an optional token replacement dictionary; used for the tax-period,
		/// tax-certificate and tax-registration checks.
		/// </summary>
		private Business.Xml.XmlData _xmlData = new Business.Xml.XmlData();

		
		#endregion Members

		#region Constructor
		
		/// <summary>
		/// db must be non-null and expose a Connection, because GetConnection dereferences it here;
		/// a null db makes the constructor throw.
		/// </summary>
		public DbLugToLodas(DBFunctions db)
		{
			_db = db;
			_sqlConnection = GetConnection();
		}
		
		#endregion Constructor

		#region Database

		#region Basic Methodes

		/// <summary>
		/// GetConnection()
		/// </summary>
		public SqlConnection GetConnection()
		{
			return GetDB.Connection.Connection;
		}

		/// <summary>
		/// this.Close(): closes the Database Connection.
		/// </summary>
		/// <returns>true if everthing is ok</returns>
		public Result Close()
		{
			// Starts as failed with an empty message; only the success path below flips it.
			Result result = new Result(false, "");
			try
			{
				// DisConnect
				if (_db != null)
				{
					// Closes only when not already closed. This is the same connection object held
					// in _sqlConnection and used by the mapping commands, so they refer to a
					// closed connection afterwards.
					if (_db.Connection.Connection.State != System.Data.ConnectionState.Closed)
						_db.Connection.Connection.Close();
				}

				// Also reported as success when _db is null, since there is nothing to close.
				result.OpSucceeded = true;
			}
			catch (Exception e)
			{
				result.ErrMsg = e.Message;
				LoggingService.Log(LogLevelEnum.Error, "DBSQL_CurrentDB.Close() failed : " + e.Message);
			}

			return result;
		}

		#endregion Basic Methodes

		#region Mapping Tables

		/// <summary>
		/// Refills the five mapping tables for one client, in the order KK, LA, NBA, BAV, other
		/// wage types, and returns a select and an update command for each so a data adapter can
		/// show the rows and save the target numbers. Each update parameter names a select alias as
		/// its source column, so an alias and its parameter must be changed together. The argument
		/// order is mandant, then berater.
		/// </summary>
		public Result GetLuGMappingTables(int mandant, int berater,
											ref SqlCommand selectDTableCmdKK,
											ref SqlCommand selectDTableCmdLA,
											ref SqlCommand selectDTableCmdNBA,
											ref SqlCommand selectDTableCmdBAV,
											ref SqlCommand selectDTableCmdSonsigeLA,
											ref SqlCommand updateDTableCmdKK,
											ref SqlCommand updateDTableCmdLA,
											ref SqlCommand updateDTableCmdNBA,
											ref SqlCommand updateDTableCmdBAV,
											ref SqlCommand updateDTableCmdSonstigeLA
											)
		{
			Result result = new Result();
			result.OpSucceeded = false;
			// All commands are cleared first, so after an early return the commands for the
			// failing table and every later one stay null and the caller must check each for null.
			selectDTableCmdKK = null;
			selectDTableCmdLA = null;
			selectDTableCmdNBA = null;
			selectDTableCmdBAV = null;
			selectDTableCmdSonsigeLA = null;
			updateDTableCmdKK = null;
			updateDTableCmdLA = null;
			updateDTableCmdNBA = null;
			updateDTableCmdBAV = null;
			updateDTableCmdSonstigeLA = null;

			try
			{
				#region KK
				// Restricts the view to one client and to rows with an operating number and a
				// branch number. The SELECT lists the same columns in the same order as
				// KKTableColumns, which the positional insert in UpdateTable requires. Client and
				// consultant are embedded as quoted literals although they are integers.
				string insertQueryKK = string.Format(
					"SELECT LuGBerater, LuGMandant, KK_Betriebsnummer, KK_Gesch_stellen_Nr, KK_Art, KK_Name, KK_GS_Name, KK_GF, KK_Beitragskontonummer, Zahlungsart, KK_Konto, KK_BLZ, KK_Bankname, KK_IBAN, KK_BIC, KK_IBANkorrekt, UmlageArt, VW, VB "
					+ "FROM         TORDEREL.LuG_qry_Map_KK_Liste "
					+ "WHERE     (KK_Betriebsnummer <> 0 AND KK_Betriebsnummer IS NOT NULL) AND (KK_Gesch_stellen_Nr IS NOT NULL AND KK_Gesch_stellen_Nr <> 0) AND"
					+ " (LuGMandant = '{0}') AND (LuGBerater = '{1}') "
					+ "ORDER BY LuGBerater, LuGMandant, KK_Betriebsnummer", mandant, berater);
				// UpdateTable truncates before inserting, so the mapping table holds only this
				// client's rows afterwards. On failure the method returns with OpSucceeded false
				// and all remaining commands null.
				if (!UpdateTable(KKMapTable, KKTableColumns, insertQueryKK).OpSucceeded)
				{
					return result;
				}

				// The aliases become the column headers of the DataTable the caller fills, and
				// they must equal the SourceColumn names of the update parameters below. ID is the
				// mapping table's own key and appears as Nr.
				selectDTableCmdKK = new SqlCommand(
					string.Format(
					"SELECT ID 'Nr.', KK_Betriebsnummer 'Betriebs-Nr. KK', KK_Gesch_stellen_Nr 'Geschäftsstelle', VB 'KK. f. Vers.bezug', KK_Name 'Bezeichnung', " +
										   " LodasNummer 'KK-Nr. LODAS' " +
					" FROM {0} " +
					"ORDER BY LuGBerater, LuGMandant, KK_Betriebsnummer", KKMapTable),
					_sqlConnection);

				// Only LodasNummer is written. The WHERE clause repeats ID together with the row's
				// operating number, branch and VB, all read from the row's current values, so a
				// row whose shown key values were edited matches nothing and is not updated.
				updateDTableCmdKK = new SqlCommand(
					String.Format("UPDATE {0} SET LodasNummer = @LodasNummer " +
					" WHERE (ID = @ID AND KK_Gesch_stellen_Nr = @KK_Gesch_stellen_Nr AND KK_Betriebsnummer = @KK_Betriebsnummer and VB = @KK_VB)",
						KKMapTable),
						_sqlConnection);
				// The third argument is the parameter size, the fourth binds the parameter to the
				// aliased DataTable column, so each edited row supplies its own values.
				updateDTableCmdKK.Parameters.Add("@ID", SqlDbType.Int, 5, "Nr.");
				updateDTableCmdKK.Parameters.Add("@KK_Betriebsnummer", SqlDbType.Int, 9, "Betriebs-Nr. KK");
				updateDTableCmdKK.Parameters.Add("@LodasNummer", SqlDbType.Int, 5, "KK-Nr. LODAS");
				updateDTableCmdKK.Parameters.Add("@KK_Gesch_stellen_Nr", SqlDbType.Int, 5, "Geschäftsstelle");
				updateDTableCmdKK.Parameters.Add("@KK_VB", SqlDbType.VarChar, 1, "KK. f. Vers.bezug");

				#endregion KK

				#region LA
				// The same variable holds each section's SELECT in turn. DISTINCT folds repeated
				// rows from the view so each wage-type number and name pair is inserted once.
				insertQueryKK = string.Format(
					"SELECT DISTINCT {0} FROM TORDEREL.LuG_qry_Map_LA_Liste " +
					"WHERE (LuGMandant = '{1}' AND LuGBerater = '{2}' AND (LuGLANummer <> 0 AND LuGLANummer IS NOT NULL)) " +
					"ORDER BY LuGBerater, LuGMandant, LuGLANummer", LATableColumns, mandant, berater);
				if (!UpdateTable(LAMapTable, LATableColumns, insertQueryKK).OpSucceeded)
				{
					return result;
				}

				// Besides the target number, the master wage type (shown as Stammlohnart) is
				// offered for editing.
				selectDTableCmdLA = new SqlCommand(
					string.Format(
					"SELECT ID 'Nr.', LuGLANummer 'LA.-Nr', LuGLAName 'Bezeichnung', LodasLANummer 'LA-Nr. LODAS', LodasLAStamm 'Stammlohnart' " +
					" FROM {0} " +
					"ORDER BY LuGBerater, LuGMandant, LuGLANummer ", LAMapTable),
					_sqlConnection);

				// Writes both the target number and the master wage type, matching on ID plus the
				// source number and name.
				updateDTableCmdLA = new SqlCommand(
					string.Format(
					"UPDATE {0} SET  LodasLANummer = @LodasLANummer, LodasLAStamm = @LodasLAStamm " +
					"WHERE (ID = @ID  AND  LuGLANummer = @LuGLANummer AND LuGLAName = @LuGLAName)", LAMapTable),
						_sqlConnection);
				// Sizes follow the mapping table columns: the source number may have up to nine
				// digits, the name fifty characters.
				updateDTableCmdLA.Parameters.Add("@ID", SqlDbType.Int, 5, "Nr.");
				updateDTableCmdLA.Parameters.Add("@LuGLANummer", SqlDbType.Int, 9, "LA.-Nr");
				updateDTableCmdLA.Parameters.Add("@LuGLAName", SqlDbType.VarChar, 50, "Bezeichnung");
				updateDTableCmdLA.Parameters.Add("@LodasLANummer", SqlDbType.Int, 5, "LA-Nr. LODAS");
				updateDTableCmdLA.Parameters.Add("@LodasLAStamm", SqlDbType.Int, 5, "Stammlohnart");

				#endregion LA

				#region NBA
				// Same pattern as the wage types, for net additions and deductions: DISTINCT per
				// number and name, one client only.
				insertQueryKK = string.Format(
					"SELECT DISTINCT {0} FROM TORDEREL.LuG_qry_Map_NBA_Liste " +
					"WHERE (LuGMandant = '{1}' AND LuGBerater = '{2}' AND (LuGNBANummer <> 0 AND LuGNBANummer IS NOT NULL)) " +
					"ORDER BY LuGBerater, LuGMandant, LuGNBANummer", NBATableColumns, mandant, berater);
				if (!UpdateTable(NBAMapTable, NBATableColumns, insertQueryKK).OpSucceeded)
				{
					return result;
				}

				// Only the target number column is meant to be edited here; the source number and
				// name identify the row.
				selectDTableCmdNBA = new SqlCommand(
					string.Format(
					"SELECT ID 'Nr.', LuGNBANummer 'NB/NA-Nummer', LuGNBAName 'Nettobezug/ -abzug-Bezeichnung', LodasNBANummer 'Nr. LODAS' " +
					" FROM {0} " +
					"ORDER BY LuGBerater, LuGMandant, LuGNBANummer ", NBAMapTable),
					_sqlConnection);

				// Matches on ID, source number and name, so edits to the number or name column
				// make the row unmatched.
				updateDTableCmdNBA = new SqlCommand(
					String.Format("UPDATE {0} SET LodasNBANummer = @LodasNBANummer " +
					"WHERE (ID = @ID AND LuGNBANummer = @LuGNBANummer AND LuGNBAName = @LuGNBAName )",
						NBAMapTable),
						_sqlConnection);
				updateDTableCmdNBA.Parameters.Add("@ID", SqlDbType.Int, 5, "Nr.");
				updateDTableCmdNBA.Parameters.Add("@LuGNBANummer", SqlDbType.Int, 9, "NB/NA-Nummer");
				updateDTableCmdNBA.Parameters.Add("@LuGNBAName", SqlDbType.VarChar, 50, "Nettobezug/ -abzug-Bezeichnung");
				updateDTableCmdNBA.Parameters.Add("@LodasNBANummer", SqlDbType.Int, 5, "Nr. LODAS");

				#endregion NBA

				#region BAV
				// The column list is written out instead of using BAVTableColumns, but in the same
				// order, which the positional insert requires.
				insertQueryKK = string.Format(
					"SELECT DISTINCT  LuGBerater, LuGMandant, BAVName, Vertragsart FROM TORDEREL.LuG_qry_Map_BAV_Liste " +
					"WHERE (LuGMandant = '{0}' AND LuGBerater = '{1}' AND (Vertragsart <> 0 AND Vertragsart IS NOT NULL)) ORDER BY LuGBerater, LuGMandant, Vertragsart ", mandant, berater);
                

				// As in the other sections, a failed refill returns at once and leaves the BAV
				// commands and the other-wage-type commands null.
				if (!UpdateTable(BAVMapTable, BAVTableColumns, insertQueryKK).OpSucceeded)
				{
					return result;
				}

				// Contracts have no source number column, so rows are ordered only by consultant
				// and client and identified by ID and name.
				selectDTableCmdBAV = new SqlCommand(
					string.Format(
					"SELECT ID 'Nr.', BAVName 'Vertragstyp der Betrieblichen Altersvorsorge', BAVNummer 'Nettoabzug LODAS' " +
					" FROM {0} " +
					"ORDER BY LuGBerater, LuGMandant ", BAVMapTable),
					_sqlConnection);
				
				// Writes only the target deduction number for the contract type.
				updateDTableCmdBAV = new SqlCommand(
					String.Format("UPDATE {0} SET BAVNummer = @BAVNummer " +
					"WHERE (ID = @ID AND BAVName = @BAVName )",
						BAVMapTable),
						_sqlConnection);
				// The target number is bound with size nine here, unlike the size five used for
				// target numbers in the other tables.
				updateDTableCmdBAV.Parameters.Add("@ID", SqlDbType.Int, 5, "Nr.");
				updateDTableCmdBAV.Parameters.Add("@BAVNummer", SqlDbType.Int, 9, "Nettoabzug LODAS");
				updateDTableCmdBAV.Parameters.Add("@BAVName", SqlDbType.VarChar, 50, "Vertragstyp der Betrieblichen Altersvorsorge");

				#endregion BAV

				#region LAsonstige

				//--statische LA
				ExecuteQuery("TRUNCATE TABLE TORDEREL.LuG_map_LAsonstige");

				// The other-wage-types table is emptied just before this through ExecuteQuery,
				// whose result is not checked, and is then refilled with fixed rows: the first
				// group when the temp working-time-account table has rows, the second when the
				// company-car table has rows. The target number starts as NULL for the user to
				// fill in. These inserts list LuGMandant before LuGBerater and format mandant and
				// berater in that order.
				string insertQueryLAsonstige = string.Format(@"Insert into TORDEREL.LuG_map_LAsonstige
                        ( LuGMandant, LuGBerater, LuGLAName, LodasLANummer, LodasLAStamm)
                        VALUES ( {0}, {1}, 'Az-Konto manuell', NULL, 460),
	                           ( {0}, {1}, 'Ausgleich Az-Konto', NULL, 461),
	                           ( {0}, {1}, 'Automatik Az-Konto', NULL, 462)", mandant,berater);
				//--statische LA
				string insertQueryLAsonstige2 = string.Format(@"Insert into TORDEREL.LuG_map_LAsonstige
                        ( LuGMandant, LuGBerater, LuGLAName, LodasLANummer, LodasLAStamm)
                        VALUES ( {0}, {1}, 'Privatfahrten', NULL, 873),
	                           ( {0}, {1}, 'Whg/Arbeit ST+SV pfl', NULL, 874),
	                           ( {0}, {1}, 'Whg/Arbeit p. St.', NULL, 875),
	                           ( {0}, {1}, 'Familienheimfahrten', NULL, 876),
	                           ( {0}, {1}, 'Zuzahl. Firmenw. stpfl.', NULL, 881),
	                           ( {0}, {1}, 'Zuzahl. Firmenw. p.St.', NULL, 882)"
				, mandant, berater);

				// Both temp tables are read in full, without a client filter; only their row
				// counts are used.
				DataTable dataTableAZK = new DataTable("AZK");
				{
					using (SqlDataAdapter dataAdapterAZK = new SqlDataAdapter("SELECT * FROM TORDEREL.TBL_TMP_MDT_AZK", _sqlConnection))
					{
						dataAdapterAZK.Fill(dataTableAZK);
					}
				}

				DataTable dataTableFZW = new DataTable("Firmenwagen");
				{
					using (SqlDataAdapter dataAdapterFZW = new SqlDataAdapter("SELECT *  FROM TORDEREL.TBL_TMP_MDT_FIRMENWAGEN", _sqlConnection))
					{
						dataAdapterFZW.Fill(dataTableFZW);
					}
				}

				// With both temp tables empty the method succeeds with the select and update
				// commands for other wage types left null, so callers must treat null as nothing
				// to map.
				if (dataTableAZK.Rows.Count == 0 && dataTableFZW.Rows.Count == 0)
				{
					result.OpSucceeded = true;
					return result;
				}
				// Each group is inserted independently, so a client with only company-car data
				// gets only the second group.
				if (dataTableAZK.Rows.Count != 0)
				{
					ExecuteQuery(insertQueryLAsonstige);
				}
				if (dataTableFZW.Rows.Count != 0)
				{
					ExecuteQuery(insertQueryLAsonstige2);
				}
				// Rows are ordered only by consultant and client, so within a client they appear
				// in table order.
				selectDTableCmdSonsigeLA = new SqlCommand(
					string.Format(
					"SELECT ID 'Nr.', LuGLAName 'Bezeichnung',  LodasLAStamm 'Stammlohnart', LodasLANummer 'LA- Nr. LODAS' " +
					" FROM {0} " +
					"ORDER BY LuGBerater, LuGMandant ", LASonstigeMapTable),
					_sqlConnection);

				// Rows are matched by ID and master wage type, so only the target number column
				// takes edits.
				updateDTableCmdSonstigeLA = new SqlCommand(
					String.Format("UPDATE {0} SET LodasLANummer = @LodasLANummer " +
					"WHERE (ID = @ID AND LodasLAStamm = @LodasLAStamm )",
						LASonstigeMapTable),
						_sqlConnection);
				// The master wage type is bound as text of up to fifty characters while the column
				// is shown as numbers.
				updateDTableCmdSonstigeLA.Parameters.Add("@ID", SqlDbType.Int, 5, "Nr.");
				updateDTableCmdSonstigeLA.Parameters.Add("@LodasLANummer", SqlDbType.Int, 5, "LA- Nr. LODAS");
				updateDTableCmdSonstigeLA.Parameters.Add("@LodasLAStamm", SqlDbType.VarChar, 50, "Stammlohnart");

				#endregion LAsonstige

				// Reached only when all five tables were refilled and every command built.
				result.OpSucceeded = true;
			}
			catch (Exception e)
			{
				// The error is logged and returned in ErrMsg; commands built before the failure
				// are still handed back.
				result.ErrMsg = e.Message;
				LoggingService.Log(LogLevelEnum.Error, "GetLUGMappingTables(...) failed : " + e.Message);
			}
			return result;
		}
		#endregion Mapping Tables

		#region Import

		/// <summary>
		/// Reads the list of source objects to import for the installed target version and loads
		/// each non-empty one for the current client. MetaData must already hold the tax period and
		/// the transfer flag that GetLStDate sets. Each loaded table is renamed tblImport_ plus the
		/// list row's fourth column, which CreateMappingTablesInfos later splits on '_' to find its
		/// mapping rows.
		/// </summary>
		public Result GetLuGImportTableList(out List<DataTable> importDataTableList, MetaData metaData)
		{
			Result result = new Result() { OpSucceeded = false };
			// Stays null when the list query returns no rows or null, so callers must handle a
			// null list even on success.
			importDataTableList = null;
			try
			{
				double version ;
				try
				{				  
				    // A failure to read the version is rethrown with a readable message, so the
				    // outer catch reports that message in ErrMsg.
				    version = Common.GetVersionAsDouble(Common.LODASConfig.ComponentId, "1.0", "DATA");
				}
				catch (Exception ex)
				{
					throw new Exception("LODAS Version konnte nicht ermittelt werden.",ex);
				}
				// Example: a version of 10.4 or higher selects the rows flagged Version1040,
				// anything lower, say 10.2, the rows flagged Version1020. Ordering by TableType
				// and TabImportID fixes the order in which tables are loaded and later converted.
				string selectQuery = version >= 10.4 ? "SELECT * FROM TORDEREL.LuG_tbl_ImportList where Version1040 = 1 ORDER BY TableType, TabImportID " : "SELECT * FROM TORDEREL.LuG_tbl_ImportList where Version1020 = 1 ORDER BY TableType, TabImportID ";
				DataTable tableList = _db.GetDataTable(selectQuery );
				
				if (tableList != null)
				{
					if (tableList.Rows.Count > 0)
					{
						importDataTableList = new List<DataTable>();
					}
                      
					// Einlesen
					for (int rowIndex = 0; rowIndex < tableList.Rows.Count; rowIndex++)
					{
						#region InsertEintrag					
						// Column 1 of the list row holds the source view or table name; rows
						// without a name are skipped.
						if (!string.IsNullOrEmpty(tableList.Rows[rowIndex].ItemArray[1].ToString()))
						{
							string sqlString = "";

							// The tax-certificate entry is not read directly: when LSTDataToLODAS
							// is set, a named query is built with the <lstmonat> token replaced by
							// LSTDateTo as dd.MM.yyyy. When the flag is off, sqlString stays empty
							// and the entry is skipped.
							if ("LuG_qry_xx_MDT_LStBescheinigung" == tableList.Rows[rowIndex].ItemArray[1].ToString())
							{
								if (metaData.LSTDataToLODAS)
								{
									StringBuilder sb = new StringBuilder();
									Dictionary<string, string> replacement = new Dictionary<string, string>();
									replacement.Add("<lstmonat>", metaData.LSTDateTo.ToString("dd.MM.yyyy"));
									// result is overwritten by this call, but OpSucceeded is set
									// again after the loop, so its outcome does not decide the
									// method's result.
									result = _xmlData.GetSqlQuery("select_qry_xx_LSt_Bescheinigung", metaData, replacement, out sb);
									if (sb != null)
									{
										sqlString = sb.ToString();
									}
								}
							}
							else
							{
								// Every other entry reads all columns of the named object under
								// the fixed schema prefix for the consultant and client.
								sqlString = string.Format("SELECT * FROM TORDEREL.{0} WHERE LuGBerater = {1} AND LuGMandant = {2}",
										tableList.Rows[rowIndex].ItemArray[1].ToString(), metaData.ConsultLuG, metaData.ClientLuG);
							}

							if (!string.IsNullOrEmpty(sqlString))
							{
								DataTable dataTable = null;
								// A failed read is logged and that entry skipped, so one broken
								// source does not stop the remaining tables.
								try
								{
									dataTable = _db.GetDataTable(sqlString);
								}
								catch (Exception e)
								{
									LoggingService.Log(LogLevelEnum.Error, "GetLuGImportTableList(...) failed : Die Tabelle " + tableList.Rows[rowIndex].ItemArray[1].ToString() + "  konnte nicht eingelesen werden. " + e.Message);
								}
								// Empty or unread tables are not added, so the converter never
								// receives a table without rows.
								if (dataTable != null && 0 < dataTable.Rows.Count)
								{
									// Example: a fourth column value of 12 names the table
									// tblImport_12. The value must not contain '_', otherwise
									// CreateMappingTablesInfos gets three parts from the split and
									// fails.
									dataTable.TableName = string.Format("tblImport_{0}", tableList.Rows[rowIndex].ItemArray[3]);
									importDataTableList.Add(new DataTable());
									importDataTableList[importDataTableList.Count - 1] = dataTable;
								}
							}
						}
						#endregion InsertEintrag
					}
				}				

				// Set even when individual tables could not be read, since those errors were only
				// logged.
				result.OpSucceeded = true;
			}
			catch (Exception e)
			{
				result.ErrMsg = e.Message;
				LoggingService.Log(LogLevelEnum.Error, "GetLuGImportTableList(...) failed : " + result.ErrMsg);
			}
			return result;
		}
		#endregion Import

		/// <summary>
		/// Empties every base table whose name contains TBL_TMP_ or LuG_map_, for all clients at
		/// once. Names come from INFORMATION_SCHEMA across all schemas, but each is truncated under
		/// the fixed schema prefix.
		/// </summary>
		public Result TruncateTempTables()
		{
			Result result = new Result();
			result.OpSucceeded = false;
			

			try
			{
				string sqlQuery = string.Format("SELECT table_name as Name FROM INFORMATION_SCHEMA.TABLES where TABLE_TYPE = 'BASE TABLE'");

				DataTable dataTable = _db.GetDataTable(sqlQuery);
                
				string tableName = "";
                
				for (int rowIndex = 0; rowIndex < dataTable.Rows.Count; rowIndex++)
				{
					tableName = dataTable.Rows[rowIndex].ItemArray[0].ToString();

					// IndexOf is case-sensitive and matches the marker anywhere in the name.
					if (0 <= tableName.IndexOf("TBL_TMP_") || 0 <= tableName.IndexOf("LuG_map_"))
					{
						// Each truncate's Result replaces the previous one. A failed truncate does
						// not stop the loop, and OpSucceeded is set true after it, so only an
						// exception makes the method fail; ErrMsg may still carry the last
						// truncate's message.
						result = _db.TruncateTable("TORDEREL."+tableName);
					}
				}

				result.OpSucceeded = true;
			}
			catch (Exception e)
			{
				result.ErrMsg = e.Message;
				LoggingService.Log(LogLevelEnum.Error, "TruncateTempTables(...) failed : " + e.Message);
			}

			return result;
		}

		/// <summary>
		/// Removes only one client's rows from the same tables TruncateTempTables empties. The
		/// argument order is berater, then mandant, the reverse of GetLuGMappingTables.
		/// </summary>
		public Result DeleteTempTables(int berater, int mandant)
		{
			Result result = new Result();
			result.OpSucceeded = false;

			try
			{
				string sqlQuery = string.Format("SELECT table_name as Name FROM INFORMATION_SCHEMA.TABLES where TABLE_TYPE = 'BASE TABLE'");

				DataTable dataTable = _db.GetDataTable(sqlQuery);

				string tableName = "";
				string deleteQuery = "";

				for (int rowIndex = 0; rowIndex < dataTable.Rows.Count; rowIndex++)
				{
					deleteQuery = "";
					tableName = dataTable.Rows[rowIndex].ItemArray[0].ToString();

					// Temp tables are filtered on temp_berater and temp_mandant, mapping tables on
					// LuGBerater and LuGMandant. A name containing both markers is handled as a
					// temp table because that test comes first.
					if (0 <= tableName.IndexOf("TBL_TMP_"))
					{
						deleteQuery = string.Format("DELETE FROM TORDEREL.{0} WHERE temp_berater = {1} AND temp_mandant = {2};",
								tableName, berater, mandant);
					}
					else if (0 <= tableName.IndexOf("LuG_map_"))
					{
						deleteQuery = string.Format("DELETE FROM TORDEREL.{0} WHERE LuGBerater = {1} AND LuGMandant= {2};", 
							tableName, berater, mandant);
					}

					// Tables matching neither marker get no statement. As in TruncateTempTables, a
					// failed delete does not stop the loop and does not change the final
					// OpSucceeded.
					if ("" != deleteQuery)
					{
						result = _db.ExecuteStmt(deleteQuery);
					}
				}

				result.OpSucceeded = true;
			}
			catch (Exception e)
			{
				result.ErrMsg = e.Message;
				LoggingService.Log(LogLevelEnum.Error, "DeleteTempTables(...) failed : " + e.Message);
			}

			return result;
		}

		/// <summary>
		/// Converts one import table into a target-shaped table and appends it to
		/// exportDataTableList when any row survives; the list must already exist. Column
		/// definitions come from CreateMappingTablesInfos, and each value is copied, translated
		/// through the value-range table, capped, reformatted or nulled according to its mapping
		/// row. Capped values are logged in the conversion problem table, which
		/// GetWarningDataTableList reads, so conversion must run before the warnings.
		/// </summary>
		public Result GetMappingDataLuGToLodas(DataTable sourceDataTable, ref List<DataTable> exportDataTableList)
		{
			Result result = new Result();
			result.OpSucceeded = false;

			try
			{
				List<LuGToLodasMappingField> tableInfo = new List<LuGToLodasMappingField>();
				bool bLKMonth = false;
				string tableName;

				// Also returns the target table name from the first mapping row and whether the
				// source carries a temp_monat column.
				result = CreateMappingTablesInfos(sourceDataTable, out tableName, out tableInfo, out bLKMonth);
				if (!result.OpSucceeded)
				{
					return result;
				}

				// An empty list is not null, so a table without matching mapping rows continues
				// with no mapped columns.
				if (tableInfo == null)
				{
					result.OpSucceeded = false;
					result.ErrMsg = "Keine Infos über den Feldern!";
					return result;
				}

				// export dataTable list
				DataTable dataTable = new DataTable(tableName);

				// Example: five mapping rows plus temp_monat give a field list of six, the last
				// slot holding temp_monat.
				int count = tableInfo.Count;
				if (bLKMonth) //+1
				{
					count++;
				}

				string[] fieldlist = new string[count];
				
				
				// create export dataTable columns
				for (int i = 0; i < tableInfo.Count; i++)
				{
					// Target columns are named by the short target name and typed by UmsTyp, while
					// fieldlist keeps the source names in the same mapping-ID order, so target
					// column i corresponds to selected source column i.
					CreateTableColumn(tableInfo[i], ref dataTable);
					fieldlist[i] = tableInfo[i].FieldNameFS;
				}
				if (bLKMonth)
				{
					// temp_monat is added last to both the field list and the target table so the
					// row loop can recognise it by position.
					fieldlist[fieldlist.Length-1] = "temp_monat";
					dataTable.Columns.Add(fieldlist[fieldlist.Length - 1], typeof(String));
				}

				// get SourceComun
				DataView dataView = sourceDataTable.DefaultView;
				// ToTable with distinct true keeps only the listed columns, in fieldlist order,
				// and drops duplicate rows. A field name that is not a source column makes it
				// throw, which the catch below reports.
				DataTable selSourceDataTable = (DataTable)dataView.ToTable(sourceDataTable.TableName, true, fieldlist);
				bool check = false;
				// fill export dataTable
				for (int rowInd = 0; rowInd < selSourceDataTable.Rows.Count; rowInd++)
				{
					// i advances together with colInd, so it always equals colInd and indexes both
					// the new row and the mapping list.
					int i = 0;
					DataRow row = dataTable.NewRow();
					// check becomes true once any value in the row is non-empty; rows whose values
					// are all DBNull or empty text are not added.
					check = false;

					for (int colInd = 0; colInd < selSourceDataTable.Columns.Count; colInd++)
					{
						// DBNull and empty text both end up as DBNull in the else branch, whatever
						// the mapping row says.
						if (DBNull.Value != selSourceDataTable.Rows[rowInd].ItemArray[colInd] &&
							!string.IsNullOrEmpty(selSourceDataTable.Rows[rowInd].ItemArray[colInd].ToString()))
						{
							//mindst. die ersten 3 String Werte nicht leer
							//deshalb wird nur vorhandenen Zeilen bearbeitet
							//sonst rows errstellen nur mit Null-Werten
							if (!check)
								check= true;
							// Both conditions are evaluated with &; when temp_monat is present,
							// the last column has no mapping row and is copied unchanged, which
							// also keeps tableInfo from being indexed past its end.
							if(colInd == selSourceDataTable.Columns.Count -1 & bLKMonth)
							{
								row[i] = selSourceDataTable.Rows[rowInd].ItemArray[colInd];
							}

							else if (tableInfo[colInd].WerteBereich)
							{
								// Value-range fields are translated through the lookup table. When
								// no match is found, GetFieldMappingValue reports failure and the
								// cell keeps the new row's default, DBNull.
								object outValue = null;
								if (GetFieldMappingValue(tableInfo[colInd], selSourceDataTable.Rows[rowInd].ItemArray[colInd], out outValue).OpSucceeded)
								{
									if (outValue != null)
									{
										row[i] = outValue;
									}
									else
									{
										row[i] = DBNull.Value;
									}
								}
							}							
							else if(1 <= tableInfo[colInd].ConvertProblem)
							{
								//erkannt 1: Ganzzahl & Gesamtanteil -NKanteil, kappen
								//erkannt 2: Zeit, bereinigen auf Wertebereich -verschieben auf den vorherigen Gültigkeit-
								//erkannt 3: TORDEREL.LuG_qry_xx_Analyse_MDT_Gesellschafter_Anteil, zu prüfen
								if(1 == tableInfo[colInd].ConvertProblem)
								{
									// max1 is the number of integer digits, total places minus
									// decimal places. Example: Stellen 7 and NKStellen 2 give a
									// limit of 10^5, so 123456.78 is logged and written as 0 while
									// 99999.99 is copied. The value's text must parse as a double
									// in the current culture, or the exception ends this table's
									// conversion.
									Int32 max1 = tableInfo[colInd].Stellen - tableInfo[colInd].NKStellen;
									if(System.Math.Pow(10.0, (double)max1) <= double.Parse(selSourceDataTable.Rows[rowInd].ItemArray[colInd].ToString()))
									{
										// Logs the first selected column, a fixed month text, the
										// long target field name and the original value, each
										// quoted through ToSqlText.
										ExecuteQuery(string.Format("insert into TORDEREL.LuG_tbl_Konvertierungsproblem values ('{0}','01/1900','{1}','{2}')",
											ToSqlText(selSourceDataTable.Rows[rowInd].ItemArray[0]), ToSqlText(tableInfo[colInd].FieldLngNameLS), ToSqlText(selSourceDataTable.Rows[rowInd].ItemArray[colInd])));
										row[i] = 0;
									}
									else{
										row[i] = selSourceDataTable.Rows[rowInd].ItemArray[colInd];    
									}
								}
								else if(2 == tableInfo[colInd].ConvertProblem)
								{
									// Same cap as case 1, but the month text is built from the
									// second selected column's text: its first two characters and
									// characters seven to ten joined by a slash, so that text must
									// be at least ten characters long.
									Int32 max1 = tableInfo[colInd].Stellen - tableInfo[colInd].NKStellen;
									if(System.Math.Pow(10.0, (double)max1) <= double.Parse(selSourceDataTable.Rows[rowInd].ItemArray[colInd].ToString()))
									{
										ExecuteQuery(string.Format("insert into TORDEREL.LuG_tbl_Konvertierungsproblem values ('{0}','{1}','{2}','{3}')",
											ToSqlText(selSourceDataTable.Rows[rowInd].ItemArray[0]), ToSqlText(selSourceDataTable.Rows[rowInd].ItemArray[1].ToString().Substring(0 , 2)  +  "/" + selSourceDataTable.Rows[rowInd].ItemArray[1].ToString().Substring(6 , 4)) , ToSqlText(tableInfo[colInd].FieldLngNameLS), ToSqlText(selSourceDataTable.Rows[rowInd].ItemArray[colInd])));
										row[i] = 0;
									}
									else{
										row[i] = selSourceDataTable.Rows[rowInd].ItemArray[colInd];    
									}
								}
								else
								{
									// Same cap for every other problem code; the logged row here
									// holds 0, the fixed month text, the long field name and the
									// first selected column's value.
									Int32 max1 = tableInfo[colInd].Stellen - tableInfo[colInd].NKStellen;
									if(System.Math.Pow(10.0, (double)max1) <= double.Parse(selSourceDataTable.Rows[rowInd].ItemArray[colInd].ToString()))
									{
										ExecuteQuery(string.Format("insert into TORDEREL.LuG_tbl_Konvertierungsproblem values (0,'01/1900','{0}','{1}')",
											ToSqlText(tableInfo[colInd].FieldLngNameLS), ToSqlText(selSourceDataTable.Rows[rowInd].ItemArray[0])));
										row[i] = 0;
									}
									else{
										row[i] = selSourceDataTable.Rows[rowInd].ItemArray[colInd];    
									}
								}                                
							}
							else if ("LK_MONAT" == tableInfo[colInd].FieldNameFS)
							{
								// Reduces a date to its month number; example: a date in month 3
								// is written as 3 into the target column.
								row[i] = Convert.ToInt32(Convert.ToDateTime(selSourceDataTable.Rows[rowInd].ItemArray[colInd]).ToString("MM"));
							}
							else if ("FIBU_MA_GRUPPE" == tableInfo[colInd].FieldNameFS)
							{
								// A group number of 0 becomes the text Standard, any other value
								// is copied; the value must convert to Int32 for the comparison.
								if (Convert.ToInt32(selSourceDataTable.Rows[rowInd].ItemArray[colInd]) == 0)
								{
									row[i] = "Standard";
								}
								else
								{
									row[i] = selSourceDataTable.Rows[rowInd].ItemArray[colInd];
								}
							}
							else if ("System.DateTime" == dataTable.Columns[colInd].DataType.FullName)
							{
								// The text NULL in a date column becomes a real DBNull. The type
								// check reads the target column at colInd, which is the same
								// column as i.
								if ("NULL" == selSourceDataTable.Rows[rowInd].ItemArray[colInd].ToString())
								{
									row[i] = DBNull.Value;
								}
								else
								{
									row[i] = selSourceDataTable.Rows[rowInd].ItemArray[colInd];
								}
							}
							else
							{
								row[i] = selSourceDataTable.Rows[rowInd].ItemArray[colInd];
							} 

						}
						else
						{
							// Empty or DBNull source values always become DBNull, even for
							// value-range and capped fields.
							row[i] = DBNull.Value;
						}
						i++;
					}

                        if (check== true)
                        {
                            dataTable.Rows.Add(row);
                        }
				}
				// A table whose rows were all empty is not appended.
				if(dataTable.Rows.Count >0)
				{
					exportDataTableList.Add(dataTable);
				}

				// Disposes the reduced copy and the source table's default view once the rows have
				// been copied.
				selSourceDataTable.Dispose();
				dataView.Dispose();
				
				result.OpSucceeded = true;
			}
			catch(Exception e)
			{
				// Returns with OpSucceeded false; nothing was appended because the append happens
				// only after the loop finishes.
				result.ErrMsg = e.Message;
				LoggingService.Log(LogLevelEnum.Error, "GetMappingLuGToLodas(DataTable sourceDataTable, ref  List<DataTable> exportDataTableList) failed : " + e.Message);
				return result;
			}

			return result;
		}		

		/// <summary>
		/// Runs a statement through _db and returns its Result. An empty string fails without
		/// running anything; an exception is logged and leaves OpSucceeded false with an empty
		/// ErrMsg.
		/// </summary>
		public Result ExecuteQuery(string sqlQuery)
		{
			Result result = new Result(false, "");
			try
			{
				if (string.IsNullOrEmpty(sqlQuery))
				{
					result.ErrMsg = "DbLugToLodas.ExecuteQuery() failed : die Abfrage-String ist leer";
					LoggingService.Log(LogLevelEnum.Error, "DbLugToLodas.ExecuteQuery() failed : die Abfrage-String ist leer");
					return result;
				}
				result = _db.ExecuteStmt(sqlQuery);                
			}
			catch (Exception e)
			{
				LoggingService.Log(LogLevelEnum.Error, "DbLugToLodas.ExecuteQuery() failed : " + e.Message);
			}

			return result;
		}

		/// <summary>
		/// Returns null instead of throwing, so callers must check for null before using the table.
		/// </summary>
		public DataTable GetDataTable(string sqlQuery)
		{
			try
			{
				return _db.GetDataTable(sqlQuery);
			}
			catch (Exception e)
			{
				LoggingService.Log(LogLevelEnum.Error, "DbLugToLodas.ExecuteQuery() failed : " + e.Message);
				return null;
			}
		}

		/// <summary>
		/// Passes the query to _db.GetResultColumn and returns null on an exception; GetLStDate
		/// reads the first element of the result.
		/// </summary>
		public string[] GetResultColumn(string sqlQuery)
		{
			try
			{
				return _db.GetResultColumn(sqlQuery);
			}
			catch (Exception e)
			{
				LoggingService.Log(LogLevelEnum.Error, "DbLugToLodas.ExecuteQuery() failed : " + e.Message);
				return null;
			}
		}
		/// <summary>
		/// Same wrapper around _db.GetResultRow, returning null on an exception.
		/// </summary>
		public string[] GetResultRow(string sqlQuery)
		{
			try
			{
				return _db.GetResultRow(sqlQuery);
			}
			catch (Exception e)
			{
				LoggingService.Log(LogLevelEnum.Error, "DbLugToLodas.ExecuteQuery() failed : " + e.Message);
				return null;
			}
		}

		/// <summary>
		/// Decides the tax-registration period and whether tax-registration data is transferred,
		/// writing LSTDateFrom, LSTDateTo and LSTDataToLODAS into metaData. GetLuGImportTableList
		/// and GetWarningDataTableList depend on these values, so this must run before them.
		/// </summary>
		public Result GetLStDate(ref MetaData metaData)
		{
			Result result = new Result(false, "");

			try
			{
				StringBuilder sb = new StringBuilder();
				// The first value of this query gives the registration interval; a null or empty
				// result from GetResultColumn takes the no-result path below.
				result = _xmlData.GetSqlQuery("select_LST_Zeitraum_Ohne_Unterschied", metaData, null, out sb);

				string[] queryResult = GetResultColumn(sb.ToString());

				if (queryResult != null && queryResult.Length != 0)
				{
					string erg = queryResult[0];
					int monthFrom = 0;
					int monthTo = 0;

					// The period is derived from the day after DateTo. Example: a DateTo at the
					// end of month 6 gives a day in month 7, so "vjhl" selects months 7 to 9,
					// while "jhl" always selects months 1 to 12.
					DateTime nextmonth = metaData.DateTo.AddDays(1);

					if (erg == "vjhl")
					{
						if (1 == nextmonth.Month || 2 == nextmonth.Month || 3 == nextmonth.Month)
						{
							monthFrom = 1;
							monthTo = 3;
						}
						else if (4 == nextmonth.Month || 5 == nextmonth.Month || 6 == nextmonth.Month)
						{
							monthFrom = 4;
							monthTo = 6;
						}
						else if (7 == nextmonth.Month || 8 == nextmonth.Month || 9 == nextmonth.Month)
						{
							monthFrom = 7;
							monthTo = 9;
						}
						else if (10 == nextmonth.Month || 11 == nextmonth.Month || 12 == nextmonth.Month)
						{
							monthFrom = 10;
							monthTo = 12;
						}
					}
					else if (erg == "jhl")
					{
						monthFrom = 1;
						monthTo = 12;
					}
					// Any other interval value leaves both months at 0 and takes the else branch,
					// which turns the transfer off.
					if (monthFrom != 0 && monthTo != 0)
					{
						// A DateTo in month 1 turns the transfer off unless ApplyLA is set.
						// Otherwise the period runs from the first day of monthFrom to the last
						// day of monthTo in the year of the following day; example: a DateTo at
						// the end of month 12 with "jhl" gives months 1 to 12 of the next year.
						if (1 != metaData.DateTo.Month || metaData.ApplyLA)
						{
							metaData.LSTDateFrom = new DateTime(nextmonth.Year, monthFrom, 1);
							metaData.LSTDateTo = new DateTime(nextmonth.Year, monthTo, ControlsValidator.GetLastDay(monthTo, nextmonth.Year));
						}
						else
						{
							// _notDate marks the period as absent; GetWarningDataTableList
							// compares against it to skip the tax-registration checks.
							metaData.LSTDataToLODAS = false;
							metaData.LSTDateFrom = ControlsValidator._notDate;
							metaData.LSTDateTo = ControlsValidator._notDate;
							result.OpSucceeded = true;

							return result;
						}
					}
					else
					{
						metaData.LSTDataToLODAS = false;
						metaData.LSTDateFrom = ControlsValidator._notDate;
						metaData.LSTDateTo = ControlsValidator._notDate;
						result.OpSucceeded = true;
						return result;
					}
				}
				else
				{
					// Without a result the transfer is off, but the dates fall back to DateFrom
					// and DateTo instead of _notDate, so the period-change warnings in
					// GetWarningDataTableList still run.
					metaData.LSTDataToLODAS = false;
					metaData.LSTDateFrom = metaData.DateFrom;
					metaData.LSTDateTo = metaData.DateTo;
					result.OpSucceeded = true;
					return result;
				}

				// Reached only with a valid period. A second named query returns a count, and the
				// transfer is enabled only when its first value is the text 0; any other value
				// turns it off, which later makes GetWarningDataTableList add the manual-entry
				// warnings.
				result = _xmlData.GetSqlQuery("select_qry_Analyse_LSt_MAAnzahl_geandert_konfession", metaData, null, out sb);

				queryResult = null;
				queryResult = GetResultColumn(sb.ToString());

				if (queryResult.Length != 0)
				{
					if (queryResult[0] == "0")
					{
						metaData.LSTDataToLODAS = true;
					}
					else
					{
						metaData.LSTDataToLODAS = false;
					}
				}					

				result.OpSucceeded = true;
			}
			catch (Exception e)
			{
				// The exception is logged and reported as failure with its message.
				result = new Result(false, e.Message);
				LoggingService.Log(LogLevelEnum.Error, "DbLugToLodas.GetLStDate() failed : " + e.Message);
			}

			return result;
		}

		/// <summary>
		/// Runs a fixed series of check queries for one client and collects each non-empty result
		/// as a table whose name is the HTML heading and advice shown to the user. The list stays
		/// null when no check finds rows. The first failing check ends the run and returns its
		/// Result with the tables gathered so far. The last checks depend on the flags and dates
		/// GetLStDate set.
		/// </summary>
		public Result GetWarningDataTableList(out List<DataTable> warningExportDataTableList, MetaData metaData)
		{
			Result result = new Result();
			result.OpSucceeded = false;
			warningExportDataTableList = null;
			try
			{

				// Column aliases become the headers of the warning table, so they are the text the
				// user sees.
				string sqlQuery = string.Format("SELECT PNr as Personalnummer,LK_Monat as Monat, Gesamt_VWL as 'VWL Gesamt',Gesamt_Brutto as 'Gesamtbrutto',Netto_Bezuege as 'Nettobezüge', Netto_Abzuege as 'Nettoabzüge'  " +
					"FROM TORDEREL.LuG_qry_xx_Analyse_Brutto_Netto_VWL WHERE LuGBerater = {0} AND LuGMandant={1}", metaData.ConsultLuG, metaData.ClientLuG);
				
				// The table name carries the HTML-formatted title and instructions; it is display
				// text, not a database object.
				string tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Brutto/ Netto/ VWL</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte im Bereich Brutto/Netto/ VWL. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
				
				// FillWarningDataTableList adds the table only when the query returns rows, and
				// creates the list on first use.
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				#region KallkulWarnmeldungen

				// The cost-centre checks list centres and cost units that have no description.
				sqlQuery = string.Format("SELECT Kostenstelle_Nr as Kostenstelle FROM TORDEREL.LuG_qry_xx_Analyse_Kostenstelle_leer WHERE LuGBerater = {0} AND LuGMandant={1}", metaData.ConsultLuG,
					metaData.ClientLuG);

				tableName = "<u><b><i>Kostenstellenbezeichnung fehlt</i></b></u><br>In den folgenden Kostenstellen wurden keine Kostenstellenbezeichnungen gefunden. Ergänzen Sie die fehlenden Kostenstellenbezeichnungen.";

				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}
				sqlQuery = string.Format("SELECT Kostentraeger_Nr as 'Kostenträger' FROM TORDEREL.LuG_qry_xx_Analyse_Kostentraeger_leer WHERE LuGBerater = {0} AND LuGMandant={1}", metaData.ConsultLuG,
					metaData.ClientLuG);

				tableName = "<u><b><i>Kostenträgerbezeichnung fehlt</i></b></u><br>In den folgenden Kostenträgern wurden keine Kostenträgerbezeichnungen gefunden. Ergänzen Sie die fehlenden Kostenträgerbezeichnungen.";

				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}


				#endregion KallkulWarnmeldungen

				#region Analyse LuG

				// From here on each check lists negative carry-forward values by personnel number
				// and month for one area.
				sqlQuery = string.Format("SELECT PNr as Personalnummer,LK_Monat as Monat,BAV_Gesamt as 'BAV Gesamt',Betrag_StPfl  as steuerpflichtig,Betrag_Pauschal as 'pauschal versteuert' FROM TORDEREL.LuG_qry_xx_Analyse_LKVortrag_BAV_negativ WHERE LuGBerater = {0} AND LuGMandant={1}", metaData.ConsultLuG,
					metaData.ClientLuG);

				tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Betriebliche Altersvorsorge</i></b></u><br>Für folgende Mitarbeiter existieren für die betriebliche Altersvorsorge negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";

				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				// These three columns keep their raw names because no alias is given.
				sqlQuery = string.Format("SELECT PNr as Personalnummer,LK_Monat as Monat,Beitrag_KV,Beitrag_PV,Beitrag_RV "
					+ "FROM TORDEREL.LuG_qry_xx_Analyse_LKVortrag_KUG_negativ WHERE LuGBerater = {0} AND LuGMandant={1}", metaData.ConsultLuG, metaData.ClientLuG);

				tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| KUG</i></b></u><br>Für folgende Mitarbeiter existieren im Bereich KUG negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";

				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				sqlQuery = string.Format("SELECT PNr as Personalnummer,LK_Monat as Monat,Abfindung_Steuer as 'Steuer Abfindung',Abfindung_LSt as 'Lohnsteuer Abfindung',Abfindung_KiSt as 'Kirchensteuer Abfindung', Abfindung_Soli as 'Soli Abfindung'  FROM TORDEREL.LuG_qry_xx_Analyse_Lohnsteuer_Abfindung WHERE LuGBerater = {0} AND LuGMandant={1}",
					metaData.ConsultLuG, metaData.ClientLuG);

				tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Steuer| Lohnsteuer</i></b></u><br>Für folgende Mitarbeiter existieren im Bereich Steuer/Abfindungen negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				sqlQuery = string.Format("SELECT PNr as Personalnummer,LK_Monat as Monat, LB_StFr_Gesamt as 'Steuerfr. Bezüge',LB_Stfr_DBA as 'Bezüge nach DBA',LB_Stfr_ATE as 'Auslandstätigkeitserlass',LB_Stfr_Verpflegung as 'Verpflegungszuschuss',LB_Stfr_Fahrkosten as 'Fahrtkosten',"
					+ "LB_Stfr_Bundesseuchengesetz as 'Bundesseuchenges',LB_Stfr_dopp_Haushaltsfuerung as 'Doppelte Haushaltsführung',LB_Stfr_KiGa_Zuschuss as 'KiGa-Zuschuss' FROM TORDEREL.LuG_qry_xx_Analyse_Lohnsteuer_Bescheinigung_negativ WHERE LuGBerater = {0} AND LuGMandant={1}",
					metaData.ConsultLuG, metaData.ClientLuG);

				tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Steuer| Lst-Bescheinigung</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte im Bereich Steuer|Lst-Bescheinigung. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				sqlQuery = string.Format("SELECT PNr as Personalnummer,LK_Monat as Monat,Steuer_Brutto_jhrl as 'StBrutto (j)',LSt_jhrl  as 'Lohnsteuer (j)',KiSt_jhrl  as 'Kirchensteuer (j)',Soli_jhrl as 'Soli (j)',Versorg_jhrl as 'Versorungsbezug (j)',Sterbegeld_jhrl as 'Sterbegeld (j)' FROM TORDEREL.LuG_qry_xx_Analyse_Lohnsteuer_jaehrlich_negativ WHERE LuGBerater = {0} AND LuGMandant={1}",
					metaData.ConsultLuG, metaData.ClientLuG);

				tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Steuer</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				sqlQuery = string.Format("SELECT PNr as Personalnummer,LK_Monat as Monat,Steuer_Brutto_lfd as 'StBrutto (lfd)',LSt_lfd  as 'Lohnsteuer (lfd)',KiSt_lfd  as 'Kirchensteuer (lfd)',Soli_lfd as 'Soli (lfd)',Versorg_lfd as 'Versorungsbezug (lfd)' FROM TORDEREL.LuG_qry_xx_Analyse_Lohnsteuer_laufend_negativ WHERE LuGBerater = {0} AND LuGMandant={1}",
					metaData.ConsultLuG, metaData.ClientLuG);

				tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Steuer</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}


				sqlQuery = string.Format("SELECT PNr as Personalnummer,LK_Monat as Monat,Steuer_Brutto_mehrj as 'StBrutto (mj)',LSt_mehrj  as 'Lohnsteuer (mj)',KiSt_mehrj  as 'Kirchensteuer (mj)',Soli_mehrj as 'Soli (mj)',Versorg_mehrj as 'Versorungsbezug (mj)', Kapitalausz_Mehrj as 'Kapitalauszahlung' FROM TORDEREL.LuG_qry_xx_Analyse_Lohnsteuer_mehrjaehrig_negativ WHERE LuGBerater = {0} AND LuGMandant={1}",
					metaData.ConsultLuG, metaData.ClientLuG);

				tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Steuer</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				sqlQuery = string.Format("SELECT PNr as Personalnummer,LK_Monat as Monat,Pauschal_2_Proz_Arbeitslohn as 'Arbeitslohn (p) 2%',Pauschal_2_Proz_Steuer as '2% ggf. beschäftigt',Pauschal_Bezuege as 'Pauschalbezüge',Pauschal_LSt as 'Lohnsteuer (p)',Pauschal_KiSt as 'Kirchensteuer (p)',Pauschal_Soli  as 'Soli (p)',Pauschal_Fahrkosten  as 'Fahrtkosten (p)' FROM TORDEREL.LuG_qry_xx_Analyse_Lohnsteuer_Pauschal WHERE LuGBerater = {0} AND LuGMandant={1}",
					metaData.ConsultLuG, metaData.ClientLuG);

				tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Steuer| Pauschalsteuer</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}



				// Selects only the personnel number and the remaining holiday balance, without a
				// month column.
				sqlQuery = string.Format("SELECT PNr as Personalnummer,Resturlaub FROM TORDEREL.LuG_qry_xx_Analyse_Resturlaub_negativ WHERE LuGBerater = {0} AND LuGMandant={1}",
					metaData.ConsultLuG, metaData.ClientLuG);

				tableName = "<u><b><i>Negativer Resturlaub</i></b></u><br>Für folgende Mitarbeiter existiert ein negativer Resturlaubswert. Negative Werte für den Resturlaub sind in LODAS nicht erlaubt.";
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				sqlQuery = string.Format("SELECT PNr as Personalnummer,LK_Monat as Monat,AV_Gesamt as 'AV Gesamt',AV_AG as 'AV AG',AV_AN as 'AV AN',PV_Gesamt as 'PV Gesamt',PV_AG  as 'PV AG',PV_AN  as 'PV AN',UV_Brutto as 'UV Brutto' FROM TORDEREL.LuG_qry_xx_Analyse_Sozialversicherung_AVPV WHERE LuGBerater = {0} AND LuGMandant={1}",
					metaData.ConsultLuG, metaData.ClientLuG);

				tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Sozialversicherung| SV-Werte| SV-Werte (gesetzliche Vers.)</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				sqlQuery = string.Format("SELECT PNr as Personalnummer,LK_Monat as Monat,KV_KUG as 'KV KUG',PV_KUG as 'PV KUG',KV_AG as 'KV AG',KV_Gesamt as 'KV Gesamt',PV_AG as 'PV AG',PV_Gesamt as 'PV Gesamt' FROM TORDEREL.LuG_qry_xx_Analyse_Sozialversicherung_freiwillig WHERE LuGBerater = {0} AND LuGMandant={1}",
				metaData.ConsultLuG, metaData.ClientLuG);

				tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Sozialversicherung| SV-Werte| SV-Werte (freiwillige Vers.)</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				sqlQuery = string.Format("SELECT PNr as Personalnummer,LK_Monat as Monat,KV_Gesamt as 'KV Gesamt',KV_AG as 'KV AG',KV_AN as 'KV AN',RV_Gesamt as 'RV Gesamt',RV_AG  as 'RV AG',RV_AN  as 'RV AN' FROM TORDEREL.LuG_qry_xx_Analyse_Sozialversicherung_KVRV WHERE LuGBerater = {0} AND LuGMandant={1}",
				metaData.ConsultLuG, metaData.ClientLuG);

				tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Sozialversicherung| SV-Werte| SV-Werte (gesetzliche Vers.)</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				sqlQuery = string.Format("SELECT PNr as Personalnummer,LK_Monat as Monat,KV_Gesamt as 'KV Gesamt',KV_AG as 'KV AG',KV_AG_lfd  as 'KV AG lfd',KV_AG_jhrl as 'KV AG jährl.',PV_Gesamt as 'PV Gesamt',PV_AG as 'PV AG',PV_AG_lfd as 'PV AG lfd',PV_AG_jhrl as 'PV AG jährl.' FROM TORDEREL.LuG_qry_xx_Analyse_Sozialversicherung_privat WHERE LuGBerater = {0} AND LuGMandant={1}",
				metaData.ConsultLuG, metaData.ClientLuG);

				tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Sozialversicherung| SV-Werte| SV-Werte private Vers.)</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				sqlQuery = string.Format("SELECT PNr as Personalnummer,LK_Monat as Monat,Tats_KV as 'Krankenversicherung',Tats_PV as 'Pflegeversicherung',Tats_AV as 'Arbeitslosenversicherung',Tats_RV as 'Rentenversicherung' FROM TORDEREL.LuG_qry_xx_Analyse_Sozialversicherung_Tatsaechlich WHERE LuGBerater = {0} AND LuGMandant={1}",
				metaData.ConsultLuG, metaData.ClientLuG);

				tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Sozialversicherung| SV-Werte| SV-Werte gesetzliche Vers.| Tatsächliches Arbeitsentgelt)</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				sqlQuery = string.Format("SELECT PNr as Personalnummer,LK_Monat as Monat,VW_AG_Beitrag as 'AG-Anteil',VW_AG_WertG_West as 'AG-Anteil WGH alte BL',VW_AG_WertG_Ost as 'AG-Anteil WGH neue BL',VW_AG_Zuschuss_KUG as 'AG-Zuschuss KUG',VW_AG_Zuschuss_ATZ as 'AG-Zuschuss Altersteilzeit' FROM TORDEREL.LuG_qry_xx_Analyse_Sozialversicherung_Versorgungswerk WHERE LuGBerater = {0} AND LuGMandant={1}",
				metaData.ConsultLuG, metaData.ClientLuG);

				tableName = "<u><b><i>Negative Lohnkontowerte in der Maske Lohnkonto Ergebniswerte| Sozialversicherung| SV-Werte| SV-Werte gesetzliche Vers.| Arbeitgeberzuschuss Versorgungswerk)</i></b></u><br>Für folgende Mitarbeiter existieren negative Lohnkontowerte. Negative Lohnkontowerte können in LODAS nicht verarbeitet werden. Verrechnen Sie die Lohnkontowerte mit anderen vorgetragenen Werten, so dass der negative Lohnkontowert eliminiert wird. Weitere Informationen über die Korrektur der Lohnkontowerte erhalten Sie in der Hilfe von TORDEREL Datenübernahme nach LODAS unter Nacharbeiten| Korrektur der Lohnkontovortragswerte.";
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				// Not filtered by client: it lists every row of the conversion problem table that
				// GetMappingDataLuGToLodas wrote, ordered by personnel number and field.
				sqlQuery = "SELECT Personalnummer,Lohnkontomonat as Monat, Feld ,Wert from TORDEREL.LuG_tbl_Konvertierungsproblem order by Personalnummer, Feld";

				tableName = "<u><b><i>Wert in Lohn und Gehalt ist größer als maximal zulässiger Wert in LODAS</i></b></u><br>In folgender Auflistung finden Sie Daten, die in LODAS aufgrund des eingeschränkten Wertebereiches im Programm nicht übernommen werden konnten. Die Werte wurden in LODAS mit 0 angelegt, da sonst die Datenübernahme nicht möglich gewesen wäre. In der Auflistung erhalten Sie eine Auflistung der in Lohn und Gehalt hinterlegten Werte. Ergänzen Sie die Werte in LODAS.";
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				// This view is filtered on temp_berater and temp_mandant instead of the LuGBerater
				// and LuGMandant columns used by the other checks.
				sqlQuery = string.Format("select PNr as Personalnummer, BAV_stfrei as BAV_Wert, LSB_Lkto as Lohnkontowert from TORDEREL.LuG_qry_xx_Analyse_BAV_Lkto_Stfrei where temp_berater = {0} and temp_mandant = {1}", metaData.ConsultLuG, metaData.ClientLuG);

				tableName = "<u><b><i>Lohnkontowert BAV in der Maske Lohnkonto Ergebniswerte| Betriebliche Altersvorsorge| Davon st.frei Pensionskasse/ Pensionsfonds/ DirektVers/ Direktzusage/ Unterstützungskasse</i></b></u><br>Für die betriebliche Altersvorsorge wurden steuerfreie Bezüge ermittelt. Die erbrachten BAV-Werte folgender Personalnummern weichen allerdings von den Werten für die steuerfreien Bezüge aus dem Lohnkonto ab. Korrigieren Sie diese Werte.";

				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				// The business-site checks list sites and establishments whose numbers the
				// headings describe as not accepted by the target.
				sqlQuery = string.Format(@"SELECT BeschaeftNr as Beschaeftigungsbetriebsnummer,
                                           BetriebsNr as Betriebsnummer,
                                           BB_Ort as Ort,
                                           BB_PLZ as PLZ,
                                           BB_Strasse as Strasse, 
                                           BB_Name as Bezeichnung
                                          FROM TORDEREL.LuG_qry_xx_Analyse_MDT_Beschaeftigungsbetrieb where LugBerater = {0} and LugMandant = {1} ", metaData.ConsultLuG, metaData.ClientLuG);

				tableName = "<u><b><i>Mandantendaten| Sozialversicherung| Beschäftigungsbetriebe</i></b></u><br>Für folgende Beschäftigungsbetriebe wurden fünfstellige Beschätfigungsbetriebsnummern in Lohn und Gehalt hinterlegt. Diese fünfstelligen Nummern kann LODAS nicht verarbeiten. Legen Sie den Beschäftigungsbetrieb manuell in LODAS an.";
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				sqlQuery = string.Format(@"SELECT  BetriebsNr_Lfd as Betriebsstaettenummer
                                          , BetriebsNr as Betriebsnummer
                                          , BS_Name as Bezeichnung
                                          , BS_Strasse as Strasse
                                          , BS_PLZ as PLZ
                                          , BS_Ort as Ort
                                      FROM TORDEREL.LuG_qry_xx_Analyse_MDT_Betriebsstaette where  LugBerater = {0} and LugMandant = {1} ", metaData.ConsultLuG, metaData.ClientLuG);

				tableName = "<u><b><i>Mandantendaten| Sozialversicherung| Betriebsstätte</i></b></u><br>Für folgende Betriebsstätte wurden fünfstellige Betriebsstättenummern in Lohn und Gehalt hinterlegt. Diese fünfstelligen Nummern kann LODAS nicht verarbeiten. Legen Sie die Betriebsstätte manuell in LODAS an.";
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				// Bracketed aliases allow spaces and hyphens in the shown headers.
				sqlQuery = string.Format(@"SELECT KK_Betriebsnummer as [Krankenkasse Betriebsnummer]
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
                                  FROM TORDEREL.LuG_qry_xx_Analyse_MDT_Beitragsnachweis_BeschBetr where  LugBerater = {0} and LugMandant = {1} ", metaData.ConsultLuG, metaData.ClientLuG);

				// Both contribution checks use the same heading text, so they appear as two tables
				// with one title.
				tableName = "<u><b><i>Mandantendaten| Krankenkassen | Voraussuchtliche Beitragsschuld</i></b></u><br>Für folgende Beschäftigungsbetriebe wurden fünfstellige Beschätfigungsbetriebsnummern in Lohn und Gehalt hinterlegt. Diese fünfstelligen Nummern kann LODAS nicht verarbeiten. Legen Sie den Beschäftigungsbetrieb manuell in LODAS an.";
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				sqlQuery = string.Format(@"SELECT 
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
                                  FROM TORDEREL.LuG_qry_xx_Analyse_MDT_BeitragsnachweisDifferenz_BeschBetr where LugBerater = {0} and LugMandant = {1} ", metaData.ConsultLuG, metaData.ClientLuG);

				tableName = "<u><b><i>Mandantendaten| Krankenkassen | Voraussuchtliche Beitragsschuld</i></b></u><br>Für folgende Beschäftigungsbetriebe wurden fünfstellige Beschätfigungsbetriebsnummern in Lohn und Gehalt hinterlegt. Diese fünfstelligen Nummern kann LODAS nicht verarbeiten. Legen Sie den Beschäftigungsbetrieb manuell in LODAS an.";
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				// Lists employees by personnel number together with their business site and
				// activity fields.
				sqlQuery = string.Format(@"SELECT PNr as Personalnummer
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
                            where LugBerater = {0} and LugMandant = {1} ", metaData.ConsultLuG, metaData.ClientLuG);

				tableName = "<u><b><i>Personaldaten| Beschaeftigung | Taetigkeit </i></b></u><br>Für die folgenden Personalnummern wurden fünfstellige Beschätfigungsbetriebsnummern in Lohn und Gehalt hinterlegt. Diese fünfstelligen Nummern kann LODAS nicht verarbeiten. Legen Sie den Beschäftigungsbetrieb manuell in LODAS an.";
				result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
				if (!result.OpSucceeded)
				{
					return result;
				}

				#region LSB nicht zu importieren
				// sb is reused by every named query below; each call replaces its content.
				StringBuilder sb = new StringBuilder();
				// Runs when the transfer is enabled and a real period exists. The two
				// tax-registration blocks exclude each other because they test LSTDataToLODAS
				// oppositely.
				if (metaData.LSTDataToLODAS && metaData.LSTDateFrom != ControlsValidator._notDate && metaData.LSTDateTo != ControlsValidator._notDate)
				{

					// Only sb is checked; the Result of GetSqlQuery is overwritten by the next
					// call.
					result = _xmlData.GetSqlQuery("select_qry_Analyse_LSB_SonstigeReligion", metaData, null, out sb);
					if (sb != null)
					{
						sqlQuery = sb.ToString();

						tableName = "<u><b><i>Lohnsteueranmeldung einer länderspezifischen Konfession</i></b></u><br>Sie übernehmen ein Mandat, für das eine quartalsweise bzw. eine jährliche Lohnsteueranmeldung erfolgen muss. Bei diesem Mandat ist mindestens ein Mitarbeiter beschäftigt, der eine länderspezifische Konfession geschlüsselt hat. Überprüfen Sie, ob für diese Konfession eine Lohnsteueranmeldung der Kirchensteuer in dem Bundesland des Arbeitgebers gültig ist und ergänzen Sie die Werte unter Mandantendaten| Steuer| Allgemeine Daten| Nebenbuchführung im Feld Eingabe länderspezifischer Werte.";

						result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
						if (!result.OpSucceeded)
						{
							return result;
						}
					}

					// Lists the client's state when it is Saarland or Bremen, which the heading
					// ties to chamber contributions that must be entered by hand.
					sqlQuery = string.Format("select Bundesland from TORDEREL.LuG_qry_xx_Analyse_LST_Bescheinigungen_KammerBL where (Bundesland ='Saarland' or Bundesland ='Bremen') and LuGBerater = {0} and LuGMandant = {1}", metaData.ConsultLuG, metaData.ClientLuG);

					tableName = "<u><b><i>Bundesland mit Kammerbeiträgen</i></b></u><br>Sie übernehmen ein Mandat, für das unter <b>Mandant| Steuer| Allgemeine Daten</b> der Länderschlüssel Bremen oder das Saarland geschlüsselt wurde.<br>Für die Lohnsteuerquartalsmeldung bzw. Lohnsteuerjahresmeldung können die Kammerbeiträge in der aktuellen Version von TORDEREL Datenübernahme nach LODAS nicht ermittelt werden.<br>Fügen Sie deshalb die Kammerbeiträge manuell unter <b>Mandant| Steuer| Allgemeine Daten| Nebenbuchführung</b> ein.<br>Ermitteln Sie zuerst die für den aktuellen Lohnsteueranmeldungszeitraum angefallenen Kammerbeiträge und wählen anschließend im Feld <b>Eingabe länderspezifischer Werte</b> den Wert <b>Beiträge zur Arbeitskammer</b>. Ergänzen Sie sodann den EUR-Betrag.";

					result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
					if (!result.OpSucceeded)
					{
						return result;
					}

				}


				// Runs when the transfer was turned off but a period exists, including the
				// fallback period GetLStDate sets when its first query returns nothing.
				if (!metaData.LSTDataToLODAS && metaData.LSTDateFrom != ControlsValidator._notDate && metaData.LSTDateTo != ControlsValidator._notDate)
				{
					result = _xmlData.GetSqlQuery("select_qry_Analyse_LSB_Konfessionswechsel", metaData, null, out sb);
					if (sb != null)
					{
						sqlQuery = sb.ToString();

						tableName = "<u><b><i>Lohnsteueranmeldungsdaten konnten nicht ermittelt werden</i></b></u><br>Sie übernehmen ein Mandat, für das eine quartalsweise bzw. eine jährliche Lohnsteueranmeldung erfolgen muss. Bei diesem Mandat ist ein Konfessionswechsel innerhalb des Lohnsteueranmeldungszeitraumes erfolgt. Deshalb können die Werte für die Lohnsteueranmeldung nicht eindeutig ermittelt werden.<br>Ermitteln Sie die Werte für die Lohnsteueranmeldung manuell und tragen Sie die Werte in die Maske Mandantendaten| Steuer| Allgemeine Daten| Nebenbuchführung ein.";

						result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
						if (!result.OpSucceeded)
						{
							return result;
						}
					}

					// Same handling as the previous check: only a non-null sb leads to a query,
					// and a failing query ends the run.
					result = _xmlData.GetSqlQuery("select_LST_Zeitraum_Unterschied", metaData, null, out sb);
					if (sb != null)
					{
						sqlQuery = sb.ToString();

						tableName = "<u><b><i>Lohnsteueranmeldungsdaten konnten nicht ermittelt werden</i></b></u><br>Sie übernehmen ein Mandat, für das eine quartalsweise bzw. eine jährliche Lohnsteueranmeldung erfolgen muss. Bei diesem Mandat ist ein Wechsel des Anmeldezeitraums erfolgt. Deshalb können die Anmeldedaten für die Lohnsteuer nicht ermittelt werden.<br>Ermitteln Sie die Werte für die Lohnsteueranmeldung manuell und tragen Sie die Werte in die Maske Mandantendaten| Steuer| Allgemeine Daten| Nebenbuchführung ein.";

						result = FillWarningDataTableList(sqlQuery, tableName, metaData.ConsultLuG, metaData.ClientLuG, ref  warningExportDataTableList);
						if (!result.OpSucceeded)
						{
							return result;
						}
					}
				}
				#endregion LSB nicht zu importieren
                
				#endregion Analyse LuG

				// Reached only when every check query succeeded, whether or not it found rows.
				result.OpSucceeded = true;
			}
			catch (Exception e)
			{
				result.ErrMsg = e.Message;
				LoggingService.Log(LogLevelEnum.Error, "GetWarningExportDataTableList(...) failed : " + e.Message);
			}
			return result;
		}

		#endregion Database
	
		#region Private Methodes

		#region Help Methodes

		/// <summary>
		/// Loads the mapping rows for one import table. The import ID is the part of the table name
		/// after its single '_', and only rows whose source field name matches one of the table's
		/// columns are read, ordered by ID. Returns failure without querying when the name does not
		/// split into exactly two parts.
		/// </summary>
		private Result CreateMappingTablesInfos(DataTable sourceDataTable, out string tableName, out List<LuGToLodasMappingField> tableInfo, out bool bLKMonth)
		{
			Result result = new Result(false, "");
			tableInfo = null;
			tableName ="";
			bLKMonth = false;

			string sqlfieldslist="";
			for (int col=0; col<sourceDataTable.Columns.Count; col++)
			{
				// Column names are upper-cased before matching FldNameFS, while temp_monat is
				// detected by an exact, case-sensitive comparison; it is still added to the OR
				// list like any column.
				sqlfieldslist += string.Format("OR FldNameFS = '{0}' ", sourceDataTable.Columns[col].ColumnName.ToUpper());
				if ("temp_monat" == sourceDataTable.Columns[col].ColumnName)
				{
					bLKMonth = true;
				}
			}
			// Removes the leading OR; example: columns PNR and NAME give "OR FldNameFS = 'PNR' OR
			// FldNameFS = 'NAME' ", which becomes " FldNameFS = 'PNR' OR FldNameFS = 'NAME' ".
			// With no columns the string is empty and Remove throws outside the try, so the
			// caller's catch handles it.
			sqlfieldslist = sqlfieldslist.Remove(0, 2);


			// Example: tblImport_12 gives the import ID 12; tblImport_1_2 splits into three parts
			// and fails.
			string[] tableInfoArray = sourceDataTable.TableName.Split('_');
			if (2 != tableInfoArray.Length)
			{
				return result;
			}

			string tabimportId = tableInfoArray[1];

			try
			{
				// Ordering by ID fixes both the target column order and the source field order
				// used by GetMappingDataLuGToLodas.
				string sqlQuery = string.Format(
					"SELECT  ID, TblName, FldNameFS, FldKrzNameLS,FldLngNameLS, Feld_de_id, WB, Ums, Typ, Stellen, NKStellen, KonvertProblem FROM  TORDEREL.LuG_tbl_Mapping " +
					"WHERE ((TabImportID = '{0}') AND ({1})) ORDER BY ID, TblName", 
					tabimportId, sqlfieldslist);

				// Uses the shared connection; the reader must be closed before another command
				// runs on it.
				SqlDataReader dataReader = _db.GetDataReader(sqlQuery);

				tableInfo = new List<LuGToLodasMappingField>();
				tableName = "";
				// Fields read as NULL keep the defaults of LuGToLodasMappingField.
				while (dataReader.Read())
				{
					LuGToLodasMappingField luGToLodasMappingField = new LuGToLodasMappingField();

					if (DBNull.Value != dataReader[0])
					{
						luGToLodasMappingField.Id = Convert.ToInt32(dataReader[0]);
					}

					if (DBNull.Value != dataReader[1])
					{
						// Table and source field names are trimmed; the short and long target
						// names are taken as stored.
						luGToLodasMappingField.TblName = dataReader[1].ToString().Trim();
					}

					if (DBNull.Value != dataReader[2])
					{
						luGToLodasMappingField.FieldNameFS = dataReader[2].ToString().Trim();
					}

					if (DBNull.Value != dataReader[3])
					{
						luGToLodasMappingField.FieldKrzNameLS = dataReader[3].ToString();
					}

					if (DBNull.Value != dataReader[4])
					{
						luGToLodasMappingField.FieldLngNameLS = dataReader[4].ToString();
					}

					if (DBNull.Value != dataReader[5])
					{
						luGToLodasMappingField.FieldDeId = Convert.ToInt32(dataReader[5]);
					}

					if (DBNull.Value != dataReader[6])
					{
						// WB marks value-range fields that are translated through the lookup
						// table.
						luGToLodasMappingField.WerteBereich = Convert.ToBoolean(dataReader[6]);
					}

					if (DBNull.Value != dataReader[7])
					{
						luGToLodasMappingField.UmsTyp = Convert.ToInt32(dataReader[7]);
					}

					if (DBNull.Value != dataReader[8])
					{
						luGToLodasMappingField.TypName = dataReader[8].ToString();
					}

					if (DBNull.Value != dataReader[9])
					{
						luGToLodasMappingField.Stellen = Convert.ToInt32(dataReader[9]);
					}

					if (DBNull.Value != dataReader[10])
					{
						luGToLodasMappingField.NKStellen = Convert.ToInt32(dataReader[10]);
					}
					if (DBNull.Value != dataReader[11])
					{
						// A value of 1 or more marks a field that is capped and logged during
						// conversion.
						luGToLodasMappingField.ConvertProblem = Convert.ToInt32(dataReader[11]);
					}
					// The target table name comes from the first mapping row only; TblName of
					// later rows is not used for it.
					if (tableName == "")
					{
						tableName = luGToLodasMappingField.TblName;
					}

					tableInfo.Add(luGToLodasMappingField); 
				}
				// An open reader blocks further commands on the same connection unless multiple
				// active result sets are enabled, so it is closed before returning.
				if (!dataReader.IsClosed)
				{
					dataReader.Close();
					dataReader.Dispose();
				}

				// Zero matching rows still succeed, with an empty list.
				result.OpSucceeded = true;
			}
			catch (Exception e)
			{
				result.ErrMsg = e.Message;
				LoggingService.Log(LogLevelEnum.Error, "CreateMappingTablesInfos(...) failed : " + e.Message);
			}

			return result;
		}

		/// <summary>
		/// Runs one check query and appends its result when it has rows, naming the table with the
		/// display heading and creating the list on first use.
		/// </summary>
		private Result FillWarningDataTableList(string query, string tableName, int consult, int client,
			ref List<DataTable> warningExportDataTableList)
		{
			Result result = new Result();
			result.OpSucceeded = false;

			try
			{
				// Uses _db directly, so a query error goes to this method's catch and fails the
				// whole warning run.
				DataTable newDataTable = _db.GetDataTable(query);

				if (null !=newDataTable && 0 < newDataTable.Rows.Count)
				{
					newDataTable.TableName = tableName;

					if (warningExportDataTableList == null)
					{
						warningExportDataTableList = new List<DataTable>();
					}

					warningExportDataTableList.Add(newDataTable);
				}
                    
				newDataTable.Dispose();

				result.OpSucceeded = true;
			}
			catch (Exception e)
			{
				result.ErrMsg = e.Message;
				LoggingService.Log(LogLevelEnum.Error, "FillWarningExportDataTableList(...) failed : " + e.Message);
			}

			return result;
		}

		/// <summary>
		/// Doubles single quotes so the text fits inside a SQL string literal; example: a'b becomes
		/// a''b. null gives an empty string, and DBNull.Value also converts to an empty string.
		/// </summary>
		private static string ToSqlText(object value)
		{
			return value == null ? "" : value.ToString().Replace("'", "''");
		}

		/// <summary>
		/// Maps UmsTyp to the column type: 1 Int32, 2 Char, 3 Byte, 4 String, 5 Decimal, 6
		/// DateTime, any other value String. The column is named by the short target name, so two
		/// mapping rows with the same short name make Columns.Add throw.
		/// </summary>
		private void CreateTableColumn(LuGToLodasMappingField luGToLodasMappingField, ref DataTable dataTable)
		{
			Type domainType = Type.GetType("System.String");

			switch (luGToLodasMappingField.UmsTyp)
			{
				case 1:
					domainType = Type.GetType("System.Int32");
					break;

				case 2:
					domainType = Type.GetType("System.Char");
					break;

				case 3:
					domainType = Type.GetType("System.Byte");
					break;

				case 4:
					domainType = Type.GetType("System.String");
					break;

				case 5:
					domainType = Type.GetType("System.Decimal");
					break;

				case 6:
					domainType = Type.GetType("System.DateTime");
					break;
			}

			dataTable.Columns.Add(luGToLodasMappingField.FieldKrzNameLS, domainType);
		}

		/// <summary>
		/// Looks up the target value for a source value in the value-range table, keyed by the
		/// mapping row ID, the field ID and the source value as text with quotes doubled. Succeeds
		/// only when a non-null value is found, so a missing match and a query error both return
		/// failure with a null value.
		/// </summary>
		private Result GetFieldMappingValue(LuGToLodasMappingField luGToLodasMappingField, object sourceObjectValue, out object mappingObjectValue)
		{
			Result result = new Result();
			result.OpSucceeded = false;
			mappingObjectValue = null;

			string sqlQuery = string.Format("SELECT WertBerLS FROM TORDEREL.LuG_tbl_MappingWb " +
				"WHERE tblMappingId = {0} AND feld_de_id = {1} AND WertBerFS='{2}'", 
				luGToLodasMappingField.Id, luGToLodasMappingField.FieldDeId, sourceObjectValue.ToString().Replace("'", "''"));

			// ExecuteReaderObject succeeds even when no row matches, so the null check decides the
			// outcome.
			if (ExecuteReaderObject(sqlQuery,out mappingObjectValue).OpSucceeded)
			{
				if (mappingObjectValue != null)
				{
					result.OpSucceeded = true;
					return result;
				}
			}

			return result;
		}

		#endregion Help Methodes

		#region ADO.Net

		/// <summary>
		/// Returns the first column of the query result. When several rows come back the last
		/// non-null value wins, and with no rows or only nulls the value stays null while the call
		/// still succeeds. The reader is opened before the try, so an error while opening it
		/// reaches the caller.
		/// </summary>
		private Result ExecuteReaderObject(string query, out object objectValue)
		{
			Result result = new Result();
			result.OpSucceeded = false;
			objectValue = null;

			SqlDataReader sqlDataReader = _db.GetDataReader(query);
			try
			{
				while (sqlDataReader.Read())
				{
					if (DBNull.Value != sqlDataReader[0])
					{
						objectValue = new object();
						objectValue = sqlDataReader[0];
					}
				}

				result.OpSucceeded = true;
			}
			catch (Exception e)
			{
				result.ErrMsg = e.Message;
			}
			finally
			{
				// Closing in finally frees the shared connection for the next command, including
				// after an error while reading.
				if (!sqlDataReader.IsClosed)
				{
					sqlDataReader.Close();
				}
			}

			return result;
		}

		/// <summary>
		/// Replaces a table's contents: truncate, then INSERT INTO the table's listed columns from
		/// the given SELECT. Stops at the first failing step and returns that step's Result. The
		/// two steps are separate statements, so a failed insert leaves the table empty.
		/// </summary>
		private Result UpdateTable(string tableName, string insertTableColumns, string insertQuery)
		{
			Result result = new Result();
			result.OpSucceeded = false;
			try
			{
				result = _db.TruncateTable(tableName);
				if (!result.OpSucceeded)
				{
					return result;
				}

				// Example: table T, columns "A, B" and "SELECT A, B FROM V" give "INSERT INTO T
				// (A, B) SELECT A, B FROM V".
				string query = string.Format("INSERT INTO {0} ({1}) {2}", tableName, insertTableColumns, insertQuery);
				result = _db.ExecuteStmt(query);
				if (!result.OpSucceeded)
				{
					return result;
				}

				result.OpSucceeded = true;
			}
			catch (Exception e)
			{
				result.ErrMsg = e.Message;
				LoggingService.Log(LogLevelEnum.Error, "UpdateTable(...) failed : " + e.Message);
			}

			return result;
		}
		#endregion ADO.Net

		#endregion Private Methodes

	}
}
