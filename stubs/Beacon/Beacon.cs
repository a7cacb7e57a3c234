// Stand-in for the beacon, a device: answers the serial commands of UpgradeForm on the device
// end of a pseudo-terminal pair, keeping a 0x4200-byte image as the beacon's memory.
// Usage: mono Beacon.exe DEVICE VERSION IMAGEFILE, e.g. Beacon.exe beacon 01.05 image.bin
// IMAGEFILE is written with the whole image each time the last block (0x40E0) is stored.
using System;
using System.IO;
using System.Text;

namespace BeaconConfig
{
    public class Beacon
    {
        private const int IMAGESIZE = 0x4200;
        private const int FIRSTADDRESS = 0x0800;
        private const int LASTADDRESS = 0x40FF;
        private const int LASTBLOCK = 0x40E0;

        private string Version;
        private string ImageFile;
        private byte[] Image = new byte[IMAGESIZE];
        private bool Erased = false;

        public Beacon(string version, string imageFile)
        {
            Version = version;
            ImageFile = imageFile;
        }

        static void Main(string[] args)
        {
            new Beacon(args[1], args[2]).Run(args[0]);
        }

        /// <summary>
        /// Answers each CRLF-ended command until the other end of the pair goes away.
        /// </summary>
        public void Run(string device)
        {
            using (FileStream input = new FileStream(device, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (FileStream output = new FileStream(device, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                StringBuilder line = new StringBuilder();
                byte[] buffer = new byte[256];
                int count;
                while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (buffer[i] != '\n')
                        {
                            line.Append((char)buffer[i]);
                            continue;
                        }
                        string command = line.ToString().TrimEnd('\r');
                        line.Clear();

                        string reply = Answer(command);
                        Console.WriteLine("{0} -> {1}", command.Length > 10 ? command.Substring(0, 10) : command, reply);
                        if (reply == null) continue;

                        byte[] bytes = Encoding.ASCII.GetBytes(reply + "\r\n");
                        output.Write(bytes, 0, bytes.Length);
                        output.Flush();
                    }
                }
            }
        }

        private string Answer(string command)
        {
            if (command.StartsWith("&00:"))
            {
                // Unit name padded to 8, 10 characters, version digits at 22..25, 4 characters.
                return "#00:E100    " + new string(' ', 10) + Version.Replace(".", "") + "    ";
            }
            if (command.StartsWith("&03:"))
            {
                for (int i = 0; i < IMAGESIZE; i++) Image[i] = 0xFF;
                Erased = true;
                return "#03:00";
            }
            if (command.StartsWith("&04:"))
            {
                return "#04:" + Store(command.Substring(4)).ToString("X2");
            }
            return null;
        }

        /// <summary>
        /// AAAAAA address, 32 data bytes and a checksum, as hex. Returns the status to send.
        /// </summary>
        private int Store(string block)
        {
            byte[] bytes = new byte[36];
            byte sum = 0;
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(block.Substring(i * 2, 2), 16);
                sum += bytes[i];
            }
            int address = (bytes[0] << 16) | (bytes[1] << 8) | bytes[2];

            if (sum != 0) return 0x07;
            if (address < FIRSTADDRESS || address > LASTADDRESS) return 0x05;
            if (!Erased) return 0x03;

            Array.Copy(bytes, 3, Image, address, 32);
            if (address == LASTBLOCK) File.WriteAllBytes(ImageFile, Image);
            return 0x00;
        }
    }
}
