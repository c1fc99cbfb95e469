/*
 * Creates a commands folder beside the executable if it is missing, then runs the main window with
 * visual styles.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace VelviNix
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Directory.CreateDirectory(Path.Combine(Application.StartupPath, "commands"));
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
