using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BeaconConfig.Tests
{
    public class UpgradeFormTests
    {
        /// <summary>
        /// Version 01.06: DEADBEEF at flash 0x0800, 1234 at NVM 0x10, 5A at config 0x02.
        /// </summary>
        private static readonly string[] Valid =
        {
            Bench.Header + "01.06",
            ":020000040000FA",
            ":04080000DEADBEEFBC",
            ":0200000400F00A",
            ":020010001234A8",
            ":020000040030CA",
            ":010002005AA3",
            ":00000001FF"
        };

        /// <summary>
        /// Suffix the form adds to each upgrade failure message.
        /// </summary>
        private const string TryAgain = ".\r\n\nYou may try again...";

        /// <summary>
        /// The test plays a beacon at 01.05, and the chooser that opens by itself loads Valid.
        /// </summary>
        private static UpgradeForm OpenLoaded(Bench bench)
        {
            // The chooser answer is queued before Open because the chooser appears by itself, with
            // no click.
            bench.PlayBeacon();
            bench.Choose(bench.WriteFile("new.osu", Valid));
            UpgradeForm form = bench.Open();
            bench.Expect("&00:");
            bench.Reply(Bench.VersionReply("E100", "0105"));
            // Returns only once the file is loaded and the version reply parsed, so callers start
            // from a known state.
            Bench.WaitFor(() => DataForm.UpgradeLoaded && DataForm.Firmware == "01.05");
            return form;
        }

        [Fact]
        public void StartReadsVersionAndOpensChooser()
        {
            using (Bench bench = new Bench())
            {
                bench.PlayBeacon();
                UpgradeForm form = bench.Open();

                bench.Expect("&00:");
                bench.Reply(Bench.VersionReply("E100", "0105"));
                Bench.WaitFor(() => Bench.Find(form, "labelCurrentVersion").Text == "01.05");
                Assert.Equal("01.05", DataForm.Firmware);

                // The chooser opened by itself and was cancelled.
                Bench.WaitFor(() => Bench.Find(form, "labelNotLoaded").Visible);
                Assert.Equal("File not loaded - Please use [Open File]", Bench.Find(form, "labelNotLoaded").Text);
                // Only the chooser appeared, and with no answer queued it was closed.
                Assert.Equal(new[] { "Select Upgrade File" }, bench.Seen);

                // A second, different reply must change neither the label nor Firmware; the
                // one-second wait keeps pumping the UI, so the form has time to react.
                bench.Reply(Bench.VersionReply("E200", "0109"));
                Stopwatch watch = Stopwatch.StartNew();
                Bench.WaitFor(() => watch.ElapsedMilliseconds > 1000);
                Assert.Equal("01.05", Bench.Find(form, "labelCurrentVersion").Text);
                Assert.Equal("01.05", DataForm.Firmware);
            }
        }

        [Fact]
        public void OpenFileLoadsImageAndNextFormShowsIt()
        {
            using (Bench bench = new Bench())
            {
                bench.StartBeacon("01.05");
                string path = bench.WriteFile("new.osu", Valid);
                bench.Choose(path);
                UpgradeForm form = bench.Open();

                Bench.WaitFor(() => DataForm.UpgradeLoaded);
                // Flash data sits at its own address, while the asserts expect NVM 0x10 at buffer
                // offset 0x4010 and config 0x02 at 0x4102.
                Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }, DataForm.DataBuffer.Skip(0x0800).Take(4));
                Assert.Equal(new byte[] { 0x12, 0x34 }, DataForm.DataBuffer.Skip(0x4010).Take(2));
                Assert.Equal(0x5A, DataForm.DataBuffer[0x4102]);
                Assert.Equal(path, Bench.Find(form, "labelUpgradeFile").Text);
                Assert.Equal("01.06", Bench.Find(form, "labelUpgradeVersion").Text);

                // Waits for the version read to finish before this form is closed.
                Bench.WaitFor(() => DataForm.Firmware == "01.05");
                form.Close();

                // A fresh form shows the file still loaded without opening the chooser again, so
                // Seen keeps only the first chooser.
                UpgradeForm next = bench.Open();
                Bench.WaitFor(() => Bench.Find(next, "labelUpgradeFile").Text == path);
                Assert.Equal("01.06", Bench.Find(next, "labelUpgradeVersion").Text);
                Assert.Single(bench.Seen);
            }
        }

        [Fact]
        public void OpenFileRejectsCorruptAndForeignFiles()
        {
            using (Bench bench = new Bench())
            {
                bench.StartBeacon("01.05");
                string valid = bench.WriteFile("valid.osu", Valid);
                // Checksum worked out: 02+00+10+00+12+34 = 0x58, and 0x100 - 0x58 = 0xA8, so A9 is
                // wrong while the data is unchanged.
                string corrupt = bench.WriteFile("corrupt.osu", Valid.Select(line => line == ":020010001234A8" ? ":020010001234A9" : line).ToArray());
                // Same records under a first line that lacks the expected header.
                string foreign = bench.WriteFile("foreign.osu", new[] { "Another Upgrade - Ver 01.06" }.Concat(Valid.Skip(1)).ToArray());
                bench.Choose(valid);
                UpgradeForm form = bench.Open();
                Bench.WaitFor(() => DataForm.UpgradeLoaded);
                Button open = (Button)Bench.Find(form, "buttonOpenUpgradeFile");

                bench.Choose(corrupt);
                // PerformClick returns only after the timer has answered the modal chooser and
                // closed any error box, so the asserts can follow at once.
                open.PerformClick();
                Assert.False(DataForm.UpgradeLoaded);
                Assert.True(Bench.Find(form, "labelNotLoaded").Visible);
                Assert.Contains(bench.Seen, seen => seen.StartsWith("Corrupt File|Record checksum error"));

                bench.Choose(valid);
                open.PerformClick();
                // A valid file still loads after a rejected one, so rejection leaves no lasting
                // state.
                Assert.True(DataForm.UpgradeLoaded);

                bench.Choose(foreign);
                open.PerformClick();
                Assert.False(DataForm.UpgradeLoaded);
                Assert.Contains(bench.Seen, seen => seen.StartsWith("Incorrect File|Incorrect file for this product."));
            }
        }

        [Fact]
        public void OpenOlderFileAsksBeforeDowngrade()
        {
            using (Bench bench = new Bench())
            {
                bench.StartBeacon("01.05");
                // Older than the beacon's 01.05, so loading it raises an alert first.
                string older = bench.WriteFile("older.osu", new[] { Bench.Header + "01.02" }.Concat(Valid.Skip(1)).ToArray());
                UpgradeForm form = bench.Open();
                Bench.WaitFor(() => DataForm.Firmware == "01.05");
                Button open = (Button)Bench.Find(form, "buttonOpenUpgradeFile");

                bench.Choose(older);
                // Answers are queued in the order their dialogs appear: the chooser, then the
                // alert.
                bench.Press("DOWNGRADE ALERT", "No");
                open.PerformClick();
                Assert.False(DataForm.UpgradeLoaded);

                bench.Choose(older);
                bench.Press("DOWNGRADE ALERT", "Yes");
                open.PerformClick();
                Assert.True(DataForm.UpgradeLoaded);
                Assert.Equal("01.02", Bench.Find(form, "labelUpgradeVersion").Text);
                // Both attempts raised the alert, one declined and one accepted.
                Assert.Equal(2, bench.Seen.Count(seen => seen.StartsWith("DOWNGRADE ALERT|")));
            }
        }

        [Fact]
        public void UpgradeSendsImageToBeacon()
        {
            using (Bench bench = new Bench())
            {
                bench.StartBeacon("01.05");
                bench.Choose(bench.WriteFile("new.osu", Valid));
                UpgradeForm form = bench.Open();
                Bench.WaitFor(() => DataForm.UpgradeLoaded && DataForm.Firmware == "01.05");
                ProgressBar bar = (ProgressBar)Bench.Find(form, "progressBarUpload");
                // Highest progress value seen; the bar is sampled only between pumps.
                int most = 0;

                ((Button)Bench.Find(form, "buttonUpload")).PerformClick();
                Bench.WaitFor(() =>
                {
                    most = Math.Max(most, bar.Value);
                    return Bench.Find(form, "labelUploadStatus").Text == "Upgrade Complete";
                }, 60);

                // From 0x0800 to 0x4100 there are 0x3900 bytes, 456 blocks of 32; the peak seen
                // must be above zero and at most 455.
                Assert.InRange(most, 1, 455);
                byte[] image = File.ReadAllBytes(Path.Combine(bench.Folder, "image.bin"));
                // Only the flash range written by the upgrade is compared.
                Assert.Equal(DataForm.DataBuffer.Skip(0x0800).Take(0x3900), image.Skip(0x0800).Take(0x3900));
            }
        }

        [Fact]
        public void UpgradeFailsOnStatusOrSilence()
        {
            using (Bench bench = new Bench())
            {
                UpgradeForm form = OpenLoaded(bench);
                Button upload = (Button)Bench.Find(form, "buttonUpload");
                Control status = Bench.Find(form, "labelUploadStatus");

                upload.PerformClick();
                bench.Expect("&03:Erase");
                // Status 01 after the erase must appear as "01: Flash Erase Failure".
                bench.Reply("#03:01");
                Bench.WaitFor(() => status.Text == "UPGRADE FAILED");
                Assert.Contains("Software Upgrade Failed|01: Flash Erase Failure" + TryAgain, bench.Seen);
                // After a failure all three buttons are enabled again, so the user may retry.
                Assert.True(upload.Enabled);
                Assert.True(Bench.Find(form, "buttonOpenUpgradeFile").Enabled);
                Assert.True(Bench.Find(form, "buttonClose").Enabled);

                upload.PerformClick();
                // No reply this time; the form must give up by itself within WaitFor's ten
                // seconds.
                bench.Expect("&03:Erase");
                Bench.WaitFor(() => status.Text == "UPGRADE FAILED");
                Assert.Contains("Software Upgrade Failed|Beacon not responding" + TryAgain, bench.Seen);
            }
        }

        [Fact]
        public void ExitIsRefusedWhileUpgradingThenClosesPort()
        {
            using (Bench bench = new Bench())
            {
                UpgradeForm form = OpenLoaded(bench);

                ((Button)Bench.Find(form, "buttonUpload")).PerformClick();
                bench.Expect("&03:Erase");
                // Closing mid-upgrade is refused, so the form is still not disposed.
                form.Close();
                Assert.False(form.IsDisposed);
                bench.Reply("#03:00");

                // One write per 32-byte block; for example the first command is "&04:000800",
                // since X6 pads the address to six hex digits.
                for (int address = 0x0800; address < 0x4100; address += 32)
                {
                    bench.Expect("&04:" + address.ToString("X6"));
                    form.Close();
                    Assert.False(form.IsDisposed);
                    bench.Reply("#04:00");
                }
                Bench.WaitFor(() => Bench.Find(form, "labelUploadStatus").Text == "Upgrade Complete");
                // After completing, the form asks for the version again; the reply 0106 becomes
                // Firmware 01.06.
                bench.Expect("&00:");
                bench.Reply(Bench.VersionReply("E100", "0106"));
                Bench.WaitFor(() => DataForm.Firmware == "01.06");

                ((Button)Bench.Find(form, "buttonClose")).PerformClick();
                Assert.True(form.IsDisposed);
                // Closing through buttonClose disposes the form and leaves the serial port closed.
                Assert.False(Bench.PortOpen());
            }
        }
    }
}
