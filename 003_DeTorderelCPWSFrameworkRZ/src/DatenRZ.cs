/*
 * Requests payroll and accounting data for one or more clients by writing a request file into a
 * fresh per-user, per-timestamp working folder, then loads the answers into database tables.
 * CreateCurrentQueryXmlFile copies a template, repeats its orders once per client and names them.
 * GenerateQueryXMLFile (or the obsolete GetData) then loads that file into a new RzFolderMgr,
 * fills each order's parameters and persists the definition. The SaveData overloads load answers
 * into the tables: either a coded byte stream parsed against a KZF table, or ready DataSets whose
 * tables are keyed by order name. CheckNumberOfReceivedOrders and SaveData(DataSet) read RzFldMgr,
 * so one of the query methods must have run first on the same instance; DeleteOldData removes the
 * current user's expired working folders.
 */
namespace De.Torderel.CPWS.Framework.RZ
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Data;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Threading;
	using System.Xml;
	using System.Xml.Linq;
	using System.Xml.XPath;
	using De.Torderel.CPWS.Framework.Utils;

	/// <summary>
	/// RzFldMgr is the state shared across calls: the query methods replace it, and the order
	/// checks and the DataSet import read its current folder and orders.
	/// </summary>
	public class DatenRZ : DatenRZAbstract
	{
		#region Methods

		#region IData

		/// <summary>
		/// Same flow as GenerateQueryXMLFile, but it sets no folder-level consultant, client or
		/// component id; only the orders are filled.
		/// </summary>
		[Obsolete("Use Method GenerateQueryXMLFile")]
		public override Result GetData(string strBerater, string[] strMandant, out string strQueryFile, int iAbrechnungsMonatVon, bool bCurrentYearVon, int iAbrechnungsMonatBis, bool bCurrentYearBis, bool bSubsequentCalculation, bool bDeleteResponseFileAfterImport)
		{
			LoggingService.Log(LogLevelEnum.Debug, "RZ Daten: get data.");

			// Runs before the try block, so a failed file creation only surfaces when the check
			// inside the try throws and the catch turns it into a failed Result.
			Result opRes = this.CreateCurrentQueryXmlFile(out strQueryFile, strMandant.Length);
			bool bSetTableNamesNull = false;
			try
			{
				if (!opRes.OpSucceeded)
					throw new DatenRZException(opRes.ErrMsg);

				// A new manager replaces any earlier one, so later SaveData(DataSet) and order
				// checks see only this request's folder.
				this.RzFldMgr = new RzFolderMgr();
				LoggingService.Log(LogLevelEnum.Debug, "RZ Daten using query xml : " + strQueryFile);
				if (!this.RzFldMgr.InitRzFolder(strQueryFile))
				{
					throw new DatenRZException(string.Format("RzFolder für Datei '{0}' konnte nicht initialisiert werden.", strQueryFile));
				}

				if (strMandant.Length == 1)
				{
					// With no TableNames, TableName is put in temporarily so the loop and the
					// order names match those CreateCurrentQueryXmlFile wrote; the single-client
					// branch sets it back to null afterwards.
					if (this.TableNames == null)
						{
							this.TableNames = new string[] { this.TableName };
							bSetTableNamesNull = true;
						}
						else
						{
							bSetTableNamesNull = false;
						}

					for (int tableCounter = 0; tableCounter < this.TableNames.Length; tableCounter++)
					{
							// The order is looked up by the name attribute from the query file; a
							// table name with no such order makes the indexer fail, and the catch
							// reports it as an error.
							this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter]].SubsequentCalculation = bSubsequentCalculation;
							this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter]].MonthFrom = iAbrechnungsMonatVon;
							this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter]].MonthFromCurrentYear = bCurrentYearVon;
							this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter]].MonthTo = iAbrechnungsMonatBis;
							this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter]].MonthToCurrentYear = bCurrentYearBis;
							this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter]].Client = HelperRoutines.GetIntValue(strMandant[0]);
							this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter]].ClientBis = HelperRoutines.GetIntValue(strMandant[0]);
							this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter]].Consultant = HelperRoutines.GetIntValue(strBerater);
							this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter]].DeleteResponseAfterImport = bDeleteResponseFileAfterImport;
							if (this.Timestamp != null)
							{
								this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter]].TimeStamp = this.Timestamp;
							}
					}

					if (bSetTableNamesNull)
					{
							this.TableNames = null;
					}
				}
				else
				{
						if (this.TableNames == null)
						{
							this.TableNames = new string[] { this.TableName };
							bSetTableNamesNull = true;
						}
						else
						{
							bSetTableNamesNull = false;
						}

						// With several clients, order keys are the table name plus the zero-based
						// client index. For example, table T and two clients give T0 and T1, each
						// set to its own client number.
						for (int mandantenCounter = 0; mandantenCounter < strMandant.Length; mandantenCounter++)
						{
							for (int tableCounter = 0; tableCounter < this.TableNames.Length; tableCounter++)
							{
								this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter] + mandantenCounter.ToString()].SubsequentCalculation = bSubsequentCalculation;
								this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter] + mandantenCounter.ToString()].MonthFrom = iAbrechnungsMonatVon;
								this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter] + mandantenCounter.ToString()].MonthFromCurrentYear = bCurrentYearVon;
								this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter] + mandantenCounter.ToString()].MonthTo = iAbrechnungsMonatBis;
								this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter] + mandantenCounter.ToString()].MonthToCurrentYear = bCurrentYearBis;
								this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter] + mandantenCounter.ToString()].Client = HelperRoutines.GetIntValue(strMandant[mandantenCounter]);
								this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter] + mandantenCounter.ToString()].ClientBis = HelperRoutines.GetIntValue(strMandant[mandantenCounter]);
								this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter] + mandantenCounter.ToString()].Consultant = HelperRoutines.GetIntValue(strBerater);
								this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter] + mandantenCounter.ToString()].DeleteResponseAfterImport = bDeleteResponseFileAfterImport;
								if (this.Timestamp != null)
								{
									this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter] + mandantenCounter.ToString()].TimeStamp = this.Timestamp;
								}
							}
						}
				}
				// Writes the filled order parameters back to the folder definition, so every order
				// value must be set before this call.
				this.RzFldMgr.PersistProcessTaskDefinition();

				// Tells the manager which column names to use for consultant and client when it
				// later builds tables.
				this.RzFldMgr.DtCreationStyle.columnNameBerater = Berater;
				this.RzFldMgr.DtCreationStyle.columnNameMandant = Mandant;

				opRes.OpSucceeded = true;

			}
			catch (Exception ex)
			{
				LoggingService.Log(LogLevelEnum.Error, "RZ Daten: Error while trying to get data: " + ex.Message);
				opRes.OpSucceeded = false;
				opRes.ErrMsg = "RZ Daten: Error while trying to get data: " + ex.Message;
			}

			return opRes;
		}


		/// <summary>
		/// Same flow as GetData. It also stores consultant, first client and component id on the
		/// folder itself, and uses one local RzOrder per loop instead of repeated dictionary
		/// lookups.
		/// </summary>
		public override Result GenerateQueryXMLFile(string strBerater, string[] strMandant, out string strQueryFile, int iAbrechnungsMonatVon, bool bCurrentYearVon, int iAbrechnungsMonatBis, bool bCurrentYearBis, bool bSubsequentCalculation, bool bDeleteResponseFileAfterImport)
		{
			LoggingService.Log(LogLevelEnum.Debug, "RZ Daten: get data.");

			Result opRes = this.CreateCurrentQueryXmlFile(out strQueryFile, strMandant.Length);
			bool bSetTableNamesNull = false;
			try
			{
				if (!opRes.OpSucceeded)
					throw new DatenRZException(opRes.ErrMsg);

				this.RzFldMgr = new RzFolderMgr();
				LoggingService.Log(LogLevelEnum.Debug, "RZ Daten using query xml : " + strQueryFile);
				if (!this.RzFldMgr.InitRzFolder(strQueryFile))
				{
					throw new DatenRZException(string.Format("RzFolder für Datei '{0}' konnte nicht initialisiert werden.", strQueryFile));
				}

				// The folder-level client is always the first entry of strMandant; an empty array
				// throws here and is reported as a failed Result.
				RzFolder currentRzFolder = this.RzFldMgr.CurrentRzFolder;
				currentRzFolder.Consultant = HelperRoutines.GetIntValue(strBerater);
				currentRzFolder.Client = HelperRoutines.GetIntValue(strMandant[0]);
				currentRzFolder.Definition.ComponentId = MyConfig.ComponentId;

				// Client and ClientBis get the same number, so each order covers exactly one
				// client.
				if (strMandant.Length == 1)
				{
					if (this.TableNames == null)
					{
						this.TableNames = new string[] { this.TableName };
						bSetTableNamesNull = true;
					}
					else
					{
						bSetTableNamesNull = false;
					}

					for (int tableCounter = 0; tableCounter < this.TableNames.Length; tableCounter++)
					{
						RzOrder order = this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter]];

						order.SubsequentCalculation = bSubsequentCalculation;
						order.MonthFrom = iAbrechnungsMonatVon;
						order.MonthFromCurrentYear = bCurrentYearVon;
						order.MonthTo = iAbrechnungsMonatBis;
						order.MonthToCurrentYear = bCurrentYearBis;
						order.Client = HelperRoutines.GetIntValue(strMandant[0]);
						order.ClientBis = HelperRoutines.GetIntValue(strMandant[0]);
						order.Consultant = HelperRoutines.GetIntValue(strBerater);
						order.DeleteResponseAfterImport = bDeleteResponseFileAfterImport;
						if (this.Timestamp != null)
						{
							order.TimeStamp = this.Timestamp;
						}
					}

					// Sets TableNames back to null only if this method put in the temporary
					// single-name array, so a caller's own list is kept.
					if (bSetTableNamesNull)
					{
						this.TableNames = null;
					}
				}
				else
				{
					if (this.TableNames == null)
					{
						this.TableNames = new string[] { this.TableName };
						bSetTableNamesNull = true;
					}
					else
					{
						bSetTableNamesNull = false;
					}

					// Multi-client keys are the table name plus the client index, in the same
					// order CreateCurrentQueryXmlFile used when it named the cloned orders.
					for (int mandantenCounter = 0; mandantenCounter < strMandant.Length; mandantenCounter++)
					{
						for (int tableCounter = 0; tableCounter < this.TableNames.Length; tableCounter++)
						{
							// With TableNames {A, B} and three clients this visits A0, B0, A1, B1,
							// A2, B2.
							RzOrder order = this.RzFldMgr.CurrentRzFolder.Orders[this.TableNames[tableCounter] + mandantenCounter.ToString()];
							order.SubsequentCalculation = bSubsequentCalculation;
							order.MonthFrom = iAbrechnungsMonatVon;
							order.MonthFromCurrentYear = bCurrentYearVon;
							order.MonthTo = iAbrechnungsMonatBis;
							order.MonthToCurrentYear = bCurrentYearBis;
							order.Client = HelperRoutines.GetIntValue(strMandant[mandantenCounter]);
							order.ClientBis = HelperRoutines.GetIntValue(strMandant[mandantenCounter]);
							order.Consultant = HelperRoutines.GetIntValue(strBerater);
							order.DeleteResponseAfterImport = bDeleteResponseFileAfterImport;
							if (this.Timestamp != null)
							{
								order.TimeStamp = this.Timestamp;
							}
						}
					}
				}
				this.RzFldMgr.PersistProcessTaskDefinition();

				this.RzFldMgr.DtCreationStyle.columnNameBerater = Berater;
				this.RzFldMgr.DtCreationStyle.columnNameMandant = Mandant;

				opRes.OpSucceeded = true;

			}
			catch (Exception ex)
			{
				LoggingService.Log(LogLevelEnum.Error, "RZ Daten: Error while trying to get data: " + ex.Message);
				opRes.OpSucceeded = false;
				opRes.ErrMsg = "RZ Daten: Error while trying to get data: " + ex.Message;
			}

			return opRes;
		}

		/// <summary>
		/// Parses one coded record stream into rows of TableName. The buffer table is always
		/// emptied first, so a format error leaves it empty.
		/// </summary>
		public override Result SaveData(byte[] rawData)
		{
			LoggingService.Log(LogLevelEnum.Debug, "Employee Daten: save data");

			Result opRes = new Result(false, string.Empty);

			try
			{
				// Delete existing data (buffer table needs to be cleared)
				string strStmt = "DELETE FROM [" + this.DBScheme + "].[" + this.TableName + "]";
				// The delete runs before any parsing; a failing statement aborts with its error
				// message.
				opRes = this.MyDB.ExecuteStmt(strStmt);
				if (!opRes.OpSucceeded)
				{
					throw new DatenRZException(opRes.ErrMsg);
				}

				// Daten holen, in die Tabelle schreiben
				// Datenholen
				strStmt = "SELECT * FROM [" + this.DBScheme + "].[" + this.TableName + "]";
				// Loads the now empty table only to get its schema and a data adapter, which
				// UpdateTable later uses to write the new rows.
				this._dsData = this.MyDB.GetDataSet(strStmt, this.TableName, ref this._sdAdapter);

				// Daten aus rawData holen.
				string strDaten;
				// The bytes are decoded with _encWin1252; a stream that has no _chFirstSep at all
				// is rejected before any parsing.
				using (StreamReader memStrR = new StreamReader(new MemoryStream(rawData), _encWin1252))
				{
					strDaten = memStrR.ReadToEnd();

					if (!strDaten.Contains(_chFirstSep))
					{
						// Format nicht korrekt
						throw new DatenRZException("Daten haben fehlerhaftes Format!");
					}
				}


				// Holen des KZF-Verzeichnisses.
				strStmt = "SELECT * FROM [" + this.DBScheme + "].[" + this.TableNameKZF + "]";
				// The KZF table lists every field code allowed to be stored, together with its
				// target column and whether it is necessary.
				DataTable dtKZF = this.MyDB.GetDataTable(strStmt, "KZF");


				// Daten in HTable holen. Key = KZF. Value : Liste mit 2 Werten. 1. Variable
				// 2. Wert
				List<string> strAlleKZF = new List<string>();
				List<string> strIntrnList = new List<string>();
				Dictionary<int, List<string>> dicKZFValues = new Dictionary<int, List<string>>();
				Dictionary<int, Dictionary<string, List<string>>> dicArbeitsdicAllValue = new Dictionary<int, Dictionary<string, List<string>>>();
				// Level one: the text is split on _chFirstSep into records, and each record must
				// contain 'ý'.
				Chunking chkDaten = new Chunking(strDaten, 0);
				Chunking chkIntrn;

				chkDaten.Get(0);
				while (chkDaten.Remaining > 0)
				{
					string strZeile = chkDaten.Get(DatenRZAbstract._chFirstSep);
					if (!strZeile.Contains('ý'))
					{
						// Format nicht korrekt
						throw new DatenRZException("Daten haben fehlerhaftes Format!");
					}
					strAlleKZF.Add(strZeile);
				}

				// Level two: each record is split on 'ý', and every piece must contain 'ú'. All
				// pieces go into one flat list, so the record boundary is lost and each piece
				// later becomes its own group of rows.
				for (int i = 0; i < strAlleKZF.Count; i++)
				{
					chkIntrn = new Chunking(strAlleKZF[i], 0);

					chkIntrn.Get(0);
					while (chkIntrn.Remaining > 0)
					{
						string strIntrn = chkIntrn.Get('ý');
						if (!strIntrn.Contains('ú'))
						{
							// Format nicht korrekt
							throw new DatenRZException("Daten haben fehlerhaftes Format!");
						}
						strIntrnList.Add(strIntrn);
					}
				}
				// Level three: each piece is split on 'ú' into items that must contain 'ÿ'. The
				// list is stored under the piece's running index, which becomes the group key.
				for (int i = 0; i < strIntrnList.Count; i++)
				{
					strIntrnList[i] = strIntrnList[i].Replace("ý", "");
					List<string> liEinzelwegmitLeer = new List<string>();
					chkIntrn = new Chunking(strIntrnList[i], 0);
					chkIntrn.Get(0);
					while (chkIntrn.Remaining > 0)
					{
						string strEinzelwegmitLeer = chkIntrn.Get('ú');
						if (!strEinzelwegmitLeer.Contains('ÿ'))
						{
							// Format nicht korrekt
							throw new DatenRZException("Daten haben fehlerhaftes Format!");
						}
						liEinzelwegmitLeer.Add(strEinzelwegmitLeer);
					}
					dicKZFValues.Add(i, liEinzelwegmitLeer);
				}
				// Each group gets a fresh dictionary with an empty value list for every KZF in the
				// table, so codes not in the table are never stored.
				foreach (KeyValuePair<int, List<string>> item in dicKZFValues)
				{
					// Hilfs-Dic, in den durch das nächste foreach alle 'Erlaubten-KZFs' eingefügt
					// werden. Dies dient als Überprüfung, dass nichts aus Dummy Mandanten in die
					// Datenbank geschrieben wird. Dann wird Einträge Zeile/Zeile in die Datenbank
					// geschrieben.
					Dictionary<string, List<string>> dicEinzelwüberprüfungm = new Dictionary<string, List<string>>();
					foreach (DataRow dr in dtKZF.Rows)
					{
						// A duplicate KZF in the table makes Add throw, and the whole import
						// fails.
						dicEinzelwüberprüfungm.Add(dr[DatenRZAbstract.TablePrefixKZF + "KZF"].ToString(), new List<string>());
					}
					for (int i = 0; i < item.Value.Count; i++)
					{
						string kzf = "";
						List<string> liEinzelKZFVWert = item.Value;
						int iWertIndex = i;
						string strWert = item.Value[i];
						char chWertSep = 'ÿ';
						// Each item gets a trailing 'ÿ' before it is split on 'ÿ', so its last
						// value also ends with a separator.
						liEinzelKZFVWert[iWertIndex] = strWert + chWertSep.ToString();

						chkIntrn = new Chunking(item.Value[i], 0);
						chkIntrn.Get(0);
						while (chkIntrn.Remaining > 0)
						{
							string strEinzelVall = chkIntrn.Get('ÿ');
							// Tokens are read in pairs. A known KZF with nothing pending becomes
							// the pending key, and the next token becomes its value. Unknown
							// tokens with no pending key are skipped. For example, A, x, Q, B, y
							// gives A=[x] and B=[y].
							if (dicEinzelwüberprüfungm.ContainsKey(strEinzelVall) && kzf == "")
							{
								kzf = strEinzelVall;
							}
							else if (kzf != "")
							{
								dicEinzelwüberprüfungm[kzf].Add(strEinzelVall);
								kzf = "";
							}
						}
					}

					dicArbeitsdicAllValue.Add(item.Key, dicEinzelwüberprüfungm);
				}
				// Die Namen der Spalten holen, hier auch zweiter Param. (not in alx)
				Dictionary<string, DatenRZAbstract.Spalten> Felder2Spalten = new Dictionary<string, DatenRZAbstract.Spalten>();
				// Maps each KZF to its trimmed column name and to the necessary flag, where any
				// nonzero 'Notwendig' value counts as true.
				foreach (DataRow dr in dtKZF.Rows)
				{
					DatenRZAbstract.Spalten newSpalte;
					newSpalte.strColName = dr[DatenRZAbstract.TablePrefixKZF + "Spaltenname"].ToString().Trim();
					newSpalte.bNeccessary = HelperRoutines.GetIntValue(dr[DatenRZAbstract.TablePrefixKZF + "Notwendig"]) == 0 ? false : true;
					Felder2Spalten.Add(dr[DatenRZAbstract.TablePrefixKZF + "KZF"].ToString(), newSpalte);
				}

				// Daten in Tabelle einfügen
				foreach (KeyValuePair<int, Dictionary<string, List<string>>> kvReihe in dicArbeitsdicAllValue)
				{
					// A group yields as many rows as its longest value list. For example, A=[x]
					// and B=[1,2] give two rows.
					int iMaxListCount = 0;
	
					foreach (KeyValuePair<string, List<string>> item in kvReihe.Value)
					{
						if (iMaxListCount < item.Value.Count)
							iMaxListCount = item.Value.Count;
					}

					for (int i = 0; i < iMaxListCount; i++)
					{
						DataRow drNew = this._dsData.Tables[this.TableName].NewRow();

						foreach (KeyValuePair<string, List<string>> kvZeile in kvReihe.Value)
						{
							// A necessary KZF with fewer values than rows repeats its first value.
							// In the example, if A is necessary the rows are (x,1) and (x,2); if
							// it is not, the second row leaves A at its default.
							if (kvZeile.Value.Count <= i && Felder2Spalten[kvZeile.Key].bNeccessary && kvZeile.Value.Count != 0)
							{
								if (kvZeile.Value[0].ToString() == "")
								{
									drNew[Felder2Spalten[kvZeile.Key].strColName] = DBNull.Value;
								}
								else
								{
									drNew[Felder2Spalten[kvZeile.Key].strColName] = kvZeile.Value[0];

								}
							}
							else if (kvZeile.Value.Count > i)
							{
								// Empty values are stored as DBNull instead of empty strings. A
								// KZF with no values leaves its column untouched in every row.
								if (kvZeile.Value[i].ToString() == "")
								{
									drNew[Felder2Spalten[kvZeile.Key].strColName] = DBNull.Value;
								}
								else
								{
									drNew[Felder2Spalten[kvZeile.Key].strColName] = kvZeile.Value[i];
								}
							}

						}
						this._dsData.Tables[this.TableName].Rows.Add(drNew);
					}
				}

				// All rows are written in one adapter update after parsing, so a format error
				// found earlier writes nothing.
				this.MyDB.UpdateTable(this._sdAdapter, this._dsData, this.TableName);

				opRes.OpSucceeded = true;

			}
			catch (Exception ex)
			{
				opRes.OpSucceeded = false;
				LoggingService.Log(LogLevelEnum.Error, "Employee Daten save data: Data could not be saved: " + ex.Message);
				opRes.ErrMsg = "Employee Daten save data: Data could not be saved: " + ex.Message;
			}
			return opRes;
		}

		/// <summary>
		/// Same parser as SaveData(byte[]), but emptying the table is optional, so rows can be
		/// added to earlier ones across several calls.
		/// </summary>
		public override Result SaveData(byte[] rawData, bool bDeleteTable)
		{
			LoggingService.Log(LogLevelEnum.Debug, "Employee Daten: save data");


			Result opRes = new Result(false, string.Empty);

			try
			{
				string strStmt;
				// Only when bDeleteTable is set is the table emptied and fully loaded, as in the
				// one-argument overload.
				if (bDeleteTable)
				{
					// Delete existing data (buffer table needs to be cleared)
					strStmt = "DELETE FROM [" + this.DBScheme + "].[" + this.TableName + "]";
					opRes = this.MyDB.ExecuteStmt(strStmt);
					if (!opRes.OpSucceeded)
					{
						throw new DatenRZException(opRes.ErrMsg);
					}

					// Daten holen, in die Tabelle schreiben
					// Datenholen
					strStmt = "SELECT * FROM [" + this.DBScheme + "].[" + this.TableName + "]";
					this._dsData = this.MyDB.GetDataSet(strStmt, this.TableName, ref this._sdAdapter);
				}
				else
				{
					// Daten holen, in die Tabelle schreiben
					// Datenholen
					strStmt = "SELECT TOP(1)* FROM [" + this.DBScheme + "].[" + this.TableName + "]";
					// Without deletion, only the schema and at most one existing row are loaded to
					// give the adapter its structure. Existing rows stay in the database and the
					// new ones are added.
					this._dsData = this.MyDB.GetDataSet(strStmt, this.TableName, ref this._sdAdapter);
				}

				// Daten aus rawData holen.
				string strDaten;
				using (StreamReader memStrR = new StreamReader(new MemoryStream(rawData), _encWin1252))
				{
					strDaten = memStrR.ReadToEnd();

					if (!strDaten.Contains(_chFirstSep))
					{
						// Format nicht korrekt
						throw new DatenRZException("Daten haben fehlerhaftes Format!");
					}
				}


				// Holen des KZF-Verzeichnisses.
				strStmt = "SELECT * FROM [" + this.DBScheme + "].[" + this.TableNameKZF + "]";
				DataTable dtKZF = this.MyDB.GetDataTable(strStmt, "KZF");

				// Daten in HTable holen. Key = KZF. Value : Liste mit 2 Werten. 1. Variable
				// 2. Wert

				List<string> strAlleKZF = new List<string>();
				List<string> strIntrnList = new List<string>();
				Dictionary<int, List<string>> dicKZFValues = new Dictionary<int, List<string>>();
				Dictionary<int, Dictionary<string, List<string>>> dicArbeitsdicAllValue = new Dictionary<int, Dictionary<string, List<string>>>();
				Chunking chkDaten = new Chunking(strDaten, 0);
				Chunking chkIntrn;

				chkDaten.Get(0);
				while (chkDaten.Remaining > 0)
				{
					string strZeile = chkDaten.Get(DatenRZAbstract._chFirstSep);
					if (!strZeile.Contains('ý'))
					{
						// Format nicht korrekt
						throw new DatenRZException("Daten haben fehlerhaftes Format!");
					}
					strAlleKZF.Add(strZeile);
				}

				for (int i = 0; i < strAlleKZF.Count; i++)
				{
					chkIntrn = new Chunking(strAlleKZF[i], 0);

					chkIntrn.Get(0);
					while (chkIntrn.Remaining > 0)
					{
						string strIntrn = chkIntrn.Get('ý');
						if (!strIntrn.Contains('ú'))
						{
							// Format nicht korrekt
							throw new DatenRZException("Daten haben fehlerhaftes Format!");
						}
						strIntrnList.Add(strIntrn);
					}
				}
				for (int i = 0; i < strIntrnList.Count; i++)
				{
					strIntrnList[i] = strIntrnList[i].Replace("ý", "");
					List<string> liEinzelwegmitLeer = new List<string>();
					chkIntrn = new Chunking(strIntrnList[i], 0);
					chkIntrn.Get(0);
					while (chkIntrn.Remaining > 0)
					{
						string strEinzelwegmitLeer = chkIntrn.Get('ú');
						if (!strEinzelwegmitLeer.Contains('ÿ'))
						{
							// Format nicht korrekt
							throw new DatenRZException("Daten haben fehlerhaftes Format!");
						}
						liEinzelwegmitLeer.Add(strEinzelwegmitLeer);
					}
					dicKZFValues.Add(i, liEinzelwegmitLeer);
				}
				foreach (KeyValuePair<int, List<string>> item in dicKZFValues)
				{
					// Hilfs-Dic, in den durch das nächste foreach alle 'Erlaubten-KZFs' eingefügt
					// werden. Dies dient als Überprüfung, dass nichts aus Dummy Mandanten in die
					// Datenbank geschrieben wird. Dann wird Einträge Zeile/Zeile in die Datenbank
					// geschrieben.
					Dictionary<string, List<string>> dicEinzelwüberprüfungm = new Dictionary<string, List<string>>();
					foreach (DataRow dr in dtKZF.Rows)
					{
						dicEinzelwüberprüfungm.Add(dr[DatenRZAbstract.TablePrefixKZF + "KZF"].ToString(), new List<string>());
					}
					for (int i = 0; i < item.Value.Count; i++)
					{
						string kzf = "";
						List<string> liEinzelKZFVWert = item.Value;
						int iWertIndex = i;
						string strWert = item.Value[i];
						char chWertSep = 'ÿ';
						liEinzelKZFVWert[iWertIndex] = strWert + chWertSep.ToString();

						chkIntrn = new Chunking(item.Value[i], 0);
						chkIntrn.Get(0);
						while (chkIntrn.Remaining > 0)
						{
							string strEinzelVall = chkIntrn.Get('ÿ');
							if (dicEinzelwüberprüfungm.ContainsKey(strEinzelVall) && kzf == "")
							{
								kzf = strEinzelVall;
							}
							else if (kzf != "")
							{
								dicEinzelwüberprüfungm[kzf].Add(strEinzelVall);
								kzf = "";
							}
						}
					}

					dicArbeitsdicAllValue.Add(item.Key, dicEinzelwüberprüfungm);
				}
				// Die Namen der Spalten holen, hier auch zweiter Param. (not in alx)
				Dictionary<string, DatenRZAbstract.Spalten> Felder2Spalten = new Dictionary<string, DatenRZAbstract.Spalten>();
				foreach (DataRow dr in dtKZF.Rows)
				{
					DatenRZAbstract.Spalten newSpalte;
					newSpalte.strColName = dr[DatenRZAbstract.TablePrefixKZF + "Spaltenname"].ToString().Trim();
					newSpalte.bNeccessary = HelperRoutines.GetIntValue(dr[DatenRZAbstract.TablePrefixKZF + "Notwendig"]) == 0 ? false : true;
					Felder2Spalten.Add(dr[DatenRZAbstract.TablePrefixKZF + "KZF"].ToString(), newSpalte);
				}

				// Daten in Tabelle einfügen
				foreach (KeyValuePair<int, Dictionary<string, List<string>>> kvReihe in dicArbeitsdicAllValue)
				{
					int iMaxListCount = 0;

					foreach (KeyValuePair<string, List<string>> item in kvReihe.Value)
					{
						if (iMaxListCount < item.Value.Count)
							iMaxListCount = item.Value.Count;
					}

					for (int i = 0; i < iMaxListCount; i++)
					{
						DataRow drNew = this._dsData.Tables[this.TableName].NewRow();

						foreach (KeyValuePair<string, List<string>> kvZeile in kvReihe.Value)
						{
							if (kvZeile.Value.Count <= i && Felder2Spalten[kvZeile.Key].bNeccessary && kvZeile.Value.Count != 0)
							{
								if (kvZeile.Value[0].ToString() == "")
								{
									drNew[Felder2Spalten[kvZeile.Key].strColName] = DBNull.Value;
								}
								else
								{
									drNew[Felder2Spalten[kvZeile.Key].strColName] = kvZeile.Value[0];

								}
							}
							else if (kvZeile.Value.Count > i)
							{
								if (kvZeile.Value[i].ToString() == "")
								{
									drNew[Felder2Spalten[kvZeile.Key].strColName] = DBNull.Value;
								}
								else
								{
									drNew[Felder2Spalten[kvZeile.Key].strColName] = kvZeile.Value[i];
								}
							}

						}
						this._dsData.Tables[this.TableName].Rows.Add(drNew);
					}
				}

				this.MyDB.UpdateTable(this._sdAdapter, this._dsData, this.TableName);

				opRes.OpSucceeded = true;

			}
			catch (Exception ex)
			{
				opRes.OpSucceeded = false;
				LoggingService.Log(LogLevelEnum.Error, "Employee Daten save data: Data could not be saved: " + ex.Message);
				opRes.ErrMsg = "Employee Daten save data: Data could not be saved: " + ex.Message;
			}
			return opRes;
		}

		/// <summary>
		/// Same as the two-argument overload, but it first chooses the record separator for this
		/// stream.
		/// </summary>
		public override Result SaveData(byte[] rawData, bool bDeleteTable, bool bUseBUH1Separator)
		{
			LoggingService.Log(LogLevelEnum.Debug, "Employee Daten: save data");


			Result opRes = new Result(false, string.Empty);

			// The choice holds for this call alone: _chFirstSep is a static member of
			// DatenRZAbstract, shared by the other overloads and by other threads.
			char chFirstSep;
			if (bUseBUH1Separator)
			{
				chFirstSep = '\u0018';
			}
			else
			{
				chFirstSep = '?';
			}

			try
			{
				string strStmt;
				if (bDeleteTable)
				{
					// Delete existing data (buffer table needs to be cleared)
					strStmt = "DELETE FROM [" + this.DBScheme + "].[" + this.TableName + "]";
					opRes = this.MyDB.ExecuteStmt(strStmt);
					if (!opRes.OpSucceeded)
					{
						throw new DatenRZException(opRes.ErrMsg);
					}

					// Daten holen, in die Tabelle schreiben
					// Datenholen
					strStmt = "SELECT * FROM [" + this.DBScheme + "].[" + this.TableName + "]";
					this._dsData = this.MyDB.GetDataSet(strStmt, this.TableName, ref this._sdAdapter);
				}
				else
				{
					// Daten holen, in die Tabelle schreiben
					// Datenholen
					strStmt = "SELECT TOP(1)* FROM [" + this.DBScheme + "].[" + this.TableName + "]";
					this._dsData = this.MyDB.GetDataSet(strStmt, this.TableName, ref this._sdAdapter);
				}

				// Daten aus rawData holen.
				string strDaten;
				using (StreamReader memStrR = new StreamReader(new MemoryStream(rawData), _encWin1252))
				{
					strDaten = memStrR.ReadToEnd();

					if (!strDaten.Contains(chFirstSep))
					{
						// Format nicht korrekt
						throw new DatenRZException("Daten haben fehlerhaftes Format!");
					}
				}


				// Holen des KZF-Verzeichnisses.
				strStmt = "SELECT * FROM [" + this.DBScheme + "].[" + this.TableNameKZF + "]";
				DataTable dtKZF = this.MyDB.GetDataTable(strStmt, "KZF");

				// Daten in HTable holen. Key = KZF. Value : Liste mit 2 Werten. 1. Variable
				// 2. Wert

				List<string> strAlleKZF = new List<string>();
				List<string> strIntrnList = new List<string>();
				Dictionary<int, List<string>> dicKZFValues = new Dictionary<int, List<string>>();
				Dictionary<int, Dictionary<string, List<string>>> dicArbeitsdicAllValue = new Dictionary<int, Dictionary<string, List<string>>>();
				Chunking chkDaten = new Chunking(strDaten, 0);
				Chunking chkIntrn;

				chkDaten.Get(0);
				while (chkDaten.Remaining > 0)
				{
					string strZeile = chkDaten.Get(chFirstSep);
					if (!strZeile.Contains('ý'))
					{
						// Format nicht korrekt
						throw new DatenRZException("Daten haben fehlerhaftes Format!");
					}
					strAlleKZF.Add(strZeile);
				}

				for (int i = 0; i < strAlleKZF.Count; i++)
				{
					chkIntrn = new Chunking(strAlleKZF[i], 0);

					chkIntrn.Get(0);
					while (chkIntrn.Remaining > 0)
					{
						string strIntrn = chkIntrn.Get('ý');
						if (!strIntrn.Contains('ú'))
						{
							// Format nicht korrekt
							throw new DatenRZException("Daten haben fehlerhaftes Format!");
						}
						strIntrnList.Add(strIntrn);
					}
				}
				for (int i = 0; i < strIntrnList.Count; i++)
				{
					strIntrnList[i] = strIntrnList[i].Replace("ý", "");
					List<string> liEinzelwegmitLeer = new List<string>();
					chkIntrn = new Chunking(strIntrnList[i], 0);
					chkIntrn.Get(0);
					while (chkIntrn.Remaining > 0)
					{
						string strEinzelwegmitLeer = chkIntrn.Get('ú');
						if (!strEinzelwegmitLeer.Contains('ÿ'))
						{
							// Format nicht korrekt
							throw new DatenRZException("Daten haben fehlerhaftes Format!");
						}
						liEinzelwegmitLeer.Add(strEinzelwegmitLeer);
					}
					dicKZFValues.Add(i, liEinzelwegmitLeer);
				}
				foreach (KeyValuePair<int, List<string>> item in dicKZFValues)
				{
					// Hilfs-Dic, in den durch das nächste foreach alle 'Erlaubten-KZFs' eingefügt
					// werden. Dies dient als Überprüfung, dass nichts aus Dummy Mandanten in die
					// Datenbank geschrieben wird. Dann wird Einträge Zeile/Zeile in die Datenbank
					// geschrieben.
					Dictionary<string, List<string>> dicEinzelwüberprüfungm = new Dictionary<string, List<string>>();
					foreach (DataRow dr in dtKZF.Rows)
					{
						dicEinzelwüberprüfungm.Add(dr[DatenRZAbstract.TablePrefixKZF + "KZF"].ToString(), new List<string>());
					}
					for (int i = 0; i < item.Value.Count; i++)
					{
						string kzf = "";
						List<string> liEinzelKZFVWert = item.Value;
						int iWertIndex = i;
						string strWert = item.Value[i];
						char chWertSep = 'ÿ';
						liEinzelKZFVWert[iWertIndex] = strWert + chWertSep.ToString();

						chkIntrn = new Chunking(item.Value[i], 0);
						chkIntrn.Get(0);
						while (chkIntrn.Remaining > 0)
						{
							string strEinzelVall = chkIntrn.Get('ÿ');
							if (dicEinzelwüberprüfungm.ContainsKey(strEinzelVall) && kzf == "")
							{
								kzf = strEinzelVall;
							}
							else if (kzf != "")
							{
								dicEinzelwüberprüfungm[kzf].Add(strEinzelVall);
								kzf = "";
							}
						}
					}

					dicArbeitsdicAllValue.Add(item.Key, dicEinzelwüberprüfungm);
				}
				// Die Namen der Spalten holen, hier auch zweiter Param. (not in alx)
				Dictionary<string, DatenRZAbstract.Spalten> Felder2Spalten = new Dictionary<string, DatenRZAbstract.Spalten>();
				foreach (DataRow dr in dtKZF.Rows)
				{
					DatenRZAbstract.Spalten newSpalte;
					newSpalte.strColName = dr[DatenRZAbstract.TablePrefixKZF + "Spaltenname"].ToString().Trim();
					newSpalte.bNeccessary = HelperRoutines.GetIntValue(dr[DatenRZAbstract.TablePrefixKZF + "Notwendig"]) == 0 ? false : true;
					Felder2Spalten.Add(dr[DatenRZAbstract.TablePrefixKZF + "KZF"].ToString(), newSpalte);
				}

				// Daten in Tabelle einfügen
				foreach (KeyValuePair<int, Dictionary<string, List<string>>> kvReihe in dicArbeitsdicAllValue)
				{
					int iMaxListCount = 0;

					foreach (KeyValuePair<string, List<string>> item in kvReihe.Value)
					{
						if (iMaxListCount < item.Value.Count)
							iMaxListCount = item.Value.Count;
					}

					for (int i = 0; i < iMaxListCount; i++)
					{
						DataRow drNew = this._dsData.Tables[this.TableName].NewRow();

						foreach (KeyValuePair<string, List<string>> kvZeile in kvReihe.Value)
						{
							// Same row rule as above: a necessary code with too few values repeats
							// its first value, and empty values become DBNull.
							if (kvZeile.Value.Count <= i && Felder2Spalten[kvZeile.Key].bNeccessary && kvZeile.Value.Count != 0)
							{
								if (kvZeile.Value[0].ToString() == "")
								{
									drNew[Felder2Spalten[kvZeile.Key].strColName] = DBNull.Value;
								}
								else
								{
									drNew[Felder2Spalten[kvZeile.Key].strColName] = kvZeile.Value[0];

								}
							}
							else if (kvZeile.Value.Count > i)
							{
								if (kvZeile.Value[i].ToString() == "")
								{
									drNew[Felder2Spalten[kvZeile.Key].strColName] = DBNull.Value;
								}
								else
								{
									drNew[Felder2Spalten[kvZeile.Key].strColName] = kvZeile.Value[i];
								}
							}

						}
						this._dsData.Tables[this.TableName].Rows.Add(drNew);
					}
				}

				// All parsed rows are written in one update; any exception before this point
				// leaves the table as the optional delete left it.
				this.MyDB.UpdateTable(this._sdAdapter, this._dsData, this.TableName);

				opRes.OpSucceeded = true;

			}
			catch (Exception ex)
			{
				opRes.OpSucceeded = false;
				LoggingService.Log(LogLevelEnum.Error, "Employee Daten save data: Data could not be saved: " + ex.Message);
				opRes.ErrMsg = "Employee Daten save data: Data could not be saved: " + ex.Message;
			}
			return opRes;
		}

		/// <summary>
		/// Saves the result of the RZ(mainly called for "Kundenbestand").
		/// <para>Because of different "KZF"-Values(maybe different amount), we overwrite this method from the schema (in the project DMWS.Framework.RZ.Employee)-class.</para> 
		/// </summary>
		public override Result SaveData(DataSet dsData)
		{

			// Only the first DataTable creates the target table's schema; all later ones are
			// inserted into it.
			bool setDataSchemaNull = true;
			// The target table is dropped before the loop. An empty DataSet therefore leaves no
			// table and still returns the drop result.
			Result opRes = this.MyDB.DropTable(this.TableName, this.DBScheme);
			try
			{
				if (!opRes.OpSucceeded)
					throw new DatenRZException(opRes.ErrMsg);

				foreach (DataTable dt in dsData.Tables)
				{
					string buf;
					Dictionary<string, int> columnsWithDecimalPlaces;

					if (setDataSchemaNull)
					{
						// Decimal places per field come from the order whose name equals the
						// DataTable's name, so every table name must be an order key in the
						// current folder.
						Dictionary<string, int> fName2DPLoc = this.RzFldMgr.CurrentRzFolder.Orders[dt.TableName].GetFieldNameToDecimalPlace();
						columnsWithDecimalPlaces = new Dictionary<string, int>();
						// The _ABR_INTERVAL column gets the table prefix, like the field names in
						// the decimal map, so the names match the created table.
						if (dt.Columns.Contains("_ABR_INTERVAL"))
						{
							dt.Columns["_ABR_INTERVAL"].ColumnName = HelperRoutines.EnsurePrefix(this.TablePrefix, dt.Columns["_ABR_INTERVAL"].ColumnName);
						}

						foreach (KeyValuePair<string, int> item in fName2DPLoc)
						{
							columnsWithDecimalPlaces.Add(HelperRoutines.EnsurePrefix(this.TablePrefix, item.Key), item.Value);
						}
						// When the month column exists, every row gets a value in year*100+month
						// form. If MonthFromCurrentYear is true the current year is used,
						// otherwise the previous one; null values in the order throw and fail the
						// import.
						if (dt.Columns.Contains(this.Abrechnungsmonat))
						{
							bool mandantenuebergreifend = this.RzFldMgr.CurrentRzFolder.Orders[dt.TableName].MonthFromCurrentYear.Value;
							int intYear;
							if (!mandantenuebergreifend)
							{
								intYear = (DateTime.Now.AddYears(-1).Year);
							}
							else
							{
								intYear = (DateTime.Now.Year);
							}

							// For year Y and MonthFrom 3, the value is Y*100 + 3.
							int intYearTemp = intYear * 100;
							int intAbrMonat = (int)this.RzFldMgr.CurrentRzFolder.Orders[dt.TableName].MonthFrom;
							int intAbrMonTemp = intYearTemp + intAbrMonat;

							foreach (DataRow item in dt.Rows)
							{
								item[this.Abrechnungsmonat] = intAbrMonTemp;
							}
						}

						// With a non-empty TablePrefix the table is created with the prefix, in
						// addition to an added id column and the decimal places.
						if (this.TablePrefix != "")
						{
							opRes = this.MyDB.CreateTableAddIdColumn(this.DBScheme, this.TableName, dt, columnsWithDecimalPlaces, this.TablePrefix);
						}
						else
						{
							opRes = this.MyDB.CreateTableAddIdColumn(this.DBScheme, this.TableName, dt, columnsWithDecimalPlaces);
						}

						if (!opRes.OpSucceeded)
							throw new DatenRZException(opRes.ErrMsg);

						// From here on the schema exists, so later DataTables only get the column
						// rename and the month value before insert.
						setDataSchemaNull = false;
					}
					else
					{
						if (dt.Columns.Contains("_ABR_INTERVAL"))
						{
							dt.Columns["_ABR_INTERVAL"].ColumnName = HelperRoutines.EnsurePrefix(this.TablePrefix, dt.Columns["_ABR_INTERVAL"].ColumnName);
						}

						if (dt.Columns.Contains(this.Abrechnungsmonat))
						{
							bool mandantenuebergreifend = this.RzFldMgr.CurrentRzFolder.Orders[dt.TableName].MonthFromCurrentYear.Value;
							int intYear;
							if (!mandantenuebergreifend)
							{
								intYear = (DateTime.Now.AddYears(-1).Year);
							}
							else
							{
								intYear = (DateTime.Now.Year);
							}

							int intYearTemp = intYear * 100;
							int intAbrMonat = (int)this.RzFldMgr.CurrentRzFolder.Orders[dt.TableName].MonthFrom;
							int intAbrMonTemp = intYearTemp + intAbrMonat;

							foreach (DataRow item in dt.Rows)
							{
								item[this.Abrechnungsmonat] = intAbrMonTemp;
							}
						}

					}
					// For the insert, the DataTable is renamed to the target table name, then
					// given back its order name for the rest of the loop.
					buf = dt.TableName;
					dt.TableName = this.TableName;

					opRes = this.MyDB.InsertRows(this.TableName, this.DBScheme, dt);
					dt.TableName = buf;
					if (!opRes.OpSucceeded)
						throw new DatenRZException(opRes.ErrMsg);
				}
			}
			catch (Exception ex)
			{
				LoggingService.Log(LogLevelEnum.Error, "DALM Daten.SaveData: Data could not be saved: " + ex.Message);
				opRes.ErrMsg = "DALM Daten.SaveData: Data could not be saved: " + ex.Message;
				opRes.OpSucceeded = false;
			}

			return opRes;
		}

		#endregion

		#region DatenRZAbstract

		/// <summary>
		/// Removes this user's working folders whose name timestamp is at least DaysToKeep days
		/// old. A folder created eight days ago goes when DaysToKeep is 7.
		/// </summary>
		protected override void DeleteOldData()
		{
			LoggingService.Log(LogLevelEnum.Debug, "RZ Daten: delete old rz responses.");
			CultureInfo culture = new CultureInfo(CultureInfo.CurrentCulture.Name);
			// Puts the folder timestamp pattern in place of the 'Y' year-month format, so
			// ParseExact with "Y" reads names like those CreateCurrentQueryXmlFile writes.
			culture.DateTimeFormat.SetAllDateTimePatterns(new string[] { "yyyyMMdd_HHmmss_fff" }, 'Y');

			// With no root folder configured nothing is created or deleted.
			if (this.DataRootDir.Length == 0)
				return;

			// delete working directories older than the configured number of days:
			DateTime dateValue = DateTime.Now.AddDays(DaysToKeep * (-1));
		
			//check whether folder structure is existent. If not ... create it
			FileIO.EnsureDirectoryExists(DataRootDir);

			// The user name is stripped of path-invalid characters in the same way as when the
			// folder was created, so names match.
			string strUserName = Thread.CurrentPrincipal.Identity.Name;
			//remove invalid characters
			strUserName = Regex.Replace(strUserName, @"[\\/:*?""<>|]", string.Empty);

			foreach (string dirStr in Directory.GetDirectories(this.DataRootDir))
			{

				try
				{
					// Only folders whose path contains the user name are checked. The "user_"
					// prefix is removed and the rest parsed as the timestamp; a name that does not
					// parse throws here.
					if (dirStr.Contains(strUserName) && DateTime.ParseExact((Path.GetFileName(dirStr.Replace(strUserName + "_", ""))), "Y", culture) <= dateValue)
					{
						Result subRes = FileIO.RemoveDirectory(dirStr, true, true);
						if (!subRes.OpSucceeded)
						{
							throw new DatenRZException(subRes.ErrMsg);
						}
					}
				}
				catch (Exception ex)
				{
					// Errors are logged per folder and the loop goes on, so one bad folder does
					// not stop the others from being cleaned.
					LoggingService.Log(LogLevelEnum.Error, "RZ Daten: Error while trying to delete old rz responses: " + ex.Message);
				}
			}

		}

		/// <summary>
		/// Creates the working folder and the request file for iCount clients. The template's
		/// orders are repeated iCount times per folder and then given the order names the query
		/// methods look up.
		/// </summary>
		protected override Result CreateCurrentQueryXmlFile(out string currentQueryXml, int iCount)
		{
			Result opRes = new Result(false, string.Empty);

			try
			{

				LoggingService.Log(LogLevelEnum.Debug, "RZ Daten: entering CreateCurrentQueryXmlFile");

				// For creating working directory: Append the current directory name to the execution working dir
				string strActDate = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
				// The template file path is TemplateDir combined with QueryXmlFileName.
				string strTemplateRzFolderDefinition = this.TemplateDir;
				string strFnameTmplCopyXmlRzFolderDefinition = this.QueryXmlFileName;
				string fqTemplateXmlRzFolderDefinition = Path.Combine(strTemplateRzFolderDefinition, strFnameTmplCopyXmlRzFolderDefinition);
				LoggingService.Log(LogLevelEnum.Debug, "RZ Daten: CreateCurrentQueryXmlFile fqTemplateXmlRzFolderDefinition : " + fqTemplateXmlRzFolderDefinition);

				string strDataRootDir = this.DataRootDir;
				string strPlaceHolderCommandDir = Thread.CurrentPrincipal.Identity.Name;
				//remove invalid characters
				strPlaceHolderCommandDir = Regex.Replace(strPlaceHolderCommandDir, @"[\\/:*?""<>|]", string.Empty);
				// The folder name is the cleaned user name, an underscore and a timestamp to the
				// millisecond; DeleteOldData reads this name back to find the age.
				string currentRequestResponseDir = Path.Combine(strDataRootDir, strPlaceHolderCommandDir + "_" + strActDate);
	
				LoggingService.Log(LogLevelEnum.Debug, "RZ Daten: CreateCurrentQueryXmlFile currentRequestResponseDir : " + currentRequestResponseDir);

				// Create working directory if it does not exist
				opRes = this.CreateWorkingDirectory(currentRequestResponseDir);
				// On failure the out path is null and the caller's error is replaced by a message
				// naming the folder.
				if (!opRes.OpSucceeded)
				{
					opRes.ErrMsg = "RZ Daten: CreateCurrentQueryXmlFile failed : cannot create working directory " + currentRequestResponseDir;
					LoggingService.Log(LogLevelEnum.Error, "RZ Daten: CreateCurrentQueryXmlFile failed : cannot create working directory " + currentRequestResponseDir);
					currentQueryXml = null;
					opRes.OpSucceeded = false;
					return opRes;
				}

				// The file name is the template's base name plus the same timestamp, inside the
				// new folder.
				currentQueryXml = string.Format(@"{0}\{1}_{2}.xml",
				  currentRequestResponseDir,
				  Path.GetFileNameWithoutExtension(fqTemplateXmlRzFolderDefinition),
				  strActDate);

				XmlDocument baseDoc = new XmlDocument();
				baseDoc.Load(fqTemplateXmlRzFolderDefinition);


				foreach (XmlNode rzfolders in baseDoc.ChildNodes)
				{
					foreach (XmlNode rzfolder in rzfolders)
					{
						// The original child count is taken before cloning, so each pass copies
						// only the template children and not earlier copies. For example, two
						// orders and iCount 3 give six.
						int childIdx = 0;
						foreach (XmlNode rzOrder in rzfolder)
						{
							childIdx++;
						}
						for (int mCount = 1; mCount < iCount; mCount++)
						{
							for (int idx = 0; idx < childIdx; idx++)
							{
								rzfolder.AppendChild(rzfolder.ChildNodes[idx].CloneNode(true));
							}
						}
					}
				}

				// With one client, orders get TableName, or TableNames in order when set; fewer
				// names than orders throws and is reported as a failure.
				if (iCount == 1)
				{
					foreach (XmlNode rzfolders in baseDoc.ChildNodes)
					{
						foreach (XmlNode rzfolder in rzfolders)
						{
							int i = 0;
							foreach (XmlNode rzOrder in rzfolder)
							{
								if (this.TableNames == null)
								{
									rzOrder.Attributes["name"].Value = this.TableName;
								}
								else
								{
									rzOrder.Attributes["name"].Value = this.TableNames[i];
									i++;
								}
							}
						}
					}
				}
				else
				{
					foreach (XmlNode rzfolders in baseDoc.ChildNodes)
					{
						// The counter starts at zero for each top-level node. Without TableNames
						// it goes up for every order, giving T0, T1 and so on.
						int iCountRzFolder = 0;
						foreach (XmlNode rzfolder in rzfolders)
						{
							int i = 0;
							foreach (XmlNode rzOrder in rzfolder)
							{
								if (this.TableNames == null)
								{
									rzOrder.Attributes["name"].Value = this.TableName + iCountRzFolder.ToString();
									iCountRzFolder++;
								}
								else
								{
									// With TableNames the names cycle and the counter rises after
									// the last one. For example, {A, B} over four orders gives A0,
									// B0, A1, B1.
									rzOrder.Attributes["name"].Value = this.TableNames[i] + iCountRzFolder.ToString();
									if (i == this.TableNames.Length - 1)
									{
										i = 0;
										iCountRzFolder++;
									}
									else
									{
										i++;
									}
								}
							}
						}
					}
				}

				// The file is written only after all names are set; any exception before this
				// leaves the out path null.
				baseDoc.Save(currentQueryXml);
			}
			catch (Exception ex)
			{
				opRes.ErrMsg = "RZ Daten: CreateCurrentQueryXmlFile failed : cannot create working directory " + ex.Message;
				LoggingService.Log(LogLevelEnum.Error, "RZ Daten: CreateCurrentQueryXmlFile failed : cannot create working directory " + ex.Message);
				currentQueryXml = null;
				opRes.OpSucceeded = false;
				return opRes;
			}

			LoggingService.Log(LogLevelEnum.Debug, "RZ Daten: leaving CreateCurrentQueryXmlFile");
			opRes.ErrMsg = String.Empty;
			opRes.OpSucceeded = true;
			return opRes;
		}

		/// <summary>
		/// Requires that the folder does not yet exist. Two requests of one user in the same
		/// millisecond get the same name, and the second one fails here.
		/// </summary>
		protected override Result CreateWorkingDirectory(string currentRequestResponseDir)
		{
			Result opRes = new Result(false, string.Empty);

			try
			{
				LoggingService.Log(LogLevelEnum.Debug, "RZ Daten: creating working directory");
				if (System.IO.Directory.Exists(currentRequestResponseDir))
				{
					opRes.ErrMsg = "Das Verzeichnis für Dateien des Abrufs / Empfangs existiert bereits." + Environment.NewLine + "Eindeutigkeit verletzt. Aktion wird abgebrochen.";
					opRes.OpSucceeded = false;
					LoggingService.Log(LogLevelEnum.Error, String.Format("RZ Daten creating working directory: requestResponseDir {0} already exists - request is cancelled", currentRequestResponseDir));
					return opRes;
				}

				System.IO.Directory.CreateDirectory(currentRequestResponseDir);

				// Existence is checked again after creating, and a missing folder is a failure.
				if (!System.IO.Directory.Exists(currentRequestResponseDir))
				{
					opRes.ErrMsg = "Verzeichnis für Abruf/Empfang konnte nicht erstellt werden.";
					opRes.OpSucceeded = false;
					LoggingService.Log(LogLevelEnum.Error, String.Format("RZ Daten creating working directory: requestResponseDir {0} could not be created - request is cancelled", currentRequestResponseDir));
					return opRes;
				}

				opRes.ErrMsg = String.Empty;
				opRes.OpSucceeded = true;

				return opRes;
			}
			catch (Exception ex)
			{
				opRes.ErrMsg = "Fehler in CreateWorkingDirectory : " + ex.Message;
				opRes.OpSucceeded = false;
				LoggingService.Log(LogLevelEnum.Error, String.Format("RZ Daten creating working directory: error while creating requestResponseDir {0} ", currentRequestResponseDir));
				return opRes;
			}
		}
		#endregion

		#region DatenRZ
		/// <summary>
		/// Fails when any order of the current folder has an empty responsefilename in the request
		/// file. The Result starts as success and ErrMsg stays empty in that case.
		/// </summary>
		public override Result CheckNumberOfReceivedOrders()
		{
			Result opRes = new Result(true, string.Empty);
			try
			{
				LoggingService.Log(LogLevelEnum.Debug, "RZ Daten: check the number of the received orders");
				{

					// Reads the request file named by the current folder definition, so RzFldMgr
					// must have been set by a query method first.
					XDocument xmlRZDoc = XDocument.Load(this.RzFldMgr.CurrentRzFolder.Definition.FqXmlRequestFile);
					// First() throws if there is no folder element with an id attribute, and the
					// catch reports that as a failure.
					XAttribute xattributeargument = xmlRZDoc.Descendants("folder").Attributes("id").Select(element => element).First();
					xattributeargument.Value = this.RzFldMgr.CurrentRzFolder.Id.ToString();

					foreach (KeyValuePair<string, RzOrder> item in this.RzFldMgr.CurrentRzFolder.Orders)
					{
						String orderName = item.Key;

						// Every order element with a matching name is checked. Orders of the
						// folder that are missing from the file are not flagged.
						foreach (var item2 in xmlRZDoc.Descendants("order").Attributes("name").Select(order => order))
						{
							if (item2.Value == orderName)
							{
								// A missing responsefilename attribute throws instead of
								// comparing, which also ends in a failed Result through the catch.
								if (item2.Parent.Attribute("responsefilename").Value == "")
								{
									opRes.OpSucceeded = false;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception during loading or lookup turns the result into a failure with the
				// exception message.
				LoggingService.Log(LogLevelEnum.Error, "RZ Daten: Checking for all orders failed : " + ex.Message);
				opRes.OpSucceeded = false;
				opRes.ErrMsg = "Checking for all orders failed : " + ex.Message;
			}
			return opRes;

		}

		#endregion

		#endregion
	}
}
