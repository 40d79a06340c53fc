/*
 * A dialog that picks an existing file and adds it as a row to the file list of an InvoicesAddEdit
 * form passed to its constructor. The user types a path or chooses one with the browse button. OK
 * checks that the file exists, builds the row and closes. Cancel closes without changing the list.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace RejestrRachunków
{
    public class AddFile : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        private MenuItem mi_ok;
        private MenuItem menuItem1;
        private Label label1;
        private TextBox t_file;
        private Button b_browse;
        private OpenFileDialog openFileDialog1;

        /// <summary>
        /// The form whose lv_files list receives the new row; OK dereferences it, so it must not be
        /// null.
        /// </summary>
        private InvoicesAddEdit iae;

        public AddFile(InvoicesAddEdit invoicesaddedit)
        {
            InitializeComponent();

            iae = invoicesaddedit;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mi_ok = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.t_file = new System.Windows.Forms.TextBox();
            this.b_browse = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mi_ok);
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            // 
            // mi_ok
            // 
            this.mi_ok.Text = "OK";
            this.mi_ok.Click += new System.EventHandler(this.mi_ok_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Anuluj";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 5);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(71, 20);
            this.label1.Text = "Plik:";
            // 
            // t_file
            // 
            this.t_file.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.t_file.Location = new System.Drawing.Point(3, 28);
            this.t_file.Name = "t_file";
            this.t_file.Size = new System.Drawing.Size(203, 21);
            this.t_file.TabIndex = 1;
            // 
            // b_browse
            // 
            this.b_browse.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.b_browse.Location = new System.Drawing.Point(212, 28);
            this.b_browse.Name = "b_browse";
            this.b_browse.Size = new System.Drawing.Size(25, 20);
            this.b_browse.TabIndex = 2;
            this.b_browse.Text = "...";
            this.b_browse.Click += new System.EventHandler(this.b_browse_Click);
            // 
            // AddFile
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 60);
            this.Controls.Add(this.b_browse);
            this.Controls.Add(this.t_file);
            this.Controls.Add(this.label1);
            this.Menu = this.mainMenu1;
            this.Name = "AddFile";
            this.Text = "Dodaj plik";
            this.ResumeLayout(false);

        }
        #endregion

        private void menuItem1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void b_browse_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // Only a confirmed dialog overwrites the text box; cancelling keeps whatever was
                // typed.
                t_file.Text = openFileDialog1.FileName;
            }
        }

        private void mi_ok_Click(object sender, EventArgs e)
        {
            // File.Exists returns false rather than throwing for an empty or malformed path, so
            // such input reaches this warning before the Path calls below can see it.
            if (!System.IO.File.Exists(t_file.Text))
            {
                MessageBox.Show("Plik nie istnieje", "Uwaga");
                t_file.Focus();
                return;
            }

            // The row has four columns. For C:\scan\fv.pdf it reads "fv", ".pdf", an empty third
            // column, and the full path, which is resolved against the current directory if the
            // text was relative.
            ListViewItem lvi = new ListViewItem(System.IO.Path.GetFileNameWithoutExtension(t_file.Text));
            lvi.SubItems.Add(System.IO.Path.GetExtension(t_file.Text));
            lvi.SubItems.Add(string.Empty);
            lvi.SubItems.Add(System.IO.Path.GetFullPath(t_file.Text));
            iae.lv_files.Items.Add(lvi);
            this.Close();
        }
    }
}
