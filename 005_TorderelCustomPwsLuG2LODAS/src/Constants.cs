/*
 * Holds fixed database file names under Constants.DBPath as read-only properties that return the
 * same literal on every call. The values carry no directory.
 */
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Custom.Pws.LuG2LODAS.Presentation.UserControls;
using De.Torderel.CPWS.Framework.Utils.Files;
using De.Torderel.CPWS.Framework.Utils.Helpers;

namespace Torderel.Custom.Pws.LuG2LODAS
{
    public static class Constants
    {
        #region General

        public static class DBPath
        {
            public static string IV { get { return @"IV.MDF"; } }
            public static string LuGMDF { get { return @"LUG.MDF"; } }
            public static string LuGLDF { get { return @"LUG.LDF"; } }
            public static string LODAS { get { return @"LODASDB.mdf"; } }
        }

        #endregion 
    }
}
