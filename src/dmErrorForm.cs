/*
 * A fixed-size Windows Forms dialog that shows an exception's text. The caller sets
 * thrownException, and when the form loads, its Load handler copies the exception's ToString,
 * stack trace included, into a read-only scrolling text box. Set the field before showing the
 * form, because it is read only at Load.
 */
using System;
using System.Windows.Forms;

namespace DungeonMans
{
    /// <summary>
    /// The dialog shown when the game stops on an exception: it shows thrownException when it opens.
    /// </summary>
    public class dmErrorForm : Form
    {
        public Exception thrownException;

        private TextBox errorText;
        private Button closeButton;

        public dmErrorForm()
        {
            this.errorText = new TextBox();
            this.closeButton = new Button();
            this.SuspendLayout();
            this.errorText.Location = new System.Drawing.Point( 12, 12 );
            this.errorText.Multiline = true;
            this.errorText.Name = "errorText";
            this.errorText.ReadOnly = true;
            this.errorText.ScrollBars = ScrollBars.Both;
            this.errorText.Size = new System.Drawing.Size( 616, 380 );
            this.closeButton.Location = new System.Drawing.Point( 553, 402 );
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size( 75, 26 );
            this.closeButton.Text = "Close";
            // With DialogResult.OK on the button, a click closes a modal ShowDialog with that
            // result, and AcceptButton lets Enter do the same.
            this.closeButton.DialogResult = DialogResult.OK;
            this.AcceptButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size( 640, 440 );
            this.Controls.Add( this.errorText );
            this.Controls.Add( this.closeButton );
            this.Name = "dmErrorForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Error";
            this.Load += new EventHandler( this.dmErrorForm_Load );
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        private void dmErrorForm_Load( object sender, EventArgs e )
        {
            // A null exception leaves the box empty.
            errorText.Text = thrownException != null ? thrownException.ToString() : "";
        }
    }
}
