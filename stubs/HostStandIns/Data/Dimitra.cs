/*
 * Stand-in for the host's database creation and upgrade tool (IDimitra). Its script is plain XML:
 *   <DimitraScript Database="{1}.mdf">
 *     <Statement>CREATE TABLE ...</Statement> ...
 *   </DimitraScript>
 * {n} in Database is field n of the '|'-separated ConditionString; the file lies in DatapathName.
 * Execute runs the statements in order against that database through the SQL Server stand-in.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Torderel.ConfigDB;

namespace Torderel.Framework.Data
{
    public enum DimitraErrorCode
    {
        ERR_OK = 0,
        ERR_SCRIPT = 1,
        ERR_SQL = 2
    }

    public interface IDimitra
    {
        string Caption { set; }
        string TorderelComponentId { set; }
        string DatapathName { set; }
        string ConditionString { set; }
        string LogPath { set; }
        string XmlFile { set; }
        bool UseVC9Runtime { set; }
        bool DisableCancel { set; }
        bool MinimizeWindow { set; }
        DimitraErrorCode Execute();
        string ToLogging();
    }

    public class Dimitra : IDimitra
    {
        private readonly TorderelSqlConnectionManager _connections;
        private readonly StringBuilder _log = new StringBuilder();
        private string _datapath, _condition = "", _xmlFile;

        public Dimitra(TorderelSqlConnectionManager connections)
        {
            _connections = connections;
        }

        public string Caption { private get; set; }
        public string TorderelComponentId { private get; set; }
        public string DatapathName { set { _datapath = value; } }
        public string ConditionString { set { _condition = value ?? ""; } }
        public string LogPath { private get; set; }
        public string XmlFile { set { _xmlFile = value; } }
        public bool UseVC9Runtime { private get; set; }
        public bool DisableCancel { private get; set; }
        public bool MinimizeWindow { private get; set; }

        public DimitraErrorCode Execute()
        {
            _log.Clear();
            XElement script;
            string dbPath;
            try
            {
                script = XDocument.Load(HostSettings.ExpandPath(_xmlFile)).Root;
                var fields = _condition.Split('|');
                var dbFile = (string)script.Attribute("Database") ?? "{1}.mdf";
                for (int i = 0; i < fields.Length; i++)
                {
                    dbFile = dbFile.Replace("{" + i + "}", fields[i]);
                }
                dbPath = Path.Combine(HostSettings.ExpandPath(_datapath), dbFile);
                Directory.CreateDirectory(Path.GetDirectoryName(dbPath));
            }
            catch (Exception e)
            {
                _log.AppendLine("Dimitra: script '" + _xmlFile + "' unusable: " + e.Message);
                return DimitraErrorCode.ERR_SCRIPT;
            }
            _log.AppendLine("Dimitra: " + dbPath);
            using (var con = new SqlConnection(_connections.ConnectionString(dbPath, "D_PCDB_ADMIN")))
            {
                try
                {
                    con.Open();
                    foreach (var statement in script.Elements("Statement").Select(e => e.Value.Trim()).Where(s => s.Length > 0))
                    {
                        using (var cmd = new SqlCommand(statement, con))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (SqlException e)
                {
                    _log.AppendLine("Dimitra: " + e.Message);
                    return DimitraErrorCode.ERR_SQL;
                }
            }
            SqlConnection.ClearAllPools();
            return DimitraErrorCode.ERR_OK;
        }

        public string ToLogging()
        {
            return _log.ToString();
        }
    }
}
