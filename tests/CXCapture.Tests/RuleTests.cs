/*
 * Tests cmdparse directly and tests the commands through Cli. They cover option parsing, error
 * messages, how Info handles a missing section or a wrong password, and Stream's channel choice,
 * key column, smoothing, filtering and decimation. The device rows repeat with the sample number,
 * so sample n comes from row n % rows, and a test can tell from the number which fields a row
 * should carry.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace CXCapture.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the commands rest on.
    /// </summary>
    public class RuleTests
    {
        // Acceleration, tilt and temperature; tilt only; acceleration and temperature.
        private const string ThreeRows = "0.25,-0.5,1,2,-3,21.5\n,,,2,-3,\n0.5,-0.25,1.25,,,21.75";

        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator whatever the machine's locale is.
        /// </summary>
        private static double Number(string field)
        {
            return double.Parse(field, CultureInfo.InvariantCulture);
        }

        // The data rows of a CSV file that starts with skip lines of info and header.
        private static string[][] Rows(string file, int skip)
        {
            // Split keeps empty fields, so a missing value still counts toward a row's field
            // count.
            return File.ReadAllLines(file).Skip(skip).Select(line => line.Split(',')).ToArray();
        }

        [Fact]
        public void ParseOptsRejectsBadEntriesAndSplitsAtTheFirstEquals()
        {
            cmdparse cmds = new cmdparse();

            // The entry is reported trimmed, as "=x", and its key is empty.
            Assert.False(cmds.ParseOpts(new List<string> { "search=a", " =x " }, "search"));
            Assert.Equal("=x", cmds.InvalidOp);
            // A key outside the allowed list is rejected as well.
            Assert.False(cmds.ParseOpts(new List<string> { "bogus=1" }, "search"));
            Assert.Equal("bogus=1", cmds.InvalidOp);

            // Splitting stops at the first '=', so "a=b=c" gives a the value "b=c". A bare key and
            // "file=" both give "".
            Assert.True(cmds.ParseOpts(new List<string> { "a=b=c", "key", "file=" }, "a", "key", "file"));
            Assert.Equal("b=c", cmds.GetOpt("a", null));
            Assert.Equal("", cmds.GetOpt("key", null));
            Assert.Equal("", cmds.GetOpt("file", null));
            // An option that was not given returns the caller's default.
            Assert.Equal("none", cmds.GetOpt("search", "none"));
        }

        [Fact]
        public void OptionValuesAreTrimmedOrFallBackToTheirDefault()
        {
            cmdparse cmds = new cmdparse();

            Assert.True(cmds.ParseOpts(new List<string> { "channel=accel, temp ,tilt", "duration=soon" }, "channel", "duration"));
            // List values are split on ',' and each one is trimmed.
            Assert.Equal(new[] { "accel", "temp", "tilt" }, cmds.GetOptArray("channel"));
            // A value that does not parse as a number falls back to the default.
            Assert.Equal(-1, cmds.GetOptDouble("duration", -1));
        }

        [Fact]
        public void UnknownOptionAndUnmatchedSearchAreReported()
        {
            string dir = Cli.Folder(Cli.Device("1003"));

            // "serial=1003" lacks the search= prefix, so it is an unknown option.
            string output = Cli.Run(dir, "ListDevices", "serial=1003");
            Assert.StartsWith("Invalid option: serial=1003\nUsage: cxcapture command", output);

            output = Cli.Run(dir, "ListDevices", "search=serial=1004");
            // A search that picks no device prints only this one line.
            Assert.Equal("No devices found\n", output);
        }

        [Fact]
        public void InfoPrintsFailForAMissingSectionAndStopsAtAFailedLogin()
        {
            string dir = Cli.Folder(Cli.Device("1001", without: "DeviceStatus"),
                                    Cli.Device("1002", password: "secret"),
                                    Cli.Device("1003"));

            // With no search, the devices are taken in file order: 1001, then 1002, whose password
            // is not the default "user" that the other two share.
            string output = Cli.Run(dir, "Info");

            Assert.Contains("*** Status ***", output);
            // FAIL must appear within 120 characters after the Status heading, that is, in that
            // section's own output.
            Assert.Contains("FAIL", output.Substring(output.IndexOf("*** Status ***"), 120));
            // A missing section does not stop the device, and the later sections still print.
            Assert.Contains("DeviceConfiguration of 1001=1", output);
            Assert.Contains("Could not log into device: ", output);
            Assert.DoesNotContain("DeviceInfo of 1002", output);
            // After the failed login, Info goes no further: neither 1002's sections nor the third
            // device appear.
            Assert.DoesNotContain("# Device #3", output);
        }

        [Fact]
        public void StreamWritesOnlyTheChosenChannels()
        {
            string dir = Cli.Folder(Cli.Device("1003", samples: ThreeRows));

            // tiltfile is given, but tilt is not among the chosen channels.
            Cli.Stream(dir, string.Format("duration=1 nomonitor channel=accel,temp file={0}/all.csv accelfile={0}/accel.csv tiltfile={0}/tilt.csv tempfile={0}/temp.csv", dir));

            Assert.Equal("SampleNumber,Date,Time,Acceleration_X,Acceleration_Y,Acceleration_Z,Temperature",
                         File.ReadAllLines(Path.Combine(dir, "all.csv"))[4]);
            Assert.False(File.Exists(Path.Combine(dir, "tilt.csv")));
            string[][] accel = Rows(Path.Combine(dir, "accel.csv"), 5);
            string[][] temp  = Rows(Path.Combine(dir, "temp.csv"), 5);
            Assert.NotEmpty(accel);
            Assert.NotEmpty(temp);
            // Row 1 has neither acceleration nor temperature, so its samples are left out of both
            // files. For example, sample 4 is 4 % 3 = 1, so it is absent.
            Assert.All(accel, f => Assert.NotEqual(1, long.Parse(f[0]) % 3));
            // The 6 fields are sample number, date, time and the three axes. temp.csv has 4.
            Assert.All(accel, f => Assert.Equal(6, f.Length));
            Assert.All(temp, f => Assert.NotEqual(1, long.Parse(f[0]) % 3));
            Assert.All(temp, f => Assert.Equal(4, f.Length));
        }

        [Fact]
        public void StreamKeyNoInfoAndNoHeader()
        {
            string dir = Cli.Folder(Cli.Device("1003", samples: ThreeRows));

            Cli.Stream(dir, string.Format("duration=1 nomonitor key noinfo noheader file={0}/all.csv tiltfile={0}/tilt.csv", dir));

            string[][] all = Rows(Path.Combine(dir, "all.csv"), 0);
            Assert.NotEmpty(all);
            string[] keys = { "ATM", " T ", "A M" };
            // The key in f[0] shows which of acceleration, tilt and temperature a sample has,
            // which pushes the sample number to f[1]. For example, sample 5 is row 2, which has
            // acceleration and temperature, so its key is "A M".
            Assert.All(all, f => Assert.Equal(keys[long.Parse(f[1]) % 3], f[0]));
            string[][] tilt = Rows(Path.Combine(dir, "tilt.csv"), 0);
            Assert.NotEmpty(tilt);
            // Row 2 has no tilt, so its samples are absent. tilt.csv rows carry no key column,
            // which leaves 5 fields.
            Assert.All(tilt, f => Assert.NotEqual(2, long.Parse(f[0]) % 3));
            Assert.All(tilt, f => Assert.Equal(5, f.Length));
        }

        [Fact]
        public void StreamSmoothsTiltAndCppFiltersAndDecimatesAcceleration()
        {
            // Tilt alternates between 1 and 3 from row to row, while acceleration stays at 5.
            string dir = Cli.Folder(Cli.Device("1003", samples: "5,5,5,1,1,20\n5,5,5,3,3,20"));

            Cli.Stream(dir, string.Format("duration=1 nomonitor noinfo process=cpp file={0}/all.csv accelfile={0}/accel.csv", dir));

            string[][] all = Rows(Path.Combine(dir, "all.csv"), 1);
            // With noinfo only the header precedes the data, and the rows must be exactly sample
            // numbers 2000 to 3999, in order.
            Assert.Equal(Enumerable.Range(2000, 2000).Select(n => n.ToString()), all.Select(f => f[0]));
            // Smoothing the alternating 1 and 3 must give 2 on every row, to 9 decimal places.
            Assert.All(all, f => Assert.Equal(2, Number(f[6]), 9));
            string[][] accel = Rows(Path.Combine(dir, "accel.csv"), 1);
            Assert.Equal(20, accel.Length);
            // Acceleration keeps one sample in 100, the ones numbered 99 mod 100 such as 2099,
            // which gives 20 rows.
            Assert.All(accel, f => Assert.Equal(99, long.Parse(f[0]) % 100));
            // The constant 5 comes out scaled by the factor in the test, checked to 5 decimal
            // places.
            Assert.All(accel, f => Assert.Equal(5 * 1.005598, Number(f[3]), 5));
        }

        [Fact]
        public void StreamRefusesNoChannelsAndAnUnknownProcess()
        {
            string dir = Cli.Folder(Cli.Device("1003"));

            // An empty channel list stops Stream with this single line.
            Assert.Equal("No channels enabled, nothing to record\n", Cli.Run(dir, "Stream", "channel="));
            string output = Cli.Run(dir, "Stream", "process=fast");
            // An unknown process value prints its message and then the usage, which ends with the
            // duration example.
            Assert.StartsWith("Unknown process option\nUsage: cxcapture command", output);
            Assert.EndsWith("\"duration = 3\"\n\n", output);
        }
    }
}
