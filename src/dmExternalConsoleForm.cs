/*
 * A Windows Forms console window. Game output is appended to a read-only rich text box, with
 * warnings in red. A line typed into the input box is echoed and passed to the game's
 * ParseConsoleCommand when Enter is pressed. Print and PrintWarning can be called from any thread;
 * they move to the UI thread with a blocking Invoke when needed. SetGame must be called before a
 * command is entered.
 */
using System;
using System.Windows.Forms;

namespace DungeonMans
{
    public partial class dmExternalConsoleForm : Form
    {
        dmGame game;

        public dmExternalConsoleForm()
        {
            InitializeComponent();
        }

        private void dmExternalConsoleForm_Load( object sender, EventArgs e )
        {

        }

        public void SetGame( dmGame _game )
        {
            game = _game;
        }

        public void Print( string s )
        {
            // Controls may be touched only on the thread that created them. Invoke runs the append
            // on that thread and waits for it to finish.
            if ( consoleOutputText.InvokeRequired )
            {
                SetConsoleTextCallback d = new SetConsoleTextCallback( AddConsoleText );
                this.Invoke( d, new object[] { s } );
            }
            else
            {
                AddConsoleText( s );
            }
        }

        public void PrintWarning( string s )
        {
            if ( consoleOutputText.InvokeRequired )
            {
                SetConsoleTextCallback d = new SetConsoleTextCallback( AddConsoleWarning );
                this.Invoke( d, new object[] { s } );
            }
            else
            {
                AddConsoleWarning( s );
            }
        }

        private delegate void SetConsoleTextCallback( string text );

        void AddConsoleText( string str )
        {
            consoleOutputText.AppendText( "\n" + str );
            consoleOutputText.ScrollToCaret();
        }

        // A warning is written in red.
        void AddConsoleWarning( string str )
        {
            int iStart = consoleOutputText.TextLength;
            consoleOutputText.AppendText( "\n" + str );
            // Selecting only the newly appended text colors just that line red. The selection is
            // then collapsed at the end so later text keeps the default color.
            consoleOutputText.Select( iStart, consoleOutputText.TextLength - iStart );
            consoleOutputText.SelectionColor = System.Drawing.Color.Red;
            consoleOutputText.Select( consoleOutputText.TextLength, 0 );
            consoleOutputText.ScrollToCaret();
        }

        void UpdateConsoleTextColors()
        {
        }

        private void textBox1_KeyDown( object sender, KeyEventArgs e )
        {
            if ( e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return )
            {
                if ( !string.IsNullOrEmpty( textBox1.Text ) )
                {
                    consoleOutputText.Text += "\n>" + textBox1.Text;

                    game.ParseConsoleCommand( textBox1.Text );

                    textBox1.Text = "";

                    // Keeps the Enter press from reaching the text box after the command has been
                    // handled.
                    e.SuppressKeyPress = true;
                }
            }
        }
    }
}
