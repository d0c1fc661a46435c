using System;
using System.Windows.Forms;
using Rodent.Classes;

namespace Rodent
{
    static class Program
    {
        /// <summary>
        /// Windows Forms and its COM-based parts expect a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new RodentTray());
        }
    }
}
