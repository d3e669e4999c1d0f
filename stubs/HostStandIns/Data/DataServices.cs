/*
 * Stand-in for the host's data services (Torderel.Framework.Data): the connection manager, the
 * SQL admin and the database manager. Connections go to the SQL Server stand-in process
 * (stubs/SqlServer) on 127.0.0.1; the database is named by its file path, so attach, detach,
 * delete, backup and restore are operations on that file.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using Torderel.ConfigDB;

namespace Torderel.Framework.Data
{
    public interface ITorderelSqlConnection : IDisposable
    {
        SqlConnection Connection { get; }
        string DatabasePathName { get; }
        string UserName { get; }
        DatabaseManager DatabaseManager { get; }
    }

    public class TorderelSqlConnectionException : Exception
    {
        public enum TorderelSqlConnectionManagerError
        {
            Unknown,
            WrongUserCredentials,
            DatabaseNotFound
        }

        public TorderelSqlConnectionManagerError ErrorCode { get; private set; }

        public TorderelSqlConnectionException(TorderelSqlConnectionManagerError errorCode)
            : this(errorCode, errorCode.ToString(), null)
        {
        }

        public TorderelSqlConnectionException(TorderelSqlConnectionManagerError errorCode, string message, Exception inner)
            : base(message, inner)
        {
            ErrorCode = errorCode;
        }
    }

    /// <summary>Detach releases the file (pools are cleared); delete removes it.</summary>
    public class DatabaseManager
    {
        public void DetachDatabase(string path, bool force)
        {
            SqlConnection.ClearAllPools();
        }

        public void DeleteDatabase(string path, bool force)
        {
            SqlConnection.ClearAllPools();
            if (File.Exists(path)) File.Delete(path);
            var log = Path.ChangeExtension(path, ".ldf");
            if (File.Exists(log)) File.Delete(log);
        }

        public string GetLocalDatabasePathName(string path, bool check)
        {
            return Path.GetFullPath(path);
        }
    }

    internal class TorderelSqlConnection : ITorderelSqlConnection
    {
        public TorderelSqlConnection(string connectionString, string path, string user)
        {
            Connection = new SqlConnection(connectionString);
            DatabasePathName = path;
            UserName = user;
            DatabaseManager = new DatabaseManager();
        }

        public SqlConnection Connection { get; private set; }
        public string DatabasePathName { get; private set; }
        public string UserName { get; private set; }
        public DatabaseManager DatabaseManager { get; private set; }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    /// <summary>Keeps the registered database connections by key (Globals.ConnectionManager).</summary>
    public class TorderelSqlConnectionManager
    {
        private readonly Dictionary<string, Tuple<string, string>> _entries = new Dictionary<string, Tuple<string, string>>();
        private readonly HostSettings _settings;
        private readonly ConfigDBManager _configDB;

        public TorderelSqlConnectionManager(HostSettings settings, ConfigDBManager configDB)
        {
            _settings = settings;
            _configDB = configDB;
        }

        /// <summary>The connection string to the SQL Server stand-in for a database file.</summary>
        public string ConnectionString(string path, string user)
        {
            return new SqlConnectionStringBuilder
            {
                DataSource = "127.0.0.1," + _settings.Get("SqlServerPort", "14330"),
                InitialCatalog = Path.GetFullPath(path),
                UserID = user,
                Password = user,
                Pooling = true
            }.ConnectionString;
        }

        private string PathOf(string compId, string dataCategory, string dbFile)
        {
            var component = ((IConfigDBBase)_configDB.ConfigDB).GetComponent(compId);
            return Path.Combine(component.GetDataCategory(dataCategory).GetActiveDirectory().PathDnc, dbFile);
        }

        public string AddNewGenerateKey(string path, string user)
        {
            return AddNew(Guid.NewGuid().ToString("N"), path, user);
        }

        public string AddNewGenerateKey(string compId, string dataCategory, string dbFile, string user)
        {
            return AddNewGenerateKey(PathOf(compId, dataCategory, dbFile), user);
        }

        public string AddNew(string key, string path, string user)
        {
            lock (_entries)
            {
                _entries[key] = Tuple.Create(path, user);
            }
            return key;
        }

        public string AddNew(string key, string compId, string dataCategory, string dbFile, string user)
        {
            return AddNew(key, PathOf(compId, dataCategory, dbFile), user);
        }

        public ITorderelSqlConnection Get(string key)
        {
            Tuple<string, string> entry;
            lock (_entries)
            {
                if (!_entries.TryGetValue(key, out entry))
                {
                    throw new TorderelSqlConnectionException(TorderelSqlConnectionException.TorderelSqlConnectionManagerError.Unknown,
                        "Connection key '" + key + "' is not registered", null);
                }
            }
            return new TorderelSqlConnection(ConnectionString(entry.Item1, entry.Item2), entry.Item1, entry.Item2);
        }

        public bool ContainsKey(string key)
        {
            lock (_entries) return _entries.ContainsKey(key);
        }

        public void Remove(string key)
        {
            lock (_entries) _entries.Remove(key);
        }
    }

    /// <summary>SQL admin (Globals.SQLAdmin): exist, backup, restore and delete backup as file operations.</summary>
    public class SqlAdmin
    {
        public bool ExistDatabase(string path, bool check)
        {
            return File.Exists(path);
        }

        public void BackupDatabase(string dbPath, string backupPathWithoutBak, bool overwrite, string description)
        {
            SqlConnection.ClearAllPools();
            File.Copy(dbPath, backupPathWithoutBak + ".bak", true);
        }

        public void RestoreDatabase(string backupFile, string dbPath, bool check, bool overwrite)
        {
            SqlConnection.ClearAllPools();
            var source = File.Exists(backupFile) ? backupFile : backupFile + ".bak";
            File.Copy(source, dbPath, overwrite);
        }

        public void DeleteBackup(string path)
        {
            var file = File.Exists(path) ? path : path + ".bak";
            if (File.Exists(file)) File.Delete(file);
        }
    }
}
