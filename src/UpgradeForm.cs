using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO.Ports;
using System.Timers;
using System.IO;

namespace BeaconConfig
{
    public partial class UpgradeForm : Form
    {
        /********************* Upgrade Process *********************

        Start up Process
        1) The upgrade file (extension .osu) is loaded by the click of the [Open File] button
           NOTE:
           This program uses a subset of the formats, so not all hex files
           are possible,

        2) buttonOpenUpgradeFile_Click interprets the hex file and loads the program image
           into DataBuffer.
        
           The version in the first line is extracted as the File Version
        
        3) The EPIRB version is requested with &00. The version is parsed and extracted.
           If the file version is LESS than the EPIRB current version, then a message is 
           presented to the user, with an option to continue or abort.
        
        UPDATE Process
        4) Only if the program image is loaded.
           The program is downloaded in chunks of 32 bytes.

           &03 - Erase the fLASH
           &04 - Send 32 bytes of the program image. This is repeated for the rest of the image.
           &00 - Read the version again when the upgrade is complete.

        5) If any of the above fail then an error is displayed, and the user may try again.
        */


        private const byte UPIDLE = 0;
        private const byte UPERASE = 1;
        private const byte UPPROG = 2;

        /// <summary>
        /// 16896 is 0x4200: 16K flash from 0x0000, NVM from 0x4000 and config from 0x4100, at the
        /// buffer offsets chosen by the type 04 record.
        /// </summary>
        private const int DATASIZE = 16896;
        /// <summary>
        /// Programming sends 32-byte blocks STARTBLOCK to ENDBLOCK-1. That is buffer bytes 64*32 =
        /// 0x0800 up to 520*32 = 0x4100, exclusive: 456 blocks, which is also the progress bar
        /// maximum. Flash below 0x0800 and the config area are never sent.
        /// </summary>
        private const int STARTBLOCK = 64;
        private const int ENDBLOCK = 520;

        /// <summary>
        /// NotFile: the first line is not this product's header. DudFile: a record fails a check.
        /// AbortFile: the user declined the downgrade, and no message is shown.
        /// </summary>
        private class NotFile : ApplicationException
        {
            public NotFile(string Message) : base(Message)  {  }
        }
        private class DudFile : ApplicationException
        {
            public DudFile(string Message) : base(Message) {  }
        }
        private class AbortFile : ApplicationException
        {
            public AbortFile(string Message) : base(Message) {  }
        }

        private delegate void SetTextDeleg(string text);
        private delegate void SetTimerDeleg();

        private static string RXBuffer;
        private static string RXMessage;
        private static System.IO.Ports.SerialPort Port;

        private System.Timers.Timer UploadTimer;
        private System.Timers.Timer SendTimer;
        /// <summary>
        /// False while erasing or programming. FormClosing then cancels every close, the window's
        /// close box included.
        /// </summary>
        private static bool AllowClose = true;

        /// <summary>
        /// Static fields are shared by every UpgradeForm and outlive it. The upload state is reset
        /// only on completion or failure.
        /// </summary>
        private static byte UploadMode = UPIDLE;
        private static uint UploadBlock = STARTBLOCK;

        private static Queue<string> TXQueue;

        public UpgradeForm()
        {
            InitializeComponent();
        }

