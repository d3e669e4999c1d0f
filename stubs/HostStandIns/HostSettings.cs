/*
 * Stand-in helper: reads the settings file of the host stand-ins (HostSettings.xml beside the
 * program, or the file named by TORDEREL_HOST_SETTINGS). Paths may use %APPDIR% (the program's
 * folder) and %HOSTROOT% (TORDEREL_HOST_ROOT, else a folder torderel-host in the temp folder).
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Torderel
{
    public class HostSettings
    {
        public XElement Root { get; private set; }

        public static string HostRoot
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("TORDEREL_HOST_ROOT");
                return string.IsNullOrEmpty(root) ? Path.Combine(Path.GetTempPath(), "torderel-host") : root;
            }
        }

        public static HostSettings Load()
        {
            var file = Environment.GetEnvironmentVariable("TORDEREL_HOST_SETTINGS");
            if (string.IsNullOrEmpty(file))
            {
                file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostSettings.xml");
            }
            return new HostSettings { Root = XDocument.Load(file).Root };
        }

        /// <summary>Replaces the path tokens and makes the separators fit this machine.</summary>
        public static string ExpandPath(string value)
        {
            if (value == null) return null;
            value = value.Replace("%APPDIR%", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'))
                         .Replace("%HOSTROOT%", HostRoot);
            return value.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>A top-level &lt;Setting Name=".." Value=".."/&gt;; the environment variable of the same name wins.</summary>
        public string Get(string name, string defaultValue = null)
        {
            var env = Environment.GetEnvironmentVariable("TORDEREL_" + name.ToUpperInvariant());
            if (!string.IsNullOrEmpty(env)) return env;
            var el = Root.Elements("Setting").FirstOrDefault(e => (string)e.Attribute("Name") == name);
            return el == null ? defaultValue : (string)el.Attribute("Value");
        }
    }
}
