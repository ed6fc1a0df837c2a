using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace CXCapture.Tests
{
    /// <summary>
    /// Runs the built program as a user does, on device files that a test writes.
    /// </summary>
    internal static class Cli
    {
        private const string Marker = "CXCAPTURE-ENDED";

        private static string Program = Path.Combine(AppContext.BaseDirectory, "cxcapture.dll");

        /// <summary>
        /// The info sections that Device writes, in the order Info prints them.
        /// </summary>
        public static readonly string[] Sections = { "DeviceInfo", "ManufactureInfo", "SensorInformation", "DeviceStatus", "DeviceConfiguration", "Calibration" };

        /// <summary>
        /// A device file with every section, less the one named by without.
        /// </summary>
        public static string Device(string serial, string iface = "usb", string password = "user",
                                    string samples = "0.25,-0.5,1,2,-3,21.5", string without = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("[Device]\nInterface={0}\nModel=CX1\nSerialNumber={1}\nName=Unit {1}\nPassword={2}\n",
                            iface, serial, password);
            foreach (string section in Sections)
            {
                if (section != without)
                    sb.AppendFormat("[{0}]\n{0} of {1}=1\n", section, serial);
            }
            sb.AppendFormat("[Samples]\n{0}\n", samples);
            return sb.ToString();
        }

        /// <summary>
        /// A new folder whose devices/ holds the devices in this order; output files go beside it.
        /// </summary>
        public static string Folder(params string[] devices)
        {
            string dir = Directory.CreateTempSubdirectory("cxcapture").FullName;
            Directory.CreateDirectory(Path.Combine(dir, "devices"));
            for (int i = 0; i < devices.Length; i++)
                File.WriteAllText(Path.Combine(dir, "devices", "dev" + i + ".txt"), devices[i]);
            return dir;
        }

        public static string Run(string dir, params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            psi.ArgumentList.Add(Program);
            foreach (string arg in args)
                psi.ArgumentList.Add(arg);
            return Output(psi, dir, null);
        }

        /// <summary>
        /// Stream reads the keyboard, so it runs in the terminal that script gives it. Standard input
        /// is a pipe held open until the program has ended: its end would reach it as a key press.
        /// </summary>
        public static string Stream(string dir, string options)
        {
            ProcessStartInfo psi = new ProcessStartInfo("script") { RedirectStandardOutput = true, RedirectStandardInput = true };
            psi.ArgumentList.Add("-qec");
            psi.ArgumentList.Add(string.Format("dotnet '{0}' Stream {1}; echo {2}", Program, options, Marker));
            psi.ArgumentList.Add("/dev/null");
            return Output(psi, dir, Marker);
        }

        private static string Output(ProcessStartInfo psi, string dir, string marker)
        {
            psi.Environment["CX_DEVICES"] = Path.Combine(dir, "devices");
            using (Process p = Process.Start(psi))
            {
                StringBuilder output = new StringBuilder();
                string line;
                while ((line = p.StandardOutput.ReadLine()) != null)
                {
                    output.AppendLine(line);
                    if (marker != null && line.Contains(marker))
                        p.StandardInput.Close();
                }
                p.WaitForExit();
                return output.ToString();
            }
        }
    }
}