        private void UpgradeForm_Shown(object sender, EventArgs e)
        {
            SendTimer = new System.Timers.Timer();
            SendTimer.Elapsed += new ElapsedEventHandler(SendTimerElapsed);
            SendTimer.AutoReset = true;
            SendTimer.Interval = 1;

            UploadTimer = new System.Timers.Timer();
            UploadTimer.Elapsed += new ElapsedEventHandler(UploadTimerElapsed);
            UploadTimer.AutoReset = false;
            UploadTimer.Interval = 2000;

 
            Port = new SerialPort();
            Port.BaudRate = 38400;
            Port.Parity = Parity.None;
            Port.DataBits = 8;
            Port.StopBits = StopBits.One;
            Port.Handshake = Handshake.None;
            Port.ReadTimeout = 1000;
            Port.WriteTimeout = 1000;
            // Replies are split on CRLF in ProcessReceivedData, and WriteLine ends each command
            // with the same pair.
            Port.NewLine = "\r\n";


            Port.PortName = DataForm.ActivePort;
            Port.DataReceived += new SerialDataReceivedEventHandler(Port_DataReceived);
            Port.Open();

            // The queue, the timers and the port must all exist before the first SendCommand
            // below, which starts both timers.
            TXQueue = new Queue<string>();

            // Request the Current Version
            SendCommand("&00:");

            if (DataForm.UpgradeLoaded == false)
            {
                // Automaticaly open the file process
                buttonOpenUpgradeFile.PerformClick();
                return;
            }

              // Display the loaded File
            labelUpgradeFile.Text = DataForm.UploadFilename;
            labelUpgradeVersion.Text = DataForm.UploadVersion;
            progressBarUpload.Maximum = ENDBLOCK - STARTBLOCK;

            panelUploadInfo.Visible = true;
            labelNotLoaded.Visible = false;
            progressBarUpload.Visible = true;
            buttonUpload.Visible = true;
            labelUploadStatus.Visible = true;
        }

        /*************************************************************

            Open and process the HEX file
            
            DataBuffer contains all possible program memories, starting at 
            zero.

            The hex file format is :

            ByteCount(2)Address(4)Type(2)Data(ByteCount)Checksum(2)
            :10440000FE70ED0D81CA02F09080F000FE70FE7030

            For this task we only need to interpret our own file format
            Our hex file is 16 bit addressing only...

            ss: 8 bit checksum of all bytes within the record

        RECORD 00 : DATA

            :xx | yyyy 00 <Data for xx bytes> zz 

        RECORD 01 : END OF FILE

        RECORD 04 : EXTENDED ADDRESS
            0000 : 16K Flash
            00F0 : 256 byte NVM
            0030 : 13 byte Config
        */



