using System;
using System.Windows.Forms;

namespace SyviBex
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // With no dpiAware manifest the process runs DPI-unaware, and the system scales its
            // output instead of the forms scaling themselves.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
