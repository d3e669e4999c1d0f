/*
 * Defines how a dialog shows its content: view only, selectable, editable, plus modal, row-number
 * and unsorted variants.
 */
namespace De.Torderel.CPWS.Framework.Utils
{
    public enum EditMode
    {
        view = 0, // display content of dialog, user can only close it
        select = 1, // user can select items from shown content
        edit = 2, // user can select and edit items from shown content
        modal = 4, // normal MessageBox
        rowNumbers = 16, // normal MessageBox with number column
        noSort = 8 // normal MessageBox without sorting the values
    }
}
