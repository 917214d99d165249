using System;
using System.Windows.Forms;

namespace BriroZa
{
    static class Program
    {
        /// <summary>
        /// The main entry point: runs the launcher's window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new MainWindow());
        }
    }
}
