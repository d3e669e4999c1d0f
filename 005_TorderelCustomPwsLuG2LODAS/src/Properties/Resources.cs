/*
 * The program's images. The original art is not part of the source: each image is a blank
 * 16x16 placeholder.
 */
using System.Drawing;

namespace Torderel.Custom.Pws.LuG2LODAS.Properties
{
    internal static class Resources
    {
        private static Bitmap Blank()
        {
            return new Bitmap(16, 16);
        }

        internal static Bitmap FI_Ordner_16x16 { get { return Blank(); } }
        internal static Bitmap FI_Hilfe_16x16 { get { return Blank(); } }
        internal static Bitmap FI_Zeiger_16x16 { get { return Blank(); } }
        internal static Bitmap FI_Information_16x16 { get { return Blank(); } }
        internal static Bitmap FI_Internet_16x16 { get { return Blank(); } }
    }
}
