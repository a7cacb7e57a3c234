namespace BeaconConfig
{
    /// <summary>
    /// The program's shared state: the port to use and the loaded upgrade image. UpgradeForm reads
    /// and writes it, and it outlives each UpgradeForm.
    /// </summary>
    public static class DataForm
    {
        public static string ActivePort;

        public static bool UpgradeLoaded = false;
        public static string UploadFilename;
        public static string UploadVersion;

        /// <summary>
        /// The beacon's version as read by the last &amp;00 reply, e.g. "01.05".
        /// </summary>
        public static string Firmware;
        public static bool AllowDowngrade = false;

        public static byte[] DataBuffer;

        public static void CreateDataBuffer(int size)
        {
            DataBuffer = new byte[size];
        }
    }
}
