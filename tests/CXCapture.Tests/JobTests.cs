/*
 * Runs the built program end to end through Cli, with one test for the bare call and one for each
 * of ListDevices, Info and Stream. Each test writes its own device files into a fresh folder, runs
 * the program there and checks only what it prints or the CSV file it writes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace CXCapture.Tests
{
    /// <summary>
    /// One test for each job, through the built program.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void NoCommandPrintsUsage()
        {
            // This is an empty folder and no command at all, so the usage text must come first.
            string output = Cli.Run(Cli.Folder());

            Assert.StartsWith("Usage: cxcapture command {command options}", output);
            Assert.Contains("cxcapture Stream search=serial=1003 file=name.csv duration=3.5", output);
        }

        [Fact]
        public void ListDevicesListsTheDeviceThatTheSearchPicks()
        {
            string dir = Cli.Folder(Cli.Device("1004", iface: "usb"), Cli.Device("1004", iface: "ethernet"));

            // Folder writes the usb device as dev0 and the ethernet one as dev1. Both have serial
            // 1004, so only the interface term tells them apart, and both terms must hold.
            string output = Cli.Run(dir, "ListDevices", "search=interface=ethernet:serial=1004");

            Assert.Contains("# Device #1", output);
            Assert.DoesNotContain("# Device #2", output);
            Assert.Contains("ethernet", output);
            // There is no "usb" anywhere in the output, which shows the first device was not
            // printed at all.
            Assert.DoesNotContain("usb", output);
        }

        [Fact]
        public void InfoPrintsEverySection()
        {
            string dir = Cli.Folder(Cli.Device("1003"));

            string output = Cli.Run(dir, "Info", "search=serial=1003");

            Assert.Contains("Login OK", output);
            Assert.Contains("SerialNumber=1003", output);
            // Identify drops the Password= line, so the password never reaches the output.
            Assert.DoesNotContain("Password", output);
            Assert.DoesNotContain("FAIL", output);
            int[] at = Cli.Sections.Select(s => output.IndexOf(s + " of 1003=1")).ToArray();
            Assert.DoesNotContain(-1, at);
            // All six sections must be found, and they must appear in the order of Cli.Sections.
            Assert.Equal(at.OrderBy(i => i), at);
        }

        [Fact]
        public void StreamSavesTheDeviceRows()
        {
            string dir = Cli.Folder(Cli.Device("1003", samples: "0.25,-0.5,1,2,-3,21.5\n0.5,-0.25,1.25,,,"));

            Cli.Stream(dir, string.Format("duration=1 nomonitor file={0}/all.csv", dir));

            string[] lines = File.ReadAllLines(Path.Combine(dir, "all.csv"));
            Assert.Equal(new[] { "Model,CX1", "Serial Number,1003", "Interface,usb", "Name,Unit 1003",
                                 "SampleNumber,Date,Time,Acceleration_X,Acceleration_Y,Acceleration_Z,Tilt_X,Tilt_Y,Temperature" },
                         lines.Take(5));
            // At least one data row must follow the four info lines and the header.
            Assert.True(lines.Length > 5);
            foreach (string line in lines.Skip(5))
            {
                string[] f = line.Split(',');
                // Samples cycle through the two rows by sample number, so even numbers come from
                // the first row and odd ones from the second. For example, sample 7 comes from the
                // second row.
                bool first_row = long.Parse(f[0]) % 2 == 0;
                Assert.Equal(first_row ? "0.25,-0.5,1" : "0.5,-0.25,1.25", string.Join(",", f[3..6]));
                Assert.Equal(first_row ? "21.5" : "", f[8]);
                if (first_row)
                {
                    // Tilt is compared as a number to 9 decimal places, not as text.
                    Assert.Equal(2, double.Parse(f[6], CultureInfo.InvariantCulture), 9);
                    Assert.Equal(-3, double.Parse(f[7], CultureInfo.InvariantCulture), 9);
                }
                else
                    Assert.Equal(",", f[6] + "," + f[7]);
            }
        }
    }
}
