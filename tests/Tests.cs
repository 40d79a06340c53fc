/*
 * xUnit tests that drive the real forms through their menus and buttons, against a fresh database
 * in a random temp directory. Each test builds and shows its own MainForm there, and Dispose
 * deletes the directory. ShowDialog blocks, so every action on a dialog is queued with OnNextForm
 * before the click that opens it. A 50 ms timer watches Application.OpenForms and acts on the
 * newest form from inside that form's modal loop. Nesting these calls reaches dialogs opened from
 * dialogs, such as warning boxes, whose titles are captured.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace RejestrRachunków.Tests
{
    public class Tests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own directory and
        /// database.
        /// </summary>
        private string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private MainForm mf;

        public Tests()
        {
            Directory.CreateDirectory(dir);
            mf = new MainForm(Path.Combine(dir, "rachunki.db"));
            mf.Show();
        }

        public void Dispose()
        {
            mf.Dispose();
            // The recursive delete also removes the attachment files and any copies a test wrote
            // there.
            Directory.Delete(dir, true);
        }

        // acts on the next form that opens, from inside its modal loop
        private static Timer OnNextForm(Action<Form> act)
        {
            // The count is taken before the opening click, so only a form that opens afterwards
            // triggers the action.
            int n = Application.OpenForms.Count;
            Timer t = new Timer();
            t.Interval = 50;
            t.Tick += (s, e) =>
            {
                if (Application.OpenForms.Count > n)
                {
                    // The timer stops before act runs, because act may open its own modal form,
                    // and further ticks would otherwise fire the action again.
                    t.Stop();
                    act(Application.OpenForms[Application.OpenForms.Count - 1]);
                }
            };
            t.Start();
            // Returned so a caller can stop it when the expected form may never open.
            return t;
        }

        private static void Menu(Form f, string text)
        {
            // Only top-level items are searched, and every item with matching text is clicked.
            foreach (MenuItem mi in f.Menu.MenuItems)
                if (mi.Text == text) mi.PerformClick();
        }

        private static void Press(Form f, string button)
        {
            ((Button)f.Controls[button]).PerformClick();
        }

        // types keys into a control as the keyboard does (WM_CHAR)
        private static void Type(Control c, string keys)
        {
            // WndProc is protected, so reflection reaches it; feeding characters through it runs
            // the control's own key handling, unlike setting Text.
            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (char ch in keys)
                wndProc.Invoke(c, new object[] { Message.Create(c.Handle, 0x0102, (IntPtr)ch, IntPtr.Zero) });
        }

        private object Query(string sql)
        {
            // The shared command gives queries the same connection and data as the form.
            mf.sqlite_cmd.CommandText = sql;
            // ExecuteScalar returns the first column of the first row, for example a long for
            // count(*) or a byte array for a BLOB.
            return mf.sqlite_cmd.ExecuteScalar();
        }

        private string Attach(Form bill, string name, byte[] data)
        {
            string path = Path.Combine(dir, name);
            // The file is written first, because AddFile's OK rejects paths that do not exist.
            File.WriteAllBytes(path, data);
            OnNextForm(f => { f.Controls["t_file"].Text = path; Menu(f, "OK"); });
            // On the bill form this button opens AddFile, which the queued action fills in and
            // confirms.
            Press(bill, "b_add");
            return path;
        }

        private void AddBill(string amount, string invoiceNo)
        {
            OnNextForm(f =>
            {
                f.Controls["t_amount"].Text = amount;
                f.Controls["t_invoiceno"].Text = invoiceNo;
                Menu(f, "OK");
            });
            Menu(mf, "Dodaj");
        }

        private void EditBill(int row, Action<Form> act)
        {
            // Edit reads the current selection, so the row must be selected before the menu click.
            mf.invoiceslist.Items[row].Selected = true;
            OnNextForm(act);
            Menu(mf, "Edytuj");
        }

        [Fact]
        public void AddsBillsAndSelectsTheNewOne()
        {
            Assert.Empty(mf.invoiceslist.Items);
            AddBill("12,50", "FV/1");
            AddBill("7", "FV/2");

            Assert.Equal(2, mf.invoiceslist.Items.Count);
            Assert.Equal(12.5f, Query("SELECT amount FROM invoices WHERE invoiceNo = 'FV/1'"));
            // The hidden id column of the selected row equals FV/2's id, so the bill saved last is
            // the one selected.
            Assert.Equal(Query("SELECT id FROM invoices WHERE invoiceNo = 'FV/2'").ToString(), mf.invoiceslist.SelectedItems[0].SubItems[3].Text);
        }

        [Fact]
        public void EditsTheSelectedBill()
        {
            AddBill("12,50", "FV/1");
            AddBill("7", "FV/2");
            EditBill(0, f =>
            {
                Assert.Equal("FV/1", f.Controls["t_invoiceno"].Text);
                f.Controls["t_amount"].Text = "15.75";
                f.Controls["t_desc"].Text = "opis";
                // the group is picked from the list, typing can't empty it
                Type(f.Controls["c_group"], "20");
                Menu(f, "OK");
            });

            Assert.Equal(15.75f, Query("SELECT amount FROM invoices WHERE invoiceNo = 'FV/1'"));
            Assert.Equal("opis", Query("SELECT desc FROM invoices WHERE invoiceNo = 'FV/1'"));
            // Only the selected bill changed; the second bill keeps its amount.
            Assert.Equal(7f, Query("SELECT amount FROM invoices WHERE invoiceNo = 'FV/2'"));
        }

        [Fact]
        public void BadAmountAndCancelSaveNothing()
        {
            string title = null;
            OnNextForm(f =>
            {
                f.Controls["t_amount"].Text = "abc";
                // This box is queued before OK opens it, so it is caught and closed; Cancel then
                // ends the dialog without saving.
                OnNextForm(box => { title = box.Text; box.Close(); });
                Menu(f, "OK");
                Menu(f, "Anuluj");
            });
            Menu(mf, "Dodaj");

            Assert.Equal("Uwaga", title);
            // count(*) comes back as a long, hence 0L.
            Assert.Equal(0L, Query("SELECT count(*) FROM invoices"));
        }

        [Fact]
        public void AttachesAndRemovesFiles()
        {
            // The zero byte in the middle checks that the BLOB is stored whole.
            byte[] data = { 1, 2, 0, 3 };
            OnNextForm(f =>
            {
                f.Controls["t_amount"].Text = "1";
                Attach(f, "a.pdf", data);
                Attach(f, "b.txt", new byte[] { 4 });
                Menu(f, "OK");
            });
            Menu(mf, "Dodaj");
            // AddFile's columns split the name: fname holds the name without its extension, and
            // ftype holds the extension with its dot.
            Assert.Equal(data, Query("SELECT file FROM files WHERE fname = 'a' AND ftype = '.pdf'"));

            EditBill(0, f =>
            {
                ListView files = (ListView)f.Controls["lv_files"];
                Assert.Equal(2, files.Items.Count);
                // The first listed file, a, is marked for removal.
                files.Items[0].Selected = true;
                Press(f, "b_del");
                Attach(f, "c.txt", new byte[] { 5 });
                // the new file listed before the saved one is stored once
                ListViewItem c = files.Items[1];
                files.Items.Remove(c);
                files.Items.Insert(0, c);
                Menu(f, "OK");
            });
            // a was removed, b kept, and c stored once, so the sorted names are b,c.
            Assert.Equal("b,c", Query("SELECT group_concat(fname) FROM (SELECT fname FROM files ORDER BY fname)"));
        }

        [Fact]
        public void AddFileRejectsAMissingFile()
        {
            string title = null;
            OnNextForm(bill =>
            {
                OnNextForm(f =>
                {
                    f.Controls["t_file"].Text = Path.Combine(dir, "brak.txt");
                    OnNextForm(box => { title = box.Text; box.Close(); });
                    Menu(f, "OK");
                    Menu(f, "Anuluj");
                });
                Press(bill, "b_add");
                // The rejected path leaves the bill's file list empty.
                Assert.Empty(((ListView)bill.Controls["lv_files"]).Items);
                Menu(bill, "Anuluj");
            });
            Menu(mf, "Dodaj");

            Assert.Equal("Uwaga", title);
        }

        [Fact]
        public void OpensAStoredFileFromTmpDir()
        {
            byte[] data = { 9, 8, 7 };
            string path = null;
            OnNextForm(f =>
            {
                f.Controls["t_amount"].Text = "1";
                path = Attach(f, "skan.pdf", data);
                Menu(f, "OK");
            });
            Menu(mf, "Dodaj");

            // With the source deleted, the file that gets opened can only come from the database.
            File.Delete(path);
            // The file written for viewing then lands in the test directory, where it can be read
            // back.
            mf.tmpDir = dir;
            EditBill(0, f =>
            {
                ((ListView)f.Controls["lv_files"]).Items[0].Selected = true;
                // the system's opener may be missing: close its message
                Timer box = OnNextForm(b => b.Close());
                Press(f, "b_show");
                // The timer stops whether or not a box appeared, so it cannot act on a later form.
                box.Stop();
                Menu(f, "Anuluj");
            });
            // The stored bytes are written out under the file's name plus its extension.
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "skan.pdf")));
        }
    }
}
