/*
 * Starts the Windows Forms message loop with the main window.
 */
using System;
using System.Windows.Forms;

namespace NetSpeedMonitor
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Mainfrm());
        }
    }
}
