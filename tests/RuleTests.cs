using System;
using System.Collections.Generic;
using System.Threading.Tasks;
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
    }
}
