using System;
using System.Windows.Forms;

namespace DungeonMans
{
    /// <summary>
    /// The window shown by Program.Main while the game loads; dmGame hides it once loading is done.
    /// </summary>
    public class dmSplashScreen : Form
    {
        public dmSplashScreen()
        {
            this.SuspendLayout();
            this.Font = new System.Drawing.Font( "Courier New", 16F, System.Drawing.FontStyle.Bold );
            this.ForeColor = System.Drawing.Color.LightGray;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size( 480, 270 );
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "dmSplashScreen";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Loading";
            this.ResumeLayout( false );
        }

        // Under Mono, Update() in Program.Main paints no child control, and the form only once invalidated.
        protected override void OnShown( EventArgs e )
        {
            base.OnShown( e );
            this.Invalidate();
        }

        protected override void OnPaint( PaintEventArgs e )
        {
            TextRenderer.DrawText( e.Graphics, "Loading...", this.Font, this.ClientRectangle, this.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter );
        }
    }
}
