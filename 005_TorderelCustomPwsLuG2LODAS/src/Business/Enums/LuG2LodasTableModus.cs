/*
 * Lists the table statement kinds: create, insert and their temporary forms, plus select and
 * update.
 */
#region

using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;

#endregion

namespace Torderel.Custom.Pws.LuG2LODAS.Business.Enums
{
    public enum LuG2LodasTableModus
    {
        Create,
        CreateTmp,
        Select,
        Insert,
        InsertTmp,
        Update
    }
}
