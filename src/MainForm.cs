/*
 * The main window lists invoices from an SQLite database file, and creates the schema and six
 * default groups on first use. The constructor opens one connection that stays open for the form's
 * lifetime. A single public command and reader serve every query, including the tests' queries.
 * wyswietl_rachunki rebuilds the list and can reselect a row by id. The menu opens InvoicesAddEdit
 * modally with this form, passing false from Add and true from Edit.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SQLite;

namespace RejestrRachunków
{
    public class MainForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        private MenuItem mi_add;
        private MenuItem mi_edit;
        public ListView invoiceslist;
        private ColumnHeader ch_group;
        private ColumnHeader ch_amount;
        private ColumnHeader ch_datePay;
        /// <summary>
        /// Zero width hides this column, which carries each row's invoice id so that rows can be
        /// matched to database records.
        /// </summary>
        private ColumnHeader ch_id;

        private SQLiteConnection sqlite_conn;
        /// <summary>
        /// One command object is reused for every statement, so each use overwrites its
        /// CommandText.
        /// </summary>
        public SQLiteCommand sqlite_cmd;
        public SQLiteDataReader sqlite_datareader;
        /// <summary>
        /// Defaults to the system temp path; it is public and reassignable, and the tests point it
        /// at their own directory.
        /// </summary>
        public string tmpDir = System.IO.Path.GetTempPath();

        /// <summary>
        /// The row id of the latest successful INSERT on this shared connection.
        /// </summary>
        public long lastrowid
        {
            get { return sqlite_conn.LastInsertRowId; }
        }

        public MainForm(string dbFile)
        {
            InitializeComponent();

            // Existence is checked before Open, because opening a missing SQLite file creates an
            // empty one, and the flag would then always be false.
            bool create = !System.IO.File.Exists(dbFile);
            sqlite_conn = new SQLiteConnection("Data Source=" + dbFile);
            sqlite_conn.Open();
            sqlite_cmd = sqlite_conn.CreateCommand();
            if (create)
            {
                // nowa baza
                sqlite_cmd.CommandText = "CREATE TABLE groups (gid INTEGER PRIMARY KEY, gname TEXT); " +
                    "CREATE TABLE invoices (id INTEGER PRIMARY KEY, groupid INTEGER, amount SINGLE, datePay DATETIME, " +
                    "dateExp DATETIME, invoiceNo TEXT, desc TEXT); " +
                    "CREATE TABLE files (fid INTEGER PRIMARY KEY, finvoiceid INTEGER, fname TEXT, ftype TEXT, file BLOB); " +
                    "INSERT INTO groups (gname) VALUES ('Czynsz'), ('Prąd'), ('Gaz'), ('Woda'), ('Telefon'), ('Internet')";
                // The statements run as one batch. The groups receive gid 1 to 6 in listed order.
                sqlite_cmd.ExecuteNonQuery();
            }
            // Id 0 selects nothing, since SQLite assigns rowids starting at 1 in a fresh table.
            wyswietl_rachunki(0);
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
            this.mi_add = new System.Windows.Forms.MenuItem();
            this.mi_edit = new System.Windows.Forms.MenuItem();
            this.invoiceslist = new System.Windows.Forms.ListView();
            this.ch_group = new System.Windows.Forms.ColumnHeader();
            this.ch_amount = new System.Windows.Forms.ColumnHeader();
            this.ch_datePay = new System.Windows.Forms.ColumnHeader();
            this.ch_id = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mi_add);
            this.mainMenu1.MenuItems.Add(this.mi_edit);
            // 
            // mi_add
            // 
            this.mi_add.Text = "Dodaj";
            this.mi_add.Click += new System.EventHandler(this.mi_add_Click);
            // 
            // mi_edit
            // 
            this.mi_edit.Text = "Edytuj";
            this.mi_edit.Click += new System.EventHandler(this.mi_edit_Click);
            // 
            // invoiceslist
            // 
            this.invoiceslist.Columns.Add(this.ch_group);
            this.invoiceslist.Columns.Add(this.ch_amount);
            this.invoiceslist.Columns.Add(this.ch_datePay);
            this.invoiceslist.Columns.Add(this.ch_id);
            this.invoiceslist.Dock = System.Windows.Forms.DockStyle.Fill;
            this.invoiceslist.FullRowSelect = true;
            this.invoiceslist.HideSelection = false;
            this.invoiceslist.Location = new System.Drawing.Point(0, 0);
            this.invoiceslist.Name = "invoiceslist";
            this.invoiceslist.Size = new System.Drawing.Size(240, 268);
            this.invoiceslist.TabIndex = 0;
            this.invoiceslist.View = System.Windows.Forms.View.Details;
            // 
            // ch_group
            // 
            this.ch_group.Text = "Grupa";
            this.ch_group.Width = 90;
            // 
            // ch_amount
            // 
            this.ch_amount.Text = "Kwota";
            this.ch_amount.Width = 65;
            // 
            // ch_datePay
            // 
            this.ch_datePay.Text = "Zapłata";
            this.ch_datePay.Width = 80;
            // 
            // ch_id
            // 
            this.ch_id.Text = "Id";
            this.ch_id.Width = 0;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.invoiceslist);
            this.Menu = this.mainMenu1;
            this.Name = "MainForm";
            this.Text = "Rejestr rachunków";
            this.ResumeLayout(false);

        }
        #endregion

        public void wyswietl_rachunki(long id)
        {
            invoiceslist.Items.Clear();

            // The LEFT JOIN keeps invoices whose groupid matches no group; gname is then DBNull,
            // and ToString turns it into an empty cell. Ties on datePay are ordered by id.
            sqlite_cmd.CommandText = "SELECT id, gname, amount, datePay FROM invoices LEFT JOIN groups ON gid = groupid ORDER BY datePay, id";
            sqlite_datareader = sqlite_cmd.ExecuteReader();
            while (sqlite_datareader.Read())
            {
                ListViewItem lvi = new ListViewItem(sqlite_datareader["gname"].ToString());
                // The SINGLE column is cast to float and formatted with "F", so 12.5 shows as
                // 12.50, using the current culture's decimal separator.
                lvi.SubItems.Add(((float)sqlite_datareader["amount"]).ToString("F"));
                lvi.SubItems.Add(((DateTime)sqlite_datareader["datePay"]).ToString("yyyy-MM-dd"));
                lvi.SubItems.Add(sqlite_datareader["id"].ToString());
                invoiceslist.Items.Add(lvi);

                // Selecting and scrolling to the matching row lets a caller highlight an invoice
                // it has just saved.
                if ((long)sqlite_datareader["id"] == id)
                {
                    lvi.Selected = true;
                    lvi.EnsureVisible();
                }
            }
            sqlite_datareader.Close();
        }

        private void mi_add_Click(object sender, EventArgs e)
        {
            InvoicesAddEdit f = new InvoicesAddEdit(false, this);
            f.ShowDialog();
            f.Dispose();
        }

        private void mi_edit_Click(object sender, EventArgs e)
        {
            // Edit does nothing unless a row is selected.
            if (invoiceslist.SelectedIndices.Count > 0)
            {
                InvoicesAddEdit f = new InvoicesAddEdit(true, this);
                f.ShowDialog();
                f.Dispose();
            }
        }
    }
}
