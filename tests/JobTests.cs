using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TestLibrary;
using Xunit;

namespace TestLibrary.Tests
{
    /// <summary>
    /// One test a job, through Communicator and the stand-in Titan.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void FindsAndConnectsTheTitan()
        {
            Communicator communicator = new Communicator(0x0003, Titan.PidText);
            long serial = Assert.Single(communicator.FindDevices());
            // A serial that FindDevices did not return must not connect.
            Assert.False(communicator.Connect(serial + 1));
            Assert.True(communicator.Connect(serial));
            // With no serial given, Connect must still reach the one device found.
            Assert.True(communicator.Connect());
            communicator.Disconnect();
            // After Disconnect, any command must fail.
            Assert.ThrowsAny<Exception>(() => communicator.C0403SetPCConnection(1, 0));

            Communicator none = new Communicator();
            Assert.Empty(none.FindDevices());
            Assert.False(none.Connect());
        }

        [Fact]
        public void SetPCConnectionRepliesTheTypeSent()
        {
            Communicator communicator = Titan.Connected();
            C0403.Data reply = communicator.C0403SetPCConnection(new C0403.Data(4, 1));
            // The reply's status must equal the first value sent.
            Assert.Equal(4, reply.internalp0rStatus);
        }

        [Fact]
        public void BootDSPReportsAnErrorBeforeAnyDSPData()
        {
            Communicator communicator = Titan.Connected();
            C040C.Data reply = communicator.C040CBootDSP(3);
            // Before any DSP data, boot echoes the status and reports error 1.
            Assert.Equal(3, reply.internalp0rStatus);
            Assert.Equal(1, reply.internalp1rError);
        }

        [Fact]
        public void IsLicensedIsAnsweredNo()
        {
            Communicator communicator = Titan.Connected();
            C040E.Data request = new C040E.Data(13312, 1);
            // Set to Yes so that a No must come from the reply.
            request.p0rIsLicensed(C040E.InternalEnums.ep0rIsLicensed.e1Yes);
            Assert.Equal(C040E.InternalEnums.ep0rIsLicensed.e0No, communicator.C040EIsLicensed(request).p0rIsLicensed());
        }

        [Fact]
        public void SetupandStartStimulationSendsTheActivatedChannelsStimulus()
        {
            Communicator communicator = Titan.Connected();
            communicator.SetRealTimeEventReceiver(0x07A3, new byte[] { 1, 2, 3, 4 }, 0);
            Titan.Stimulate(communicator, 0, 4, 1);
            communicator.SetRealTimeEventReceiver(0x07A3, new short[] { 500, -500 }, 0);
            // 500 and -500 go out as little-endian Int16: 0x01F4 gives F4 01, and 0xFE0C gives 0C
            // FE. Channel 0's bytes 1 to 4 must not appear.
            Assert.Equal(new byte[] { 0xF4, 0x01, 0x0C, 0xFE }, Titan.Stimulate(communicator, 1, 4, 2));
        }

        [Fact]
        public void SetuppressurizationSendsTheTargetPressure()
        {
            Communicator communicator = Titan.Connected();
            TaskCompletionSource<E16A0.Data> pressure = new TaskCompletionSource<E16A0.Data>();
            // Handlers may run on another thread, hence the TaskCompletionSource. TrySetResult
            // ignores repeated events where SetResult would throw.
            communicator.E16A0.Handler += (sender, e) => pressure.TrySetResult(e.Data);
            communicator.C07A1Setuppressurization(-250, 1, 10);
            E16A0.Data readings = Titan.Await(pressure.Task);
            // All three sensors must report the -250 target.
            Assert.Equal(new short[] { -250, -250, -250 }, new[] { readings.p0Mainboardpressuresensor(), readings.p1Safetypressuresensor(), readings.p2S_B_pre_amppressuresensor() });
        }

