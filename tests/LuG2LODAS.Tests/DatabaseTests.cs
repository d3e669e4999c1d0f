/*
 * Tests of 001's database access as the programs use it: a database file reached by its path
 * through the host's connection manager (SQL Server stand-in), tables created, filled, read,
 * changed and dropped through DBFunctions, and the file operations of DBAccess.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using De.Torderel.CPWS.Framework.Utils.DB;
using Xunit;

namespace LuG2LODAS.Tests
{
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// The host supplies the root directory that holds the database file and is disposed after
        /// the database in Dispose.
        /// </summary>
        private readonly TestHost _host = new TestHost();
        private readonly string _dbPath;
        private readonly string _key;
        private readonly DBFunctions _db;

        public DatabaseTests()
        {
            _dbPath = Path.Combine(_host.Root, "neu", "TEST.MDF");
            // The key handed out here is what DetachDatabase and DeleteDatabase take later, since
            // those two calls address the database by key rather than by path.
            _db = new DBFunctions(_dbPath, "D_A_TEST", out _key);
            // xUnit builds a new instance for each test, so every test starts with a fresh file
            // that already has this schema; tables named with the schema depend on it.
            Assert.True(_db.ExecuteStmt("CREATE SCHEMA TORDEREL").OpSucceeded);
        }

        public void Dispose()
        {
            // The database is disposed before the host whose directory holds its file.
            _db.Dispose();
            _host.Dispose();
        }

        /// <summary>
        /// Builds two rows with int, string and DateTime columns; the apostrophe in the second name
        /// checks that InsertRows with a DataTable quotes values itself, since the name reads back
        /// unchanged.
        /// </summary>
        private static DataTable Kunden()
        {
            var table = new DataTable("Kunde");
            table.Columns.Add("Nr", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Seit", typeof(DateTime));
            table.Rows.Add(1, "Müller", new DateTime(2024, 3, 1));
            table.Rows.Add(2, "O'Brien", new DateTime(2023, 12, 31));
            return table;
        }

        [Fact]
        public void TablesAreCreatedFilledReadChangedAndDroppedInAFileDatabase()
        {
            var kunden = Kunden();
            // The int array passes column index 0, the Nr column.
            Assert.True(_db.CreateTable("Kunde", "TORDEREL", kunden, new[] { 0 }).OpSucceeded);
            Assert.True(_db.InsertRows("TORDEREL.Kunde", kunden).OpSucceeded);
            // This overload takes values as SQL literals, so the string carries its own quotes;
            // Seit is left out, so the third row reads back DBNull.
            Assert.True(_db.InsertRows("Kunde", "TORDEREL", new[] { "Nr", "Name" }, new object[] { 3, "'Schmidt'" }).OpSucceeded);

            // Ordering by Nr puts Nr 1 at index 0, Nr 2 at index 1 and Nr 3 at index 2, which the
            // checks below rely on.
            var read = _db.GetDataTable("SELECT Nr, Name, Seit FROM TORDEREL.Kunde ORDER BY Nr");
            Assert.Equal(3, read.Rows.Count);
            Assert.Equal("O'Brien", read.Rows[1]["Name"]);
            Assert.Equal(new DateTime(2024, 3, 1), read.Rows[0]["Seit"]);
            Assert.Equal(DBNull.Value, read.Rows[2]["Seit"]);

            // Set values are SQL literals here too, and the condition is passed with its WHERE
            // keyword.
            Assert.True(_db.UpdateTable("Kunde", "TORDEREL", new System.Collections.Generic.Dictionary<string, object> { { "Name", "'Meier'" } }, "WHERE Nr = 3").OpSucceeded);
            // GetResultRow gives values as strings, so Nr 3 compares as "3"; Take(2) keeps only
            // the two selected columns.
            Assert.Equal(new[] { "3", "Meier" }, _db.GetResultRow("SELECT Nr, Name FROM TORDEREL.Kunde WHERE Nr = 3").Take(2));
            Assert.Equal(new[] { "1", "2", "3" }, _db.GetResultColumn("SELECT Nr FROM TORDEREL.Kunde ORDER BY Nr"));
            // The using closes the reader before the table is truncated.
            using (var reader = _db.GetDataReader("SELECT COUNT(*) FROM TORDEREL.Kunde"))
            {
                Assert.True(reader.Read());
                Assert.Equal(3, reader.GetInt32(0));
            }

            // Truncating empties the table but keeps it; after the drop, a select against it is
            // reported through OpSucceeded false, not an exception.
            Assert.True(_db.TruncateTable("Kunde", "TORDEREL").OpSucceeded);
            Assert.Empty(_db.GetResultColumn("SELECT Nr FROM TORDEREL.Kunde"));
            Assert.True(_db.DropTable("Kunde", "TORDEREL").OpSucceeded);
            Assert.False(_db.ExecuteStmt("SELECT * FROM TORDEREL.Kunde").OpSucceeded);
        }

        [Fact]
        public void RowsChangedInADataSetAreWrittenBackThroughTheAdapter()
        {
            var kunden = Kunden();
            // The overload without a schema creates the table unqualified, so it is read as plain
            // Kunde.
            Assert.True(_db.CreateTable("Kunde", kunden, new[] { 0 }).OpSucceeded);
            Assert.True(_db.InsertRows("Kunde", kunden).OpSucceeded);

            // The adapter handed out with the DataSet is what later writes the row changes back.
            var data = _db.GetDataSet("SELECT Nr, Name FROM Kunde", "Kunde", out var adapter);
            data.Tables["Kunde"].Rows[0]["Name"] = "Müller-Lüdenscheidt";
            data.Tables["Kunde"].Rows[1].Delete();
            data.Tables["Kunde"].Rows.Add(7, "Neu");
            Assert.True(_db.UpdateTable(adapter, data, "Kunde").OpSucceeded);

            var read = _db.GetDataTable("SELECT Nr, Name FROM Kunde ORDER BY Nr");
            // One name is changed, row Nr 2 is deleted and Nr 7 is added, so the written-back
            // table reads Nr 1 and 7.
            Assert.Equal(new object[] { 1, 7 }, read.Rows.Cast<DataRow>().Select(r => r["Nr"]));
            Assert.Equal("Müller-Lüdenscheidt", read.Rows[0]["Name"]);
        }

        [Fact]
        public void ATableWithIdColumnNumbersItsRows()
        {
            var table = new DataTable("Posten");
            table.Columns.Add("Text", typeof(string));
            // The inserts below leave _ID out, so the column this call adds numbers the rows 1 and
            // 2 by itself.
            Assert.True(_db.CreateTableAddIdColumn("Posten", table, new System.Collections.Generic.Dictionary<string, int>()).OpSucceeded);
            Assert.True(_db.ExecuteStmt("INSERT INTO Posten (Text) VALUES ('a'); INSERT INTO Posten (Text) VALUES ('b')").OpSucceeded);

            Assert.Equal(new[] { "1", "2" }, _db.GetResultColumn("SELECT [_ID] FROM Posten ORDER BY [_ID]"));
        }

        [Fact]
        public void AStatementWithASyntaxErrorReturnsTheErrorText()
        {
            // The misspelled keyword makes the statement fail.
            var result = _db.ExecuteStmt("SELEKT * FROM nirgends");

            Assert.False(result.OpSucceeded);
            // The message begins with the method name and names the faulty keyword.
            Assert.StartsWith("ExecuteStmt: ", result.ErrorMessage);
            Assert.Contains("SELEKT", result.ErrorMessage);
            // Unlike ExecuteStmt, GetDataTable reports a failure by throwing DBFunctionsException.
            Assert.Throws<DBFunctionsException>(() => _db.GetDataTable("SELECT * FROM TORDEREL.Gibtsnicht"));
        }

        [Fact]
        public void ABackupRestoresAndADetachedFileCanBeDeleted()
        {
            // One row exists when the backup is taken.
            Assert.True(_db.ExecuteStmt("CREATE TABLE TORDEREL.T (Nr int); INSERT INTO TORDEREL.T VALUES (1)").OpSucceeded);
            var backup = Path.Combine(_host.Root, "sicherung");
            Assert.True(DBAccess.BackupDatabase(_dbPath, backup, "Test").OpSucceeded);
            Assert.True(_db.ExecuteStmt("DELETE FROM TORDEREL.T").OpSucceeded);
            // The connection is closed before the DBAccess file operations; the read after the
            // restore works again, so DBFunctions reopens the connection when it is used.
            _db.CloseConnection();

            Assert.True(DBAccess.RestoreDatabase(_dbPath, backup).OpSucceeded);
            // The row deleted after the backup is back, which shows the restore replaced the
            // database content.
            Assert.Equal(new[] { "1" }, _db.GetResultColumn("SELECT Nr FROM TORDEREL.T"));

            _db.CloseConnection();
            // Detach and delete go by the key from the constructor; once deleted, the file is gone
            // from the disk.
            Assert.True(DBAccess.DetachDatabase(_key).OpSucceeded);
            Assert.True(DBAccess.DeleteDatabase(_key).OpSucceeded);
            Assert.False(File.Exists(_dbPath));
        }
    }
}
