using System;
using System.Windows.Forms;

namespace SyviBex
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // Runs the process DPI-unaware and lets the system scale its GDI output instead of the
            // forms scaling themselves.
            Application.SetHighDpiMode(HighDpiMode.DpiUnawareGdiScaled);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
