using System;
using System.Windows.Forms;

namespace DungeonMans
{
    /// <summary>
    /// The window shown by Program.Main while the game loads; dmGame hides it once loading is done.
    /// </summary>
    public class dmSplashScreen : Form
    {
        private Label loadingLabel;

        public dmSplashScreen()
        {
            this.loadingLabel = new Label();
            this.SuspendLayout();
            this.loadingLabel.Dock = DockStyle.Fill;
            this.loadingLabel.Font = new System.Drawing.Font( "Courier New", 16F, System.Drawing.FontStyle.Bold );
            this.loadingLabel.ForeColor = System.Drawing.Color.LightGray;
            this.loadingLabel.Text = "Loading...";
            this.loadingLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size( 480, 270 );
            this.Controls.Add( this.loadingLabel );
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "dmSplashScreen";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Loading";
            this.ResumeLayout( false );
        }
    }
}
