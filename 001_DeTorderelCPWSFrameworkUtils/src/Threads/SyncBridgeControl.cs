/*
 * A hidden control that a form places among its controls so that work started on other threads
 * can be brought back onto the form's UI thread (Invoke/BeginInvoke on this control).
 */
using System.Windows.Forms;

namespace De.Torderel.CPWS.Framework.Utils.Threads
{
  public class SyncBridgeControl : UserControl
  {
    public SyncBridgeControl()
    {
      Visible = false;
    }
  }
}