        private void buttonOpenUpgradeFile_Click(object sender, EventArgs e)
        {
            bool Error = false;
            bool EOF = false;

            UInt16 ByteCount;

            byte Checksum = 0;
            byte[] Buffer = new byte[256];

            int Count, ItemCount, RecType;

            UInt16 Address;
            UInt32 Offset = 0;

            string Record;

            FileStream stream = null;
            StreamReader reader = null;

            ASCIIEncoding Encoder = new ASCIIEncoding();
            
            // Open the existing file 

            OpenFileDialog UploadFile = new OpenFileDialog();

            UploadFile.InitialDirectory = Application.StartupPath;
            UploadFile.Filter = "WelraZo Update files (*.osu)|*.osu";
            UploadFile.FilterIndex = 1;
            UploadFile.Title = "Select Upgrade File";
            UploadFile.RestoreDirectory = true;

            // Cancelling the dialog leaves an earlier loaded image in place.
            if (UploadFile.ShowDialog() != DialogResult.OK)
            {
                // If we have not got a valid file result, but there is 
                // no old file to use then say so.
                if (DataForm.UpgradeLoaded == false) labelNotLoaded.Visible = true;
                return;
            }

            progressBarUpload.Value = 0;

            try
            {
                stream = new FileStream(UploadFile.FileName, FileMode.Open, FileAccess.Read);
                reader = new StreamReader(stream);

                // All Files will start with WelraZo E100 Software Upgrade - V?.??

                Record = reader.ReadLine();

                if(!Record.Contains("WelraZo E100 Software Upgrade - "))
                {
                    throw new NotFile("Incorrect file for this product.");
                }
                else
                {
                    // The five characters at index 36 are taken as the version, e.g. "01.00". A
                    // shorter first line, or an empty file, throws and is reported as a file
                    // access error.
                    DataForm.UploadVersion = Record.Substring(36, 5);
                }

                // If no version reply has been parsed yet, or either version is empty or not
                // numeric, Downgrade returns false and no warning is shown.
                if (Downgrade(DataForm.Firmware, DataForm.UploadVersion))
                {
                    DialogResult Result = 
                    MessageBox.Show("The file that you have selected is an older version\r\n" +
                                    "than the program currently in the EPIRB\r\n\n" +
                                    "Do you want to continue?", "DOWNGRADE ALERT",
                                     MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                    if (Result == System.Windows.Forms.DialogResult.No)
                    {
                        DataForm.AllowDowngrade = false;
                        throw new AbortFile("");
                    }
                    DataForm.AllowDowngrade = true;
                }


                // Open the Record File for processing

                // Display Filename without directory

                // With no backslash the index is 0, so the whole name is kept.
                DataForm.UploadFilename = UploadFile.FileName.Substring(UploadFile.FileName.LastIndexOf('\\') + 1);

                // Initialise the Image.

                DataForm.CreateDataBuffer(DATASIZE);

                Record = reader.ReadLine();
                while (Record != null)
                {
                    if (!Record.StartsWith(":"))
                        throw new DudFile("Record header missing.");

                    ByteCount = Convert.ToUInt16(Record.Substring(1, 2), 16);

                    Address = Convert.ToUInt16(Record.Substring(3, 4),16);
                    RecType = Convert.ToUInt16(Record.Substring(7, 2), 16);

                    // Each record has five bytes besides its data (count, two address bytes, type,
                    // checksum), each as two hex characters, plus the colon. 16 data bytes give
                    // (16+5)*2+1 = 43 characters.
                    if (Encoder.GetByteCount(Record) != (ByteCount + 5) * 2 + 1)
                        throw new DudFile("Record length error.");

                    switch (RecType)
                    {
                        case 0x00: // DATA
                            if( Offset == 0x00000 )
                                if (Address > 0x3fff) // 16K Flash Address Range
                                    throw new DudFile("Flash Data address out of range");

                            if( Offset == 0x4000 )
                                if (Address > 0xff) // 256 Byte NVM Address Range
                                    throw new DudFile("NVM Data address out of range");

                            if( Offset == 0x4100 )
                                if (Address > 0xd) // 13 Byte Config EEPROM Address Range
                                    throw new DudFile("Config Data address out of range");

                            Checksum = 0;
                            ItemCount = 0;
                            for (Count = 1; Count < (ByteCount + 5) * 2 + 1; Count += 2)
                            {
                                byte newbyte = Convert.ToByte(Record.Substring(Count, 2), 16);
                                Checksum += newbyte;
                                Buffer[ItemCount] = newbyte;

                                ItemCount++;
                            }
                            // All record bytes, the checksum included, must add to zero modulo
                            // 256.
                            if (Checksum != 0x00)
                                throw new DudFile("Record checksum error");
                            else
                            {
                                ItemCount = Address + (int)Offset;
                                for (Count = 0; Count < ByteCount; Count++)
                                {
                                    // Decoded bytes 0..3 are count, address and type, so data
                                    // starts at index 4. It lands at Address+Offset, e.g. NVM
                                    // address 0x10 goes to 0x4010.
                                    DataForm.DataBuffer[ItemCount++] = Buffer[Count + 4];
                                }
                            }
                            break;
                        case 0x01: // END OF FILE
                            EOF = true;  // Normal exit point.
                            break;
                        case 0x04: // EXTENDED ADDRESS DATA
                            // The data field holds the upper address word. Only the three values
                            // below are accepted, each mapped to its buffer offset.
                            Offset = Convert.ToUInt16(Record.Substring(9, 4), 16);
                            switch (Offset)
                            {
                                case 0x0000:
                                    Offset = 0x0000; // This is the 16K start address
                                    break;

                                case 0x00F0:
                                    Offset = 0x4000; // This is the 256 NVM start address
                                    break;

                                case 0x0030:
                                    Offset = 0x4100;  // This is the 13 Config start address
                                    break;

                                default:
                                    throw new DudFile("Extended Address out of range");
                            }
                            break;
                        default:
                            throw new DudFile("Record Type error.");
                    }
                    
                    if (EOF) break;
                    
                    Record = reader.ReadLine();
                }

                if(EOF==false) throw new DudFile("End Of File Record missing");
            }
            catch (NotFile nf)
            {
                MessageBox.Show(nf.Message + "\r\n\nCheck filename and try again.", "Incorrect File",
                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                Error = true;
            }
            catch (DudFile df)
            {
                MessageBox.Show(df.Message + "\r\n\nTry again or obtain another copy of the file.", "Corrupt File",
                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                Error = true;
            }
            catch (AbortFile)
            {
                Error = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "File Access Error",
                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                Error = true;
            }

            finally
            {
                // Closing the reader also closes the file stream.
                if (reader != null) reader.Close();

                if (!Error)
                {
                    // Display the loaded File
                    labelUpgradeFile.Text = DataForm.UploadFilename;
                    labelUpgradeVersion.Text = DataForm.UploadVersion; 

                    progressBarUpload.Maximum = ENDBLOCK - STARTBLOCK;

                    DataForm.UpgradeLoaded = true;

                    panelUploadInfo.Visible = true;
                    labelNotLoaded.Visible = false;
                    progressBarUpload.Visible = true;
                    buttonUpload.Visible = true;
                    labelUploadStatus.Visible = true;
                }
                else
                {
                    // Any failure, declining the downgrade included, marks no image as loaded even
                    // if an earlier file was loaded, so a file must be opened again.
                    DataForm.UpgradeLoaded = false;

                    progressBarUpload.Visible = false;
                    buttonUpload.Visible = false;
                    labelUploadStatus.Visible = false;
                    panelUploadInfo.Visible = false;

                    labelNotLoaded.Visible = true;
                }
            }
        }

        /********************
         *  Upgrade Process  *
         ********************/

        private bool Downgrade(string current, string upgrade)
        {
            // compare the current version in the EPIRB to the upgrade version
            // if the upgrade version is LOWER that the current version,
            // a Downgrade is takeing place. 
            // We cannot just compare the strings so we strip the '.' and compare values.

            if (string.IsNullOrEmpty(current)) return false;

            current = current.Replace(".", "");
            int currval;

            if (!int.TryParse(current, out currval)) return false;

            if (string.IsNullOrEmpty(upgrade)) return false;

            upgrade = upgrade.Replace(".", "");
            int upval;

            if (!int.TryParse(upgrade, out upval)) return false;


            // With the dots removed, "01.10" gives 110 and "01.02" gives 102, so current 01.10
            // against file 01.02 counts as a downgrade. Both strings need the same digit layout
            // for the numbers to order like versions.
            return (currval > upval);
        }

        private void buttonUpload_Click(object sender, EventArgs e)
        {
            progressBarUpload.Value = 0;
            UploadMode = UPERASE;

            labelUploadStatus.Text = "Erasing ...";

            buttonOpenUpgradeFile.Enabled = false;
            buttonUpload.Enabled = false;
            buttonClose.Enabled = false;
            AllowClose = false;

            SendCommand("&03:Erase");
        }

        /*****************  Received Message Functions  *****************/

        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            string newdata = Port.ReadExisting();

            SetTextDeleg d = new SetTextDeleg(ProcessReceivedData);
            // DataReceived runs on a serial port worker thread. BeginInvoke moves parsing onto the
            // UI thread, so RXBuffer, the upload state and the controls are only touched there.
            this.BeginInvoke(d, new object[] { newdata });
        }

        private void ProcessReceivedData(string data)
        {
            int index;
            int endindex;
            int length;

            UInt16 type;

            RXBuffer += data;

            while (RXBuffer.Contains("\r\n"))
            {
                // Text before '#' is discarded with the message. With no '#' at all the whole
                // buffer is cleared.
                index = RXBuffer.IndexOf("#");

                if (index < 0)
                {
                    RXBuffer = "";
                    return;
                }

                endindex = RXBuffer.IndexOf("\r\n", index);

                if (endindex < 0)  // no string terminator
                    return;

                // The length counts from '#' through the CRLF; each ReceiveMessage handler checks
                // this figure.
                length = endindex - index + 2;

                RXMessage = RXBuffer.Substring(index, length);

                RXBuffer = RXBuffer.Substring(endindex + 2);

                try
                {
                    // The type is parsed as decimal, so "04" gives 4 and matches case 0x04. A hex
                    // digit such as "0A" throws and the message is dropped.
                    type = Convert.ToUInt16(RXMessage.Substring(1, 2));
                }
                catch (Exception)
                { return; }

                // Separator character
                if (RXMessage.Substring(3, 1) != ":")
                    return;

                // Known types return after one message, so further complete lines wait in RXBuffer
                // until more data arrives. Unknown types go on to the next line.
                switch (type)
                {
                    case 0x00: // Version De-stuff
                        ReceiveMessage00(length);
                        return;

                    case 0x03: // Erase Confirm
                        ReceiveMessage03(length);
                        return;

                    case 0x04: // Block Upgrade Confirm
                        ReceiveMessage04(length);
                        return;
                    default:
                        break;
                }
            }
        }

        /*********************** &00 Received *********************
         *
         * The message is 32 characters including the terminator.
         * 
         *  4..11 : Unit name, padded with spaces (E100)
         * 22..25 : Version, displayed as "22-23.24-25"
         * 
        */

        private int ReceiveMessage00(int length)
        {
            UploadTimer.Stop();
            // 32 includes the leading "#00:" and the trailing CRLF. The reply timer is stopped
            // even when the message is rejected.
            if (length != 32) return -1;

            string unit = RXMessage.Substring(4, 8);
            unit = unit.TrimEnd(' ');
            if (unit != "E100") return -1;


            string version = RXMessage.Substring(22, 2);
            version += ".";
            // Characters 22..25 "0110" become "01.10".
            version += RXMessage.Substring(24, 2);

            labelCurrentVersion.Text = version;

            // Compared to the upgrade file version to detect a downgrade.
            DataForm.Firmware = version;

            return 0;
        }

        private void ReceiveMessage03(int length)
        {
            UploadTimer.Stop();


            // Erase replies are ignored unless an erase is pending, so a stray reply cannot start
            // programming.
            if (UploadMode != UPERASE) return;

            uint response;

            // "#03:", two status hex digits and CRLF make 8 characters. Any other length is
            // reported as status 4, communication error.
            if (length != 8)
                response = 4;
            else
            {
                string status = RXMessage.Substring(4, 2);
                response = Convert.ToUInt16(status, 16);
            }

            if (response == 0)
            {
                labelUploadStatus.Text = "Programming...";
                UploadMode = UPPROG;
                UploadBlock = STARTBLOCK;
                SendUploadBlock(UploadBlock);
            }
            else
            {
                UploadStatus(response);
            }
        }

        private void ReceiveMessage04(int length)
        {
            UploadTimer.Stop();

            if (UploadMode != UPPROG) return;

            string status = RXMessage.Substring(4, 2);
            uint response = Convert.ToUInt16(status, 16);

            if (response == 0)
            {
                UploadBlock++;
                // The last acknowledged block is not stepped on the bar; the bar is reset to zero
                // instead.
                if (UploadBlock < ENDBLOCK)
                {
                    progressBarUpload.PerformStep();
                    SendUploadBlock(UploadBlock);
                }
                else
                {
                    progressBarUpload.Value = 0;
                    labelUploadStatus.Text = "Upgrade Complete";
                    buttonUpload.Enabled = true;
                    buttonOpenUpgradeFile.Enabled = true;
                    UploadMode = UPIDLE;
                    // The version is read again so the label and DataForm.Firmware show the new
                    // firmware.
                    SendCommand("&00:");
                    buttonClose.Enabled = true;
                    AllowClose = true;
                }
            }
            else
            {
                UploadStatus(response);
            }
        }


        // &04:AAAAAADDDDDDCC

        private void SendUploadBlock(uint block)
        {
            byte Data;

            // First 6 characters are the address offset
            string command = "&04:";

            // Block 64 gives "000800".
            uint scount = block * 32;

            command += string.Format("{0:X6}", scount);

            // add up the address bytes to the command checksum
            byte[] Snum = System.BitConverter.GetBytes(scount);
            // These are the four bytes of the uint; with addresses below 0x4100 the top two are
            // zero.
            byte ChkSum = Snum[0];
            ChkSum += Snum[1];
            ChkSum += Snum[2];
            ChkSum += Snum[3];

            // Next 32 are data. 
            for (int i = 0; i < 32; i++)
            {
                Data = DataForm.DataBuffer[scount++];
                command += string.Format("{0:X2}", Data);

                // add all the data bytes to checksum
                ChkSum += Data;
            }

            // Checksum at the end
            ChkSum = (byte)-ChkSum;
            // The checksum is the two's complement of the sum, so address bytes, data bytes and
            // checksum total zero modulo 256. A sum of 0x3A gives 0xC6.
            command += string.Format("{0:X2}", ChkSum);

            UploadMode = UPPROG;
            // The command is 4+6+64+2 = 76 characters; WriteLine adds the CRLF NewLine.
            SendCommand(command);
        }

/*******  Task Specific Communications functions **********/

        private void SendCommand(string message)
        {
            try
            {
                TXQueue.Enqueue(message);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            // Each command restarts the 2 s one-shot reply timer, and each reply handler stops it.
            // On expiry UploadStatus(0) reports the beacon as not responding. The start-up &00
            // request arms it too.
            UploadTimer.Start();
            if (SendTimer.Enabled == false)
                SendTimer.Start();
        }


        /********* MESSAGE SEND and TIMEOUT Monitors *******/

        private void SendTimerElapsed(Object source, ElapsedEventArgs e)
        {
            SetTimerDeleg d = new SetTimerDeleg(SendMonitor);
            // Elapsed fires on a thread-pool thread; the queue and the port are only used from the
            // UI thread.
            this.BeginInvoke(d);
        }

        private void SendMonitor()
        {
            // The next queued line is written only once the previous one has left the output
            // buffer, so commands go out one whole line at a time.
            if (Port.BytesToWrite == 0)
            {
                if (TXQueue.Count > 0)
                {
                    Port.WriteLine(TXQueue.Dequeue());
                }
                else
                {
                    // The timer stops when the queue is empty; SendCommand starts it again.
                    SendTimer.Stop();
                }
            }
        }

        private void UploadTimerElapsed(Object source, ElapsedEventArgs e)
        {
            SetTimerDeleg d = new SetTimerDeleg(ProgramTimer);
            this.BeginInvoke(d);
        }

        private void ProgramTimer()
        {
            UploadTimer.Stop();
            UploadStatus(0x00);
        }

        private void UploadStatus(uint status)
        {
            string message;

            switch (status)
            {
                // Status 0 here means a reply timeout. Device replies with status 0 are successes
                // and never reach this method.
                case 0x00:
                    message = "Beacon not responding";
                    break;

                case 0x01:
                    message = "01: Flash Erase Failure";
                    break;

                case 0x02:
                    message = "02: Flash Verify Failure";
                    break;

                case 0x03:
                    message = "03: Upload not enabled";
                    break;

                case 0x04:
                    message = "04: Communication Error";
                    break;

                case 0x05:
                    message = "05: Address Error";
                    break;

                case 0x07:
                    message = "07: Checksum Error";
                    break;

                case 0x08:
                    message = "08: Qualifier Error";
                    break;

                case 10:
                    message = "10: NVM Verify Failure";
                    break;

                // Statuses 6, 9 and anything above 10 end up here.
                default:
                    message = "Unknown Failure";
                    break;
            }
            message += ".\r\n\nYou may try again...";

            MessageBox.Show(message, "Software Upgrade Failed",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);

            labelUploadStatus.Text = "UPGRADE FAILED";
            buttonUpload.Enabled = true;
            buttonOpenUpgradeFile.Enabled = true;
            UploadTimer.Enabled = false;
            UploadMode = UPIDLE;
            buttonClose.Enabled = true;
            AllowClose = true;
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void UpgradeForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (AllowClose == false) 
            {
                e.Cancel = true;
                return;
            }

            SendTimer.Stop();

            if (Port.IsOpen)
            {
                Port.Close();
            }
        }
    }
}
