namespace DungeonMans
{
    partial class dmExternalConsoleForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.consoleOutputText = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.Color.Black;
            this.textBox1.Font = new System.Drawing.Font( "Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.textBox1.ForeColor = System.Drawing.Color.Yellow;
            this.textBox1.Location = new System.Drawing.Point( 12, 504 );
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size( 995, 22 );
            this.textBox1.TabIndex = 0;
            this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler( this.textBox1_KeyDown );
            // 
            // consoleOutputText
            // 
            this.consoleOutputText.BackColor = System.Drawing.Color.Black;
            this.consoleOutputText.Font = new System.Drawing.Font( "Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.consoleOutputText.ForeColor = System.Drawing.Color.Yellow;
            this.consoleOutputText.Location = new System.Drawing.Point( 12, 12 );
            this.consoleOutputText.Name = "consoleOutputText";
            this.consoleOutputText.ReadOnly = true;
            this.consoleOutputText.Size = new System.Drawing.Size( 995, 484 );
            this.consoleOutputText.TabIndex = 1;
            this.consoleOutputText.Text = "";
            // 
            // dmExternalConsoleForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 1019, 536 );
            this.Controls.Add( this.consoleOutputText );
            this.Controls.Add( this.textBox1 );
            this.Name = "dmExternalConsoleForm";
            this.Text = "dmExternalConsoleForm";
            this.Load += new System.EventHandler( this.dmExternalConsoleForm_Load );
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.RichTextBox consoleOutputText;
    }
}
