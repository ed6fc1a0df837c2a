/*
 * Command-line tool for CX Compact IMU devices. The first argument picks one of three routines:
 * list the matching devices, print each matching device's identity, info, status, configuration
 * and calibration, or stream samples. The streaming path parses its options, builds four CSVMaker
 * writers (one composite and one per channel), picks a ProcessorBase, then connects to and logs in
 * to the first device found. Each polled CXCom.Sample is copied into a LocalSample, its tilt
 * smoothed, passed through the processor and shown by Monitor; after an initial skip it is written
 * to whichever files are open. Finally blocks disconnect, close the files and restore the console
 * cursor, so early returns and exceptions inside the try blocks still clean up.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using Dormelia.CX;
using Dormelia.Utils;

namespace CXCapture
{
    /// <summary>
    /// Uses the <see cref="Dormelia.CX"/> library and the <see cref="Dormelia.Utils"/> library to manage
    /// CX Compact IMU comminication.
    /// </summary>
    public class CXCapture
    {
        /// <summary>
        /// Program entry point. The first argument selects the command, the rest are its options.
        /// </summary>
        /// <param name="args">Command line from the user.</param>
        private static void Main(string[] args)
        {
            // The arguments are copied into a list so the command word can be removed and the
            // remaining options handed to the chosen routine as one collection.
            List<string> opts = new List<string>();
            opts.AddRange(args);

            // With no arguments there is no command to dispatch, so only the help text is printed.
            if (opts.Count == 0)
            {
                ShowUsage();
                return;
            }

            // The command word is taken out before dispatch, so each routine sees only its own
            // option=value entries.
            string command = opts[0];
            opts.RemoveAt(0);

            // Registered before any routine runs because Stream hides the cursor; without it a
            // Ctrl+C during streaming would leave the console with no visible cursor.
            Console.CancelKeyPress += new ConsoleCancelEventHandler(Console_CancelKeyPress);

            try
            {
                // Matching is exact and case sensitive, so 'stream' or any unknown word falls to
                // the default branch and prints the help text.
                switch (command)
                {
                    default:
                        ShowUsage();
                        break;

                    case "ListDevices":
                        ListDevices(opts);
                        break;

                    case "Info":
                        Info(opts);
                        break;

                    case "Stream":
                        Streamer(opts);
                        break;
                }
            }
            catch (Exception e)
            {
                // Only the message reaches the user here, while the routines print full exceptions
                // from inside their own try blocks. This catches what escapes them, such as a file
                // that cannot be opened before Stream enters its try block.
                Console.WriteLine(e.Message);
            }
            finally
            {
                // Runs on every exit path, so the cursor is visible again even when a routine
                // returned early or threw.
                Console.CursorVisible = true;
            }
        }

        /// <summary>
        /// Restores the cursor when the user aborts with Ctrl+C.
        /// </summary>
        private static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            // The event's Cancel flag is left unset, so the process still terminates after this
            // handler; the handler only restores the cursor first.
            Console.CursorVisible = true;
        }

        /// <summary>
        /// Lists the CX devices that match the search option.
        /// </summary>
        /// <param name="args">Command options from the user.</param>
        private static void ListDevices(List<string> args)
        {
            CXCom    cx   = new CXCom();
            cmdparse cmds = new cmdparse();

            // Only the 'search' option is accepted. Any other name makes ParseOpts return false,
            // and cmds.InvalidOp holds the rejected text for the message.
            if (cmds.ParseOpts(args, "search") == false)
            {
                Console.WriteLine("Invalid option: {0}", cmds.InvalidOp);
                ShowUsage();
                return;
            }

            // An absent search option falls back to the empty string, which is passed to the
            // library unchanged.
            string search = cmds.GetOpt("search", "");

            try
            {
                // Exceptions from the device scan are caught below and printed in full, not passed
                // up to Main.
                List<CXDevice> devs = cx.ListDevices(search);
                if (devs.Count == 0)
                {
                    Console.WriteLine("No devices found");
                    return;
                }

                // Numbering is 1-based. dev_num is printed and then incremented, so the first
                // banner reads 'Device #1', the second 'Device #2'.
                int dev_num = 1;
                foreach (CXDevice dev in devs)
                {
                    Console.WriteLine("###############################################################################");
                    Console.WriteLine("# Device #{0}", dev_num++);
                    Console.WriteLine("###############################################################################");
                    Console.WriteLine("{0}", dev.ToString());
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("{0}", e);
            }
        }

        /// <summary>
        /// Captures content from a CX Compact and saves it based on the options from the command line.
        /// </summary>
        /// <param name="args">Command line options from the user.</param>
        private static void Streamer(List<string> args)
        {
            CXCom         cx         = new CXCom();
            // Both tilt filters live for the whole run, so their history carries across every
            // GetSamples batch. Each axis has its own instance, so X and Y values never mix.
            MovingAverageFilter tilt_x_filt = new MovingAverageFilter(10);
            MovingAverageFilter tilt_y_filt = new MovingAverageFilter(10);
            // ProcessDefault is the fallback that leaves samples untouched. It is replaced only
            // when the process option names a known processor.
            ProcessorBase processor  = new ProcessDefault();
            cmdparse      cmds       = new cmdparse();

            // Every option Stream understands must be listed here. An option read below but
            // missing from this list is rejected as invalid before it can be read.
            if (cmds.ParseOpts(args, "search", "file", "accelfile", "tiltfile", "tempfile", "duration", "nomonitor", "noinfo", "noheader", "key", "channel", "process") == false)
            {
                Console.WriteLine("Invalid option: {0}", cmds.InvalidOp);
                ShowUsage();
                return;
            }

            string search = cmds.GetOpt("search", "");

            int  sample_count   = 0;
            bool has_sample_max = false;

            // The -1 default, and any zero or negative value, leave has_sample_max false, so
            // streaming then runs until a key is pressed.
            double duration = cmds.GetOptDouble("duration", -1);
            if (duration > 0)
            {
                // Converts seconds to a sample count at 2000 samples per second: duration=3.5
                // gives 7000, and 23.123 gives 46246. Math.Round uses banker's rounding by
                // default, so a result of exactly half a sample rounds to the even neighbour.
                sample_count   = (int)(Math.Round(duration * 2000));
                has_sample_max = true;
            }

            // Set by the sample loop when the duration is used up. The outer while checks it, so
            // leaving the inner foreach also ends streaming.
            bool break_key    = false;

            // noheader and noinfo are flags: only their presence matters, not any value given with
            // them.
            bool noheader     = cmds.OptExists("noheader");
            bool noinfo       = cmds.OptExists("noinfo");
            bool save_accel   = true;
            bool save_tilt    = true;
            bool save_temp    = true;

            // Process the channel option, if present. If the accel, tilt or temp options are specified
            // then they will be the only channels saved. i.e. can't specify accel,temp and have only tilt get
            // saved.
            if (cmds.OptExists("channel"))
            {
                // Each recognised name switches its channel back on. Unknown names fall to the
                // default branch and are ignored, and a repeated name just sets the same flag
                // again. If the names are 'accel' and 'temp', tilt stays off.
                string[] chans = cmds.GetOptArray("channel");

                // All three flags are cleared first, so the option acts as a whitelist rather than
                // adding to the defaults.
                save_accel = false;
                save_tilt  = false;
                save_temp  = false;

                foreach (string chan in chans)
                {
                    switch(chan)
                    {
                        default:
                            break;

                        case "accel":
                            save_accel = true;
                            break;

                        case "tilt":
                            save_tilt = true;
                            break;

                        case "temp":
                            save_temp = true;
                            break;
                    }
                }
            }

            // Reached when the channel option lists only unknown names. This return comes before
            // any file is opened or device contacted, so nothing needs closing.
            if (save_accel == false && save_tilt == false && save_temp == false)
            {
                Console.WriteLine("No channels enabled, nothing to record");
                return;
            }

            // The composite writer takes the same channel flags, so its header and rows have
            // columns only for the enabled channels.
            CSVMaker csv       = new CSVMaker();
            csv.SaveAccel = save_accel;
            csv.SaveTilt  = save_tilt;
            csv.SaveTemp  = save_temp;

            if (save_accel || save_tilt || save_temp)
            {
                // Without the file option this writer never opens a file. Its Add methods then
                // return at once, so the loop can call it unconditionally.
                string filename = cmds.GetOpt("file", "");
                if (filename != "")
                    csv.OpenFile(filename);
            }

            // Per-channel writers are always created even when their file is not requested,
            // because an unopened CSVMaker writes nothing. This one has only the acceleration
            // columns enabled and the key column off.
            CSVMaker csv_accel = new CSVMaker();
            csv_accel.SaveTemp  = false;
            csv_accel.SaveTilt  = false;
            csv_accel.AddKey    = false;
            // accelfile is read only when acceleration is enabled, so accelfile combined with a
            // channel list that lacks accel produces no file at all.
            if (save_accel)
            {
                string filename = cmds.GetOpt("accelfile", "");
                if (filename != "")
                    csv_accel.OpenFile(filename);
            }

            // Same pattern as the acceleration writer, restricted to the two tilt columns.
            CSVMaker csv_tilt = new CSVMaker();
            csv_tilt.SaveAccel  = false;
            csv_tilt.SaveTemp   = false;
            csv_tilt.AddKey     = false;
            if (save_tilt)
            {
                string filename = cmds.GetOpt("tiltfile", "");
                if (filename != "")
                    csv_tilt.OpenFile(filename);
            }

            // Same pattern again, restricted to the single temperature column.
            CSVMaker csv_temp = new CSVMaker();
            csv_temp.SaveAccel  = false;
            csv_temp.SaveTilt   = false;
            csv_temp.AddKey     = false;
            if (save_temp)
            {
                string filename = cmds.GetOpt("tempfile", "");
                if (filename != "")
                    csv_temp.OpenFile(filename);
            }


            // The key column applies to the composite file only. AddKey must be set before
            // AddHeader runs below, because the header's first column depends on it.
            bool has_key = cmds.OptExists("key");
            csv.AddKey   = has_key;

            // Read here but used only after streaming starts, to decide whether the console is
            // cleared and the Monitor updated.
            bool nomonitor = cmds.OptExists("nomonitor");

            // The Monitor shows the same channels that are saved, so a disabled channel is neither
            // logged nor displayed.
            Monitor mon = new Monitor();
            mon.ShowAccel = save_accel;
            mon.ShowTilt  = save_tilt;
            mon.ShowTemp  = save_temp;

            // The switch is on the exact option value: 'none' keeps ProcessDefault and 'cpp'
            // selects the FIR-based processor.
            if(cmds.OptExists("process") == true)
            {
                switch(cmds.GetOpt("process",""))
                {
                    // An unknown value returns before the try block, so the finally below never
                    // runs. The writers are closed here instead, and any file already opened has
                    // been created on disk with no rows.
                    default:
                        Console.WriteLine("Unknown process option");
                        ShowUsage();
                        csv.CloseFile();
                        csv_accel.CloseFile();
                        csv_tilt.CloseFile();
                        csv_temp.CloseFile();
                        return;

                    case "cpp":
                        processor = new ProcessCPPFIR();
                        break;

                    case "none":
                        break;
                }
            }

            // Init is called once with the full option set before any sample is processed. Both
            // selectable processors leave it empty.
            processor.Init(cmds); 

            try
            {
                // From here on, every return runs the finally block, which disconnects and closes
                // all four writers.
                List<CXDevice> devs = cx.ListDevices(search);
                if (devs.Count == 0)
                {
                    Console.WriteLine("No devices found");
                    return;
                }
                // When several devices match, devs[0] is used without prompting. Which device
                // comes first depends on the order the library returns.
                if (devs.Count > 1)
                {
                    Console.WriteLine("Multiple devices found, using first one.\n");
                }               

                cx.Connect(devs[0]);
                // mon.id is built once from the chosen device and shown on every screen refresh.
                mon.id = string.Format("{0} - {1} - {2}", devs[0].Model, devs[0].SerialNumber, devs[0].DeviceInterface.ToString());

                // Login as a user
                CXCom.LoginStatus log_status = cx.Login(CXCom.LoginUserID.User, "user");
                // Any status other than OK stops before streaming is enabled. The status value is
                // printed so the reason is visible.
                if (log_status != CXCom.LoginStatus.OK)
                {
                    Console.WriteLine("Could not log into device: {0}", log_status);
                    return;
                }

                // Start streaming samples
                bool stream_status = cx.StreamEnable();
                // Samples are read only after StreamEnable succeeds. On failure the routine
                // returns and the finally disconnects.
                if( stream_status == false)
                {
                    Console.WriteLine("Could not enable streaming");
                    return;
                }

                // The console is cleared only when the monitor is on, because Monitor redraws from
                // row 0 over the existing screen. The hidden cursor is restored by the finally
                // below, by the cancel handler and by Main.
                if(nomonitor == false)
                {
                    Console.Clear();
                    Console.CursorVisible = false;
                }

                // Save device information into the file before the header if desired.
                if (noinfo == false)
                {
                    // Info rows go first and the header after them, so a file starts with the
                    // device description followed by its column names. Writers without an open
                    // file ignore both calls.
                    csv.AddInfo(devs[0]);
                    csv_accel.AddInfo(devs[0]);
                    csv_tilt.AddInfo(devs[0]);
                    csv_temp.AddInfo(devs[0]);
                }

                if (noheader == false)
                {
                    csv.AddHeader();
                    csv_accel.AddHeader();
                    csv_tilt.AddHeader();
                    csv_temp.AddHeader();
                }

                // The first 2000 samples are not logged and do not count toward the duration, but
                // they still pass through the tilt filters, the processor and the monitor, which
                // builds up filter history before anything is saved. At the 2000 samples per
                // second the duration conversion assumes, this is about one second.
                int  skip_count = 2000;
                // Each pass drains the samples returned by GetSamples, then pauses. A key press is
                // noticed only between batches, and break_key ends the loop once the duration is
                // used up.
                while(Console.KeyAvailable == false && break_key == false)
                {
                    // The batch may hold any number of samples, including none, in which case the
                    // pass just sleeps.
                    List<CXCom.Sample> samples = cx.GetSamples();
                    foreach(CXCom.Sample s in samples)
                    {
                        // Each library sample is copied into a LocalSample so the filters and the
                        // processor can overwrite its values and validity flags before display and
                        // logging.
                        LocalSample samp = new LocalSample(s);

                        // The tilt filters are fed only valid tilt readings, so samples without
                        // tilt add nothing to the filter history.
                        if(samp.TiltValid)
                        {
                            samp.Tilt_X = tilt_x_filt.Filter(samp.Tilt_X);
                            samp.Tilt_Y = tilt_y_filt.Filter(samp.Tilt_Y);
                        }

                        // The processor runs after tilt smoothing and may change acceleration
                        // values or clear AccelerationValid. The display and files that follow see
                        // the processed sample.
                        processor.Process(samp);

                        // The monitor is updated during the skip period too, so the screen shows
                        // data from the start.
                        if(nomonitor == false)
                        {
                            // Update the display
                            mon.Update(samp);
                        }

                        // Done with filter skip
                        if(skip_count > 0)
                        {
                            // Counts down to zero. Only once skip_count reaches 0 does the else
                            // branch start logging, so exactly 2000 samples are skipped.
                            skip_count--;
                        }
                        else
                        {
                            // Log the data into the csv file
                            if (samp.AccelerationValid || samp.TiltValid || samp.TemperatureValid)
                                csv.AddLine(samp);
                            // Each per-channel file gets a row only when its channel is valid in
                            // this sample. The composite file above gets a row if any channel is
                            // valid, with blank cells for the others.
                            if (samp.AccelerationValid)
                                csv_accel.AddLine(samp);
                            if (samp.TiltValid)
                                csv_tilt.AddLine(samp);
                            if (samp.TemperatureValid)
                                csv_temp.AddLine(samp);

                            // The duration counts every sample after the skip, whether or not it
                            // produced a row; with the cpp processor most samples have
                            // acceleration cleared yet still count. A duration so small that it
                            // rounds to 0 still logs one sample, since the check follows the
                            // decrement.
                            if(has_sample_max == true)
                            {
                                sample_count--;
                                if (sample_count <= 0)
                                {
                                    // break only leaves the foreach. Setting break_key first makes
                                    // the while condition end the outer loop, and any samples left
                                    // in this batch are dropped.
                                    break_key = true;
                                    break;
                                }
                            }
                        }

                    }

                    // Each pass ends with a 50 ms pause before the next GetSamples call and the
                    // next key check.
                    Thread.Sleep(50);
                }
                // The key that stopped streaming is read without being echoed, so it is not left
                // waiting in the console input.
                if (Console.KeyAvailable)
                    Console.ReadKey(true);
            }
            catch(Exception e)
            {
                // Exceptions during connection or streaming are printed in full, and the finally
                // still runs afterwards.
                Console.WriteLine("{0}", e);
            }
            finally
            {
                // Cleanup runs on every path out of the try, including the early returns for no
                // devices, failed login and failed stream enable. CloseFile does nothing on
                // writers that never opened a file.
                cx.Disconnect();
                Console.CursorVisible = true;
                csv.CloseFile();
                csv_accel.CloseFile();
                csv_tilt.CloseFile();
                csv_temp.CloseFile();
            }
        }

        /// <summary>
        /// Lists information about a CX device that is connected to the computer.
        /// </summary>
        /// <param name="args">Command options from the user.</param>
        private static void Info(List<string> args)
        {
            // The instance created here serves the device scan; the loop replaces cx with a new
            // instance for each device.
            CXFactory cx = new CXFactory();
            cmdparse  cmds = new cmdparse();

            // Only the 'search' option is accepted, and an invalid option is reported the same way
            // as in ListDevices.
            if (cmds.ParseOpts(args, "search") == false)
            {
                Console.WriteLine("Invalid option: {0}", cmds.InvalidOp);
                ShowUsage();
                return;
            }

            string search = cmds.GetOpt("search", "");

            try
            {
                List<CXDevice> devs = cx.ListDevices(search);
                if (devs.Count == 0)
                {
                    Console.WriteLine("No devices found");
                    return;
                }
                // Each matching device is handled in turn: connect, log in, query, print,
                // disconnect. Unlike Stream, every device found is reported, not just the first.
                for (int i = 0; i < devs.Count; i++ )
                {
                    Console.WriteLine("###############################################################################");
                    Console.WriteLine("# Device #{0}", i + 1);
                    Console.WriteLine("###############################################################################");
                    Console.WriteLine();

                    Console.WriteLine("************************* Connected Device ************************************");
                    // Because cx is reassigned, the finally below acts on whichever instance was
                    // connected last.
                    cx = new CXFactory();
                    cx.Connect(devs[i]);
                    Console.WriteLine(cx.ToString());

                    // Login as a user
                    Console.WriteLine("****************************** Login ******************************************");
                    CXCom.LoginStatus log_status = cx.Login(CXCom.LoginUserID.User, "user");
                    // A failed login ends the whole command, so devices after this one are not
                    // reported. The finally still disconnects the current one.
                    if (log_status != CXCom.LoginStatus.OK)
                    {
                        Console.WriteLine("Could not log into device: {0}", log_status);
                        return;
                    }
                    Console.WriteLine("Login OK\n");


                    Console.WriteLine("***************************** Identify ****************************************");
                    CXBaseCom.DeviceIdentify id = cx.Identify();
                    Console.WriteLine(id.ToString());

                    Console.WriteLine("**************************** Device info **************************************");
                    // A null result from this or any of the following queries is printed as FAIL,
                    // and the remaining sections still run.
                    CXFactory.DeviceInfo dinfo = cx.GetDeviceInfo();
                    if (dinfo == null)
                        Console.WriteLine("FAIL");
                    else
                        Console.WriteLine(dinfo.ToString());

                    Console.WriteLine("************************** Manufacture info ***********************************");
                    CXCom.ManufactureInfo minfo = cx.GetManufactureInfo();
                    if (minfo == null)
                        Console.WriteLine("FAIL");
                    else
                        Console.WriteLine(minfo.ToString());

                    Console.WriteLine("*************************** Sensor info ***************************************");
                    CXCom.SensorInformation sinfo = cx.GetSensorInformation();
                    if (sinfo == null)
                        Console.WriteLine("FAIL");
                    else
                        Console.WriteLine(sinfo.ToString());

                    Console.WriteLine("****************************** Status *****************************************");
                    CXCom.DeviceStatus status = cx.GetDeviceStatus();
                    if (status == null)
                        Console.WriteLine("FAIL");
                    else
                        Console.WriteLine(status.ToString());

                    Console.WriteLine("*************************** Configuration *************************************");
                    CXCom.DeviceConfiguration config = cx.GetDeviceConfiguration();
                    if (config == null)
                        Console.WriteLine("FAIL");
                    else
                        Console.WriteLine(config.ToString());

                    Console.WriteLine("**************************** Calibration **************************************");
                    // The calibration is returned as a string and printed as received.
                    string cal = cx.GetCalibration();
                    Console.WriteLine(cal);

                    Console.WriteLine("\n");

                    // Each device is disconnected before the loop moves on, so only one connection
                    // is open at a time. The finally then disconnects again on exit.
                    cx.Disconnect();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("{0}", e);
            }
            finally
            {
                cx.Disconnect();
            }
        }

        /// <summary>
        /// Prints the command line help.
        /// </summary>
        private static void ShowUsage()
        {
            // The help text names the options accepted by each ParseOpts call and the values the
            // code switches on. It has to be updated by hand whenever those change.
            Console.WriteLine("Usage: cxcapture command {command options}");
            Console.WriteLine("Where command is one of the following:");
            Console.WriteLine("ListDevices");
            Console.WriteLine("      Command options for 'ListDevices'");
            Console.WriteLine("      search - Specifies a search string used to locate the device(s) to list.");
            Console.WriteLine("Info");
            Console.WriteLine("      Command options for 'Info'");
            Console.WriteLine("      search - Specifies a search string used to locate the device to get");
            Console.WriteLine("               info from.");
            Console.WriteLine("Stream");
            Console.WriteLine("      Command options for 'Stream'");
            Console.WriteLine("      search    - Specifies a search string used to locate the device to stream");
            Console.WriteLine("                  samples from.");
            Console.WriteLine("      file      - File used to save streaming data to. If not specified no data");
            Console.WriteLine("                  is saved. The data that is saved is affected by the channel");
            Console.WriteLine("                  option.");
            Console.WriteLine("      accelfile - File used to save only the acceleration channels. This is used");
            Console.WriteLine("                  to demultiplex the acceleration sensor channels to their own");
            Console.WriteLine("                  file. If not specified no data is saved. No data is saved if");
            Console.WriteLine("                  the channel is disabled via the channel option");
            Console.WriteLine("      tiltfile  - File used to save only the tilt channels. This is used to");
            Console.WriteLine("                  demultiplex the tilt sensor channels to their own file. If not");
            Console.WriteLine("                  specified no data is saved. No data is saved if the channel is");
            Console.WriteLine("                  disabled via the channel option");
            Console.WriteLine("      tempfile  - File used to save only the temperature channel. This is used to");
            Console.WriteLine("                  demultiplex the temperature sensor channel to it's own file. If");
            Console.WriteLine("                  not specified no data is saved. No data is saved if the channel");
            Console.WriteLine("                  is disabled via the channel option");
            Console.WriteLine("      duration  - Specifies the duration, in seconds, to stream data for. By");
            Console.WriteLine("                  default the Stream command will stream data until stopped by");
            Console.WriteLine("                  pressing any key on the keyboard.");
            Console.WriteLine("      channel   - Specifies which channels are enabled for streaming. By default");
            Console.WriteLine("                  all channels are enabled, but the use of the channel option");
            Console.WriteLine("                  will turn off all channels except the ones listed. Available");
            Console.WriteLine("                  channels are 'accel', 'tilt', and 'temp'. To specify more than");
            Console.WriteLine("                  one channel to enable separate them with commas.");
            Console.WriteLine("      nomonitor - Don't display samples to the screen while streaming. By default");
            Console.WriteLine("                  the samples are displayed to the screen while streaming.");
            Console.WriteLine("      noinfo    - Don't include device information at the top of the saved files.");
            Console.WriteLine("                  By default the device model, serial #, interface, and name are");
            Console.WriteLine("                  included at the top of the saved data files.");
            Console.WriteLine("      noheader  - Don't include a column header at the top of the saved files.");
            Console.WriteLine("                  By default a header is written to the top of the saved data");
            Console.WriteLine("                  files which indicates what data is in each column.");
            Console.WriteLine("      key       - Add a key field to each saved row that is used to indicate which");
            Console.WriteLine("                  channels have values present in that row. By default no key");
            Console.WriteLine("                  field is written. A=Accel, T=Tilt, M=Temperature. Only applies to");
            Console.WriteLine("                  the composite file.");
            // 'cpp' here maps to ProcessCPPFIR: FIR filtering of acceleration, keeping one in
            // every 100 valid acceleration samples, which turns 2000 samples per second into 20.
            Console.WriteLine("      process   - Run the data through a post processor before display and saving.");
            Console.WriteLine("                  By default no data processing is performed on the raw data.");
            Console.WriteLine("                  The available processors are:");
            Console.WriteLine("                  none - No data post processing(default)");
            Console.WriteLine("                  cpp  - The acceleration data is ran through a 1Hz low pass FIR");
            Console.WriteLine("                         filter and decimated by 100 to give a 20SPS output rate.");
            Console.WriteLine("\n\nNotes:");
            Console.WriteLine("All command names, command options and option values are case sensitive.");
            Console.WriteLine("\nIf no search options is specified to a command all available devices will be");
            Console.WriteLine("considered for use with the command.");
            Console.WriteLine("\nCommands that expect only one device to operate on will use the first device");
            Console.WriteLine("found if there are multiple devices available.");
            Console.WriteLine("\nThe search feature is actually a filter used to narrow down the list of available");
            Console.WriteLine("devices, by default all available devices are in the list.");
            Console.WriteLine("\nCommand options are specified as option=value with no embedded white space");
            Console.WriteLine("allowed.");
            Console.WriteLine("\nIf white space is needed the option/value pair must be quoted so the shell won't");
            Console.WriteLine("split it.");
            Console.WriteLine("\n\nExamples:");
            Console.WriteLine("Get a list of the devices available on the usb.");
            Console.WriteLine("cxcapture ListDevices search=interface=usb");
            Console.WriteLine("\nGet info from CX1 serial# 1003 on the ethernet.");
            Console.WriteLine("cxcapture Info search=interface=ethernet:serial=1003");
            Console.WriteLine("\nStream all channels from the first device available to a composite file.");
            Console.WriteLine("cxcapture Stream file=name.csv");
            Console.WriteLine("\nStream all channels from device serial# 1003 to a composite file for 3.5 seconds.");
            Console.WriteLine("cxcapture Stream search=serial=1003 file=name.csv duration=3.5");
            Console.WriteLine("\nStream only acceleration and temperature channels from device serial# 1003 to");
            Console.WriteLine("a composite file for 23.123 seconds.");
            Console.WriteLine("cxcapture Stream search=serial=1003 file=name.csv duration=23.123 channel=accel,temp");
            Console.WriteLine("\nStream all channels from device serial# 1003 to a composite file for 5.0 seconds.");
            Console.WriteLine("In addition to this, demultiplex acceleration and tilt to their own files.");
            Console.WriteLine("cxcapture Stream search=serial=1003 file=name.csv duration=5 accelfile=accel.csv");
            Console.WriteLine("tiltfile=tilt.csv");
            Console.WriteLine("\nStream all channels from device serial# 1003 for 10.0 seconds. Demultiplex the");
            Console.WriteLine("tilt and temperature channels to their own files, don't save a composite file.");
            Console.WriteLine("cxcapture Stream search=serial=1003 duration=10 tempfile=accel.csv tiltfile=tilt.csv");
            Console.WriteLine("\nStream all channels from the first device available to a composite file");
            Console.WriteLine("for 3 seconds. This demonstrates quoting of options that contain embedded white");
            Console.WriteLine("space.");
            // Quoting the whole option=value pair keeps it one argument. The shell removes the
            // quotes before Main sees args.
            Console.WriteLine("cxcapture Stream \"file=name with white space.csv\" \"duration = 3\"");
            Console.WriteLine();
        }

        /// <summary>
        /// Coefficient table given to all three FIRFilter instances in ProcessCPPFIR, one filter
        /// per acceleration axis. Being static, it exists once, and every filter receives this same
        /// array instance.
        /// </summary>
        static private double[] Fir_1Hz_LP_2000SPS = 
        {
            -5.319661841337e-06, -9.39266778881e-07, -1.022360928932e-06, -1.109560985114e-06, -1.202189659682e-06, -1.299139677015e-06, -1.401716792437e-06, -1.508772100248e-06,
            -1.621651673132e-06, -1.739223052003e-06, -1.862951825721e-06, -1.991753293377e-06, -2.127272376303e-06, -2.26844482616e-06, -2.417030166588e-06, -2.571842460583e-06,
            -2.73461848275e-06, -2.903841597648e-06, -3.081187596253e-06, -3.264797887278e-06, -3.456591012388e-06, -3.654730797982e-06, -3.861947470676e-06, -4.076635921869e-06,
            -4.302274882679e-06, -4.536198645528e-06, -4.781158997638e-06, -5.031385466798e-06, -5.290725035958e-06, -5.555362586032e-06, -5.845073814079e-06, -6.131723763054e-06,
            -6.430838052505e-06, -6.744556572701e-06, -7.065299141911e-06, -7.399723018036e-06, -7.743552105929e-06, -8.100361240308e-06, -8.467731083884e-06, -8.84815630026e-06,
            -9.240094049167e-06, -9.645432204552e-06, -1.006307656789e-05, -1.0494418870993e-05, -1.0938569523001e-05, -1.1396568440938e-05, -1.1867815158973e-05, -1.2353272060097e-05,
            -1.2852783555746e-05, -1.3367244452913e-05, -1.3896621983489e-05, -1.4441295876768e-05, -1.5001013649503e-05, -1.5575849793171e-05, -1.6166216104491e-05, -1.6772739116592e-05,
            -1.7396448056195e-05, -1.8036608684572e-05, -1.8693062783568e-05, -1.9364920714727e-05, -2.0057159618038e-05, -2.0765847608627e-05, -2.149049363473e-05, -2.2235770165836e-05,
            -2.2997019759629e-05, -2.3778161879347e-05, -2.4576895764804e-05, -2.539542007268e-05, -2.6232348027703e-05, -2.7089253435687e-05, -2.7965038708738e-05, -2.8860963652802e-05,
            -2.97761848647e-05, -3.0711892510084e-05, -3.1667473776447e-05, -3.2644010421862e-05, -3.3640895437843e-05, -3.4658921306728e-05, -3.5697462790998e-05, -3.6757287457337e-05,
            -3.7838067229894e-05, -3.8940692524087e-05, -4.0064786148254e-05, -4.1210804764914e-05, -4.237817592095e-05, -4.3567563086327e-05, -4.4779112004571e-05, -4.6013401995834e-05,
            -4.7269561564205e-05, -4.8547479813341e-05, -4.9848310764076e-05, -5.117234509432e-05, -5.2517222636807e-05, -5.3886481925151e-05, -5.527718979318e-05, -5.6691336023829e-05,
            -5.812759703767e-05, -5.9586908851695e-05, -6.1068441463779e-05, -6.2572967967358e-05, -6.4099800921059e-05, -6.564958315654e-05, -6.7221592897279e-05, -6.8816325568942e-05,
            -7.0433059016455e-05, -7.2072304010322e-05, -7.3733459175833e-05, -7.541699692336e-05, -7.712221492006e-05, -7.8849402101246e-05, -8.0597825810073e-05, -8.2367938808073e-05,
            -8.4159156696182e-05, -8.59718037719e-05, -8.7804915574939e-05, -8.9658631893871e-05, -9.1532374572369e-05, -9.3426710607576e-05, -9.5340564244166e-05, -9.7273787547482e-05,
            -9.9225950404169e-05, -0.000101197820576793, -0.000103186872868748, -0.000105194919624347, -0.000107220049042908, -0.000109262685635465, -0.000111322008786198, -0.000113397857551916,
            -0.000115489450980302, -0.000117596580061346, -0.000119718411937438, -0.000121854772775577, -0.000124004805968966, -0.000126168294376858, -0.000128344256823192, -0.000130532399549172,
            -0.000132731752992554, -0.000134942091998683, -0.000137162435883424, -0.000139392433523615, -0.000141630872749472, -0.000143877379948034, -0.000146130875225344, -0.000148391122414088,
            -0.000150656855590395, -0.00015292751763772, -0.000155201840424126, -0.000157479653422839, -0.000159759529115911, -0.00016204072771822, -0.000164321930034831, -0.000166603262539508,
            -0.000168882333851239, -0.000171159257022465, -0.000173432476880725, -0.000175700994494853, -0.000177963853701607, -0.000180219903379776, -0.000182468024479206, -0.000184707139410218,
            -0.000186935936664032, -0.000189153368975572, -0.000191358078914068, -0.000193549072566462, -0.00019572490218721, -0.000197884460453556, -0.000200026167269753, -0.000202148921571104,
            -0.000204251187147353, -0.000206331913438274, -0.000208389399836848, -0.00021042244726635, -0.000212429318977902, -0.000214408938069798, -0.000216359561046527, -0.000218279860943777,
            -0.000220167941713997, -0.00022202275154281, -0.000223842457815342, -0.000225625580759033, -0.000227370127287889, -0.000229075221402269, -0.000230738461615348, -0.000232358562805092,
            -0.000233933899214486, -0.000235462445164809, -0.000236942739203357, -0.000238372880230715, -0.000239751160660001, -0.000241075864397342, -0.000242345093783598, -0.000243557107575051,
            -0.000244709895218697, -0.000245801762037024, -0.000246830709102111, -0.000247795035834879, -0.000248692633020066, -0.000249521725871173, -0.000250280174141735, -0.000250966286646419,
            -0.000251577889441695, -0.000252113171797338, -0.000252569875865434, -0.000252946251178552, -0.000253240147202806, -0.000253449675148582, -0.000253572477882069, -0.000253606804107707,
            -0.000253550490761261, -0.000253401540410671, -0.000253157558038613, -0.00025281689912905, -0.000252377132124244, -0.000251836141931134, -0.000251192117008328, -0.000250442617354394,
            -0.000249585706478728, -0.000248619186971326, -0.000247540827756387, -0.000246348639811785, -0.00024504034097323, -0.000243613965182051, -0.000242067154859783, -0.000240397929116811,
            -0.00023860395531075, -0.000236683303450108, -0.000234633635250895, -0.000232452976612067, -0.000230138943274955, -0.000227689628650005, -0.000225102723020917, -0.000222376277788378,
            -0.000219507925756597, -0.000216495724630713, -0.000213337472668488, -0.000210031227806195, -0.000206574611496815, -0.000202965712115534, -0.000199202395296434, -0.000195282698079032,
            -0.000191204321672866, -0.000186965516352634, -0.000182564123871589, -0.000177997981901155, -0.000173265323403762, -0.000168364015549367, -0.000163292090486394, -0.000158047758109678,
            -0.000152628820158272, -0.000147033619059751, -0.000141260011395075, -0.000135306400738537, -0.000129170684386034, -0.00012285125740039, -0.000116346062330507, -0.000109653563651707,
            -0.000102771795716959, -9.5699260381594e-05, -8.8433994583891e-05, -8.0974550964584e-05, -7.3319109630243e-05, -6.5466265511694e-05, -5.7414202411319e-05, -4.9161499364238e-05,
            -4.0706519702205e-05, -3.2047998215089e-05, -2.3184237075491e-05, -1.4113966951976e-05, -4.835711495129e-06, 4.651735467097e-06, 1.4349936801351e-05, 2.4259927640774e-05,
            3.4383005026763e-05, 4.4720442178087e-05, 5.5273342961191e-05, 6.604274943916e-05, 7.7029959364819e-05, 8.8235640423134e-05, 9.9661153972028e-05, 0.000111307106436815,
            0.000123174723407465, 0.000135264543448123, 0.000147577642212001, 0.000160114505590724, 0.000172876114694213, 0.000185862874729143, 0.000199075624855751, 0.000212514665942833,
            0.000226180772671861, 0.000240074200333149, 0.000254195541824119, 0.000268544911526991, 0.000283122803081742, 0.000297929324917684, 0.000312964844697288, 0.000328229242319319,
            0.000343722836772296, 0.000359445479349702, 0.000375397271421884, 0.000391577913727394, 0.000407987535707239, 0.00042462570336489, 0.000441492237191893, 0.000458586747439321,
            0.000475908971477432, 0.000493458203269446, 0.000511234328094858, 0.000529236326572283, 0.000547463963371724, 0.000565916188308219, 0.000584592561774333, 0.00060349197077587,
            0.000622613787707589, 0.000641956801550791, 0.000661520258591595, 0.000681302855640191, 0.000701303678090586, 0.000721521258266316, 0.000741954548595446, 0.000762602033686804,
            0.00078346251772351, 0.000804534311533807, 0.000825816056702887, 0.000847305990541745, 0.000869002677372219, 0.000890904115648209, 0.000913008761847495, 0.000935314568769844,
            0.000957819790485553, 0.00098052217305508, 0.001003419950984842, 0.001026510784503165, 0.001049792642895831, 0.001073263108172875, 0.001096920108534278, 0.001120760893129643,
            0.001144783458446007, 0.001168984867773326, 0.001193362892218697, 0.001217914600858965, 0.001242637549201334, 0.001267528745770353, 0.001292585574834561, 0.001317804914907804,
            0.001343184017384084, 0.001368719675076843, 0.001394409026728485, 0.001420248706880261, 0.001446235690303598, 0.001472366543682675, 0.001498638153101954, 0.001525046940439028,
            0.001551589642207594, 0.001578262560153891, 0.001605062394646174, 0.00163198524444628, 0.001659027687106904, 0.001686185810903559, 0.001713456057344275, 0.001740834315536912,
            0.001768316973770231, 0.0017958998713414, 0.001823579210896953, 0.001851350731593237, 0.001879210641557825, 0.001907154417744176, 0.001935178272703245, 0.001963277641349422,
            0.00199144848884855, 0.002019686284743412, 0.00204798683087309, 0.002076345551965551, 0.002104758166276644, 0.002133219990276767, 0.002161726642132228, 0.002190273367903727,
            0.002218855754375447, 0.002247468964158219, 0.002276108461868593, 0.002304769337814368, 0.002333447029977288, 0.002362136545670057, 0.002390833253049429, 0.002419532065767964,
            0.002448228381252665, 0.002476917000374412, 0.00250559320253903, 0.002534251827578177, 0.002562888111883834, 0.002591496775035986, 0.002620073028029759, 0.002648611598915221,
            0.002677107611019288, 0.002705555739336766, 0.002733951166721201, 0.002762288425883607, 0.002790562681607507, 0.002818768562744228, 0.002846901057143219, 0.002874954862530002,
            0.002902924908603567, 0.0029308058715574, 0.002958592719418032, 0.002986280101290355, 0.003013862965999017, 0.003041335922408375, 0.003068693958548512, 0.00309593170118128,
            0.003123044122703067, 0.003150025830877853, 0.003176871853096377, 0.003203576794985983, 0.003230135703834788, 0.003256543155249378, 0.003282794292142078, 0.003308883719588157,
            0.003334806509711735, 0.003360557371263105, 0.003386131434239948, 0.003411523392365614, 0.003436728420447306, 0.003461741294034872, 0.003486557199948962, 0.003511170944804513,
            0.003535577841770816, 0.003559772691113408, 0.003583750808075702, 0.003607507194530044, 0.003631037121119582, 0.003654335703366641, 0.003677398289743975, 0.003700219997735211,
            0.003722796306718806, 0.003745122407629791, 0.003767193876689347, 0.003789005940246425, 0.003810554278226548, 0.003831834225924516, 0.003852841553753387, 0.00387357165116615,
            0.00389402042259501, 0.003914183352735948, 0.003934056454102853, 0.003953635266618881, 0.003972915940214336, 0.003991894189852779, 0.004010566167601381, 0.004028927750456069,
            0.004046975241106077, 0.004064704590827188, 0.004082112228204051, 0.004099194256203454, 0.004115947197184969, 0.004132367268966606, 0.004148451192006493, 0.004164195302786487,
            0.004179596369227086, 0.00419465097189638, 0.004209355954592724, 0.004223708040375932, 0.004237704290109946, 0.004251341480450858, 0.004264616852930988, 0.004277527331974098,
            0.004290070341108155, 0.004302242923079988, 0.004314042650610906, 0.004325466743517764, 0.004336512943206059, 0.004347178587735289, 0.004357461596749976, 0.004367359485858843,
            0.004376870346458784, 0.004385991831829641, 0.004394722174655106, 0.004403059298348028, 0.004411001505819542, 0.004418546902782075, 0.00442569401239492, 0.004432441064093182,
            0.004438786773905894, 0.00444472957800824, 0.004450268329302488, 0.00445540161151703, 0.004460128505913022, 0.004464447791201484, 0.004468358653004894, 0.004471860118660297,
            0.004474951527646859, 0.004477632033531793, 0.004479901268006489, 0.004481758495914845, 0.004483203532506189, 0.004484235824273928, 0.004484855393433901, 0.004485061856999103,
            0.004484855393433901, 0.004484235824273928, 0.004483203532506189, 0.004481758495914845, 0.004479901268006489, 0.004477632033531793, 0.004474951527646859, 0.004471860118660297,
            0.004468358653004894, 0.004464447791201484, 0.004460128505913022, 0.00445540161151703, 0.004450268329302488, 0.00444472957800824, 0.004438786773905894, 0.004432441064093182,
            0.00442569401239492, 0.004418546902782075, 0.004411001505819542, 0.004403059298348028, 0.004394722174655106, 0.004385991831829641, 0.004376870346458784, 0.004367359485858843,
            0.004357461596749976, 0.004347178587735289, 0.004336512943206059, 0.004325466743517764, 0.004314042650610906, 0.004302242923079988, 0.004290070341108155, 0.004277527331974098,
            0.004264616852930988, 0.004251341480450858, 0.004237704290109946, 0.004223708040375932, 0.004209355954592724, 0.00419465097189638, 0.004179596369227086, 0.004164195302786487,
            0.004148451192006493, 0.004132367268966606, 0.004115947197184969, 0.004099194256203454, 0.004082112228204051, 0.004064704590827188, 0.004046975241106077, 0.004028927750456069,
            0.004010566167601381, 0.003991894189852779, 0.003972915940214336, 0.003953635266618881, 0.003934056454102853, 0.003914183352735948, 0.00389402042259501, 0.00387357165116615,
            0.003852841553753387, 0.003831834225924516, 0.003810554278226548, 0.003789005940246425, 0.003767193876689347, 0.003745122407629791, 0.003722796306718806, 0.003700219997735211,
            0.003677398289743975, 0.003654335703366641, 0.003631037121119582, 0.003607507194530044, 0.003583750808075702, 0.003559772691113408, 0.003535577841770816, 0.003511170944804513,
            0.003486557199948962, 0.003461741294034872, 0.003436728420447306, 0.003411523392365614, 0.003386131434239948, 0.003360557371263105, 0.003334806509711735, 0.003308883719588157,
            0.003282794292142078, 0.003256543155249378, 0.003230135703834788, 0.003203576794985983, 0.003176871853096377, 0.003150025830877853, 0.003123044122703067, 0.00309593170118128,
            0.003068693958548512, 0.003041335922408375, 0.003013862965999017, 0.002986280101290355, 0.002958592719418032, 0.0029308058715574, 0.002902924908603567, 0.002874954862530002,
            0.002846901057143219, 0.002818768562744228, 0.002790562681607507, 0.002762288425883607, 0.002733951166721201, 0.002705555739336766, 0.002677107611019288, 0.002648611598915221,
            0.002620073028029759, 0.002591496775035986, 0.002562888111883834, 0.002534251827578177, 0.00250559320253903, 0.002476917000374412, 0.002448228381252665, 0.002419532065767964,
            0.002390833253049429, 0.002362136545670057, 0.002333447029977288, 0.002304769337814368, 0.002276108461868593, 0.002247468964158219, 0.002218855754375447, 0.002190273367903727,
            0.002161726642132228, 0.002133219990276767, 0.002104758166276644, 0.002076345551965551, 0.00204798683087309, 0.002019686284743412, 0.00199144848884855, 0.001963277641349422,
            0.001935178272703245, 0.001907154417744176, 0.001879210641557825, 0.001851350731593237, 0.001823579210896953, 0.0017958998713414, 0.001768316973770231, 0.001740834315536912,
            0.001713456057344275, 0.001686185810903559, 0.001659027687106904, 0.00163198524444628, 0.001605062394646174, 0.001578262560153891, 0.001551589642207594, 0.001525046940439028,
            0.001498638153101954, 0.001472366543682675, 0.001446235690303598, 0.001420248706880261, 0.001394409026728485, 0.001368719675076843, 0.001343184017384084, 0.001317804914907804,
            0.001292585574834561, 0.001267528745770353, 0.001242637549201334, 0.001217914600858965, 0.001193362892218697, 0.001168984867773326, 0.001144783458446007, 0.001120760893129643,
            0.001096920108534278, 0.001073263108172875, 0.001049792642895831, 0.001026510784503165, 0.001003419950984842, 0.00098052217305508, 0.000957819790485553, 0.000935314568769844,
            0.000913008761847495, 0.000890904115648209, 0.000869002677372219, 0.000847305990541745, 0.000825816056702887, 0.000804534311533807, 0.00078346251772351, 0.000762602033686804,
            0.000741954548595446, 0.000721521258266316, 0.000701303678090586, 0.000681302855640191, 0.000661520258591595, 0.000641956801550791, 0.000622613787707589, 0.00060349197077587,
            0.000584592561774333, 0.000565916188308219, 0.000547463963371724, 0.000529236326572283, 0.000511234328094858, 0.000493458203269446, 0.000475908971477432, 0.000458586747439321,
            0.000441492237191893, 0.00042462570336489, 0.000407987535707239, 0.000391577913727394, 0.000375397271421884, 0.000359445479349702, 0.000343722836772296, 0.000328229242319319,
            0.000312964844697288, 0.000297929324917684, 0.000283122803081742, 0.000268544911526991, 0.000254195541824119, 0.000240074200333149, 0.000226180772671861, 0.000212514665942833,
            0.000199075624855751, 0.000185862874729143, 0.000172876114694213, 0.000160114505590724, 0.000147577642212001, 0.000135264543448123, 0.000123174723407465, 0.000111307106436815,
            9.9661153972028e-05, 8.8235640423134e-05, 7.7029959364819e-05, 6.604274943916e-05, 5.5273342961191e-05, 4.4720442178087e-05, 3.4383005026763e-05, 2.4259927640774e-05,
            1.4349936801351e-05, 4.651735467097e-06, -4.835711495129e-06, -1.4113966951976e-05, -2.3184237075491e-05, -3.2047998215089e-05, -4.0706519702205e-05, -4.9161499364238e-05,
            -5.7414202411319e-05, -6.5466265511694e-05, -7.3319109630243e-05, -8.0974550964584e-05, -8.8433994583891e-05, -9.5699260381594e-05, -0.000102771795716959, -0.000109653563651707,
            -0.000116346062330507, -0.00012285125740039, -0.000129170684386034, -0.000135306400738537, -0.000141260011395075, -0.000147033619059751, -0.000152628820158272, -0.000158047758109678,
            -0.000163292090486394, -0.000168364015549367, -0.000173265323403762, -0.000177997981901155, -0.000182564123871589, -0.000186965516352634, -0.000191204321672866, -0.000195282698079032,
            -0.000199202395296434, -0.000202965712115534, -0.000206574611496815, -0.000210031227806195, -0.000213337472668488, -0.000216495724630713, -0.000219507925756597, -0.000222376277788378,
            -0.000225102723020917, -0.000227689628650005, -0.000230138943274955, -0.000232452976612067, -0.000234633635250895, -0.000236683303450108, -0.00023860395531075, -0.000240397929116811,
            -0.000242067154859783, -0.000243613965182051, -0.00024504034097323, -0.000246348639811785, -0.000247540827756387, -0.000248619186971326, -0.000249585706478728, -0.000250442617354394,
            -0.000251192117008328, -0.000251836141931134, -0.000252377132124244, -0.00025281689912905, -0.000253157558038613, -0.000253401540410671, -0.000253550490761261, -0.000253606804107707,
            -0.000253572477882069, -0.000253449675148582, -0.000253240147202806, -0.000252946251178552, -0.000252569875865434, -0.000252113171797338, -0.000251577889441695, -0.000250966286646419,
            -0.000250280174141735, -0.000249521725871173, -0.000248692633020066, -0.000247795035834879, -0.000246830709102111, -0.000245801762037024, -0.000244709895218697, -0.000243557107575051,
            -0.000242345093783598, -0.000241075864397342, -0.000239751160660001, -0.000238372880230715, -0.000236942739203357, -0.000235462445164809, -0.000233933899214486, -0.000232358562805092,
            -0.000230738461615348, -0.000229075221402269, -0.000227370127287889, -0.000225625580759033, -0.000223842457815342, -0.00022202275154281, -0.000220167941713997, -0.000218279860943777,
            -0.000216359561046527, -0.000214408938069798, -0.000212429318977902, -0.00021042244726635, -0.000208389399836848, -0.000206331913438274, -0.000204251187147353, -0.000202148921571104,
            -0.000200026167269753, -0.000197884460453556, -0.00019572490218721, -0.000193549072566462, -0.000191358078914068, -0.000189153368975572, -0.000186935936664032, -0.000184707139410218,
            -0.000182468024479206, -0.000180219903379776, -0.000177963853701607, -0.000175700994494853, -0.000173432476880725, -0.000171159257022465, -0.000168882333851239, -0.000166603262539508,
            -0.000164321930034831, -0.00016204072771822, -0.000159759529115911, -0.000157479653422839, -0.000155201840424126, -0.00015292751763772, -0.000150656855590395, -0.000148391122414088,
            -0.000146130875225344, -0.000143877379948034, -0.000141630872749472, -0.000139392433523615, -0.000137162435883424, -0.000134942091998683, -0.000132731752992554, -0.000130532399549172,
            -0.000128344256823192, -0.000126168294376858, -0.000124004805968966, -0.000121854772775577, -0.000119718411937438, -0.000117596580061346, -0.000115489450980302, -0.000113397857551916,
            -0.000111322008786198, -0.000109262685635465, -0.000107220049042908, -0.000105194919624347, -0.000103186872868748, -0.000101197820576793, -9.9225950404169e-05, -9.7273787547482e-05,
            -9.5340564244166e-05, -9.3426710607576e-05, -9.1532374572369e-05, -8.9658631893871e-05, -8.7804915574939e-05, -8.59718037719e-05, -8.4159156696182e-05, -8.2367938808073e-05,
            -8.0597825810073e-05, -7.8849402101246e-05, -7.712221492006e-05, -7.541699692336e-05, -7.3733459175833e-05, -7.2072304010322e-05, -7.0433059016455e-05, -6.8816325568942e-05,
            -6.7221592897279e-05, -6.564958315654e-05, -6.4099800921059e-05, -6.2572967967358e-05, -6.1068441463779e-05, -5.9586908851695e-05, -5.812759703767e-05, -5.6691336023829e-05,
            -5.527718979318e-05, -5.3886481925151e-05, -5.2517222636807e-05, -5.117234509432e-05, -4.9848310764076e-05, -4.8547479813341e-05, -4.7269561564205e-05, -4.6013401995834e-05,
            -4.4779112004571e-05, -4.3567563086327e-05, -4.237817592095e-05, -4.1210804764914e-05, -4.0064786148254e-05, -3.8940692524087e-05, -3.7838067229894e-05, -3.6757287457337e-05,
            -3.5697462790998e-05, -3.4658921306728e-05, -3.3640895437843e-05, -3.2644010421862e-05, -3.1667473776447e-05, -3.0711892510084e-05, -2.97761848647e-05, -2.8860963652802e-05,
            -2.7965038708738e-05, -2.7089253435687e-05, -2.6232348027703e-05, -2.539542007268e-05, -2.4576895764804e-05, -2.3778161879347e-05, -2.2997019759629e-05, -2.2235770165836e-05,
            -2.149049363473e-05, -2.0765847608627e-05, -2.0057159618038e-05, -1.9364920714727e-05, -1.8693062783568e-05, -1.8036608684572e-05, -1.7396448056195e-05, -1.6772739116592e-05,
            -1.6166216104491e-05, -1.5575849793171e-05, -1.5001013649503e-05, -1.4441295876768e-05, -1.3896621983489e-05, -1.3367244452913e-05, -1.2852783555746e-05, -1.2353272060097e-05,
            -1.1867815158973e-05, -1.1396568440938e-05, -1.0938569523001e-05, -1.0494418870993e-05, -1.006307656789e-05, -9.645432204552e-06, -9.240094049167e-06, -8.84815630026e-06,
            -8.467731083884e-06, -8.100361240308e-06, -7.743552105929e-06, -7.399723018036e-06, -7.065299141911e-06, -6.744556572701e-06, -6.430838052505e-06, -6.131723763054e-06,
            -5.845073814079e-06, -5.555362586032e-06, -5.290725035958e-06, -5.031385466798e-06, -4.781158997638e-06, -4.536198645528e-06, -4.302274882679e-06, -4.076635921869e-06,
            -3.861947470676e-06, -3.654730797982e-06, -3.456591012388e-06, -3.264797887278e-06, -3.081187596253e-06, -2.903841597648e-06, -2.73461848275e-06, -2.571842460583e-06,
            -2.417030166588e-06, -2.26844482616e-06, -2.127272376303e-06, -1.991753293377e-06, -1.862951825721e-06, -1.739223052003e-06, -1.621651673132e-06, -1.508772100248e-06,
            -1.401716792437e-06, -1.299139677015e-06, -1.202189659682e-06, -1.109560985114e-06, -1.022360928932e-06, -9.39266778881e-07, -5.319661841337e-06
        };
        
        // Streams samples to the display devices. Monitor class displays information about the samples.
        private class Monitor
        {
            /// <summary>
            /// Device label printed at the top of each refresh. Streamer sets it after connecting.
            /// </summary>
            public string id = "";

            /// <summary>
            /// The Show flags decide which channel lines are drawn. Streamer sets them from the
            /// channel selection.
            /// </summary>
            public bool ShowAccel = true;
            public bool ShowTilt = true;
            public bool ShowTemp = true;

            /// <summary>
            /// Running total of reconstructed samples seen since streaming began; it is never
            /// reset.
            /// </summary>
            int ReconstructedCount = 0;

            /// <summary>
            /// The Ok flags and values hold the last valid reading of each channel, because a
            /// sample may carry only some channels. A channel shows no value until its first valid
            /// reading arrives.
            /// </summary>
            bool AccelOk = false;
            double AccelX = 0.0;
            double AccelY = 0.0;
            double AccelZ = 0.0;

            bool TiltOk = false;
            double TiltX = 0.0;
            double TiltY = 0.0;

            bool TempOk = false;
            double Temp = 0.0;

            /// <summary>
            /// Counts calls between redraws; the screen is rebuilt on every 100th call.
            /// </summary>
            int UpdateCount = 0;

            /// <summary>
            /// Every call updates the stored readings, but the console is written only on every
            /// 100th call, which at 2000 samples per second is about 20 redraws a second. The
            /// timestamp and sample number shown come from the sample that triggers the redraw,
            /// while the channel values may come from earlier samples.
            /// </summary>
            public void Update(LocalSample Sample)
            {
                if(Sample.Reconstructed == true)
                    ReconstructedCount++;

                if (Sample.AccelerationValid == true)
                {
                    AccelX  = Sample.Acceleration_X;
                    AccelY  = Sample.Acceleration_Y;
                    AccelZ  = Sample.Acceleration_Z;
                    AccelOk = true;
                }
                if (Sample.TiltValid == true)
                {
                    TiltX  = Sample.Tilt_X;
                    TiltY  = Sample.Tilt_Y;
                    TiltOk = true;
                }
                if(Sample.TemperatureValid == true)
                {
                    Temp   = Sample.Temperature;
                    TempOk = true;
                }

                // When UpdateCount reaches 100 it goes back to 0, so the next redraw happens 100
                // calls later.
                UpdateCount++;
                if(UpdateCount == 100)
                {
                    UpdateCount = 0;
                    StringBuilder sb = new StringBuilder();

                    sb.AppendFormat("Device              = {0}\n",   id);
                    // The ffffff specifier prints six digits of fractional seconds.
                    sb.AppendFormat("Time Stamp          = {0}\n",   Sample.TimeStamp.ToString("MM/dd/yyyy HH:mm:ss.ffffff"));
                    // Left-aligned in a 20-character field, so the padding spaces overwrite the
                    // trailing digits of a longer number from the previous redraw. The screen is
                    // not cleared between redraws.
                    sb.AppendFormat("Sample Number       = {0,-20}\n", Sample.SampleNumber);
                    sb.AppendFormat("Reconstructed Count = {0,-20}\n", ReconstructedCount);
                    // Show whats available from the sample
                    if (ShowAccel)
                    {
                        if (AccelOk)
                        {
                            // Right-aligned in 11 characters with seven decimals: -0.0123456 is
                            // ten characters and gets one leading space, 0.0123456 gets two, so
                            // the column stays fixed as values change sign.
                            sb.AppendFormat("Acceleration X      = {0,11:0.0000000}\n", AccelX);
                            sb.AppendFormat("Acceleration Y      = {0,11:0.0000000}\n", AccelY);
                            sb.AppendFormat("Acceleration Z      = {0,11:0.0000000}\n", AccelZ);
                        }
                        else
                        {
                            // The labels are still printed without values, so the lines below keep
                            // the same screen rows before and after data arrives.
                            sb.AppendFormat("Acceleration X      =\n");
                            sb.AppendFormat("Acceleration Y      =\n");
                            sb.AppendFormat("Acceleration Z      =\n");
                        }
                    }
                    if (ShowTilt)
                    {
                        if (TiltOk)
                        {
                            // Tilt uses width 8 with four decimals, so 12.3456 is printed as '
                            // 12.3456'.
                            sb.AppendFormat("Tilt X              = {0,8:0.0000}\n", TiltX);
                            sb.AppendFormat("Tilt Y              = {0,8:0.0000}\n", TiltY);
                        }
                        else
                        {
                            sb.AppendFormat("Tilt X              =\n");
                            sb.AppendFormat("Tilt Y              =\n");
                        }
                    }
                    if (ShowTemp)
                    {
                        // The label is always written when temperature is shown. The value follows
                        // only once a valid reading exists, in width 6 with two decimals, so 23.5
                        // prints as ' 23.50'.
                        sb.AppendFormat("Temperature         = ");
                        if (TempOk)
                        {
                            sb.AppendFormat("{0,6:0.00}", Temp);
                        }
                        sb.AppendLine();
                    }

                    // Moving to row 0 and rewriting overwrites the previous frame in place,
                    // building on the Console.Clear done in Streamer.
                    Console.CursorTop = 0;
                    Console.Write(sb.ToString());
                }
            }
        }


        // Saves CX Compact sample data to a .csv file. This class handles all file aspects so the code that uses
        // this doesn't have to deal with it.
        private class CSVMaker
        {
            /// <summary>
            /// Null means no file is open. Every Add method checks this and returns, which is how
            /// an unrequested output turns into a no-op.
            /// </summary>
            private StreamWriter csv = null;

            /// <summary>
            /// AddKey, the Save flags and the sample-number override are read on each call, so they
            /// must be set before AddHeader for the header to match the rows.
            /// </summary>
            public bool AddKey = false;
            /// <summary>
            /// When set, this writer numbers rows itself, starting from SampleNumber (0 by
            /// default), instead of using the device's sample number.
            /// </summary>
            public bool OverrideSampleNumber = false;
            public UInt64 SampleNumber = 0;

            public bool SaveAccel = true;
            public bool SaveTilt  = true;
            public bool SaveTemp  = true;

            /// <summary>
            /// A StreamWriter built from a path creates the file, or overwrites an existing one.
            /// AutoFlush pushes each write through, so rows written before an abrupt stop are
            /// already in the file.
            /// </summary>
            public void OpenFile(string name)
            {
                csv = new StreamWriter(name);
                csv.AutoFlush = true;
            }

            /// <summary>
            /// Closing sets csv back to null, so a second call does nothing and later Add calls are
            /// ignored.
            /// </summary>
            public void CloseFile()
            {
                if (csv != null)
                {
                    csv.Close();
                    csv = null;
                }
            }

            /// <summary>
            /// Writes four label,value rows that describe the device. The last row has no trailing
            /// newline because WriteLine supplies it.
            /// </summary>
            public void AddInfo(CXDevice dev)
            {
                if (csv == null)
                    return;

                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("Model,{0}\n",         dev.Model);
                sb.AppendFormat("Serial Number,{0}\n", dev.SerialNumber);
                sb.AppendFormat("Interface,{0}\n",     dev.DeviceInterface.ToString());
                sb.AppendFormat("Name,{0}",            dev.Name);

                csv.WriteLine(sb.ToString());
                csv.Flush();
            }

            /// <summary>
            /// Column order here must match AddLine: an optional Key, then SampleNumber, Date and
            /// Time, then the acceleration, tilt and temperature groups for each enabled flag. Date
            /// and Time are two columns because AddLine's timestamp format puts a comma between
            /// them.
            /// </summary>
            public void AddHeader()
            {
                if (csv == null)
                    return;

                StringBuilder sb = new StringBuilder();
                if (AddKey)
                    sb.Append("Key,");

                sb.Append("SampleNumber,Date,Time");

                if (SaveAccel)
                    sb.Append(",Acceleration_X,Acceleration_Y,Acceleration_Z");
                if (SaveTilt)
                    sb.Append(",Tilt_X,Tilt_Y");
                if (SaveTemp)
                    sb.Append(",Temperature");

                csv.WriteLine(sb.ToString());
                csv.Flush();
            }

            /// <summary>
            /// Raw-line overload: the caller must make the columns match the header.
            /// </summary>
            public void AddLine(string data)
            {
                if (csv == null)
                    return;

                // Write out the string as is.
                csv.WriteLine(data);
                csv.Flush();
            }

            /// <summary>
            /// Builds one row: number, date, time, then for each enabled group either its values or
            /// empty cells. This keeps every row at the header's column count even when a channel
            /// is missing. The key letters are collected along the way and prepended at the end.
            /// </summary>
            public void AddLine(LocalSample Sample)
            {
                StringBuilder sb  = new StringBuilder();
                string        key = "";

                if (csv == null)
                    return;

                // Post-increment: the row gets the current counter value, and the counter then
                // advances by one.
                if(OverrideSampleNumber == true)
                    sb.AppendFormat("{0}", SampleNumber++);
                else
                    sb.AppendFormat("{0}", Sample.SampleNumber);

                // The comma inside the format string splits the timestamp into the Date and Time
                // columns.
                sb.AppendFormat(",{0}", Sample.TimeStamp.ToString("MM/dd/yyyy,HH:mm:ss.ffffff"));

                if (SaveAccel)
                {
                    if (Sample.AccelerationValid == false)
                    {
                        // Three empty cells fill the three acceleration columns, and a space holds
                        // this channel's position in the key.
                        sb.Append(",,,");
                        key += " ";
                    }
                    else
                    {
                        sb.AppendFormat(",{0}", Sample.Acceleration_X);
                        sb.AppendFormat(",{0}", Sample.Acceleration_Y);
                        sb.AppendFormat(",{0}", Sample.Acceleration_Z);
                        // Key letters are A for acceleration, T for tilt and M for temperature,
                        // each in a fixed position.
                        key += "A";
                    }
                }
                if (SaveTilt)
                {
                    if (Sample.TiltValid == false)
                    {
                        // Two empty cells fill the tilt columns, and the key gets a space for
                        // tilt.
                        sb.Append(",,");
                        key += " ";
                    }
                    else
                    {
                        sb.AppendFormat(",{0}", Sample.Tilt_X);
                        sb.AppendFormat(",{0}", Sample.Tilt_Y);
                        key += "T";
                    }
                }
                if (SaveTemp)
                {
                    if (Sample.TemperatureValid == false)
                    {
                        // One empty cell fills the temperature column.
                        sb.Append(",");
                        key += " ";
                    }
                    else
                    {
                        sb.AppendFormat(",{0}", Sample.Temperature);
                        key += "M";
                    }
                }

                // The key is built even when unused and is prepended only when AddKey is set. With
                // all channels enabled and only acceleration and temperature valid, the row starts
                // with 'A M,'.
                if (AddKey)
                    sb.Insert(0, key + ",");

                csv.WriteLine(sb.ToString());
                csv.Flush();
            }
        }

        // Used to allow processing of samples.
        public class LocalSample
        {
            /// <summary>
            /// Mutable per-sample record shared by the streaming loop, the processors, Monitor and
            /// CSVMaker. The fields are public so that processors can rewrite values and validity
            /// in place.
            /// </summary>
            public UInt64   SampleNumber = 0;
            /// <summary>
            /// Only the parameterless constructor keeps this UtcNow default; SetSample overwrites
            /// it with the device timestamp.
            /// </summary>
            public DateTime TimeStamp    = DateTime.UtcNow;
            public bool     Reconstructed = false;
            public bool     AccelerationValid = false;
            public double   Acceleration_X = 0.0, Acceleration_Y = 0.0, Acceleration_Z = 0.0;
            public bool     TiltValid = false;
            public double   Tilt_X = 0.0, Tilt_Y = 0.0;
            public bool     TemperatureValid = false;
            public double   Temperature = 0.0;

            public LocalSample()
            {
            }

            /// <summary>
            /// Used by the streaming loop to copy a library sample in one step.
            /// </summary>
            public LocalSample(CXCom.Sample Sample)
            {
                SetSample(Sample);
            }

            /// <summary>
            /// Copies every field from the library sample. The fields are value types, so later
            /// edits to this object leave the library sample unchanged.
            /// </summary>
            public void SetSample(CXCom.Sample Sample)
            {
                SampleNumber      = Sample.SampleNumber;
                TimeStamp         = Sample.TimeStamp;
                Reconstructed     = Sample.Reconstructed;
                AccelerationValid = Sample.AccelerationValid;
                Acceleration_X    = Sample.Acceleration_X;
                Acceleration_Y    = Sample.Acceleration_Y;
                Acceleration_Z    = Sample.Acceleration_Z;
                TiltValid         = Sample.TiltValid;
                Tilt_X            = Sample.Tilt_X;
                Tilt_Y            = Sample.Tilt_Y;
                TemperatureValid  = Sample.TemperatureValid;
                Temperature       = Sample.Temperature;
            }
        }

        /// <summary>
        /// Contract for sample post-processors: Init is called once with the parsed options before
        /// streaming, then Process is called on each sample in arrival order and edits it in place.
        /// </summary>
        private abstract class ProcessorBase
        {
            public abstract void Init(cmdparse opts);
            public abstract void Process(LocalSample samp);
        }

        /// <summary>
        /// No-op processor, used when the process option is absent or 'none'.
        /// </summary>
        private class ProcessDefault : ProcessorBase
        {
            public override void Init(cmdparse opts)
            {
            }
            public override void Process(LocalSample samp)
            {
            }
        }

        // CPP has an additional low pass filter applied to the raw data and decimation by 100. The Output rate is
        // 20SPS.
        private class ProcessCPP : ProcessorBase
        {
            /// <summary>
            /// Each acceleration axis keeps its own moving-average filter, constructed with 100,
            /// for the whole run.
            /// </summary>
            MovingAverageFilter filt_X = new MovingAverageFilter(100);
            MovingAverageFilter filt_Y = new MovingAverageFilter(100);
            MovingAverageFilter filt_Z = new MovingAverageFilter(100);

            /// <summary>
            /// Counts valid acceleration samples since the last one kept.
            /// </summary>
            int count = 0;

            public override void Init(cmdparse opts)
            {
            }

            /// <summary>
            /// Filters every valid acceleration sample so each filter's history stays continuous,
            /// then keeps only every 100th by clearing AccelerationValid on the other 99. Samples
            /// without acceleration leave both the filters and count unchanged.
            /// </summary>
            public override void Process(LocalSample samp)
            {
                if(samp.AccelerationValid == true)
                {
                    samp.Acceleration_X = filt_X.Filter(samp.Acceleration_X);
                    samp.Acceleration_Y = filt_Y.Filter(samp.Acceleration_Y);
                    samp.Acceleration_Z = filt_Z.Filter(samp.Acceleration_Z);

                    count++;
                    // count runs from 1 to 100. The 100th valid sample keeps its flag and resets
                    // count to 0, so the 100th, 200th and 300th valid samples survive.
                    if(count == 100)
                    {
                        count = 0;
                    }
                    else
                    {
                        samp.AccelerationValid = false;
                    }
                }
            }
        }

        /// <summary>
        /// Same decimation as ProcessCPP, but each axis goes through a FIRFilter built from the
        /// shared Fir_1Hz_LP_2000SPS table. This is the processor that process=cpp selects.
        /// </summary>
        private class ProcessCPPFIR : ProcessorBase
        {
            FIRFilter filt_X = new FIRFilter(Fir_1Hz_LP_2000SPS);
            FIRFilter filt_Y = new FIRFilter(Fir_1Hz_LP_2000SPS);
            FIRFilter filt_Z = new FIRFilter(Fir_1Hz_LP_2000SPS);

            /// <summary>
            /// Counts valid acceleration samples since the last one kept. It is reset to 0 on each
            /// kept sample.
            /// </summary>
            int count = 0;

            public override void Init(cmdparse opts)
            {
            }

            /// <summary>
            /// Every valid sample is filtered before the decimation step, so each kept value
            /// reflects the preceding samples' filtered history rather than one reading. At 2000
            /// valid samples a second, keeping one in 100 gives 20 rows a second in the
            /// acceleration file.
            /// </summary>
            public override void Process(LocalSample samp)
            {
                if (samp.AccelerationValid == true)
                {
                    samp.Acceleration_X = filt_X.Filter(samp.Acceleration_X);
                    samp.Acceleration_Y = filt_Y.Filter(samp.Acceleration_Y);
                    samp.Acceleration_Z = filt_Z.Filter(samp.Acceleration_Z);

                    count++;
                    // The 100th valid sample since the last reset is the one kept; count then
                    // starts over from 0.
                    if (count == 100)
                    {
                        count = 0;
                    }
                    else
                    {
                        // Clearing the flag makes later code treat these acceleration values as
                        // absent. The monitor keeps its last shown value and the acceleration file
                        // skips the row. The composite file leaves those cells blank, or skips the
                        // row if nothing else in it is valid.
                        samp.AccelerationValid = false;
                    }
                }
            }
        }
    }
}
