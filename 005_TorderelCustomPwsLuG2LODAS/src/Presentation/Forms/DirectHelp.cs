/*
 * Small help window that shows a bold heading over a fixed-size body text, both supplied by the
 * caller when it is created.
 */
using System.Windows.Forms;

namespace Torderel.Custom.Pws.LuG2LODAS.Presentation.Forms
{
    /// <summary>
    /// Zeigt die F1-Direkthilfe für die jeweilige aktive Zelle im UCDataGrid an
    /// </summary>
    public partial class DirectHelp : Form
    {
        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DirectHelp"/> class.
        /// </summary>
        /// <param name="ueberschrift">Die Überschrift.</param>
        /// <param name="text">Der Inhalt.</param>
        public DirectHelp(string ueberschrift, string text)
        {
            // The texts are set after InitializeComponent, which creates the labels and fills them
            // with placeholder text that these lines replace.
            InitializeComponent();
            lblInhalt.Text = text;
            lblUeberschrift.Text = ueberschrift;
        }
        #endregion
    }
}
