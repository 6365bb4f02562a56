/*
 * Enables visual styles and runs MainForm on a single-threaded apartment thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace Wechoid2020
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
