using System;
using System.Windows.Forms;

namespace HwTest
{
    public static class Program
    {
        /// <summary>--selftest walks every page, saves screenshots and closes by itself.</summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm(Array.IndexOf(args, "--selftest") >= 0));
        }
    }
}
