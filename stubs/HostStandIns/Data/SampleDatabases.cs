/*
 * Stand-in helper: creates the sample databases of the host's other products (the institutions
 * database IV.MDF, the LODAS database LODASDB.mdf) when they are missing, from readable SQL in
 * stubs/SampleData. A component of HostSettings.xml names them:
 *   <SampleDatabase File="IV.MDF" Script="%APPDIR%/SampleData/IV.sql" />
 * and the file is made in the component's DATA folder. Batches are separated by lines holding
 * only GO.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Torderel.Framework.Data
{
    public static class SampleDatabases
    {
        public static void Provision(HostSettings settings, TorderelSqlConnectionManager connections)
        {
            foreach (var component in settings.Root.Elements("Component"))
            {
                foreach (var sample in component.Elements("SampleDatabase"))
                {
                    var dataDir = component.Elements("DataCategory").Select(e => (string)e.Attribute("Path")).First();
                    var path = Path.Combine(HostSettings.ExpandPath(dataDir), (string)sample.Attribute("File"));
                    if (!File.Exists(path))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        RunScript(connections.ConnectionString(path, "D_PCDB_ADMIN"), HostSettings.ExpandPath((string)sample.Attribute("Script")));
                    }
                }
            }
        }

        /// <summary>Runs the GO-separated batches of a SQL file.</summary>
        public static void RunScript(string connectionString, string scriptFile)
        {
            var batches = Regex.Split(File.ReadAllText(scriptFile), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            using (var con = new SqlConnection(connectionString))
            {
                con.Open();
                foreach (var batch in batches.Where(b => b.Trim().Length > 0))
                {
                    using (var cmd = new SqlCommand(batch, con))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            SqlConnection.ClearAllPools();
        }
    }
}
