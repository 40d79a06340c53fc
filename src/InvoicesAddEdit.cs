/*
 * Creates or edits one invoice row and its attached files in an SQLite database, working entirely
 * through the main form's shared command and data reader. In edit mode the constructor loads the
 * invoice's fields, groups and stored files; in add mode it loads only the groups and selects the
 * first one. Each row in lv_files has four columns: name, type, stored file id (empty for files
 * added in this session) and local path (empty for stored files). That id column decides whether a
 * file is read from the database or from disk. Removing stored files and adding new ones only
 * changes the list until OK is pressed; OK then writes the invoice, inserts new files, deletes
 * removed ones and refreshes the main form's list.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SQLite;

namespace RejestrRachunków
{
    public class InvoicesAddEdit : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        private MenuItem mi_ok;
        private MenuItem menuItem1;
        private Label label1;
        private ComboBox c_group;
        private TextBox t_amount;
        private Label label2;
        private Label label3;
        private Label label4;
        private DateTimePicker dt_pay;
        private DateTimePicker dt_exp;
        /// <summary>
        /// Kept parallel to c_group.Items, so combo index i holds a group name and GroupList[i]
        /// holds its id. ReadGroups clears and fills both together, which lets SelectedIndex be
        /// turned into a group id when saving.
        /// </summary>
        private System.Collections.ArrayList GroupList = new System.Collections.ArrayList();
        private System.Collections.ArrayList IconNameList = new System.Collections.ArrayList();
        private Label label5;
        private TextBox t_invoiceno;
        private TextBox t_desc;
        /// <summary>
        /// Ids of stored files the user removed from the list. They are deleted from the database
        /// only when OK is pressed in edit mode, so Cancel leaves them in place.
        /// </summary>
        private System.Collections.ArrayList deletedFilesIds = new System.Collections.ArrayList();
        private Label label6;
        private Label label7;
        private Button b_add;
        private Button b_del;
        private ColumnHeader ch_file;
        private Button b_show;
        public ListView lv_files;
        private ColumnHeader ch_type;

        private MainForm mf;
        /// <summary>
        /// Chooses between the UPDATE and INSERT paths in mi_ok_Click; editid is set only when this
        /// is true.
        /// </summary>
        private bool edit;
        private long editid;

        public InvoicesAddEdit(bool e, MainForm mainform)
        {
            InitializeComponent();

            mf = mainform;
            edit = e;
            // Stays 0 when no invoice row is found, so ReadGroups then selects nothing unless some
            // group has id 0.
            long groupid = 0;

            // Edit mode requires a selected row in the main form's invoice list, whose fourth
            // column (SubItems[3]) holds the invoice id.
            if (edit)
            {
                // to jest edycja
                editid = long.Parse(mf.invoiceslist.Items[mf.invoiceslist.SelectedIndices[0]].SubItems[3].Text);

                mf.sqlite_cmd.CommandText = "SELECT * FROM invoices WHERE id = " + editid;
                mf.sqlite_datareader = mf.sqlite_cmd.ExecuteReader();
                if (mf.sqlite_datareader.Read())
                {
                    groupid = (long)mf.sqlite_datareader["groupid"];
                    // The "F" format gives two decimals in the current culture, e.g. 12.5 shows as
                    // "12.50" or "12,50".
                    t_amount.Text = ((float)mf.sqlite_datareader["amount"]).ToString("F");
                    dt_pay.Value = (DateTime)mf.sqlite_datareader["datePay"];
                    dt_exp.Value = (DateTime)mf.sqlite_datareader["dateExp"];
                    t_invoiceno.Text = mf.sqlite_datareader["invoiceNo"].ToString();
                    t_desc.Text = mf.sqlite_datareader["desc"].ToString();
                }
                // The shared reader is closed before ReadGroups and ReadFiles reassign
                // mf.sqlite_datareader through the same command.
                mf.sqlite_datareader.Close();
                ReadGroups(groupid);
                ReadFiles(editid);
            }
            else
            {
                ReadGroups(0);
                // Selects the first group alphabetically; with an empty groups table the combo has
                // no items and this assignment throws ArgumentOutOfRangeException.
                c_group.SelectedIndex = 0;
            }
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
            this.c_group = new System.Windows.Forms.ComboBox();
            this.t_amount = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.dt_pay = new System.Windows.Forms.DateTimePicker();
            this.dt_exp = new System.Windows.Forms.DateTimePicker();
            this.label5 = new System.Windows.Forms.Label();
            this.t_invoiceno = new System.Windows.Forms.TextBox();
            this.t_desc = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.lv_files = new System.Windows.Forms.ListView();
            this.ch_file = new System.Windows.Forms.ColumnHeader();
            this.ch_type = new System.Windows.Forms.ColumnHeader();
            this.b_add = new System.Windows.Forms.Button();
            this.b_del = new System.Windows.Forms.Button();
            this.b_show = new System.Windows.Forms.Button();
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
            this.label1.Text = "Grupa:";
            // 
            // c_group
            // 
            this.c_group.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.c_group.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.c_group.Location = new System.Drawing.Point(80, 3);
            this.c_group.Name = "c_group";
            this.c_group.Size = new System.Drawing.Size(157, 22);
            this.c_group.TabIndex = 1;
            // 
            // t_amount
            // 
            this.t_amount.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.t_amount.Location = new System.Drawing.Point(80, 31);
            this.t_amount.Name = "t_amount";
            this.t_amount.Size = new System.Drawing.Size(157, 21);
            this.t_amount.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(3, 32);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(71, 20);
            this.label2.Text = "Kwota:";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(3, 60);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(123, 20);
            this.label3.Text = "Data zapłaty:";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(3, 88);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(123, 20);
            this.label4.Text = "Data wystawienia:";
            // 
            // dt_pay
            // 
            this.dt_pay.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.dt_pay.CustomFormat = "yyyy-MM-dd";
            this.dt_pay.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dt_pay.Location = new System.Drawing.Point(132, 58);
            this.dt_pay.Name = "dt_pay";
            this.dt_pay.Size = new System.Drawing.Size(105, 22);
            this.dt_pay.TabIndex = 8;
            // 
            // dt_exp
            // 
            this.dt_exp.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.dt_exp.CustomFormat = "yyyy-MM-dd";
            this.dt_exp.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dt_exp.Location = new System.Drawing.Point(132, 86);
            this.dt_exp.Name = "dt_exp";
            this.dt_exp.Size = new System.Drawing.Size(105, 22);
            this.dt_exp.TabIndex = 9;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(3, 117);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(89, 20);
            this.label5.Text = "Nr rachunku:";
            // 
            // t_invoiceno
            // 
            this.t_invoiceno.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.t_invoiceno.Location = new System.Drawing.Point(98, 114);
            this.t_invoiceno.Name = "t_invoiceno";
            this.t_invoiceno.Size = new System.Drawing.Size(139, 21);
            this.t_invoiceno.TabIndex = 11;
            // 
            // t_desc
            // 
            this.t_desc.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.t_desc.Location = new System.Drawing.Point(55, 141);
            this.t_desc.Name = "t_desc";
            this.t_desc.Size = new System.Drawing.Size(182, 21);
            this.t_desc.TabIndex = 12;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(3, 142);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(46, 20);
            this.label6.Text = "Opis:";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(3, 165);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(100, 20);
            this.label7.Text = "Załączone pliki:";
            // 
            // lv_files
            // 
            this.lv_files.Anchor = (System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.lv_files.Columns.Add(this.ch_file);
            this.lv_files.Columns.Add(this.ch_type);
            this.lv_files.FullRowSelect = true;
            this.lv_files.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lv_files.Location = new System.Drawing.Point(3, 188);
            this.lv_files.Name = "lv_files";
            this.lv_files.Size = new System.Drawing.Size(203, 77);
            this.lv_files.TabIndex = 15;
            this.lv_files.View = System.Windows.Forms.View.Details;
            // 
            // ch_file
            // 
            this.ch_file.Text = "Nazwa";
            this.ch_file.Width = 140;
            // 
            // ch_type
            // 
            this.ch_type.Text = "Typ";
            this.ch_type.Width = 50;
            // 
            // b_add
            // 
            this.b_add.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.b_add.Location = new System.Drawing.Point(212, 188);
            this.b_add.Name = "b_add";
            this.b_add.Size = new System.Drawing.Size(25, 20);
            this.b_add.TabIndex = 16;
            this.b_add.Text = "+";
            this.b_add.Click += new System.EventHandler(this.b_add_Click);
            // 
            // b_del
            // 
            this.b_del.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.b_del.Location = new System.Drawing.Point(212, 214);
            this.b_del.Name = "b_del";
            this.b_del.Size = new System.Drawing.Size(25, 20);
            this.b_del.TabIndex = 17;
            this.b_del.Text = "-";
            this.b_del.Click += new System.EventHandler(this.b_del_Click);
            // 
            // b_show
            // 
            this.b_show.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.b_show.Location = new System.Drawing.Point(212, 240);
            this.b_show.Name = "b_show";
            this.b_show.Size = new System.Drawing.Size(25, 20);
            this.b_show.TabIndex = 25;
            this.b_show.Text = "P";
            this.b_show.Click += new System.EventHandler(this.option_open_Click);
            // 
            // InvoicesAddEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.b_show);
            this.Controls.Add(this.b_del);
            this.Controls.Add(this.b_add);
            this.Controls.Add(this.lv_files);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.t_desc);
            this.Controls.Add(this.t_invoiceno);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.dt_exp);
            this.Controls.Add(this.dt_pay);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.t_amount);
            this.Controls.Add(this.c_group);
            this.Controls.Add(this.label1);
            this.Menu = this.mainMenu1;
            this.Name = "InvoicesAddEdit";
            this.Text = "Edycja rachunku";
            this.ResumeLayout(false);

        }
        #endregion

        private void menuItem1_Click(object sender, EventArgs e)
        {
            // Cancel closes without touching the database, so queued deletions and newly added
            // files are dropped.
            this.Close();
        }

        /// <summary>
        /// Rebuilds the group combo sorted by gname and selects the entry whose gid equals sel_id.
        /// If no id matches, the selection stays cleared after Items.Clear.
        /// </summary>
        private void ReadGroups(long sel_id)
        {
            c_group.Items.Clear();
            GroupList.Clear();

            mf.sqlite_cmd.CommandText = "SELECT * FROM groups ORDER BY gname";
            mf.sqlite_datareader = mf.sqlite_cmd.ExecuteReader();
            while (mf.sqlite_datareader.Read())
            {
                long id = (long)mf.sqlite_datareader["gid"];
                
                int i = c_group.Items.Add(mf.sqlite_datareader["gname"].ToString() );
                GroupList.Add(id);

                if (id == sel_id)
                {
                    c_group.SelectedIndex = i;
                }
            }
            mf.sqlite_datareader.Close();
        }

        /// <summary>
        /// Appends one row per stored file without clearing the list first. The empty fourth
        /// subitem keeps the column count equal to that of new rows, so SubItems[3] always exists.
        /// </summary>
        private void ReadFiles(long invoiceid)
        {
            mf.sqlite_cmd.CommandText = "SELECT fid, fname, ftype FROM files WHERE finvoiceid = " + invoiceid.ToString();
            mf.sqlite_datareader = mf.sqlite_cmd.ExecuteReader();
            while (mf.sqlite_datareader.Read())
            {
                ListViewItem lvi = new ListViewItem(mf.sqlite_datareader["fname"].ToString());
                lvi.SubItems.Add(mf.sqlite_datareader["ftype"].ToString());
                lvi.SubItems.Add(mf.sqlite_datareader["fid"].ToString());
                lvi.SubItems.Add(string.Empty);
                lv_files.Items.Add(lvi);
            }
            mf.sqlite_datareader.Close();
        }

        /// <summary>
        /// Opens the file through its shell association. Only Win32Exception is caught, e.g. when
        /// no program handles the extension; its details are shown in a message box.
        /// </summary>
        private void showFile(string name)
        {
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(name);
            psi.UseShellExecute = true;
            psi.Arguments = "";
            try
            {
                System.Diagnostics.Process.Start(psi);
            }
            catch (System.ComponentModel.Win32Exception w_ex)
            {
                MessageBox.Show("Prawdopodobnie brak zainstalowanego programu obsługującego ten typ pliku\n" + w_ex.ToString(), "Błąd uruchomienia");
            }
        }

        private void b_add_Click(object sender, EventArgs e)
        {
            AddFile f = new AddFile(this);
            f.ShowDialog();
        }

        /// <summary>
        /// Acts on the first selected row only. New files open straight from their local path;
        /// stored files are first written from the blob to a temp file, then opened.
        /// </summary>
        private void option_open_Click(object sender, EventArgs e)
        {
            if (lv_files.SelectedIndices.Count > 0)
            {
                ListViewItem lvi = lv_files.Items[lv_files.SelectedIndices[0]];
                if (lvi.SubItems[2].Text == string.Empty)
                {
                    // świeżo dodany plik
                    showFile(lvi.SubItems[3].Text);
                }
                else
                {
                    // dodany wcześniej
                    bool error = false;

                    mf.sqlite_cmd.CommandText = "SELECT file FROM files WHERE fid = " + lvi.SubItems[2].Text;
                    mf.sqlite_datareader = mf.sqlite_cmd.ExecuteReader();

                    // Name and type are joined with no separator, so the type text must carry any
                    // dot, e.g. "scan" and ".pdf" give tmpDir\scan.pdf.
                    string tmpFile = System.IO.Path.Combine(mf.tmpDir, lvi.Text + lvi.SubItems[1].Text);
                    if (mf.sqlite_datareader.Read())
                    {

                       try
                       {
                             // FileMode.Create overwrites an earlier temp copy of the same name.
                             System.IO.FileStream fs = System.IO.File.Open(tmpFile, System.IO.FileMode.Create);
                             byte[] blob = (byte[])mf.sqlite_datareader[0];
                             fs.Write(blob, 0, blob.Length);
                             fs.Close();
                       }
                       catch (System.IO.IOException ioex)
                       {
                             MessageBox.Show(ioex.Message, "Błąd zapisu");
                             error = true;
                       }
                    }
                    // The reader is closed whether or not the write succeeded. The error flag
                    // keeps a file that failed to write from being opened.
                    mf.sqlite_datareader.Close();

                    if (! error)
                    {
                         showFile(tmpFile);
                    }
                }
            }
        }

        /// <summary>
        /// A stored file is queued by id for deletion on OK; a new file has no database row, so it
        /// is only removed from the list.
        /// </summary>
        private void b_del_Click(object sender, EventArgs e)
        {
            if (lv_files.SelectedIndices.Count > 0)
            {
                ListViewItem lvi = lv_files.Items[lv_files.SelectedIndices[0]];
                if (lvi.SubItems[2].Text != string.Empty)
                {
                    deletedFilesIds.Add(long.Parse(lvi.SubItems[2].Text));
                }

                lv_files.Items.Remove(lvi);
            }
        }

        private void mi_ok_Click(object sender, EventArgs e)
        {
            // sprawdzanie pól
            float amount;
            try
            {
                System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture;
                // Accepts either separator by turning the other one into the culture's own. In a
                // "," culture "12.50" becomes "12,50"; in a "." culture "12,50" becomes "12.50".
                // Grouping separators do not survive, e.g. "1,234.5" becomes "1.234.5" and fails.
                string sep = ".";
                if (ci.NumberFormat.NumberDecimalSeparator == ".") sep = ",";
                amount = float.Parse(t_amount.Text.Replace(sep, ci.NumberFormat.NumberDecimalSeparator));
            }
            catch
            {
                // Any parse failure, including empty text, returns with nothing saved and the form
                // left open.
                MessageBox.Show("Kwota nie jest liczbą", "Uwaga");
                t_amount.Focus();
                return;
            }
  
            // prepare file items
            SQLiteParameter pfinvoiceid = new SQLiteParameter("@finvoiceid");
            SQLiteParameter pfname = new SQLiteParameter("@fname");
            SQLiteParameter pftype = new SQLiteParameter("@ftype");
            SQLiteParameter pfile = new SQLiteParameter("@file", System.Data.DbType.Binary);

            if (edit)
            {
                // The amount is written with a dot whatever the culture, e.g. 12.5 under "," gives
                // "12,50", which is stored as "12.50". Dates are stored as yyyy-MM-dd text.
                mf.sqlite_cmd.CommandText = "UPDATE invoices SET groupid = '" + GroupList[c_group.SelectedIndex] + "', " +
                    "amount = '" + amount.ToString("F").Replace(',', '.') + "', " +
                    "datePay = '" + dt_pay.Value.ToString("yyyy-MM-dd") + "', " +
                    "dateExp = '" + dt_exp.Value.ToString("yyyy-MM-dd") + "', " +
                    "invoiceNo = @invoiceNo, " +
                    "desc = @desc  WHERE id = " + editid;
                mf.sqlite_cmd.Parameters.Add(new SQLiteParameter("@invoiceNo", t_invoiceno.Text));
                mf.sqlite_cmd.Parameters.Add(new SQLiteParameter("@desc", t_desc.Text));
                mf.sqlite_cmd.ExecuteNonQuery();

                // added new files
                foreach (ListViewItem lvi in lv_files.Items)
                {
                    // Only rows with an empty id column are new; rows already stored are left as
                    // they are.
                    if (lvi.SubItems[2].Text == string.Empty)
                    {
                        mf.sqlite_cmd.CommandText = "INSERT INTO files (finvoiceid, fname, ftype, file) VALUES (@finvoiceid, @fname, @ftype, @file)";
                        pfinvoiceid.Value = editid;
                        pfname.Value = lvi.Text;
                        pftype.Value = lvi.SubItems[1].Text;
                        byte[] BLOB = null;
                        long length = 0;
                        // The whole file is read into memory. Convert.ToInt32 throws
                        // OverflowException for lengths above int.MaxValue.
                        System.IO.FileStream fs = System.IO.File.OpenRead(lvi.SubItems[3].Text);
                        length = fs.Length;
                        BLOB = new byte[length];
                        fs.Read(BLOB, 0, System.Convert.ToInt32(length));
                        pfile.Value = BLOB;
                        fs.Close();

                        mf.sqlite_cmd.Parameters.Add(pfinvoiceid);
                        mf.sqlite_cmd.Parameters.Add(pfname);
                        mf.sqlite_cmd.Parameters.Add(pftype);
                        mf.sqlite_cmd.Parameters.Add(pfile);
                        mf.sqlite_cmd.ExecuteNonQuery();
                    }
                }

                // All queued deletions are joined into one semicolon-separated command that runs
                // after the inserts.
                string query = string.Empty;
                foreach (long i in deletedFilesIds)
                {
                    query += "DELETE FROM files WHERE fid = " + i.ToString() + "; ";
                }
                if (query != string.Empty)
                {
                    mf.sqlite_cmd.CommandText = query;
                    mf.sqlite_cmd.ExecuteNonQuery();
                }

                // Passes the edited invoice's id to the main form's list refresh.
                mf.wyswietl_rachunki(editid);
            }
            else
            {
                mf.sqlite_cmd.CommandText = "INSERT INTO invoices (groupid, amount, datePay, dateExp, " +
                     "invoiceNo, desc) VALUES ('" + GroupList[c_group.SelectedIndex] + "', '" + amount.ToString("F").Replace(',', '.') + "', '" + dt_pay.Value.ToString("yyyy-MM-dd")
                    + "', '" + dt_exp.Value.ToString("yyyy-MM-dd") + "', @invoiceNo, @desc)";
                mf.sqlite_cmd.Parameters.Add(new SQLiteParameter("@invoiceNo", t_invoiceno.Text));
                mf.sqlite_cmd.Parameters.Add(new SQLiteParameter("@desc", t_desc.Text));
                mf.sqlite_cmd.ExecuteNonQuery();
                // Read right after the invoice INSERT and before any file row is inserted; the
                // file rows below use it as finvoiceid.
                long lrid = mf.lastrowid;
               
                // In add mode every list row is new, so each one is inserted without checking the
                // id column.
                foreach (ListViewItem lvi in lv_files.Items)
                {
                    mf.sqlite_cmd.CommandText = "INSERT INTO files (finvoiceid, fname, ftype, file) VALUES (@finvoiceid, @fname, @ftype, @file)";
                    pfinvoiceid.Value = lrid;
                    pfname.Value = lvi.Text;
                    pftype.Value = lvi.SubItems[1].Text;
                    byte[] BLOB = null;
                    long length = 0;
                    System.IO.FileStream fs = System.IO.File.OpenRead(lvi.SubItems[3].Text);
                    length = fs.Length;
                    BLOB = new byte[length];
                    fs.Read(BLOB, 0, System.Convert.ToInt32(length));
                    pfile.Value = BLOB;
                    fs.Close();

                    mf.sqlite_cmd.Parameters.Add(pfinvoiceid);
                    mf.sqlite_cmd.Parameters.Add(pfname);
                    mf.sqlite_cmd.Parameters.Add(pftype);
                    mf.sqlite_cmd.Parameters.Add(pfile);
                    mf.sqlite_cmd.ExecuteNonQuery();
                }

                mf.wyswietl_rachunki(lrid);
            }
            // Clears the parameters added above from the shared command before the form closes.
            mf.sqlite_cmd.Parameters.Clear();
            this.Close();
        }
    }
}
