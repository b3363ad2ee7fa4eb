/*
 * Runs a MainForm as the application's window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace LP_MineSweeper
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