        [Fact]
        public void StopstimulationSendsTheStoppedEvent()
        {
            Communicator communicator = Titan.Connected();
            TaskCompletionSource<ushort> stopped = new TaskCompletionSource<ushort>();
            communicator.E16A1.Handler += (sender, e) => stopped.TrySetResult(e.Data.Id);
            communicator.C07A2Stopstimulation(1);
            Assert.Equal(0x16A1, Titan.Await(stopped.Task));
        }

        [Fact]
        public void DownloadstimulusdatatoDSPSendsAFilesBytes()
        {
            // GetTempFileName creates the file. Six bytes are requested, so all of them must come
            // back.
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[] { 9, 8, 7, 6, 5, 4 });
            Communicator communicator = Titan.Connected();
            communicator.SetRealTimeEventReceiver(0x07A3, path, 0);
            Assert.Equal(new byte[] { 9, 8, 7, 6, 5, 4 }, Titan.Stimulate(communicator, 0, 6, 1));
        }

        [Fact]
        public void GetHWconfigurationandFWversionParsesEveryField()
        {
            Communicator communicator = Titan.Connected();
            C07E0.Data reply = communicator.C07E0GetHWconfigurationandFWversion();
            // The serial is taken from FindDevices so the expectation follows the device.
            Assert.Equal(new long[] { 1, 2, 3, 4, 101, 102, 103, 104, communicator.FindDevices()[0], 0x0110 },
                new long[] { reply.internalp0rProbetype, reply.internalp1rStereotransducertype, reply.internalp2rMono_contra_transducertype,
                    reply.internalp3rShoulder_box_pre_amptype, reply.internalp4rProbeserialnumber, reply.internalp5rStereotransducerserialnumber,
                    reply.internalp6rMono_contra_transducerserialnumber, reply.internalp7rShoulder_box_pre_ampserialnumber,
                    reply.internalp8rMainboardserialnumber, reply.internalp9rFWversion });
        }

        [Fact]
        public void GetMCUFirmwareParsesEveryField()
        {
            Communicator communicator = Titan.Connected();
            C0800.Data reply = communicator.C0800GetMCUFirmware();
            Assert.Equal(new int[] { 1, 2, 3, 4, 0x1301, 0x1302, 0x1303, 0x1304, 0x1305, 0x1406 },
                new int[] { reply.internalp0rHWMajor, reply.internalp1rHWMinor, reply.internalp2rFW_MCU, reply.internalp3rFW_DSP,
                    reply.internalp4rFW_MCU_Date, reply.internalp5rFW_MCU_Time, reply.internalp6rFW_DSP_Date, reply.internalp7rFW_DSP_Time,
                    reply.internalp8rCalib_Date, reply.internalp9rNext_Calib_Date });
        }

        [Fact]
        public void GetLicenseKeyWritesAFileWithNoKey()
        {
            // No file exists at this path yet. The command must create it, and it stays empty
            // since no key is returned.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Communicator communicator = Titan.Connected();
            communicator.C4003GetLicenseKey(13312, path);
            Assert.Empty(File.ReadAllBytes(path));
        }

        [Fact]
        public void WriteCPUorDSPdataLetsTheDSPBoot()
        {
            Communicator communicator = Titan.Connected();
            // A single Int32 of DSP data must be enough for boot to report error 0.
            communicator.C8000WriteCPUorDSPdata(new int[] { 0x12345678 });
            C040C.Data reply = communicator.C040CBootDSP(2);
            Assert.Equal(2, reply.internalp0rStatus);
            Assert.Equal(0, reply.internalp1rError);
        }

        [Fact]
        public void SetLicenseKeyIsAnsweredNotSaved()
        {
            Communicator communicator = Titan.Connected();
            C8003.Data request = new C8003.Data(13312);
            request.bulk = new Bulk.Bulk(new byte[] { 1, 2, 3, 4 });
            request.p0rLicenseSaved(C8003.InternalEnums.ep0rLicenseSaved.e1Yes);
            Assert.Equal(C8003.InternalEnums.ep0rLicenseSaved.e0No, communicator.C8003SetLicenseKey(request).p0rLicenseSaved());
        }

        [Fact]
        public void WriteBulktoDSPLetsTheDSPBoot()
        {
            Communicator communicator = Titan.Connected();
            communicator.C8005WriteBulktoDSP(2, new ushort[] { 0xBEEF });
            // A zero length with an empty bulk must still be accepted, and boot must then report
            // no error.
            communicator.C8005WriteBulktoDSP(0, new byte[0]);
            C040C.Data reply = communicator.C040CBootDSP(4);
            Assert.Equal(4, reply.internalp0rStatus);
            Assert.Equal(0, reply.internalp1rError);
        }

        [Fact]
        public void ANonBlockingSendRepliesThroughTheHandler()
        {
            Communicator communicator = Titan.Connected();
            TaskCompletionSource<C0403.Data> replied = new TaskCompletionSource<C0403.Data>();
            communicator.C0403.Handler += (sender, e) => replied.TrySetResult(e.Data);
            // Non-blocking, so the reply arrives only through the handler.
            communicator.C0403SetPCConnection(2, 0, false);
            Assert.Equal(2, Titan.Await(replied.Task).internalp0rStatus);
        }

        [Fact]
        public async Task AHeldEventHoldsTheEventsBehindIt()
        {
            Communicator communicator = Titan.Connected();
            TaskCompletionSource<bool> pressure = new TaskCompletionSource<bool>();
            TaskCompletionSource<bool> stopped = new TaskCompletionSource<bool>();
            // E16A0 is held until eventIsHandled, so the E16A1 raised after it must wait too.
            communicator.E16A0.isRealTime(true);
            communicator.E16A0.Handler += (sender, e) => pressure.TrySetResult(true);
            communicator.E16A1.Handler += (sender, e) => stopped.TrySetResult(true);
            communicator.C07A1Setuppressurization(100, 0, 5);
            communicator.C07A2Stopstimulation(0);
            Titan.Await(pressure.Task);
            // WhenAny returns the delay if the stop event has not come within 300 ms. NotSame
            // asserts that it was held back.
            Assert.NotSame(stopped.Task, await Task.WhenAny(stopped.Task, Task.Delay(300)));
            // Releasing the held event must let the stop event through.
            communicator.E16A0.eventIsHandled();
            Assert.True(Titan.Await(stopped.Task));
        }

        [Fact]
        public void TheCommandListFollowsThePIDFile()
        {
            Communicator communicator = new Communicator(0x0003, Titan.PidText);
            // Ids must appear in the PID file's order.
            Assert.Equal(new ushort[] { 0x0403, 0x040C, 0x040E, 0x07A0, 0x07A1, 0x07A2, 0x07A3, 0x07E0, 0x0800, 0x4003, 0x8000, 0x8003, 0x8005, 0x9690, 0x16A0, 0x16A1 },
                communicator.commandList.Select(definition => definition.CommandId));
            Assert.Equal(communicator.cmdNames.Length, communicator.cmdDescriptions.Length);
            Assert.Equal(communicator.cmdNames.Length, communicator.commandList.Count);
        }

        [Fact]
        public void BulkRoundTripsThroughAFile()
        {
            string path = Path.GetTempFileName();
            new Bulk.Bulk(new double[] { 1.5, -2.25, 1e300 }).ToFile(path);
            Assert.Equal(new double[] { 1.5, -2.25, 1e300 }, new Bulk.Bulk(path).ToDouble());
        }

        [Fact]
        public void ACommandWithNoDeviceConnectedThrows()
        {
            Communicator communicator = new Communicator(0x0003, Titan.PidText);
            // Before Connect, a command must throw InvalidOperationException. After Connect, the
            // same command succeeds.
            Assert.Throws<InvalidOperationException>(() => communicator.C0403SetPCConnection(1, 0));
            Assert.True(communicator.Connect());
            Assert.Equal(1, communicator.C0403SetPCConnection(new C0403.Data(1, 0)).internalp0rStatus);
        }
    }
}
