/*
 * Builds SQL Server T-SQL statement text from ADO.NET metadata and values: CREATE TABLE from a
 * DataTable, from its PrimaryKey or from a schema table, plus SELECT, INSERT, UPDATE, ALTER,
 * TRUNCATE, DELETE, DROP and catalog queries. Most builders first turn a dotted name into
 * bracketed parts with GetSaveTableName or GetTableName, or wrap a separate schema and table name
 * in brackets. Column types come from the GetSQLType overloads, which all funnel into one switch
 * on the .NET type name. INSERT values come from GetValueLiteralSQL, which renders literals with
 * the invariant culture. Nothing is executed here and the class keeps no state, so the methods can
 * be called in any order; the returned strings are run elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using De.Torderel.CPWS.Framework.Utils.Helpers;

namespace De.Torderel.CPWS.Framework.Utils.DB
{
    /// <summary>
    /// A static class with no fields. Overloads that take strDBSchema write [schema].[table]
    /// directly and never split on dots. The other overloads accept a dotted name such as db.dbo.T
    /// and bracket each part.
    /// </summary>
    public static class DBSQLStatements
    {
        #region CREATE TABLE

        /// <summary>
        /// Emits one column per DataColumn, in Columns order, typed by GetSQLType(DataColumn), so
        /// floating and decimal columns get DECIMAL(18,2). Primary-key columns get no nullability
        /// clause and rely on the PRIMARY KEY making them NOT NULL; every other column is written
        /// NULL. Example: table Orders with Id (Int32, key) and Name (String, MaxLength -1) gives
        /// CREATE TABLE [Orders] ([Id] INT,[Name] NVARCHAR(max) NULL CONSTRAINT [PK_Orders] PRIMARY
        /// KEY CLUSTERED ([Id]), then a newline and the closing parenthesis.
        /// </summary>
        public static string GetCreateTableSQL(string strTableName, DataTable dtTable)
        {
            //always saved as [db].[dbo].[table]?
            string strSaveTableName = GetSaveTableName(strTableName);

            // The parenthesis opened here is closed only by the final append, after the optional
            // constraint.
            string strCTStatement = "CREATE TABLE " + strSaveTableName + " (";

            // create columns
            foreach (DataColumn dcColumn in dtTable.Columns)
            {
                strCTStatement += "[" + dcColumn.ColumnName + "] ";
                strCTStatement += GetSQLType(dcColumn);
                // Testing Length first is only a shortcut; Contains on an empty key array would
                // also be false and give the same NULL suffix.
                if (dtTable.PrimaryKey.Length > 0)
                {
                    if (dtTable.PrimaryKey.Contains(dcColumn))
                    {
                        strCTStatement += ",";
                    }
                    else
                    {
                        strCTStatement += " NULL,";
                    }
                }
                else
                {
                    strCTStatement += " NULL,";
                }
            }
            // Strips the comma after the last column so the constraint or the closing parenthesis
            // follows directly. With no columns nothing is stripped, and the result ends in ()
            // when there is also no key.
            strCTStatement = strCTStatement.TrimEnd(',', '\n');

            // also create primary keys
            if (dtTable.PrimaryKey.Length > 0)
            {
                // The constraint name uses the raw strTableName, so a dotted input such as
                // db.dbo.Orders yields [PK_db.dbo.Orders]. Only a space, not a comma, separates it
                // from the last column definition.
                strCTStatement += " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED (";
                foreach (DataColumn dcPKColumn in dtTable.PrimaryKey)
                {
                    strCTStatement += "[" + dcPKColumn.ColumnName + "],";
                }
                // Removes the comma after the last key column before closing the key list. The
                // newline ends up between the key list and the table's closing parenthesis.
                strCTStatement = strCTStatement.TrimEnd(',') + ")" + Environment.NewLine;
            }
            strCTStatement += ")";

            return strCTStatement;
        }

        /// <summary>
        /// Same output shape as the two-argument overload. Every column and key name written is the
        /// value HelperRoutines.EnsurePrefix returns for strColPrefix and the DataColumn name. The
        /// table and constraint names are left without the prefix.
        /// </summary>
        public static string GetCreateTableSQL(string strTableName, DataTable dtTable, string strColPrefix)
        {
            //always saved as [db].[dbo].[table]?
            string strSaveTableName = GetSaveTableName(strTableName);

            string strCTStatement = "CREATE TABLE " + strSaveTableName + " (";
            // create columns
            foreach (DataColumn dcColumn in dtTable.Columns)
            {
                strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, dcColumn.ColumnName) + "] ";
                strCTStatement += GetSQLType(dcColumn);
                if (dtTable.PrimaryKey.Length > 0)
                {
                    // Key membership is tested on the DataColumn object, not on the prefixed text,
                    // so the prefix cannot affect which columns count as keys.
                    if (dtTable.PrimaryKey.Contains(dcColumn))
                    {
                        strCTStatement += ",";
                    }
                    else
                    {
                        strCTStatement += " NULL,";
                    }
                }
                else
                {
                    strCTStatement += " NULL,";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');

            // also create primary keys
            if (dtTable.PrimaryKey.Length > 0)
            {
                strCTStatement += " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED (";
                foreach (DataColumn dcPKColumn in dtTable.PrimaryKey)
                {
                    // Key names go through EnsurePrefix as well, so the key list names the same
                    // identifiers as the column definitions above.
                    strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, dcPKColumn.ColumnName) + "],";
                }
                strCTStatement = strCTStatement.TrimEnd(',') + ")" + Environment.NewLine;
            }
            strCTStatement += ")";

            return strCTStatement;
        }

        /// <summary>
        /// Takes the schema and the table separately and writes [strDBSchema].[strTableName]
        /// without splitting on dots, so a dot inside strTableName stays inside one bracketed
        /// identifier. Column, nullability and key handling match the dotted-name overload.
        /// </summary>
        public static string GetCreateTableSQL(string strTableName, string strDBSchema, DataTable dtTable)
        {
            string strCTStatement = "CREATE TABLE [" + strDBSchema + "].[" + strTableName + "] (";

            // create columns
            foreach (DataColumn dcColumn in dtTable.Columns)
            {
                strCTStatement += "[" + dcColumn.ColumnName + "] ";
                strCTStatement += GetSQLType(dcColumn);
                if (dtTable.PrimaryKey.Length > 0)
                {
                    if (dtTable.PrimaryKey.Contains(dcColumn))
                    {
                        strCTStatement += ",";
                    }
                    else
                    {
                        strCTStatement += " NULL,";
                    }
                }
                else
                {
                    strCTStatement += " NULL,";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');

            // also create primary keys
            if (dtTable.PrimaryKey.Length > 0)
            {
                // Only the table part goes into the constraint name: schema sales with table
                // Orders gives [PK_Orders].
                strCTStatement += " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED (";
                foreach (DataColumn dcPKColumn in dtTable.PrimaryKey)
                {
                    strCTStatement += "[" + dcPKColumn.ColumnName + "],";
                }
                strCTStatement = strCTStatement.TrimEnd(',') + ")" + Environment.NewLine;
            }

            strCTStatement += ")";
            return strCTStatement;
        }

        /// <summary>
        /// Combines separate schema and table naming with EnsurePrefix on column and key names. The
        /// prefix never reaches the schema, table or constraint name.
        /// </summary>
        public static string GetCreateTableSQL(string strTableName, string strDBSchema, DataTable dtTable, string strColPrefix)
        {
            string strCTStatement = "CREATE TABLE [" + strDBSchema + "].[" + strTableName + "] (";

            // create columns
            foreach (DataColumn dcColumn in dtTable.Columns)
            {
                strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, dcColumn.ColumnName) + "] ";
                strCTStatement += GetSQLType(dcColumn);
                if (dtTable.PrimaryKey.Length > 0)
                {
                    if (dtTable.PrimaryKey.Contains(dcColumn))
                    {
                        strCTStatement += ",";
                    }
                    else
                    {
                        strCTStatement += " NULL,";
                    }
                }
                else
                {
                    strCTStatement += " NULL,";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');

            // also create primary keys
            if (dtTable.PrimaryKey.Length > 0)
            {
                strCTStatement += " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED (";
                foreach (DataColumn dcPKColumn in dtTable.PrimaryKey)
                {
                    strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, dcPKColumn.ColumnName) + "],";
                }
                strCTStatement = strCTStatement.TrimEnd(',') + ")" + Environment.NewLine;
            }

            strCTStatement += ")";
            return strCTStatement;
        }

        /// <summary>
        /// Works from schema rows rather than DataColumns. Each row describes one column through
        /// ColumnName, DataType, ColumnSize, NumericPrecision and NumericScale, which
        /// GetSQLType(DataRow) reads. Keys come from primaryKeys when it has entries and otherwise
        /// from the IsKey schema column. The constraint is emitted only if at least one key
        /// results.
        /// </summary>
        public static string GetCreateTableSQL(string strTableName, DataTable dtTable, int[] primaryKeys)
        {
            DataTable dtSchemaTable = null;

            // check if argument is a schema table
            var retCheckSchemaTable = DBFunctions.IsSchemaTable(dtTable);
            // DBFunctions.IsSchemaTable decides whether dtTable already is a schema table. If it
            // succeeds, dtTable is used as it is; otherwise a DataTableReader over dtTable
            // supplies a schema table with one row per column.
            if (retCheckSchemaTable.OpSucceeded)
            {
                dtSchemaTable = dtTable;
            }
            else
            {
                // The reader exists only to call GetSchemaTable and is closed and disposed before
                // any SQL is built.
                DataTableReader dtreader = new DataTableReader(dtTable);
                dtSchemaTable = dtreader.GetSchemaTable();
                dtreader.Close();
                dtreader.Dispose();
            }

            string strSaveTableName = GetSaveTableName(strTableName);

            // does the user want user-defined primary keys?
            bool boolPrimaryKeys = (primaryKeys != null) && (primaryKeys.Length > 0);

            string strCTStatement = "CREATE TABLE " + strSaveTableName + " (";

            // create columns
            foreach (DataRow drColumn in dtSchemaTable.Rows)
            {
                bool addColumn = true;
                // IsHidden is read only when the schema table has that column. A hidden row
                // produces no definition and skips the key test through the continue below. A
                // DBNull in IsHidden would make the bool cast throw InvalidCastException.
                if (dtSchemaTable.Columns.Contains("IsHidden"))
                {
                    if ((bool)drColumn["IsHidden"] == true)
                        addColumn = false;
                }

                if (addColumn)
                {
                    strCTStatement += "[" + drColumn["ColumnName"].ToString() + "] ";
                    strCTStatement += GetSQLType(drColumn);
                }
                else
                {
                    continue;
                }


                bool key = false;

                if (boolPrimaryKeys)
                {
                    // primaryKeys holds positions in dtSchemaTable.Rows, hidden rows included, and
                    // each one is matched to the current row by ColumnName text. An index outside
                    // the row count makes the Rows indexer throw IndexOutOfRangeException.
                    foreach (int i in primaryKeys)
                    {
                        if (dtSchemaTable.Rows[i]["ColumnName"].ToString()
                            == drColumn["ColumnName"].ToString())
                        {
                            key = true;
                            break;
                        }
                    }
                }
                else if (dtSchemaTable.Columns.Contains("IsKey"))
                {
                    // Used only when no explicit keys were passed; explicit positions override
                    // IsKey entirely.
                    key = (bool)drColumn["IsKey"];
                }

                // Key columns get a bare comma so the PRIMARY KEY decides their nullability; all
                // other columns are NULL.
                if (key == false)
                {
                    strCTStatement += " NULL,";
                }
                else
                {
                    strCTStatement += ",";
                }
            }
            // Drops the comma after the last definition, so the optional constraint follows after
            // a single space.
            strCTStatement = strCTStatement.TrimEnd(',', '\n');


            // also create primary keys
            string strPK = " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED (";

            // user-defined primary keys
            if (boolPrimaryKeys)
            {
                foreach (int i in primaryKeys)
                {
                    // Each explicit key is written as [name] followed by ", ", in primaryKeys
                    // order, and that order becomes the clustered key order.
                    strPK += "[" + dtSchemaTable.Rows[i]["ColumnName"].ToString() + "], ";
                }
            }
            // schema based primary keys
            else
            {
                // add primary keys
                string strKeys = string.Join(", ", GetPrimaryKeys(dtSchemaTable).Select(k => "[" + k + "]"));
                // GetPrimaryKeys reads the IsKey names from dtSchemaTable. Joining them with ", "
                // leaves no trailing separator.
                strPK += strKeys;
                // An empty key list clears the flag, so no PRIMARY KEY clause with an empty column
                // list is written.
                boolPrimaryKeys = strKeys.Length > 0;
            }
            // Strips the ", " left by the explicit-key loop. Example: keys {0, 2} over schema rows
            // Id, Name and Code give PRIMARY KEY CLUSTERED ([Id], [Code].
            strPK = strPK.TrimEnd(',', ' ', '\n');

            // add the PK string if necessary
            if (boolPrimaryKeys)
            {
                // Closes the key list; the final append closes the table. Example: keys {0} over
                // rows Id (Int32) and Name (String, size 20) give CREATE TABLE [T] ([Id]
                // INT,[Name] NVARCHAR(20) NULL CONSTRAINT [PK_T] PRIMARY KEY CLUSTERED ([Id])).
                strCTStatement += strPK + ")";
            }

            strCTStatement += ")";

            return strCTStatement;
        }

        /// <summary>
        /// Schema-row builder with EnsurePrefix applied to definitions and key names. The
        /// ColumnName comparison that finds explicit keys still compares the schema names without
        /// the prefix.
        /// </summary>
        public static string GetCreateTableSQL(string strTableName, DataTable dtTable, int[] primaryKeys, string strColPrefix)
        {
            DataTable dtSchemaTable = null;

            // check if argument is a schema table
            var retCheckSchemaTable = DBFunctions.IsSchemaTable(dtTable);
            if (retCheckSchemaTable.OpSucceeded)
            {
                dtSchemaTable = dtTable;
            }
            else
            {
                DataTableReader dtreader = new DataTableReader(dtTable);
                dtSchemaTable = dtreader.GetSchemaTable();
                dtreader.Close();
                dtreader.Dispose();
            }

            // does the user want user-defined primary keys?
            bool boolPrimaryKeys = (primaryKeys != null) && (primaryKeys.Length > 0);

            string strSaveTableName = GetSaveTableName(strTableName);

            string strCTStatement = "CREATE TABLE " + strSaveTableName + " (";

            // create columns
            foreach (DataRow drColumn in dtSchemaTable.Rows)
            {
                bool addColumn = true;
                if (dtSchemaTable.Columns.Contains("IsHidden"))
                {
                    if ((bool)drColumn["IsHidden"] == true)
                        addColumn = false;
                }

                if (addColumn)
                {
                    // Only the emitted identifier is prefixed; drColumn's ColumnName stays
                    // untouched for the key comparison below.
                    strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, drColumn["ColumnName"].ToString()) + "] ";
                    strCTStatement += GetSQLType(drColumn);
                }
                else
                {
                    continue;
                }

                bool key = false;
                if (boolPrimaryKeys)
                {
                    foreach (int i in primaryKeys)
                    {
                        if (dtSchemaTable.Rows[i]["ColumnName"].ToString()
                            == drColumn["ColumnName"].ToString())
                        {
                            key = true;
                            break;
                        }
                    }
                }
                else if (dtSchemaTable.Columns.Contains("IsKey"))
                {
                    key = (bool)drColumn["IsKey"];
                }

                if (key == false)
                {
                    strCTStatement += " NULL,";
                }
                else
                {
                    strCTStatement += ",";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');

            // also create primary keys
            string strPK = " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED (";

            // user-defined primary keys
            if (boolPrimaryKeys)
            {
                foreach (int i in primaryKeys)
                {
                    // Explicit keys are looked up by position and then prefixed, so they match the
                    // identifiers written in the column definitions.
                    strPK += "[" + HelperRoutines.EnsurePrefix(strColPrefix, dtSchemaTable.Rows[i]["ColumnName"].ToString()) + "], ";
                }
            }
            // schema based primary keys
            else
            {
                // add primary keys
                string strKeys = string.Join(", ", GetPrimaryKeys(dtSchemaTable).Select(k => "[" + HelperRoutines.EnsurePrefix(strColPrefix, k) + "]"));
                // Schema-derived key names are prefixed inside the Select projection before they
                // are joined.
                strPK += strKeys;
                boolPrimaryKeys = strKeys.Length > 0;
            }
            strPK = strPK.TrimEnd(',', ' ', '\n');

            // add the PK string if necessary
            if (boolPrimaryKeys)
            {
                strCTStatement += strPK + ")";
            }

            strCTStatement += ")";

            return strCTStatement;
        }

        /// <summary>
        /// Separate schema and table form of the schema-row builder. Hidden-row skipping, the
        /// choice between explicit and IsKey keys, and the conditional constraint are the same as
        /// in the dotted-name form.
        /// </summary>
        public static string GetCreateTableSQL(string strTableName, string strDBSchema, DataTable dtTable, int[] primaryKeys)
        {
            DataTable dtSchemaTable = null;

            // check if argument is a schema table
            var retCheckSchemaTable = DBFunctions.IsSchemaTable(dtTable);
            if (retCheckSchemaTable.OpSucceeded)
            {
                dtSchemaTable = dtTable;
            }
            else
            {
                DataTableReader dtreader = new DataTableReader(dtTable);
                dtSchemaTable = dtreader.GetSchemaTable();
                dtreader.Close();
                dtreader.Dispose();
            }

            // does the user want user-defined primary keys?
            bool boolPrimaryKeys = (primaryKeys != null) && (primaryKeys.Length > 0);
            // Schema and table are bracketed as whole strings, with no dotted-name splitting.
            string strCTStatement = "CREATE TABLE [" + strDBSchema + "].[" + strTableName + "] (";

            // create columns
            foreach (DataRow drColumn in dtSchemaTable.Rows)
            {
                bool addColumn = true;
                if (dtSchemaTable.Columns.Contains("IsHidden"))
                {
                    if ((bool)drColumn["IsHidden"] == true)
                        addColumn = false;
                }

                if (addColumn)
                {
                    strCTStatement += "[" + drColumn["ColumnName"].ToString() + "] ";
                    strCTStatement += GetSQLType(drColumn);
                }
                else
                {
                    continue;
                }

                bool key = false;
                if (boolPrimaryKeys)
                {
                    foreach (int i in primaryKeys)
                    {
                        if (dtSchemaTable.Rows[i]["ColumnName"].ToString()
                            == drColumn["ColumnName"].ToString())
                        {
                            key = true;
                            break;
                        }
                    }
                }
                else if (dtSchemaTable.Columns.Contains("IsKey"))
                {
                    key = (bool)drColumn["IsKey"];
                }

                if (key == false)
                {
                    strCTStatement += " NULL,";
                }
                else
                {
                    strCTStatement += ",";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');

            // also create primary keys
            string strPK = " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED (";

            // user-defined primary keys
            if (boolPrimaryKeys)
            {
                foreach (int i in primaryKeys)
                {
                    strPK += "[" + dtSchemaTable.Rows[i]["ColumnName"].ToString() + "], ";
                }
            }
            // schema based primary keys
            else
            {
                // add primary keys
                string strKeys = string.Join(", ", GetPrimaryKeys(dtSchemaTable).Select(k => "[" + k + "]"));
                strPK += strKeys;
                boolPrimaryKeys = strKeys.Length > 0;
            }
            strPK = strPK.TrimEnd(',', ' ', '\n');

            // add the PK string if necessary
            if (boolPrimaryKeys)
            {
                strCTStatement += strPK + ")";
            }

            strCTStatement += ")";

            return strCTStatement;
        }

        /// <summary>
        /// Separate schema and table form with prefixes. Here the key test sits inside the
        /// addColumn branch. This gives the same result as the continue used in the other
        /// schema-row overloads, because a hidden row adds nothing either way.
        /// </summary>
        public static string GetCreateTableSQL(string strTableName, string strDBSchema, DataTable dtTable, int[] primaryKeys, string strColPrefix)
        {
            DataTable dtSchemaTable = null;

            // check if argument is a schema table
            var retCheckSchemaTable = DBFunctions.IsSchemaTable(dtTable);
            if (retCheckSchemaTable.OpSucceeded)
            {
                dtSchemaTable = dtTable;
            }
            else
            {
                DataTableReader dtreader = new DataTableReader(dtTable);
                dtSchemaTable = dtreader.GetSchemaTable();
                dtreader.Close();
                dtreader.Dispose();
            }

            // does the user want user-defined primary keys?
            bool boolPrimaryKeys = (primaryKeys != null) && (primaryKeys.Length > 0);
            string strCTStatement = "CREATE TABLE [" + strDBSchema + "].[" + strTableName + "] (";

            // create columns
            foreach (DataRow drColumn in dtSchemaTable.Rows)
            {
                bool addColumn = true;
                if (dtSchemaTable.Columns.Contains("IsHidden"))
                {
                    if ((bool)drColumn["IsHidden"] == true)
                        addColumn = false;
                }

                if (addColumn)
                {
                    strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, drColumn["ColumnName"].ToString()) + "] ";
                    strCTStatement += GetSQLType(drColumn);

                    bool key = false;
                    if (boolPrimaryKeys)
                    {
                        foreach (int i in primaryKeys)
                        {
                            if (dtSchemaTable.Rows[i]["ColumnName"].ToString()
                                == drColumn["ColumnName"].ToString())
                            {
                                key = true;
                                break;
                            }
                        }
                    }
                    else if (dtSchemaTable.Columns.Contains("IsKey"))
                    {
                        key = (bool)drColumn["IsKey"];
                    }

                    if (key == false)
                    {
                        strCTStatement += " NULL,";
                    }
                    else
                    {
                        strCTStatement += ",";
                    }
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');

            // also create primary keys
            string strPK = " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED (";

            // user-defined primary keys
            if (boolPrimaryKeys)
            {
                foreach (int i in primaryKeys)
                {
                    strPK += "[" + HelperRoutines.EnsurePrefix(strColPrefix, dtSchemaTable.Rows[i]["ColumnName"].ToString()) + "], ";
                }
            }
            // schema based primary keys
            else
            {
                // add primary keys
                string strKeys = string.Join(", ", GetPrimaryKeys(dtSchemaTable).Select(k => "[" + HelperRoutines.EnsurePrefix(strColPrefix, k) + "]"));
                strPK += strKeys;
                boolPrimaryKeys = strKeys.Length > 0;
            }
            strPK = strPK.TrimEnd(',', ' ', '\n');

            // add the PK string if necessary
            if (boolPrimaryKeys)
            {
                strCTStatement += strPK + ")";
            }

            strCTStatement += ")";

            return strCTStatement;
        }

        /// <summary>
        /// fieldToDecimalPlace maps DataColumn names to a DECIMAL scale. Each column's entry, or 0
        /// when it has none, is passed to GetSQLType(DataColumn, int); only floating and decimal
        /// columns use it, always with precision 18. Keys follow dtTable.PrimaryKey as in the
        /// two-argument overload.
        /// </summary>
        public static string GetCreateTableSQL(string strTableName, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace)
        {
            // always saved as [db].[dbo].[table]?
            string strSaveTableName = GetSaveTableName(strTableName);

            string strCTStatement = "CREATE TABLE " + strSaveTableName + " (";

            // create columns
            foreach (DataColumn dcColumn in dtTable.Columns)
            {
                int decimalPlace = 0;
                // The lookup uses the plain ColumnName, and fieldToDecimalPlace must not be null.
                // Example: Price (Double) mapped to 4 becomes DECIMAL(18,4). Qty (Double) with no
                // entry becomes DECIMAL(18,0), not the DECIMAL(18,2) of the overloads without a
                // map.
                if (fieldToDecimalPlace.ContainsKey(dcColumn.ColumnName))
                {
                    decimalPlace = fieldToDecimalPlace[dcColumn.ColumnName];
                }
                strCTStatement += "[" + dcColumn.ColumnName + "] ";
                strCTStatement += GetSQLType(dcColumn, decimalPlace);
                if (dtTable.PrimaryKey.Length > 0)
                {
                    if (dtTable.PrimaryKey.Contains(dcColumn))
                    {
                        strCTStatement += ",";
                    }
                    else
                    {
                        strCTStatement += " NULL,";
                    }
                }
                else
                {
                    strCTStatement += " NULL,";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');


            // also create primary keys
            if (dtTable.PrimaryKey.Length > 0)
            {
                strCTStatement += " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED (";
                foreach (DataColumn dcPKColumn in dtTable.PrimaryKey)
                {
                    strCTStatement += "[" + dcPKColumn.ColumnName + "],";
                }
                strCTStatement = strCTStatement.TrimEnd(',') + ")" + Environment.NewLine;
            }

            strCTStatement += ")";
            return strCTStatement;
        }

        /// <summary>
        /// Adds EnsurePrefix to column and key names. The dictionary is still looked up by the
        /// original column names, without the prefix.
        /// </summary>
        public static string GetCreateTableSQL(string strTableName, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace, string strColPrefix)
        {
            // always saved as [db].[dbo].[table]?
            string strSaveTableName = GetSaveTableName(strTableName);

            string strCTStatement = "CREATE TABLE " + strSaveTableName + " (";
            // create columns
            foreach (DataColumn dcColumn in dtTable.Columns)
            {
                int decimalPlace = 0;
                if (fieldToDecimalPlace.ContainsKey(dcColumn.ColumnName))
                {
                    decimalPlace = fieldToDecimalPlace[dcColumn.ColumnName];
                }
                strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, dcColumn.ColumnName) + "] ";
                strCTStatement += GetSQLType(dcColumn, decimalPlace);
                if (dtTable.PrimaryKey.Length > 0)
                {
                    if (dtTable.PrimaryKey.Contains(dcColumn))
                    {
                        strCTStatement += ",";
                    }
                    else
                    {
                        strCTStatement += " NULL,";
                    }
                }
                else
                {
                    strCTStatement += " NULL,";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');


            // also create primary keys
            if (dtTable.PrimaryKey.Length > 0)
            {
                strCTStatement += " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED (";
                foreach (DataColumn dcPKColumn in dtTable.PrimaryKey)
                {
                    strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, dcPKColumn.ColumnName) + "],";
                }
                strCTStatement = strCTStatement.TrimEnd(',') + ")" + Environment.NewLine;
            }

            strCTStatement += ")";
            return strCTStatement;
        }

        /// <summary>
        /// Separate schema and table form of the decimal-scale builder. Only the table name goes
        /// into the [PK_...] constraint name.
        /// </summary>
        public static string GetCreateTableSQL(string strTableName, string strDBSchema, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace)
        {
            string strCTStatement = "CREATE TABLE [" + strDBSchema + "].[" + strTableName + "] (";

            // create columns
            foreach (DataColumn dcColumn in dtTable.Columns)
            {
                int decimalPlace = 0;
                if (fieldToDecimalPlace.ContainsKey(dcColumn.ColumnName))
                {
                    decimalPlace = fieldToDecimalPlace[dcColumn.ColumnName];
                }
                strCTStatement += "[" + dcColumn.ColumnName + "] ";
                strCTStatement += GetSQLType(dcColumn, decimalPlace);
                if (dtTable.PrimaryKey.Length > 0)
                {
                    if (dtTable.PrimaryKey.Contains(dcColumn))
                    {
                        strCTStatement += ",";
                    }
                    else
                    {
                        strCTStatement += " NULL,";
                    }
                }
                else
                {
                    strCTStatement += " NULL,";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');


            // also create primary keys
            if (dtTable.PrimaryKey.Length > 0)
            {
                strCTStatement += " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED (";
                foreach (DataColumn dcPKColumn in dtTable.PrimaryKey)
                {
                    strCTStatement += "[" + dcPKColumn.ColumnName + "],";
                }
                strCTStatement = strCTStatement.TrimEnd(',') + ")" + Environment.NewLine;
            }

            strCTStatement += ")";
            return strCTStatement;
        }

        /// <summary>
        /// Separate schema and table form combining per-column scales with prefixed column and key
        /// names.
        /// </summary>
        public static string GetCreateTableSQL(string strTableName, string strDBSchema, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace, string strColPrefix)
        {
            string strCTStatement = "CREATE TABLE [" + strDBSchema + "].[" + strTableName + "] (";

            // create columns
            foreach (DataColumn dcColumn in dtTable.Columns)
            {
                int decimalPlace = 0;
                if (fieldToDecimalPlace.ContainsKey(dcColumn.ColumnName))
                {
                    decimalPlace = fieldToDecimalPlace[dcColumn.ColumnName];
                }
                strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, dcColumn.ColumnName) + "] ";
                strCTStatement += GetSQLType(dcColumn, decimalPlace);
                if (dtTable.PrimaryKey.Length > 0)
                {
                    if (dtTable.PrimaryKey.Contains(dcColumn))
                    {
                        strCTStatement += ",";
                    }
                    else
                    {
                        strCTStatement += " NULL,";
                    }
                }
                else
                {
                    strCTStatement += " NULL,";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');


            // also create primary keys
            if (dtTable.PrimaryKey.Length > 0)
            {
                strCTStatement += " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED (";
                foreach (DataColumn dcPKColumn in dtTable.PrimaryKey)
                {
                    strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, dcPKColumn.ColumnName) + "],";
                }
                strCTStatement = strCTStatement.TrimEnd(',') + ")" + Environment.NewLine;
            }

            strCTStatement += ")";
            return strCTStatement;
        }

        /// <summary>
        /// Prepends an identity column [_ID] int NOT NULL IDENTITY (1, 1). The clustered key always
        /// starts with [_ID], followed by the columns of dtTable.PrimaryKey, so the key is
        /// composite whenever the DataTable has its own key.
        /// </summary>
        public static string GetCreateTableWithIDColumnSQL(string strTableName, DataTable dtTable)
        {
            string strSaveTableName = GetSaveTableName(strTableName);

            string strCTStatement = "CREATE TABLE " + strSaveTableName + " (";
            strCTStatement += "[_ID] int NOT NULL IDENTITY (1, 1),";

            // create columns
            foreach (DataColumn dcColumn in dtTable.Columns)
            {
                strCTStatement += "[" + dcColumn.ColumnName + "] ";
                strCTStatement += GetSQLType(dcColumn);

                if (dtTable.PrimaryKey.Length > 0)
                {
                    if (dtTable.PrimaryKey.Contains(dcColumn))
                    {
                        strCTStatement += ",";
                    }
                    else
                    {
                        strCTStatement += " NULL,";
                    }
                }
                else
                {
                    strCTStatement += " NULL,";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');


            // also create primary keys
            strCTStatement += " CONSTRAINT [PK_" + strTableName + "]" + " PRIMARY KEY CLUSTERED (";
            // [_ID] is listed first. Example with PrimaryKey {Code}: PRIMARY KEY CLUSTERED
            // ([_ID],[Code])). Without a PrimaryKey, the comma after [_ID] is trimmed and ([_ID]))
            // remains.
            strCTStatement += "[_ID],";

            if (dtTable.PrimaryKey.Length > 0)
            {
                foreach (DataColumn dcPKColumn in dtTable.PrimaryKey)
                {
                    strCTStatement += "[" + dcPKColumn.ColumnName + "],";
                }
            }
            // This parenthesis closes the key list and the next append closes the table. Unlike
            // the overloads without an identity column, no newline is placed between them.
            strCTStatement = strCTStatement.TrimEnd(',') + ")";

            strCTStatement += ")";
            return strCTStatement;
        }

        /// <summary>
        /// The identity column name also goes through EnsurePrefix, so _ID carries the same prefix
        /// in its definition and in the key list as the data columns do.
        /// </summary>
        public static string GetCreateTableWithIDColumnSQL(string strTableName, DataTable dtTable, string strColPrefix)
        {
            string strSaveTableName = GetSaveTableName(strTableName);

            string strCTStatement = "CREATE TABLE " + strSaveTableName + " (";

            // Note: with prefix _ID
            strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, "_ID") + "] int NOT NULL IDENTITY (1, 1),";

            // create columns
            foreach (DataColumn dcColumn in dtTable.Columns)
            {
                strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, dcColumn.ColumnName) + "] ";
                strCTStatement += GetSQLType(dcColumn);

                if (dtTable.PrimaryKey.Length > 0)
                {
                    if (dtTable.PrimaryKey.Contains(dcColumn))
                    {
                        strCTStatement += ",";
                    }
                    else
                    {
                        strCTStatement += " NULL,";
                    }
                }
                else
                {
                    strCTStatement += " NULL,";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');


            // also create primary keys
            strCTStatement += " CONSTRAINT [PK_" + strTableName + "]" + " PRIMARY KEY CLUSTERED (";
            // The same prefixed _ID text as in the definition, so the key refers to the column
            // that was created.
            strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, "_ID") +"],";

            if (dtTable.PrimaryKey.Length > 0)
            {
                foreach (DataColumn dcPKColumn in dtTable.PrimaryKey)
                {
                    strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, dcPKColumn.ColumnName) + "],";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',') + ")";

            strCTStatement += ")";
            return strCTStatement;
        }

        /// <summary>
        /// Separate schema and table form of the identity builder; _ID keeps its plain name.
        /// </summary>
        public static string GetCreateTableWithIDColumnSQL(string strTableName, string strDBSchema, DataTable dtTable)
        {
            string strCTStatement = "CREATE TABLE [" + strDBSchema + "].[" + strTableName + "] (";
            strCTStatement += "[_ID] int NOT NULL IDENTITY (1, 1),";

            // create columns
            foreach (DataColumn dcColumn in dtTable.Columns)
            {
                strCTStatement += "[" + dcColumn.ColumnName + "] ";
                strCTStatement += GetSQLType(dcColumn);

                if (dtTable.PrimaryKey.Length > 0)
                {
                    if (dtTable.PrimaryKey.Contains(dcColumn))
                    {
                        strCTStatement += ",";
                    }
                    else
                    {
                        strCTStatement += " NULL,";
                    }
                }
                else
                {
                    strCTStatement += " NULL,";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');


            // also create primary keys
            strCTStatement += " CONSTRAINT [PK_" + strTableName + "]" + " PRIMARY KEY CLUSTERED (";
            strCTStatement += "[_ID],";

            if (dtTable.PrimaryKey.Length > 0)
            {
                foreach (DataColumn dcPKColumn in dtTable.PrimaryKey)
                {
                    strCTStatement += "[" + dcPKColumn.ColumnName + "],";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',') + ")";

            strCTStatement += ")";
            return strCTStatement;
        }

        /// <summary>
        /// Separate schema and table form with prefixes, including the prefixed _ID in both places.
        /// </summary>
        public static string GetCreateTableWithIDColumnSQL(string strTableName, string strDBSchema, DataTable dtTable, string strColPrefix)
        {
            string strCTStatement = "CREATE TABLE [" + strDBSchema + "].[" + strTableName + "] (";
            //newly added to create PK to add Prefix
            strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, "_ID") + "] int NOT NULL IDENTITY (1, 1),";

            // create columns
            foreach (DataColumn dcColumn in dtTable.Columns)
            {
                strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, dcColumn.ColumnName) + "] ";
                strCTStatement += GetSQLType(dcColumn);

                if (dtTable.PrimaryKey.Length > 0)
                {
                    if (dtTable.PrimaryKey.Contains(dcColumn))
                    {
                        strCTStatement += ",";
                    }
                    else
                    {
                        strCTStatement += " NULL,";
                    }
                }
                else
                {
                    strCTStatement += " NULL,";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');


            // also create primary keys
            strCTStatement += " CONSTRAINT [PK_" + strTableName + "]" + " PRIMARY KEY CLUSTERED (";
            strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, "_ID") + "],";

            if (dtTable.PrimaryKey.Length > 0)
            {
                foreach (DataColumn dcPKColumn in dtTable.PrimaryKey)
                {
                    strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, dcPKColumn.ColumnName) + "],";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',') + ")";

            strCTStatement += ")";
            return strCTStatement;
        }

        /// <summary>
        /// Combines the identity column with schema-row columns. The key is _ID followed by the
        /// explicit primaryKeys positions or, failing those, the IsKey names. The constraint is
        /// written in every case, because _ID alone is enough for it.
        /// </summary>
        public static string GetCreateTableWithIDColumnSQL(string strTableName, DataTable dtTable, int[] primaryKeys)
        {
            DataTable dtSchemaTable = null;

            // check if argument is a schema table
            var retCheckSchemaTable = DBFunctions.IsSchemaTable(dtTable);
            if (retCheckSchemaTable.OpSucceeded)
            {
                dtSchemaTable = dtTable;
            }
            else
            {
                DataTableReader dtreader = new DataTableReader(dtTable);
                dtSchemaTable = dtreader.GetSchemaTable();
                dtreader.Close();
                dtreader.Dispose();
            }

            //always saved as [db].[dbo].[table]?
            string strSaveTableName = GetSaveTableName(strTableName);

            // does the user want user-defined primary keys?
            bool boolPrimaryKeys = (primaryKeys != null) && (primaryKeys.Length > 0);

            string strCTStatement = "CREATE TABLE " + strSaveTableName + " (";
            strCTStatement += "[_ID] int NOT NULL IDENTITY (1, 1),";

            // create columns
            foreach (DataRow drColumn in dtSchemaTable.Rows)
            {
                bool addColumn = true;
                if (dtSchemaTable.Columns.Contains("IsHidden"))
                {
                    if ((bool)drColumn["IsHidden"] == true)
                        addColumn = false;
                }

                if (addColumn)
                {
                    strCTStatement += "[" + drColumn["ColumnName"].ToString() + "] ";
                    strCTStatement += GetSQLType(drColumn);
                }
                else
                {
                    continue;
                }

                bool key = false;
                if (boolPrimaryKeys)
                {
                    foreach (int i in primaryKeys)
                    {
                        if (dtSchemaTable.Rows[i]["ColumnName"].ToString()
                            == drColumn["ColumnName"].ToString())
                        {
                            key = true;
                            break;
                        }
                    }
                }
                else if (dtSchemaTable.Columns.Contains("IsKey"))
                {
                    key = (bool)drColumn["IsKey"];
                }

                if (key == false)
                {
                    strCTStatement += " NULL,";
                }
                else
                {
                    strCTStatement += ",";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');


            // also create primary keys
            strCTStatement += " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED (";
            strCTStatement += "[_ID],";

            // user-defined primary keys
            if (boolPrimaryKeys)
            {
                foreach (int i in primaryKeys)
                {
                    // Each explicit key ends with ", "; the trim after the branch removes the last
                    // one.
                    strCTStatement += "[" + dtSchemaTable.Rows[i]["ColumnName"].ToString() + "], ";
                }
            }
            // schema based primary keys
            else
            {
                // add primary keys
                string strKeys = string.Join(", ", GetPrimaryKeys(dtSchemaTable).Select(k => "[" + k + "]"));
                // Joined IsKey names follow "[_ID]," directly. With none, the text still ends in a
                // comma, which the trim removes.
                strCTStatement += strKeys;
                boolPrimaryKeys = strKeys.Length > 0;
            }
            // Trims commas, spaces and newlines, so both branches end on the last bracket.
            // Example: explicit keys {1} over rows Id and Code give ([_ID],[Code]).
            strCTStatement = strCTStatement.TrimEnd(',', ' ', '\n');

            // One append closes both the key list and the table.
            strCTStatement += "))";

            return strCTStatement;
        }

        /// <summary>
        /// Schema-row identity builder with prefixes. Column names, key names and _ID all go
        /// through EnsurePrefix, while key matching compares the plain schema names.
        /// </summary>
        public static string GetCreateTableWithIDColumnSQL(string strTableName, DataTable dtTable, int[] primaryKeys, string strColPrefix)
        {
            DataTable dtSchemaTable = null;

            // check if argument is a schema table
            var retCheckSchemaTable = DBFunctions.IsSchemaTable(dtTable);
            if (retCheckSchemaTable.OpSucceeded)
            {
                dtSchemaTable = dtTable;
            }
            else
            {
                DataTableReader dtreader = new DataTableReader(dtTable);
                dtSchemaTable = dtreader.GetSchemaTable();
                dtreader.Close();
                dtreader.Dispose();
            }

            //always saved as [db].[dbo].[table]?
            string strSaveTableName = GetSaveTableName(strTableName);

            // does the user want user-defined primary keys?
            bool boolPrimaryKeys = (primaryKeys != null) && (primaryKeys.Length > 0);

            string strCTStatement = "CREATE TABLE " + strSaveTableName + " (";
            strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, "_ID") + "] int NOT NULL IDENTITY (1, 1),";

            // create columns
            foreach (DataRow drColumn in dtSchemaTable.Rows)
            {
                bool addColumn = true;
                if (dtSchemaTable.Columns.Contains("IsHidden"))
                {
                    if ((bool)drColumn["IsHidden"] == true)
                        addColumn = false;
                }

                if (addColumn)
                {
                    strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, drColumn["ColumnName"].ToString()) + "] ";
                    strCTStatement += GetSQLType(drColumn);
                }
                else
                {
                    continue;
                }

                bool key = false;
                if (boolPrimaryKeys)
                {
                    foreach (int i in primaryKeys)
                    {
                        if (dtSchemaTable.Rows[i]["ColumnName"].ToString()
                            == drColumn["ColumnName"].ToString())
                        {
                            key = true;
                            break;
                        }
                    }
                }
                else if (dtSchemaTable.Columns.Contains("IsKey"))
                {
                    key = (bool)drColumn["IsKey"];
                }

                if (key == false)
                {
                    strCTStatement += " NULL,";
                }
                else
                {
                    strCTStatement += ",";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');


            // also create primary keys
            strCTStatement += " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED (";
            strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, "_ID") + "],";

            // user-defined primary keys
            if (boolPrimaryKeys)
            {
                foreach (int i in primaryKeys)
                {
                    strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, dtSchemaTable.Rows[i]["ColumnName"].ToString()) + "], ";
                }
            }
            // schema based primary keys
            else
            {
                // add primary keys
                string strKeys = string.Join(", ", GetPrimaryKeys(dtSchemaTable).Select(k => "[" + HelperRoutines.EnsurePrefix(strColPrefix, k) + "]"));
                strCTStatement += strKeys;
                boolPrimaryKeys = strKeys.Length > 0;
            }
            strCTStatement = strCTStatement.TrimEnd(',', ' ', '\n');

            strCTStatement += "))";

            return strCTStatement;
        }

        /// <summary>
        /// Separate schema and table form of the schema-row identity builder; _ID is written
        /// without a prefix.
        /// </summary>
        public static string GetCreateTableWithIDColumnSQL(string strTableName, string strDBSchema, DataTable dtTable, int[] primaryKeys)
        {
            DataTable dtSchemaTable = null;

            // check if argument is a schema table
            var retCheckSchemaTable = DBFunctions.IsSchemaTable(dtTable);
            if (retCheckSchemaTable.OpSucceeded)
            {
                dtSchemaTable = dtTable;
            }
            else
            {
                DataTableReader dtreader = new DataTableReader(dtTable);
                dtSchemaTable = dtreader.GetSchemaTable();
                dtreader.Close();
                dtreader.Dispose();
            }

            // does the user want user-defined primary keys?
            bool boolPrimaryKeys = (primaryKeys != null) && (primaryKeys.Length > 0);

            string strCTStatement = "CREATE TABLE [" + strDBSchema + "].[" + strTableName + "] (";
            strCTStatement += "[_ID] int NOT NULL IDENTITY (1, 1),";

            // create columns
            foreach (DataRow drColumn in dtSchemaTable.Rows)
            {
                bool addColumn = true;
                if (dtSchemaTable.Columns.Contains("IsHidden"))
                {
                    if ((bool)drColumn["IsHidden"] == true)
                        addColumn = false;
                }

                if (addColumn)
                {
                    strCTStatement += "[" + drColumn["ColumnName"].ToString() + "] ";
                    strCTStatement += GetSQLType(drColumn);
                }
                else
                {
                    continue;
                }

                bool key = false;
                if (boolPrimaryKeys)
                {
                    foreach (int i in primaryKeys)
                    {
                        if (dtSchemaTable.Rows[i]["ColumnName"].ToString()
                            == drColumn["ColumnName"].ToString())
                        {
                            key = true;
                            break;
                        }
                    }
                }
                else if (dtSchemaTable.Columns.Contains("IsKey"))
                {
                    key = (bool)drColumn["IsKey"];
                }

                if (key == false)
                {
                    strCTStatement += " NULL,";
                }
                else
                {
                    strCTStatement += ",";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');


            // also create primary keys
            strCTStatement += " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED (";
            strCTStatement += "[_ID],";

            // user-defined primary keys
            if (boolPrimaryKeys)
            {
                foreach (int i in primaryKeys)
                {
                    strCTStatement += "[" + dtSchemaTable.Rows[i]["ColumnName"].ToString() + "], ";
                }
            }
            // schema based primary keys
            else
            {
                // add primary keys
                string strKeys = string.Join(", ", GetPrimaryKeys(dtSchemaTable).Select(k => "[" + k + "]"));
                strCTStatement += strKeys;
                boolPrimaryKeys = strKeys.Length > 0;
            }
            strCTStatement = strCTStatement.TrimEnd(',', ' ', '\n');

            strCTStatement += "))";
            return strCTStatement;
        }

        /// <summary>
        /// Separate schema and table form of the schema-row identity builder, with every column and
        /// key name, _ID included, passed through EnsurePrefix.
        /// </summary>
        public static string GetCreateTableWithIDColumnSQL(string strTableName, string strDBSchema, DataTable dtTable, int[] primaryKeys, string strColPrefix)
        {
            DataTable dtSchemaTable = null;

            // check if argument is a schema table
            var retCheckSchemaTable = DBFunctions.IsSchemaTable(dtTable);
            if (retCheckSchemaTable.OpSucceeded)
            {
                dtSchemaTable = dtTable;
            }
            else
            {
                DataTableReader dtreader = new DataTableReader(dtTable);
                dtSchemaTable = dtreader.GetSchemaTable();
                dtreader.Close();
                dtreader.Dispose();
            }

            // does the user want user-defined primary keys?
            bool boolPrimaryKeys = (primaryKeys != null) && (primaryKeys.Length > 0);

            string strCTStatement = "CREATE TABLE [" + strDBSchema + "].[" + strTableName + "] (";
            strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, "_ID") + "] int NOT NULL IDENTITY (1, 1),";

            // create columns
            foreach (DataRow drColumn in dtSchemaTable.Rows)
            {
                bool addColumn = true;
                if (dtSchemaTable.Columns.Contains("IsHidden"))
                {
                    if ((bool)drColumn["IsHidden"] == true)
                        addColumn = false;
                }

                if (addColumn)
                {
                    strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, drColumn["ColumnName"].ToString()) + "] ";
                    strCTStatement += GetSQLType(drColumn);
                }
                else
                {
                    continue;
                }

                bool key = false;
                if (boolPrimaryKeys)
                {
                    foreach (int i in primaryKeys)
                    {
                        if (dtSchemaTable.Rows[i]["ColumnName"].ToString()
                            == drColumn["ColumnName"].ToString())
                        {
                            key = true;
                            break;
                        }
                    }
                }
                else if (dtSchemaTable.Columns.Contains("IsKey"))
                {
                    key = (bool)drColumn["IsKey"];
                }

                if (key == false)
                {
                    strCTStatement += " NULL,";
                }
                else
                {
                    strCTStatement += ",";
                }
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');


            // also create primary keys
            strCTStatement += " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED (";
            strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, "_ID") + "],";

            // user-defined primary keys
            if (boolPrimaryKeys)
            {
                foreach (int i in primaryKeys)
                {
                    strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, dtSchemaTable.Rows[i]["ColumnName"].ToString()) + "], ";
                }
            }
            // schema based primary keys
            else
            {
                // add primary keys
                string strKeys = string.Join(", ", GetPrimaryKeys(dtSchemaTable).Select(k => "[" + HelperRoutines.EnsurePrefix(strColPrefix, k) + "]"));
                strCTStatement += strKeys;
                boolPrimaryKeys = strKeys.Length > 0;
            }
            strCTStatement = strCTStatement.TrimEnd(',', ' ', '\n');

            strCTStatement += "))";
            return strCTStatement;
        }

        /// <summary>
        /// Unlike the other identity overloads, this one ignores dtTable.PrimaryKey. Every data
        /// column is written NULL and the clustered key is [_ID] alone. Example: Price (Double)
        /// mapped to 3 gives [Price] DECIMAL(18,3) NULL.
        /// </summary>
        public static string GetCreateTableWithIDColumnSQL(string strTableName, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace)
        {
            // always saved as [db].[dbo].[table]?
            string strSaveTableName = GetSaveTableName(strTableName);

            string strCTStatement = "CREATE TABLE " + strSaveTableName + " (";
            strCTStatement += "[_ID] int NOT NULL IDENTITY (1, 1),";

            // create columns
            foreach (DataColumn dcColumn in dtTable.Columns)
            {
                int decimalPlace = 0;
                if (fieldToDecimalPlace.ContainsKey(dcColumn.ColumnName))
                {
                    decimalPlace = fieldToDecimalPlace[dcColumn.ColumnName];
                }

                strCTStatement += "[" + dcColumn.ColumnName + "] ";
                strCTStatement += GetSQLType(dcColumn, decimalPlace) + " NULL,";
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');
            // The key list and the table are closed together. The constraint follows the last
            // column after a single space.
            strCTStatement += " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED ([_ID]))";

            return strCTStatement;
        }

        /// <summary>
        /// Prefixed form of the decimal-scale identity builder. The scale map is read by the plain
        /// column name, and the key holds only the prefixed _ID.
        /// </summary>
        public static string GetCreateTableWithIDColumnSQL(string strTableName, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace, string strColPrefix)
        {
            // always saved as [db].[dbo].[table]?
            string strSaveTableName = GetSaveTableName(strTableName);

            string strCTStatement = "CREATE TABLE " + strSaveTableName + " (";
            strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, "_ID") + "] int NOT NULL IDENTITY (1, 1),";

            // create columns
            foreach (DataColumn dcColumn in dtTable.Columns)
            {
                int decimalPlace = 0;
                if (fieldToDecimalPlace.ContainsKey(dcColumn.ColumnName))
                {
                    decimalPlace = fieldToDecimalPlace[dcColumn.ColumnName];
                }

                strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, dcColumn.ColumnName) + "] ";
                strCTStatement += GetSQLType(dcColumn, decimalPlace) + " NULL,";
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');
            strCTStatement += " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED ([" + HelperRoutines.EnsurePrefix(strColPrefix, "_ID") + "]))";

            return strCTStatement;
        }

        /// <summary>
        /// Separate schema and table form of the decimal-scale identity builder; key is [_ID] only.
        /// </summary>
        public static string GetCreateTableWithIDColumnSQL(string strTableName, string strDBSchema, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace)
        {
            string strCTStatement = "CREATE TABLE [" + strDBSchema + "].[" + strTableName + "] (";
            strCTStatement += "[_ID] int NOT NULL IDENTITY (1, 1),";

            // create columns
            foreach (DataColumn dcColumn in dtTable.Columns)
            {
                int decimalPlace = 0;
                if (fieldToDecimalPlace.ContainsKey(dcColumn.ColumnName))
                {
                    decimalPlace = fieldToDecimalPlace[dcColumn.ColumnName];
                }

                strCTStatement += "[" + dcColumn.ColumnName + "] ";
                strCTStatement += GetSQLType(dcColumn, decimalPlace) + " NULL,";
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');
            strCTStatement += " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED ([_ID]))";

            return strCTStatement;
        }


        /// <summary>
        /// Separate schema and table form of the decimal-scale identity builder, with prefixed data
        /// columns and a prefixed _ID key.
        /// </summary>
        public static string GetCreateTableWithIDColumnSQL(string strTableName, string strDBSchema, DataTable dtTable, Dictionary<string, int> fieldToDecimalPlace, string strColPrefix)
        {
            string strCTStatement = "CREATE TABLE [" + strDBSchema + "].[" + strTableName + "] (";
            strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, "_ID") + "] int NOT NULL IDENTITY (1, 1),";

            // create columns
            foreach (DataColumn dcColumn in dtTable.Columns)
            {
                int decimalPlace = 0;
                if (fieldToDecimalPlace.ContainsKey(dcColumn.ColumnName))
                {
                    decimalPlace = fieldToDecimalPlace[dcColumn.ColumnName];
                }

                strCTStatement += "[" + HelperRoutines.EnsurePrefix(strColPrefix, dcColumn.ColumnName) + "] ";
                strCTStatement += GetSQLType(dcColumn, decimalPlace) + " NULL,";
            }
            strCTStatement = strCTStatement.TrimEnd(',', '\n');
            strCTStatement += " CONSTRAINT [PK_" + strTableName + "] PRIMARY KEY CLUSTERED ([" + HelperRoutines.EnsurePrefix(strColPrefix, "_ID") + "]))";

            return strCTStatement;
        }

        #endregion

        #region CREATE SCHEMA

        /// <summary>
        /// Both names are placed between brackets as given. Example: schema sales owned by dbo
        /// gives CREATE SCHEMA [sales] AUTHORIZATION [dbo].
        /// </summary>
        public static string GetCreateSchemaSQL(string strDBSchema, string strAuthorization)
        {
            return "CREATE SCHEMA [" + strDBSchema + "] AUTHORIZATION [" + strAuthorization + "]";
        }

        #endregion

        #region CREATE USER

        /// <summary>
        /// Maps a database user to a server login and sets its default schema. Example: user u1,
        /// login l1 and schema sales give CREATE USER [u1] FOR LOGIN [l1] WITH
        /// DEFAULT_SCHEMA=[sales].
        /// </summary>
        public static string GetCreateUserSQL(string strUser, string strLogin, string strDefaultDBSchema)
        {
            return "CREATE USER [" + strUser + "] FOR LOGIN [" + strLogin + "] WITH DEFAULT_SCHEMA=[" + strDefaultDBSchema + "]";
        }
        #endregion

        #region SELECT
        public static string GetSelectSQL(string strTableName)
        {

            // Dotted names are split into bracketed parts, so db.dbo.T yields SELECT * FROM
            // [db].[dbo].[T].
            string strSaveTableName = GetSaveTableName(strTableName);

            return "SELECT * FROM " + strSaveTableName;
        }

        public static string GetSelectSQL(string strTableName, string strDBSchema)
        {
            // Schema and table are bracketed whole, so a dot inside strTableName is not treated as
            // a separator.
            string strSelectStatement = "SELECT * FROM [" + strDBSchema + "].[" + strTableName + "]";
            return strSelectStatement;
        }

        /// <summary>
        /// Column names are bracketed and listed in array order.
        /// </summary>
        public static string GetSelectSQL(string strTableName, string[] strColNames)
        {
            string strSaveTableName = GetSaveTableName(strTableName);

            string strSelectStatement = "SELECT ";
            for (int i = 0; i < strColNames.Length; i++)
            {
                strSelectStatement += "[" + strColNames[i] + "], ";
            }
            // Removing from the last comma cuts the ", " after the final column. Example: [A, B]
            // on T gives SELECT [A], [B] FROM [T]. An empty array leaves no comma, so LastIndexOf
            // returns -1 and Remove throws ArgumentOutOfRangeException.
            strSelectStatement = strSelectStatement.Remove(strSelectStatement.LastIndexOf(",")) + " FROM " + strSaveTableName;
            return strSelectStatement;
        }

        /// <summary>
        /// Separate schema and table form. It uses the same trailing-comma removal, so it also
        /// needs at least one column name.
        /// </summary>
        public static string GetSelectSQL(string strTableName, string strDBSchema, string[] strColNames)
        {
            string strSelectStatement = "SELECT ";
            for (int i = 0; i < strColNames.Length; i++)
            {
                strSelectStatement += "[" + strColNames[i] + "], ";
            }

            strSelectStatement = strSelectStatement.Remove(strSelectStatement.LastIndexOf(",")) + " FROM [" + strDBSchema + "].[" + strTableName + "]";

            return strSelectStatement;
        }

        /// <summary>
        /// Each dictionary key is a source column and its value the alias, emitted in the
        /// dictionary's enumeration order. Example: {Name: CustomerName} on T gives SELECT [Name]
        /// AS [CustomerName] FROM [T].
        /// </summary>
        public static string GetSelectAsSQL(string strTableName, Dictionary<string, string> dictColsAs)
        {
            string strSelectStatement = "SELECT ";
            string strSaveTableName = GetSaveTableName(strTableName);

            foreach (KeyValuePair<string, string> kvOrig in dictColsAs)
            {
                strSelectStatement += "[" + kvOrig.Key + "] AS [" + kvOrig.Value + "], ";
            }

            // An empty dictionary leaves no comma to find, and Remove throws
            // ArgumentOutOfRangeException.
            strSelectStatement = strSelectStatement.Remove(strSelectStatement.LastIndexOf(",")) + " FROM " + strSaveTableName;
            return strSelectStatement;
        }

        /// <summary>
        /// Separate schema and table form of the aliasing SELECT, with the same need for at least
        /// one entry.
        /// </summary>
        public static string GetSelectAsSQL(string strTableName, string strDBSchema, Dictionary<string, string> dictColsAs)
        {
            string strSelectStatement = "SELECT ";
            foreach (KeyValuePair<string, string> kvOrig in dictColsAs)
            {
                strSelectStatement += "[" + kvOrig.Key + "] AS [" + kvOrig.Value + "], ";
            }

            strSelectStatement = strSelectStatement.Remove(strSelectStatement.LastIndexOf(",")) + " FROM [" + strDBSchema + "].[" + strTableName + "]";
            return strSelectStatement;
        }
        #endregion

        #region ADD COLUMN
        /// <summary>
        /// strColType is appended verbatim, so the caller supplies the whole type text. Example:
        /// table db.T, column C and type NVARCHAR(50) NULL give ALTER TABLE [db].[T] ADD [C]
        /// NVARCHAR(50) NULL.
        /// </summary>
        public static string GetAddColumnSQL(string strTableName, string strColName, string strColType)
        {
            string strSaveTableName = GetSaveTableName(strTableName);

            return "ALTER TABLE " + strSaveTableName + " ADD [" + strColName + "] " + strColType;
        }

        /// <summary>
        /// Separate schema and table form; the column type is still taken verbatim.
        /// </summary>
        public static string GetAddColumnSQL(string strTableName, string strDBSchema, string strColName, string strColType)
        {
            string sqlcmd = "ALTER TABLE [" + strDBSchema + "].[" + strTableName + "] ADD [" + strColName + "] " + strColType;
            return sqlcmd;
        }

        /// <summary>
        /// Note: uses <see cref="GetSQLType(DataColumn)"/>
        /// </summary>
        public static string GetAddColumnSQL(string strTableName, DataColumn dcColumn)
        {
            //always [db].[dbo].[table]?
            string strSaveTableName = GetSaveTableName(strTableName);

            // The type comes from dcColumn.DataType and MaxLength. An unsupported DataType makes
            // GetSQLType throw before any text is returned, and floating columns get
            // DECIMAL(18,2). The column's string form goes between the brackets.
            return "ALTER TABLE " + strSaveTableName + " ADD [" + dcColumn + "] " + GetSQLType(dcColumn);
        }

        /// <summary>
        /// Note: uses <see cref="GetSQLType(DataColumn)"/>
        /// </summary>
        public static string GetAddColumnSQL(string strTableName, string strDBSchema, DataColumn dcColumn)
        {
            // Separate schema and table form of the DataColumn overload, with the same type
            // derivation and the same exception for unmapped types.
            return "ALTER TABLE [" + strDBSchema + "].[" + strTableName + "]" + " ADD [" + dcColumn + "] " + GetSQLType(dcColumn);
        }
        #endregion

        #region INSERT INTO


        /// <summary>
        /// (Uses <see cref="CultureInfo.InvariantCulture"/>)
        /// </summary>
        public static string GetInsertRowsSQL(string strTableName, string[] strFields, object[] oValues)
        {
            string strSaveTableName = GetSaveTableName(strTableName);

            StringBuilder sbInsert = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();

            // Builds two composite format strings side by side, one for the column list and one
            // for VALUES, then formats strFields and oValues into them. Position 0 is always
            // included. Later positions are included only where oValues[i] is non-null, so a null
            // value drops its column instead of writing NULL.
            sbInsert.Append("INSERT INTO " + strSaveTableName + " ({0}");
            sbValues.Append("VALUES ({0}");

            // The loop runs to strFields.Length, so oValues must be at least that long. Values are
            // formatted, not quoted, so string values must already carry their quotes. Example:
            // fields [A, B, C] and values [1, null, 'x'] give INSERT INTO [T] (A, C) VALUES (1,
            // 'x') .
            for (int i = 1; i < strFields.Length; i++)
            {
                if (oValues[i] != null)
                {
                    sbInsert.Append(", {" + i + "}");
                    sbValues.Append(", {" + i + "}");
                }
            }
            sbInsert.Append(") ");
            sbValues.Append(") ");

            // A string[] converts to the object[] params argument, so each field name fills its
            // {i} slot. Column names are not bracketed in this overload.
            string strResultInsert = string.Format(CultureInfo.InvariantCulture, sbInsert.ToString(), strFields);
            string strResultValues = string.Format(CultureInfo.InvariantCulture, sbValues.ToString(), oValues);

            return strResultInsert + strResultValues;
        }

        /// <summary>
        /// (Uses <see cref="CultureInfo.InvariantCulture"/>)
        /// </summary>
        public static string GetInsertRowsSQL(string strTableName, string strDBSchema, string[] strFields, object[] oValues)
        {
            // Separate schema and table form of the field and value insert, with the same rule
            // that null values drop their column.
            StringBuilder sbInsert = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();

            sbInsert.Append("INSERT INTO [" + strDBSchema + "].[" + strTableName + "] ({0}");
            sbValues.Append("VALUES ({0}");

            for (int i = 1; i < strFields.Length; i++)
            {
                if (oValues[i] != null)
                {
                    sbInsert.Append(", {" + i + "}");
                    sbValues.Append(", {" + i + "}");
                }
            }
            sbInsert.Append(") ");
            sbValues.Append(") ");

            string strResultInsert = string.Format(CultureInfo.InvariantCulture, sbInsert.ToString(), strFields);
            string strResultValues = string.Format(CultureInfo.InvariantCulture, sbValues.ToString(), oValues);

            return strResultInsert + strResultValues;
        }

        /// <summary>
        /// Writes every column of the row's table, bracketed, and renders each value through
        /// GetValueLiteralSQL. DBNull becomes NULL, strings become N'...' with doubled quotes, and
        /// numbers use invariant formatting.
        /// </summary>
        public static string GetInsertRowsSQL(string strTableName, DataRow drData)
        {
            string strSaveTableName = GetSaveTableName(strTableName);

            DataTable dtColumns = drData.Table;
            object[] oValues = new object[drData.ItemArray.Count()];
            int Count = 0;

            StringBuilder sbInsert = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();
            sbInsert.Append("INSERT INTO " + strSaveTableName + " (");
            sbValues.Append("VALUES (");

            foreach (DataColumn dcColumn in dtColumns.Columns)
            {
                sbInsert.Append("[" + dcColumn.ColumnName + "], ");
                // Only sbValues becomes a format string. Its placeholders {0}, {1} and so on are
                // filled from oValues, and braces inside values are never parsed as placeholders.
                sbValues.Append("{" + Count.ToString() + "},");
                oValues[Count] = GetValueLiteralSQL(drData[dcColumn]);
                Count++;
            }

            // Removes the final ", " (two characters) from the column list and, below, the final
            // "," (one character) from the placeholders. Example: a row with Id 5 and Name it's
            // gives INSERT INTO [T] ([Id], [Name]) VALUES (5,N'it''s') . A table with no columns
            // leaves no comma, and Remove throws.
            sbInsert.Remove(sbInsert.ToString().LastIndexOf(","), 2);
            sbInsert.Append(") ");
            sbValues.Remove(sbValues.ToString().LastIndexOf(","), 1);
            sbValues.Append(") ");

            string strResultValues = string.Format(CultureInfo.InvariantCulture, sbValues.ToString(), oValues);

            return sbInsert.ToString() + strResultValues;
        }

        /// <summary>
        /// Separate schema and table form of the single-row insert, with the same literal
        /// rendering.
        /// </summary>
        public static string GetInsertRowsSQL(string strTableName, string strDBSchema, DataRow drData)
        {
            DataTable dtColumns = drData.Table;
            object[] oValues = new object[drData.ItemArray.Count()];
            int Count = 0;

            StringBuilder sbInsert = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();

            sbInsert.Append("INSERT INTO [" + strDBSchema + "].[" + strTableName + "] (");
            sbValues.Append("VALUES (");

            foreach (DataColumn dcColumn in dtColumns.Columns)
            {
                sbInsert.Append("[" + dcColumn.ColumnName + "], ");
                sbValues.Append("{" + Count.ToString() + "},");
                oValues[Count] = GetValueLiteralSQL(drData[dcColumn]);
                Count++;
            }

            sbInsert.Remove(sbInsert.ToString().LastIndexOf(","), 2);
            sbInsert.Append(") ");
            sbValues.Remove(sbValues.ToString().LastIndexOf(","), 1);
            sbValues.Append(") ");

            string strResultValues = string.Format(CultureInfo.InvariantCulture, sbValues.ToString(), oValues);

            return sbInsert.ToString() + strResultValues;
        }
        /// <summary>
        /// Note: uses <see cref="CultureInfo.InvariantCulture"/>.
        /// </summary>
        public static string GetInsertRowsSQL(string strTableName, DataRow[] drData)
        {
            string strSaveTableName = GetSaveTableName(strTableName);

            // copy into datatable to access column names, throws exceptions
            DataTable dtColumns = drData.CopyToDataTable();
            // CopyToDataTable supplies the column list and throws InvalidOperationException when
            // drData holds no rows. oValues has one slot per cell across all rows, because Count
            // is not reset between rows.
            object[] oValues = new object[dtColumns.Columns.Count * dtColumns.Rows.Count];
            int Count = 0;

            StringBuilder sbInsert = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();
            string strSQL = "";
            foreach (DataRow drRow in dtColumns.Rows)
            {
                sbInsert.Clear();
                sbValues.Clear();
                sbInsert.Append("INSERT INTO " + strSaveTableName + " (");
                sbValues.Append("VALUES (");

                foreach (DataColumn dcColumn in dtColumns.Columns)
                {
                    sbInsert.Append("[" + dcColumn.ColumnName + "], ");
                    // Placeholder numbers keep counting across rows. With two columns, the first
                    // statement uses {0},{1} and the second {2},{3}, and each is formatted against
                    // the whole oValues array.
                    sbValues.Append("{" + Count.ToString() + "},");
                    oValues[Count] = GetValueLiteralSQL(drRow[dcColumn]);
                    Count++;
                }

                sbInsert.Remove(sbInsert.ToString().LastIndexOf(","), 2);
                sbInsert.Append(") ");
                sbValues.Remove(sbValues.ToString().LastIndexOf(","), 1);
                // Each statement ends with "); ", so the result is a batch of INSERT statements in
                // row order.
                sbValues.Append("); ");

                string strResultValues = string.Format(CultureInfo.InvariantCulture, sbValues.ToString(), oValues);
                strSQL = strSQL + sbInsert.ToString() + strResultValues;
            }

            return strSQL;
        }

        /// <summary>
        /// Note: uses <see cref="CultureInfo.InvariantCulture"/>.
        /// </summary>
        public static string GetInsertRowsSQL(string strTableName, string strDBSchema, DataRow[] drData)
        {
            // copy into datatable to access column names, throws exceptions
            DataTable dtColumns = drData.CopyToDataTable();
            // Separate schema and table form of the multi-row insert; the same running placeholder
            // numbering applies.
            object[] oValues = new object[dtColumns.Columns.Count * dtColumns.Rows.Count];
            int Count = 0;

            StringBuilder sbInsert = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();

            string strSQL = "";
            foreach (DataRow drRow in dtColumns.Rows)
            {
                sbInsert.Clear();
                sbValues.Clear();
                sbInsert.Append("INSERT INTO [" + strDBSchema + "].[" + strTableName + "] (");
                sbValues.Append("VALUES (");

                foreach (DataColumn dcColumn in dtColumns.Columns)
                {
                    sbInsert.Append("[" + dcColumn.ColumnName + "], ");
                    sbValues.Append("{" + Count.ToString() + "},");
                    oValues[Count] = GetValueLiteralSQL(drRow[dcColumn]);
                    Count++;
                }

                sbInsert.Remove(sbInsert.ToString().LastIndexOf(","), 2);
                sbInsert.Append(") ");
                sbValues.Remove(sbValues.ToString().LastIndexOf(","), 1);
                sbValues.Append("); ");

                string strResultValues = string.Format(CultureInfo.InvariantCulture, sbValues.ToString(), oValues);
                strSQL = strSQL + sbInsert.ToString() + strResultValues;
            }

            return strSQL;
        }

        public static string GetInsertRowsSQL(string strTableName, DataTable dtData)
        {
            //alway [db].[dbo].[table]?
            string strSaveTableName = GetSaveTableName(strTableName);

            // Same per-row batch as the DataRow[] overload, but it reads dtData directly. A table
            // with no rows yields an empty string rather than an exception.
            object[] oValues = new object[dtData.Columns.Count * dtData.Rows.Count];
            int Count = 0;

            StringBuilder sbInsert = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();
            string strSQL = "";
            foreach (DataRow drRow in dtData.Rows)
            {
                sbInsert.Clear();
                sbValues.Clear();
                sbInsert.Append("INSERT INTO " + strSaveTableName + " (");
                sbValues.Append("VALUES (");

                foreach (DataColumn dcColumn in dtData.Columns)
                {
                    sbInsert.Append("[" + dcColumn.ColumnName + "], ");
                    sbValues.Append("{" + Count.ToString() + "},");
                    oValues[Count] = GetValueLiteralSQL(drRow[dcColumn]);
                    Count++;
                }

                sbInsert.Remove(sbInsert.ToString().LastIndexOf(","), 2);
                sbInsert.Append(") ");
                sbValues.Remove(sbValues.ToString().LastIndexOf(","), 1);
                sbValues.Append("); ");

                string strResultValues = string.Format(CultureInfo.InvariantCulture, sbValues.ToString(), oValues);
                strSQL = strSQL + sbInsert.ToString() + strResultValues;
            }

            return strSQL;
        }
        public static string GetInsertRowsSQL(string strTableName, string strDBSchema, DataTable dtData)
        {
            // Separate schema and table form of the table insert; an empty table also yields an
            // empty string here.
            object[] oValues = new object[dtData.Columns.Count * dtData.Rows.Count];
            int Count = 0;

            StringBuilder sbInsert = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();

            string strSQL = "";
            foreach (DataRow drRow in dtData.Rows)
            {
                sbInsert.Clear();
                sbValues.Clear();
                sbInsert.Append("INSERT INTO [" + strDBSchema + "].[" + strTableName + "] (");
                sbValues.Append("VALUES (");

                foreach (DataColumn dcColumn in dtData.Columns)
                {
                    sbInsert.Append("[" + dcColumn.ColumnName + "], ");
                    sbValues.Append("{" + Count.ToString() + "},");
                    oValues[Count] = GetValueLiteralSQL(drRow[dcColumn]);
                    Count++;
                }

                sbInsert.Remove(sbInsert.ToString().LastIndexOf(","), 2);
                sbInsert.Append(") ");
                sbValues.Remove(sbValues.ToString().LastIndexOf(","), 1);
                sbValues.Append("); ");

                string strResultValues = string.Format(CultureInfo.InvariantCulture, sbValues.ToString(), oValues);
                strSQL = strSQL + sbInsert.ToString() + strResultValues;
            }

            return strSQL;
        }

        #endregion

        #region DELETE

        #region TRUNCATE TABLE
        public static string GetTruncateTableSQL(string strTableName)
        {
            // GetTableName brackets each dotted part, and the same text is used for both the
            // existence check and the TRUNCATE. OBJECT_ID returns NULL for an unknown name and
            // type N'U' limits the match to user tables, so a missing table is skipped without an
            // error. Example: dbo.T gives ... OBJECT_ID(N'[dbo].[T]') AND type in (N'U')) TRUNCATE
            // TABLE [dbo].[T];
            strTableName = GetTableName(strTableName);
            string strTruncSQL = "IF  EXISTS " +
                "(SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'" + strTableName + "') " +
                "AND type in (N'U')) " +
                "TRUNCATE TABLE " + strTableName + ";";

            return strTruncSQL;
        }

        /// <summary>
        /// strDBScheme and strTableName are bracketed whole. The result is the same guarded
        /// TRUNCATE, ending in a semicolon.
        /// </summary>
        public static string GetTruncateTableSQL(string strTableName, string strDBScheme)
        {
            string strTruncSQL = "IF  EXISTS ";
            strTruncSQL += "(SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[" + strDBScheme + "].[" + strTableName + "]') AND type in (N'U')) ";
            strTruncSQL += "TRUNCATE TABLE [" + strDBScheme + "].[" + strTableName + "];";

            return strTruncSQL;
        }

        #endregion

        #region DELETE TABLE

        public static string GetDeleteTableSQL(string strTableName)
        {
            // Same existence guard as the TRUNCATE builder, but with DELETE FROM and no WHERE
            // clause, so every row is removed while the table stays.
            strTableName = GetTableName(strTableName);
            string strDeleteSQL = "IF  EXISTS " +
                "(SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'" + strTableName + "') " +
                "AND type in (N'U')) " +
                "DELETE FROM " + strTableName + ";";

            return strDeleteSQL;
        }


        #endregion

        #region DROP TABLE
        public static string GetDropTableSQL(string strTableName)
        {
            // GetSaveTableName gives the same bracketed text GetTableName would, for example
            // [db].[dbo].[T] for db.dbo.T. The guarded DROP runs only if that name is an existing
            // user table.
            string strSaveTableName = GetSaveTableName(strTableName);

            string strDropSQL = "IF  EXISTS " +
                "(SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'" + strSaveTableName + "') " +
                "AND type in (N'U')) " +
                "DROP TABLE " + strSaveTableName + ";";

            return strDropSQL;
        }

        /// <summary>
        /// Separate schema and table form of the guarded DROP.
        /// </summary>
        public static string GetDropTableSQL(string strTableName, string strDBSchema)
        {
            string strDeleteSQL = "IF  EXISTS " +
                "(SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[" + strDBSchema + "].[" + strTableName + "]') " +
                "AND type in (N'U')) " +
                "DROP TABLE [" + strDBSchema + "].[" + strTableName + "]";

            return strDeleteSQL;
        }

        #endregion

        #region DELETE COLUMN

        /// <summary>
        /// Builds ALTER TABLE ... DROP against the bracketed dotted name, with strColName between
        /// brackets.
        /// </summary>
        public static string GetDeleteColumnSQL(string strTableName, string strColName)
        {
            //alway [db].[dbo].[table]?
            string strSaveTableName = GetSaveTableName(strTableName);

            return "ALTER TABLE " + strSaveTableName + " DROP [" + strColName + "] ";
        }

        /// <summary>
        /// Separate schema and table form of the ALTER TABLE ... DROP text.
        /// </summary>
        public static string GetDeleteColumnSQL(string strTableName, string strDBSchema, string strColName)
        {
            string sqlcmd = "ALTER TABLE [" + strDBSchema + "].[" + strTableName + "] DROP [" + strColName + "] ";
            return sqlcmd;
        }

        /// <summary>
        /// DataColumn overload of the dotted-name form; the column's string form goes between the
        /// brackets.
        /// </summary>
        public static string GetDeleteColumnSQL(string strTableName, DataColumn dcColumn)
        {
            //alway [db].[dbo].[table]?
            string strSaveTableName = GetSaveTableName(strTableName);

            return "ALTER TABLE " + strSaveTableName + " DROP [" + dcColumn + "] ";
        }

        /// <summary>
        /// Separate schema and table form of the DataColumn overload.
        /// </summary>
        public static string GetDeleteColumnSQL(string strTableName, string strDBSchema, DataColumn dcColumn)
        {
            return "ALTER TABLE [" + strDBSchema + "].[" + strTableName + "] DROP [" + dcColumn + "] ";
        }

        #endregion DROP COLUMN

        #endregion

        #region UPDATE

        #region UPDATE A TABLE

        /// <summary>
        /// Splits strFields and oValues at iWherePos. Positions from iWherePos to the end form the
        /// SET list, and positions 0 to iWherePos - 1 form the WHERE clause joined by AND. Values
        /// are written with ToString and field names without brackets, so callers pass ready-made
        /// literals. Example: fields [Id, Region, Name, Qty], values [5, 'N', 'x', 3] and iWherePos
        /// 2 give UPDATE [T] SET Name = 'x' , Qty = 3 WHERE Id = 5 AND Region = 'N'.
        /// </summary>
        public static string GetUpdateTableSQL(string strTableName, string[] strFields, object[] oValues, int iWherePos)
        {
            // test with one column 
            //always [db].[dbo].[table]?
            string strSaveTableName = GetSaveTableName(strTableName);

            StringBuilder sbUpdate = new StringBuilder();
            sbUpdate.Append("UPDATE " + strSaveTableName + " SET " + strFields[iWherePos] + " = " + oValues[iWherePos].ToString() + " ");

            for (int i = iWherePos + 1; i < strFields.Length; i++)
            {
                sbUpdate.Append(", " + strFields[i] + " = " + oValues[i].ToString() ?? "");
            }
            // The WHERE always names field 0, so with iWherePos 0 the first field is both set and
            // matched. A null element in oValues makes ToString throw NullReferenceException.
            sbUpdate.Append(" WHERE " + strFields[0] + " = " + oValues[0].ToString() ?? "");
            for (int i = 1; i < iWherePos; i++)
            {
                sbUpdate.Append(" AND " + strFields[i] + " = " + oValues[i].ToString() ?? "");
            }

            string strSQL = sbUpdate.ToString();
            return strSQL;
        }

        /// <summary>
        /// Separate schema and table form of the positional UPDATE, with the same SET and WHERE
        /// split at iWherePos.
        /// </summary>
        public static string GetUpdateTableSQL(string strTableName, string strDBSchema, string[] strFields, object[] oValues, int iWherePos)
        {
            // test with one column 
            StringBuilder sbUpdate = new StringBuilder();
            sbUpdate.Append("UPDATE [" + strDBSchema + "].[" + strTableName + "] SET " + strFields[iWherePos] + " = " + oValues[iWherePos].ToString() + " ");

            for (int i = iWherePos + 1; i < strFields.Length; i++)
            {
                sbUpdate.Append(", " + strFields[i] + " = " + oValues[i].ToString() ?? "");
            }
            sbUpdate.Append(" WHERE " + strFields[0] + " = " + oValues[0].ToString() ?? "");
            for (int i = 1; i < iWherePos; i++)
            {
                sbUpdate.Append(" AND " + strFields[i] + " = " + oValues[i].ToString() ?? "");
            }
            string strSQL = sbUpdate.ToString();
            return strSQL;
        }

        /// <summary>
        /// Each entry becomes key = value using value.ToString(), in enumeration order. strWhere is
        /// appended after a space as given, so it must contain the WHERE keyword, or be empty to
        /// update every row. Example: {Qty: 3, Name: 'x'} with WHERE Id = 5 gives UPDATE [T] SET
        /// Qty = 3, Name = 'x' WHERE Id = 5.
        /// </summary>
        public static string GetUpdateTableSQL(string strTableName, Dictionary<string, object> dictSet, string strWhere)
        {
            //alway [db].[dbo].[table]?
            string strSaveTableName = GetSaveTableName(strTableName);

            StringBuilder sbUpdate = new StringBuilder();
            sbUpdate.Append("UPDATE " + strSaveTableName + " SET ");

            foreach (KeyValuePair<string, object> kv in dictSet)
            {
                sbUpdate.Append(kv.Key + " = " + kv.Value.ToString() + ", ");
            }
            // Removes the last ", ". With an empty dictionary there is nothing to find, and Remove
            // throws ArgumentOutOfRangeException.
            sbUpdate.Remove(sbUpdate.ToString().LastIndexOf(","), 2);

            sbUpdate.Append(" " + strWhere);

            string strSQL = sbUpdate.ToString();
            return strSQL;
        }

        /// <summary>
        /// Separate schema and table form of the dictionary UPDATE; strWhere is again appended
        /// verbatim.
        /// </summary>
        public static string GetUpdateTableSQL(string strTableName, string strDBSchema, Dictionary<string, object> dictSet, string strWhere)
        {
            StringBuilder sbUpdate = new StringBuilder();
            sbUpdate.Append("UPDATE [" + strDBSchema + "].[" + strTableName + "] SET ");

            foreach (KeyValuePair<string, object> kv in dictSet)
            {
                sbUpdate.Append(kv.Key + " = " + kv.Value.ToString() + ", ");
            }
            sbUpdate.Remove(sbUpdate.ToString().LastIndexOf(","), 2);

            sbUpdate.Append(" " + strWhere);

            string strSQL = sbUpdate.ToString();
            return strSQL;
        }
        #endregion

        #endregion

        #region Helper Methods

        #region Exist table
        public static string GetExistTableSQL(string strTableName)
        {
            string strSaveTableName = GetSaveTableName(strTableName);

            // Checks INFORMATION_SCHEMA.TABLES of the current database using only the last dotted
            // part, with single quotes doubled. db.dbo.Orders therefore checks TABLE_NAME =
            // 'Orders' in any schema. The query returns one row per match, or none.
            string strSQL = "SELECT 1 AS Expr FROM INFORMATION_SCHEMA.TABLES WHERE (TABLE_NAME = '" + EscapeLiteral(strTableName.Split('.').Last()) + "')";
            return strSQL;
        }
        #endregion

        #region GET PRIMARY KEYS

        /// <summary>
        /// Accepts either a schema table or a data table, converting the latter as the schema-row
        /// CREATE TABLE builders do. Returns the ColumnName of each schema row whose IsKey is true,
        /// in row order. Without an IsKey column the array is empty, and a DBNull IsKey makes the
        /// bool cast throw.
        /// </summary>
        public static string[] GetPrimaryKeys(DataTable dtTable)
        {
            DataTable dtSchemaTable = null;

            // check if argument is a schema table
            var retCheckSchemaTable = DBFunctions.IsSchemaTable(dtTable);
            if (retCheckSchemaTable.OpSucceeded)
            {
                dtSchemaTable = dtTable;
            }
            else
            {
                DataTableReader dtreader = new DataTableReader(dtTable);
                dtSchemaTable = dtreader.GetSchemaTable();
                dtreader.Close();
                dtreader.Dispose();
            }

            List<string> liPrimaryKeys = new List<string>();

            // add primary keys
            foreach (DataRow drRow in dtSchemaTable.Rows)
            {
                // This check depends only on the schema table, so it is either true for every row
                // or for none.
                if (dtSchemaTable.Columns.Contains("IsKey"))
                {
                    if ((bool)drRow["IsKey"] == true)
                        liPrimaryKeys.Add(drRow["ColumnName"].ToString());
                }
            }

            return liPrimaryKeys.ToArray();
        }
        #endregion

        #region LIST ALL CREATED TABLES IN A SPECIFIC SCHEMA

        public static string GetTableNamesSQL(string strDBSchema)
        {
            // Lists every table and view in the named schema, one TABLE_NAME per row, with the
            // schema name quote-escaped.
            return "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = '" + EscapeLiteral(strDBSchema) + "'";
        }
        #endregion

        #region HELP FUNCTIONS TO DEVIDE TABLE NAME IN DATABASE, SCHEMA [..dbo] AND TABLE
        /// <summary>
        /// Example: db.dbo.T splits into three parts and builds [db].[dbo].[T].[ before the last
        /// two characters are cut, giving [db].[dbo].[T]. A plain T gives [T]. Parts are wrapped as
        /// given, so an input already in brackets gains a second pair.
        /// </summary>
        public static string GetSaveTableName(string strTableName)
        {
            string[] arrayTableName = strTableName.Split('.');

            string strResult = "[";
            for (int i = 0; i < arrayTableName.Length; i++)
            {
                strResult = strResult + arrayTableName[i] + "].[";
            }
            // Cuts the ".[" that was appended after the last part.
            strResult = strResult.Substring(0, strResult.Length - 2);

            return strResult;
        }

        /// <summary>
        /// Produces the same text as GetSaveTableName by another route: each part becomes [part].
        /// and the final dot is cut, so dbo.T gives [dbo].[T] and an empty name gives [].
        /// </summary>
        public static string GetTableName(string strTableName)
        {
            string[] arrayTableName = strTableName.Split('.');

            string strResult = "";
            for (int i = 0; i < arrayTableName.Length; i++)
            {
                strResult += string.Format("[{0}].", arrayTableName[i]);
            }
            strResult = strResult.Substring(0, strResult.Length - 1);

            return strResult;
        }

        /// <summary>
        /// Doubles single quotes for use inside a '...' literal, so it's becomes it''s; null passes
        /// through as null.
        /// </summary>
        private static string EscapeLiteral(string strValue)
        {
            return strValue == null ? null : strValue.Replace("'", "''");
        }

        /// <summary>
        /// Turns a cell value into T-SQL literal text for the row-based INSERT builders. The order
        /// of the tests matters: DateTime and Guid also implement IFormattable, so they are handled
        /// earlier to get quoted output instead of bare invariant text.
        /// </summary>
        private static string GetValueLiteralSQL(object oValue)
        {
            // Both a C# null and DBNull become the keyword NULL.
            if (oValue == null || oValue == DBNull.Value)
                return "NULL";
            // bool maps to 1 or 0, the values a BIT column stores.
            if (oValue is bool)
                return (bool)oValue ? "1" : "0";
            // Written as quoted ISO-style text with a T separator and milliseconds, using the
            // invariant culture, so the current date format settings have no effect.
            if (oValue is DateTime)
                return "'" + ((DateTime)oValue).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
            // Text-like values are quoted as N'...' Unicode literals with single quotes doubled,
            // so it's becomes N'it''s'.
            if (oValue is string || oValue is char || oValue is Guid)
                return "N'" + EscapeLiteral(Convert.ToString(oValue, CultureInfo.InvariantCulture)) + "'";
            // Numbers end up here: decimal 1.5 becomes 1.5 even when the current culture uses a
            // decimal comma.
            IFormattable fmtValue = oValue as IFormattable;
            if (fmtValue != null)
                return fmtValue.ToString(null, CultureInfo.InvariantCulture);
            // Any remaining type is written as its invariant string form between N' and '.
            return "N'" + EscapeLiteral(Convert.ToString(oValue, CultureInfo.InvariantCulture)) + "'";
        }
        #endregion

        #region GET DATA DICTIONARY

        /// <summary>
        /// Builds an INFORMATION_SCHEMA query that lists, per column, schema, table, ordinal, name,
        /// key ordinal, nullability and a display type. A null or empty strTableName drops the
        /// table filter, so every table in the schema is listed, ordered by table name and ordinal
        /// position.
        /// </summary>
        public static string GetDataDictionarySQL(string strTableName, string strDBSchema)
        {
            // The datatype expression appends (length) to types ending in char, and
            // (precision,scale) to numeric and decimal, leaving out the scale when it is 0; this
            // gives decimal(18,2) but decimal(10). PK_ORDER is empty text for columns with no
            // KEY_COLUMN_USAGE row, and supply turns IS_NULLABLE into OPTIONAL or MANDATORY.
            string tableQuery = " select " +
                " c.TABLE_SCHEMA, " +
                " c.TABLE_NAME, " +
                " c.ORDINAL_POSITION, " +
                " c.COLUMN_NAME " +
                " , case when kc.ordinal_position is null then " +
                "   '' " +
                " else " +
                " cast(kc.ordinal_position as varchar) " +
                " end " +
                " as PK_ORDER " +
                " , c.IS_NULLABLE " +
                " , case when c.IS_NULLABLE='YES' then " +
                "   'OPTIONAL' " +
                " else " +
                "   'MANDATORY' " +
                "  end as supply " +
                " , c.data_type " +
                " + case when c.data_type like '%char' then " +
                "   '('+ cast(c.character_maximum_length as varchar) + ')' " +
                "  else " +
                "   case when c.data_type = 'numeric' or c.data_type = 'decimal' then " +
                "   '(' " +
                "   + cast(c.numeric_precision as varchar) " +
                "   + case when c.numeric_scale > 0 " +
                "   then " +
                "    ',' + cast(c.numeric_scale as varchar) " +
                "   else " +
                "    '' " +
                "   end " +
                "   + ')' " +
                "  else " +
                "   '' " +
                "  end " +
                " end as datatype " +
                " , " +
                " c.COLUMN_DEFAULT " +
                " , " +
                " c.DATA_TYPE " +
                " , " +
                " c.CHARACTER_MAXIMUM_LENGTH, c.NUMERIC_PRECISION, c.NUMERIC_SCALE " +
                " , " +
                " c.DATETIME_PRECISION " +
                " from " +
                " INFORMATION_SCHEMA.COLUMNS c left join " +
                " INFORMATION_SCHEMA.KEY_COLUMN_USAGE kc on " +
                " c.table_schema = kc.table_schema and " +
                " c.table_name = kc.table_name and c.column_name = kc.column_name " +
                " where  " +
                " c.TABLE_SCHEMA = '" + EscapeLiteral(strDBSchema) + "'" + ((strTableName != null && strTableName.Length > 0) ? "	 AND c.TABLE_NAME='" + EscapeLiteral(strTableName) + "'" : "") + " order by " +
                " c.TABLE_NAME, c.ORDINAL_POSITION ";

            return tableQuery;
        }
        #endregion

        #region GET SQLTYPE

        /// <summary>
        /// Reads size, precision and scale from a schema row. Empty cells keep the defaults of -1
        /// (NVARCHAR(max)), 18 and 2. A DBNull cell prints as empty text, so it keeps its default
        /// too.
        /// </summary>
        public static string GetSQLType(DataRow drSchemaRow)
        {
            int iColumnSize = -1;

            int iNumericPrecision = 18;

            int iNumericScale = 2;

            if (drSchemaRow["ColumnSize"].ToString() != string.Empty)
            {
                // TryParse writes 0 on failure, so this reset restores -1 and the column maps to
                // NVARCHAR(max) rather than a zero length.
                if (!int.TryParse(drSchemaRow["ColumnSize"].ToString(), out iColumnSize))
                    iColumnSize = -1;
            }

            if (drSchemaRow["NumericPrecision"].ToString() != string.Empty)
                int.TryParse(drSchemaRow["NumericPrecision"].ToString(), out iNumericPrecision);

            if (drSchemaRow["NumericScale"].ToString() != string.Empty)
                int.TryParse(drSchemaRow["NumericScale"].ToString(), out iNumericScale);
            // DataType in a schema row holds a Type, whose ToString gives the full name the switch
            // compares, such as System.String.
            return GetSQLType(drSchemaRow["DataType"], iColumnSize, iNumericPrecision, iNumericScale);
        }

        public static string GetSQLType(DataColumn dcColumn)
        {
            // DataColumn.MaxLength is -1 unless set, so string columns become NVARCHAR(max) by
            // default. Precision and scale are fixed at 18 and 2.
            return GetSQLType(dcColumn.DataType, dcColumn.MaxLength, 18, 2);
        }

        public static string GetSQLType(DataColumn dcColumn, int iNumericScale)
        {
            // Keeps precision 18 and takes only the scale, which is what the decimal-scale CREATE
            // TABLE overloads pass.
            return GetSQLType(dcColumn.DataType, dcColumn.MaxLength, 18, iNumericScale);
        }

        /// <summary>
        /// Lets the caller set both precision and scale; they only affect Double, Single and
        /// Decimal columns.
        /// </summary>
        public static string GetSQLType(DataColumn dcColumn, int iNumericPrecision, int iNumericScale)
        {
            return GetSQLType(dcColumn.DataType, dcColumn.MaxLength, iNumericPrecision, iNumericScale);
        }
        #endregion

        #region GET SQL VALUE
        /// <summary>
        /// Maps a .NET type name to a SQL Server type. Example: System.String with size 50 gives
        /// NVARCHAR(50), and with 4000 or more, or -1, NVARCHAR(max). System.Double with 18 and 2
        /// gives DECIMAL(18,2). Any other type, such as System.Guid or System.Byte[], throws an
        /// Exception naming the type, which aborts the statement being built.
        /// </summary>
        public static string GetSQLType(object oType, int iColumnSize, int iNumericPrecision, int iNumericScale)
        {
            switch (oType.ToString())
            {
                case "System.String":
                    // Sizes of 4000 and above are folded into max together with -1.
                    if (iColumnSize >= 4000)
                        iColumnSize = -1;
                    return "NVARCHAR(" + ((iColumnSize == -1) ? "max" : iColumnSize.ToString()) + ")";

                case "System.Double":
                case "System.Single":
                case "System.Decimal":
                    // Double and Single are stored as fixed-point too, so values are kept to
                    // iNumericScale digits after the point in the database.
                    return "DECIMAL(" + iNumericPrecision.ToString() + "," + iNumericScale.ToString() + ")";

                case "System.Int64":
                    return "BIGINT";

                case "System.Int16":
                // Int16 and Int32 both map to INT.
                case "System.Int32":
                    return "INT";

                case "System.Byte":
                    return "TINYINT";

                case "System.Boolean":
                    return "BIT";

                case "System.DateTime":
                    return "DATETIME";

                default:
                    // The exception text is the type name followed by " not implemented.", for
                    // example System.Guid not implemented.
                    throw new Exception(oType.ToString() + " not implemented.");
            }
        }

        /// <summary>
        /// Adds quotation marks around the text passed in and also escapes quotation marks already 
        /// contained within the text passed in.
        /// </summary>
        /// <param name="strData"></param>
        /// <returns></returns>
        public static string GetStringSQL(string strData)
        {
            // Null and empty input both give the bare keyword null, so empty text is written as
            // SQL null. Example: it's gives 'it''s'.
            return (((strData == null) || (strData.Length == 0)) ? "null" : "'" + strData.Replace("'", "''") + "'");
        }

        /// <summary>
        /// Formats a value depending on its SQL type name so that it can be used within an SQL statement.
        /// </summary>
        /// <param name="oData"></param>
        /// <param name="strSQLTypeName"></param>
        /// <returns></returns>
        public static string GetStringSQL(object oData, string strSQLTypeName)
        {
            if (oData == null)
                return "NULL";

            // Type names ending in char (char, nchar, varchar, nvarchar) and uniqueidentifier are
            // quoted with doubled single quotes. The value is cast to string, so it must already
            // be a string. The match is case-sensitive, so an upper-case NVARCHAR falls through to
            // the unquoted format.
            if (strSQLTypeName.EndsWith("char") || ("uniqueidentifier".Equals(strSQLTypeName)))
                return "'" + ((string)oData).Replace("'", "''") + "'";

            // datetime and smalldatetime both end in datetime and go to GetDateADO; datetime2 does
            // not match and is formatted by the last line.
            if (strSQLTypeName.EndsWith("datetime"))
                return GetDateADO((DateTime)oData);

            // Everything else, such as int or decimal, is printed with the invariant culture, so
            // 1.5 keeps its dot.
            return string.Format(CultureInfo.InvariantCulture, "{0}", oData);
        }

        public static string GetDecimalSQL(decimal dData)
        {
            // G keeps a decimal's stored scale, so 2.50m prints as 2.50, with a dot in every
            // culture.
            return string.Format(CultureInfo.InvariantCulture, "{0:G}", dData);
        }

        public static string GetDateSQL(DateTime dtData)
        {
            // Produces a quoted eight-digit yyyyMMdd literal using the current culture's calendar.
            // Only year-1 values are rewritten; Substring(5) keeps the month, the day and the
            // closing quote.
            string ret = string.Format("'{0:yyyyMMdd}'", dtData);
            if (ret.StartsWith("'0001"))
            {
                // SQLServer won't accept dates < 01.01.1753, also will not work with ODBC, so let's make it equal 1901:
                // replace yyyy with 1901
                ret = "'1901" + ret.Substring(5);
            }
            return ret;
        }

        /// <summary>
        /// Returns a value of type DateTime formatted so that it can be used 
        /// within the FROM clause of an ADO recordset.
        /// </summary>
        /// <param name="tData"></param>
        /// <returns></returns>
        public static string GetDateADO(DateTime tData)
        {
            // Month, day and year between # signs, in that order. For year 1, the first seven
            // characters (the #, month, day and both separators) are kept and the year is
            // replaced.
            string ret = string.Format("#{0:MM}/{0:dd}/{0:yyyy}#", tData);
            if (ret.EndsWith("0001#"))
            {
                // SQLServer won't accept dates < 01.01.1753, also will not work with ODBC, so let's make it equal 1901:
                // replace yyyy with 1901
                ret = ret.Substring(0, 7) + "1901#";
            }
            return ret;
        }

        public static string GetValueOrDefault(object oData, string strDefaultIfNull)
        {
            // DBNull yields the default. Any other value, null included, goes through
            // string.Concat, which turns null into empty text.
            return ((oData == System.DBNull.Value) ? strDefaultIfNull : string.Concat(oData));
        }

        /// <summary>
        /// Tries a direct unboxing first, which succeeds only for a boxed decimal. Any other type,
        /// or null, throws and falls back to parsing its string form with current-culture rules,
        /// then to the default. Example: boxed int 5 fails the cast and parses to 5, while the text
        /// abc returns the default.
        /// </summary>
        public static decimal GetValueOrDefault(object oData, decimal dDefaultIfNull)
        {
            decimal retVal;
            if (oData == System.DBNull.Value)
            {
                retVal = dDefaultIfNull;
            }
            else
            {
                try
                {
                    retVal = (decimal)oData;
                }
                catch (Exception)
                {
                    if (!decimal.TryParse(string.Concat(oData), out retVal))
                        retVal = dDefaultIfNull;
                }
            }
            return retVal;
        }

        /// <summary>
        /// The same fallback chain for int: a boxed long 7 parses to 7, while a boxed decimal 7.5
        /// fails both the cast and the parse and returns the default.
        /// </summary>
        public static int GetValueOrDefault(object oData, int iDefaultIfNull)
        {
            int retVal;
            if (oData == System.DBNull.Value)
            {
                retVal = iDefaultIfNull;
            }
            else
            {
                try
                {
                    retVal = (int)oData;
                }
                catch (Exception)
                {
                    if (!int.TryParse(string.Concat(oData), out retVal))
                        retVal = iDefaultIfNull;
                }
            }
            return retVal;
        }

        #endregion

        #endregion
    }
}
