/*
 * Options for labelling table columns; NONE is zero, so it is the default value.
 */
namespace De.Torderel.CPWS.Framework.RZ.Enums
{
    public enum DataTableColumnStyle
    {
        NONE,
        USE_KZF,
        USE_FIELDNAME
    }
}
