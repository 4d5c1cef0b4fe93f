/*
 * Runs the Login window as the main form, with visual styles on.
 */
using System;
using System.Windows.Forms;
namespace tbkey
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new Login());
        }
    }
}
