/*
 * The middle generation's name for one row of LuG_tbl_Mapping: the same fields as MappingField,
 * and the type codes of its UmsTyp column.
 */
using Torderel.Custom.Pws.LuG2LODAS.Business.MappingLuGDataToLodasData;

namespace Torderel.Custom.Pws.LuG2LODAS.Data.Utils
{
    public class LuGToLodasMappingField : MappingField
    {
    }

    public enum LuGToLodasDataTypeEnum
    {
        Int32 = 1,
        Char = 2,
        Byte = 3,
        String = 4,
        Decimal = 5,
        DateTime = 6
    }
}
