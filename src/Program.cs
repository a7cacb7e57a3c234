using System;
using System.Windows.Forms;

namespace BeaconConfig
{
    static class Program
    {
        /// <summary>
        /// The first argument names the beacon's serial port, e.g. COM3.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            DataForm.ActivePort = args[0];

            Application.EnableVisualStyles();
            Application.Run(new UpgradeForm());
        }
    }
}
