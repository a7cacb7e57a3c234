// Stand-in start for Mono: starts SerialEvents, which raises DataReceived as .NET Framework does,
// then runs BeaconConfig's own entry point with the same arguments.
using System;

namespace BeaconConfig
{
    static class Launcher
    {
        [STAThread]
        static void Main(string[] args)
        {
            SerialEvents.Start();
            typeof(UpgradeForm).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }
    }
}
