using System;
using System.Windows.Forms;

namespace RejestrRachunków
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The database lives next to the executable, so every run uses the same file whatever
            // the working directory.
            string dbFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.ExecutablePath), "rachunki.db");
            Application.Run(new MainForm(dbFile));
        }
    }
}
