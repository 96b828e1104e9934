using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IA.Common.StandardCommunication;
using TestLibrary;
using Xunit;

namespace TestLibrary.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: Bulk's conversions, the real-time handler and the command queue.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void BulkConvertsEachArrayTypeBack()
        {
            Assert.Equal(new byte[] { 0, 255 }, new Bulk.Bulk(new byte[] { 0, 255 }).ToUInt8());
            Assert.Equal(new sbyte[] { -128, 127 }, new Bulk.Bulk(new sbyte[] { -128, 127 }).ToInt8());
            Assert.Equal(new ushort[] { 1, 65535 }, new Bulk.Bulk(new ushort[] { 1, 65535 }).ToUInt16());
            Assert.Equal(new short[] { -32768, 2 }, new Bulk.Bulk(new short[] { -32768, 2 }).ToInt16());
            Assert.Equal(new uint[] { 3, uint.MaxValue }, new Bulk.Bulk(new uint[] { 3, uint.MaxValue }).ToUInt32());
            Assert.Equal(new int[] { int.MinValue, 4 }, new Bulk.Bulk(new int[] { int.MinValue, 4 }).ToInt32());
            Assert.Equal(new ulong[] { 5, ulong.MaxValue }, new Bulk.Bulk(new ulong[] { 5, ulong.MaxValue }).ToUInt64());
            Assert.Equal(new long[] { long.MinValue, 6 }, new Bulk.Bulk(new long[] { long.MinValue, 6 }).ToInt64());
            Assert.Equal(new float[] { -0.5f, 7.25f }, new Bulk.Bulk(new float[] { -0.5f, 7.25f }).ToSingle());
            Assert.Equal(new double[] { -0.125, 8e-300 }, new Bulk.Bulk(new double[] { -0.125, 8e-300 }).ToDouble());
        }

        [Fact]
        public void ASourceShorterThanTheReadSizeWrapsAround()
        {
            Communicator communicator = Titan.Connected();
            communicator.SetRealTimeEventReceiver(0x07A3, new byte[] { 1, 2, 3 }, 4);
            Assert.Equal(new byte[] { 1, 2, 3, 1, 2, 3, 1, 2 }, Titan.Stimulate(communicator, 0, 8, 1));
        }

        [Fact]
        public void ReadSizeZeroSendsTheWholeSourceEachTime()
        {
            Communicator communicator = Titan.Connected();
            communicator.SetRealTimeEventReceiver(0x07A3, new sbyte[] { 1, -2, 3 }, 0);
            Assert.Equal(new byte[] { 1, 254, 3, 1, 254, 3 }, Titan.Stimulate(communicator, 1, 6, 2));
        }

        [Fact]
        public void ACommandNotMarkedRealtimeGetsNothing()
        {
            Communicator communicator = Titan.Connected(Titan.PidText.Replace(" Realtime", ""));
            communicator.SetRealTimeEventReceiver(0x07A3, new byte[] { 1, 2, 3, 4 }, 0);
            Assert.Empty(Titan.Stimulate(communicator, 0, 4, 1));
        }

        [Fact]
        public void CommandsAreAnsweredInTheOrderSent()
        {
            Communicator communicator = Titan.Connected();
            List<short> types = new List<short>();
            List<short> statuses = new List<short>();
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            communicator.C0403.Handler += (sender, e) =>
            {
                types.Add(e.Data.internalp0Type);
                statuses.Add(e.Data.internalp0rStatus);
                if (statuses.Count == 5)
                    done.TrySetResult(true);
            };
            for (short type = 1; type <= 5; type++)
                communicator.C0403SetPCConnection(type, 0, false);
            Titan.Await(done.Task);
            Assert.Equal(new short[] { 1, 2, 3, 4, 5 }, types);
            Assert.Equal(new short[] { 1, 2, 3, 4, 5 }, statuses);
        }

        [Fact]
        public void AFailureIsThrownByItsOwnCommandOnly()
        {
            Communicator communicator = Titan.Connected();
            C0403.Data refused = new C0403.Data(1, 0);
            refused.Id = 0x0404;
            communicator.C0403SetPCConnection(refused, false);
            Assert.Throws<NotSupportedException>(() => communicator.C0403SetPCConnection(refused));
            Assert.Equal(3, communicator.C0403SetPCConnection(new C0403.Data(3, 0)).internalp0rStatus);
        }

        [Fact]
        public void AFailureStillReachesItsSendWhenTheNextCommandIsAnswered()
        {
            SlowTitan titan = new SlowTitan();
            IStandardCommunication communication = titan;
            CmdQueue cmdQueue = new CmdQueue(communication);
            C0403.C0403 c0403 = new C0403.C0403(ref communication, ref cmdQueue);
            SemaphoreSlim handled = new SemaphoreSlim(0);
            c0403.Handler += (sender, e) => handled.Release();
            C0403.Data refused = new C0403.Data(1, 0);
            refused.Id = 0x0404;
            // Each round races the answer to the next command against the failed send's reading of its failure.
            for (int i = 0; i < 20; i++)
            {
                Task<Exception> failure = Task.Factory.StartNew(() => Record.Exception(() => c0403.Send(refused)), TaskCreationOptions.LongRunning);
                Assert.True(titan.Arrived.Wait(5000));
                c0403.Send(new C0403.Data(2, 0), false);
                titan.Open.Set();
                Assert.IsType<NotSupportedException>(Titan.Await(failure));
                Assert.True(handled.Wait(5000));
                titan.Open.Reset();
            }
        }

        [Fact]
        public void ABlockingSendAnsweredLateTimesOutAndItsReplyAnswersNoLaterSend()
        {
            SlowTitan titan = new SlowTitan();
            IStandardCommunication communication = titan;
            CmdQueue cmdQueue = new CmdQueue(communication);
            C0403.C0403 c0403 = new C0403.C0403(ref communication, ref cmdQueue);
            C040C.C040C c040C = new C040C.C040C(ref communication, ref cmdQueue);
            C040E.C040E c040E = new C040E.C040E(ref communication, ref cmdQueue);
            C07A0.C07A0 c07A0 = new C07A0.C07A0(ref communication, ref cmdQueue);
            C07A1.C07A1 c07A1 = new C07A1.C07A1(ref communication, ref cmdQueue);
            C07A2.C07A2 c07A2 = new C07A2.C07A2(ref communication, ref cmdQueue);
            C07A3.C07A3 c07A3 = new C07A3.C07A3(ref communication, ref cmdQueue);
            C07E0.C07E0 c07E0 = new C07E0.C07E0(ref communication, ref cmdQueue);
            C0800.C0800 c0800 = new C0800.C0800(ref communication, ref cmdQueue);
            C4003.C4003 c4003 = new C4003.C4003(ref communication, ref cmdQueue);
            C8000.C8000 c8000 = new C8000.C8000(ref communication, ref cmdQueue);
            C8003.C8003 c8003 = new C8003.C8003(ref communication, ref cmdQueue);
            C8005.C8005 c8005 = new C8005.C8005(ref communication, ref cmdQueue);
            Func<object>[] sends =
            {
                () => c0403.Send(new C0403.Data()), () => c040C.Send(new C040C.Data()), () => c040E.Send(new C040E.Data()),
                () => c07A0.Send(new C07A0.Data()), () => c07A1.Send(new C07A1.Data()), () => c07A2.Send(new C07A2.Data()),
                () => c07A3.Send(new C07A3.Data()), () => c07E0.Send(new C07E0.Data()), () => c0800.Send(new C0800.Data()),
                () => c4003.Send(new C4003.Data()), () => c8000.Send(new byte[1]), () => c8003.Send(13312, new byte[1]), () => c8005.Send(1, new byte[1]),
            };
            // The second round has the first round's late replies behind it.
            for (int round = 0; round < 2; round++)
            {
                Task.WaitAll(sends.Select(send => Task.Factory.StartNew(() => Assert.Throws<TimeoutException>(send), TaskCreationOptions.LongRunning)).ToArray());
                titan.Open.Set();
                Assert.Equal(0, new C0403.C0403(ref communication, ref cmdQueue).Send(new C0403.Data()).internalp0rStatus);
                titan.Open.Reset();
            }
        }
    }
}
