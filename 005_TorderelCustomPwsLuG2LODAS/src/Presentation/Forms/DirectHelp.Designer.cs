namespace Torderel.Custom.Pws.LuG2LODAS.Presentation.Forms
{
    partial class DirectHelp
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DirectHelp));
            this.lblUeberschrift = new System.Windows.Forms.Label();
            this.lblInhalt = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblUeberschrift
            // 
            this.lblUeberschrift.AutoSize = true;
            this.lblUeberschrift.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
            this.lblUeberschrift.Location = new System.Drawing.Point(12, 9);
            this.lblUeberschrift.Name = "lblUeberschrift";
            this.lblUeberschrift.Size = new System.Drawing.Size(50, 16);
            this.lblUeberschrift.TabIndex = 0;
            this.lblUeberschrift.Text = "label1";
            // 
            // lblInhalt
            // 
            this.lblInhalt.Font = new System.Drawing.Font("Arial", 9F);
            this.lblInhalt.Location = new System.Drawing.Point(12, 45);
            this.lblInhalt.MaximumSize = new System.Drawing.Size(310, 100);
            this.lblInhalt.MinimumSize = new System.Drawing.Size(310, 100);
            this.lblInhalt.Name = "lblInhalt";
            this.lblInhalt.Size = new System.Drawing.Size(310, 100);
            this.lblInhalt.TabIndex = 1;
            this.lblInhalt.Text = "Hier geben";
            // 
            // DirectHelp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(334, 152);
            this.Controls.Add(this.lblInhalt);
            this.Controls.Add(this.lblUeberschrift);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DirectHelp";
            this.Text = "Direkthilfe";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private System.Windows.Forms.Label lblUeberschrift;
        private System.Windows.Forms.Label lblInhalt;

        #endregion
    }
}
