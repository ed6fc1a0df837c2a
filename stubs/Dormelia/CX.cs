// Stand-in for the device maker's Dormelia.CX SDK and for the CX Compact device behind it.
// A device is a text file: each file in the folder that the environment variable CX_DEVICES
// names is one device, with the sections [Device], [DeviceInfo], [ManufactureInfo],
// [SensorInformation], [DeviceStatus], [DeviceConfiguration], [Calibration] and [Samples].
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Dormelia.CX
{
    /// <summary>
    /// One device, as read from its file.
    /// </summary>
    public class CXDevice
    {
        public string Model { get; private set; }
        public string SerialNumber { get; private set; }
        public string Name { get; private set; }
        public string DeviceInterface { get; private set; }

        internal string Password;
        internal string FilePath;
        internal Dictionary<string, List<string>> Sections = new Dictionary<string, List<string>>();

        /// <summary>
        /// A "[Name]" line starts a section; the other non-blank lines belong to the section above.
        /// </summary>
        internal static CXDevice Read(string path)
        {
            CXDevice dev = new CXDevice();
            List<string> lines = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    dev.Sections[line.Substring(1, line.Length - 2)] = lines = new List<string>();
                else if (line != "" && lines != null)
                    lines.Add(line);
            }
            dev.FilePath        = path;
            dev.DeviceInterface = dev.Value("Interface");
            dev.Model           = dev.Value("Model");
            dev.SerialNumber    = dev.Value("SerialNumber");
            dev.Name            = dev.Value("Name");
            dev.Password        = dev.Value("Password");
            return dev;
        }

        /// <summary>
        /// The value of a "key=value" line of the [Device] section, "" when there is none.
        /// </summary>
        private string Value(string key)
        {
            List<string> lines;
            if (Sections.TryGetValue("Device", out lines))
            {
                foreach (string line in lines)
                    if (line.StartsWith(key + "="))
                        return line.Substring(key.Length + 1);
            }
            return "";
        }

        /// <summary>
        /// True when every "key=value" term of the search, terms joined by ':', equals its field.
        /// </summary>
        internal bool Matches(string search)
        {
            foreach (string term in search.Split(':', StringSplitOptions.RemoveEmptyEntries))
            {
                int pos = term.IndexOf('=');
                if (pos < 0)
                    return false;
                string field;
                switch (term.Substring(0, pos))
                {
                    case "interface": field = DeviceInterface; break;
                    case "serial":    field = SerialNumber;    break;
                    case "model":     field = Model;           break;
                    case "name":      field = Name;            break;
                    default:          return false;
                }
                if (field != term.Substring(pos + 1))
                    return false;
            }
            return true;
        }

        public override string ToString()
        {
            return string.Format("Model         = {0}\nSerial Number = {1}\nInterface     = {2}\nName          = {3}",
                                 Model, SerialNumber, DeviceInterface, Name);
        }
    }

    /// <summary>
    /// The connection to one device.
    /// </summary>
    public class CXBaseCom
    {
        /// <summary>
        /// The lines of one section of the connected device's file.
        /// </summary>
        public class SectionText
        {
            internal List<string> Lines;

            public override string ToString()
            {
                return string.Join("\n", Lines);
            }
        }

        public class DeviceIdentify : SectionText
        {
        }

        /// <summary>
        /// The connected device, null when not connected.
        /// </summary>
        protected CXDevice device = null;

        /// <summary>
        /// The connected device's [Device] fields, password left out.
        /// </summary>
        public DeviceIdentify Identify()
        {
            DeviceIdentify id = GetSection<DeviceIdentify>("Device");
            id.Lines.RemoveAll(line => line.StartsWith("Password="));
            return id;
        }

        /// <summary>
        /// The named section of the connected device's file, or null when it has none.
        /// </summary>
        protected T GetSection<T>(string name) where T : SectionText, new()
        {
            List<string> lines;
            if (device == null || !device.Sections.TryGetValue(name, out lines))
                return null;
            return new T { Lines = new List<string>(lines) };
        }
    }

    public class CXCom : CXBaseCom
    {
        public enum LoginStatus { OK, InvalidPassword }

        public enum LoginUserID { User }

        public class ManufactureInfo : SectionText
        {
        }

        public class SensorInformation : SectionText
        {
        }

        public class DeviceStatus : SectionText
        {
        }

        public class DeviceConfiguration : SectionText
        {
        }

        public class Sample
        {
            public UInt64   SampleNumber;
            public DateTime TimeStamp;
            public bool     Reconstructed;
            public bool     AccelerationValid;
            public double   Acceleration_X, Acceleration_Y, Acceleration_Z;
            public bool     TiltValid;
            public double   Tilt_X, Tilt_Y;
            public bool     TemperatureValid;
            public double   Temperature;
        }

        private const int SamplesPerSecond = 2000;

        private bool logged_in = false;
        private bool streaming = false;
        // The [Samples] rows: Acceleration_X,Acceleration_Y,Acceleration_Z,Tilt_X,Tilt_Y,Temperature,
        // null where a field is empty.
        private List<double?[]> rows;
        private DateTime  stream_start;
        private Stopwatch stream_clock = new Stopwatch();
        private UInt64    next_sample  = 0;

        /// <summary>
        /// The devices in CX_DEVICES, in file-name order, that the search matches.
        /// </summary>
        public List<CXDevice> ListDevices(string search)
        {
            List<CXDevice> devs = new List<CXDevice>();
            string folder = Environment.GetEnvironmentVariable("CX_DEVICES");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return devs;

            string[] files = Directory.GetFiles(folder);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                CXDevice dev = CXDevice.Read(file);
                if (dev.Matches(search))
                    devs.Add(dev);
            }
            return devs;
        }

        public void Connect(CXDevice dev)
        {
            Disconnect();
            device = CXDevice.Read(dev.FilePath);
        }

        public LoginStatus Login(LoginUserID user, string password)
        {
            logged_in = device != null && password == device.Password;
            return logged_in ? LoginStatus.OK : LoginStatus.InvalidPassword;
        }

        /// <summary>
        /// Starts the stream; false unless connected, logged in and the device has sample rows.
        /// </summary>
        public bool StreamEnable()
        {
            List<string> lines;
            if (!logged_in || !device.Sections.TryGetValue("Samples", out lines) || lines.Count == 0)
                return false;

            rows = lines.Select(line => line.Split(',')
                                            .Select(f => f.Trim() == "" ? (double?)null : double.Parse(f, CultureInfo.InvariantCulture))
                                            .ToArray())
                        .ToList();
            stream_start = DateTime.UtcNow;
            stream_clock.Restart();
            next_sample = 0;
            streaming   = true;
            return true;
        }

        /// <summary>
        /// The samples due at 2000 a second since StreamEnable and not yet returned; the rows repeat.
        /// </summary>
        public List<Sample> GetSamples()
        {
            List<Sample> samples = new List<Sample>();
            if (!streaming)
                return samples;

            UInt64 due = (UInt64)(stream_clock.Elapsed.TotalSeconds * SamplesPerSecond);
            for (; next_sample < due; next_sample++)
            {
                double?[] row = rows[(int)(next_sample % (UInt64)rows.Count)];
                Sample s = new Sample();
                s.SampleNumber = next_sample;
                s.TimeStamp    = stream_start.AddTicks((long)next_sample * (TimeSpan.TicksPerSecond / SamplesPerSecond));

                s.AccelerationValid = row[0].HasValue && row[1].HasValue && row[2].HasValue;
                if (s.AccelerationValid)
                {
                    s.Acceleration_X = row[0].Value;
                    s.Acceleration_Y = row[1].Value;
                    s.Acceleration_Z = row[2].Value;
                }
                s.TiltValid = row[3].HasValue && row[4].HasValue;
                if (s.TiltValid)
                {
                    s.Tilt_X = row[3].Value;
                    s.Tilt_Y = row[4].Value;
                }
                s.TemperatureValid = row[5].HasValue;
                if (s.TemperatureValid)
                    s.Temperature = row[5].Value;

                samples.Add(s);
            }
            return samples;
        }

        /// <summary>
        /// Ends streaming and the login; does nothing when not connected.
        /// </summary>
        public void Disconnect()
        {
            streaming = false;
            logged_in = false;
            device    = null;
        }

        public ManufactureInfo GetManufactureInfo()
        {
            return GetSection<ManufactureInfo>("ManufactureInfo");
        }

        public SensorInformation GetSensorInformation()
        {
            return GetSection<SensorInformation>("SensorInformation");
        }

        public DeviceStatus GetDeviceStatus()
        {
            return GetSection<DeviceStatus>("DeviceStatus");
        }

        public DeviceConfiguration GetDeviceConfiguration()
        {
            return GetSection<DeviceConfiguration>("DeviceConfiguration");
        }

        /// <summary>
        /// The [Calibration] lines, null when the device has none.
        /// </summary>
        public string GetCalibration()
        {
            SectionText cal = GetSection<SectionText>("Calibration");
            return cal == null ? null : cal.ToString();
        }
    }

    public class CXFactory : CXCom
    {
        public class DeviceInfo : SectionText
        {
        }

        public DeviceInfo GetDeviceInfo()
        {
            return GetSection<DeviceInfo>("DeviceInfo");
        }

        /// <summary>
        /// The connected device as CXDevice.ToString gives it.
        /// </summary>
        public override string ToString()
        {
            return device == null ? base.ToString() : device.ToString();
        }
    }
}
