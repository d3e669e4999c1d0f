/*
 * Kinds of field value; None is zero, so an unassigned field reads as None.
 */
namespace De.Torderel.CPWS.Framework.RZ.Enums
{
	public enum RzFieldTypeEnum
	{
		None,
		C,
		N,
		T
	}
}
