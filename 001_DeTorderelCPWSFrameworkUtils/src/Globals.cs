/*
 * Holds the host services of the application's root WorkItem for the whole process. Init must
 * run first (in the program's Start); a service the host does not offer stays null.
 */
using Torderel.CC.Interfaces;
using Torderel.ConfigDB;
using Torderel.Framework.Data;
using Torderel.Framework.WorkItemModel;

namespace De.Torderel.CPWS.Framework.Utils
{
  public static class Globals
  {
    public static WorkItem RootWorkItem { get; private set; }
    public static ICCManager CCManager { get; private set; }
    public static TorderelSqlConnectionManager ConnectionManager { get; private set; }
    public static SqlAdmin SQLAdmin { get; private set; }
    public static IDimitra Dimitra { get; private set; }
    public static ConfigDBManager ConfigDBManager { get; private set; }

    public static void Init( WorkItem root )
    {
      RootWorkItem = root;
      CCManager = root.Services.Get<ICCManager>();
      ConnectionManager = root.Services.Get<TorderelSqlConnectionManager>();
      SQLAdmin = root.Services.Get<SqlAdmin>();
      Dimitra = root.Services.Get<IDimitra>();
      ConfigDBManager = root.Services.Get<ConfigDBManager>();
    }
  }
}
