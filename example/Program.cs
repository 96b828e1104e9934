/*
 * Exercises the library end to end: it lists every command name with its description, connects to
 * the first device found, attaches three event handlers and one real-time receiver, then sends a
 * fixed series of commands and prints one field of each reply. A countdown shared with the
 * handlers lets the program wait up to five seconds for the three events before it disconnects.
 */
using System;
using System.IO;
using System.Threading;
using TestLibrary;

namespace Example
{
    /// <summary>
    /// Connects to a Titan (the stand-in in stubs/), sends each command once and prints the replies and events.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // The text of Titan.pid, read from beside the executable, is passed to the
            // communicator as its second argument.
            string pidText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Titan.pid"));
            Communicator communicator = new Communicator(0x0003, pidText);

            // cmdNames and cmdDescriptions are read as parallel arrays at the same index, and line
            // breaks in a description are replaced so each command prints on one line.
            for (int i = 0; i < communicator.cmdNames.Length; i++)
            {
                Console.WriteLine(communicator.cmdNames[i] + ": " + communicator.cmdDescriptions[i].Replace("\r\n", " "));
            }

            // Only the first serial found is used, and with no device the indexing fails before
            // any connection is tried.
            long serial = communicator.FindDevices()[0];
            Console.WriteLine("Connected to " + serial + ": " + communicator.Connect(serial));

            // The count of three matches the three handlers below, each signalling once per event,
            // so the final wait succeeds only after all three have fired.
            CountdownEvent events = new CountdownEvent(3);
            communicator.SetupEventReceivers();
            communicator.E16A0.Handler += (sender, e) =>
            {
                Console.WriteLine("Event 0x16A0 pressure: " + e.Data.p0Mainboardpressuresensor() + " daPa");
                events.Signal();
            };
            communicator.E9690.Handler += (sender, e) =>
            {
                Console.WriteLine("Event 0x9690 response: " + string.Join(" ", e.Data.bulk.ToInt16()) + " at " + e.Data.p3MainboardpressuresensorADCvalue_12bit_() + " daPa");
                events.Signal();
            };
            communicator.E16A1.Handler += (sender, e) =>
            {
                Console.WriteLine("Event 0x16A1 stimulation stopped");
                events.Signal();
            };
            // Registers a real-time receiver for 0x07A3, the same id that
            // C07A3DownloadstimulusdatatoDSP sends further down.
            communicator.SetRealTimeEventReceiver(0x07A3, new short[] { 100, -100, 200, -200 }, 0);

            Console.WriteLine("SetPCConnection status: " + communicator.C0403SetPCConnection(2, 0).internalp0rStatus);
            Console.WriteLine("IsLicensed: " + communicator.C040EIsLicensed(13312, 1).p0rIsLicensed());
            C07E0.Data hardware = communicator.C07E0GetHWconfigurationandFWversion();
            Console.WriteLine("Mainboard serial: " + hardware.internalp8rMainboardserialnumber + ", FW version: " + hardware.internalp9rFWversion);
            C0800.Data firmware = communicator.C0800GetMCUFirmware();
            Console.WriteLine("HW " + firmware.internalp0rHWMajor + "." + firmware.internalp1rHWMinor + ", FW MCU " + firmware.internalp2rFW_MCU + ", FW DSP " + firmware.internalp3rFW_DSP);
            Console.WriteLine("WriteCPUorDSPdata replied to 0x" + communicator.C8000WriteCPUorDSPdata(new byte[] { 1, 2, 3, 4 }).Id.ToString("X4"));
            Console.WriteLine("WriteBulktoDSP replied to 0x" + communicator.C8005WriteBulktoDSP(4, new byte[] { 5, 6, 7, 8 }).Id.ToString("X4"));
            Console.WriteLine("BootDSP error after DSP data: " + communicator.C040CBootDSP(1).internalp1rError);
            Console.WriteLine("SetLicenseKey saved: " + communicator.C8003SetLicenseKey(13312, new byte[] { 9, 9, 9, 9 }).p0rLicenseSaved());
            string keyFile = Path.GetTempFileName();
            // C4003GetLicenseKey writes the key into the given file, whose size is then printed
            // before the temporary file is deleted.
            communicator.C4003GetLicenseKey(13312, keyFile);
            Console.WriteLine("GetLicenseKey wrote " + new FileInfo(keyFile).Length + " bytes");
            File.Delete(keyFile);
            Console.WriteLine("DownloadstimulusdatatoDSP replied to 0x" + communicator.C07A3DownloadstimulusdatatoDSP(0, 0, 8).Id.ToString("X4"));
            Console.WriteLine("Setuppressurization replied to 0x" + communicator.C07A1Setuppressurization(-150, 0, 10).Id.ToString("X4"));
            // Stimulation is started here and stopped by the next call, and the 0x16A1 handler
            // prints the stop.
            Console.WriteLine("SetupandStartStimulation replied to 0x" + communicator.C07A0SetupandStartStimulation(1, 600, 600, 0, 0, 5, 0, 0, 0, 1, 0, 0).Id.ToString("X4"));
            Console.WriteLine("Stopstimulation replied to 0x" + communicator.C07A2Stopstimulation(0).Id.ToString("X4"));

            // Wait returns false if fewer than three signals arrive within 5000 ms, and Disconnect
            // runs either way.
            Console.WriteLine("All events arrived: " + events.Wait(5000));
            communicator.Disconnect();
        }
    }
}
