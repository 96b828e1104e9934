// Stand-in for the device maker's library IA.Common.UsbCommunication and for one Titan on the USB bus,
// which can't be had here. It answers each command from what it was sent, keeps the DSP data and
// stimulus it is given, and sends the events and real-time requests that the commands cause from its
// own background work, in order, after the reply. The Titan's licence checks stay in force: it is
// never licensed, saves no key and returns none.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IA.Common.StandardCommunication;

namespace IA.Common.UsbCommunication
{
    public class UsbCommunication : IStandardCommunication
    {
        private const int TitanProductId = 0x0003;
        private const int TitanSerial = 201302;

        private int productId;
        private bool connected;
        private MemoryStream dspData = new MemoryStream();
        private byte[][] stimulus = { new byte[0], new byte[0] };
        private Int16 pressure;
        private Dictionary<ushort, NewRealtimeEventDelegate> receivers = new Dictionary<ushort, NewRealtimeEventDelegate>();
        private Task background = Task.CompletedTask;

        public UsbCommunication(int productId)
        {
            this.productId = productId;
        }

        public IList<long> FindDevices()
        {
            List<long> serials = new List<long>();
            if (productId == TitanProductId)
                serials.Add(TitanSerial);
            return serials;
        }

        public bool Connect(long serial)
        {
            IList<long> serials = FindDevices();
            connected = serials.Contains(serial) || (serial == 0 && serials.Count > 0);
            dspData.SetLength(0);
            return connected;
        }

        public void Disconnect()
        {
            connected = false;
        }

        public void SetEventReceiver(ushort command, NewRealtimeEventDelegate receiver)
        {
            lock (receivers)
                receivers[command] = receiver;
        }

        public Parameters Send(ushort command, Parameters parameters, Stream bulk, int bulkLength)
        {
            if (!connected)
                throw new InvalidOperationException("No Titan is connected.");

            parameters.Position = 0;
            Parameters reply = new Parameters();
            switch (command)
            {
                case 0x0403:
                    reply.Write(parameters.ReadInt16());
                    break;
                case 0x040C:
                    reply.Write((Int16)parameters.ReadSByte());
                    reply.Write(dspData.Length > 0 ? 0 : 1);
                    break;
                case 0x040E:
                case 0x8003:
                    reply.Write((Int16)0);
                    break;
                case 0x07A0:
                    Int16 activated = parameters.ReadInt16();
                    Later(() => StartStimulation(activated));
                    break;
                case 0x07A1:
                    Int16 target = parameters.ReadInt16();
                    Later(() => Pressurize(target));
                    break;
                case 0x07A2:
                    Later(() => Raise(0x16A1, new Parameters(), new MemoryStream()));
                    break;
                case 0x07A3:
                    Int16 channel = parameters.ReadInt16();
                    parameters.ReadInt32();
                    Int16 length = parameters.ReadInt16();
                    Later(() => PullStimulus(channel, length, parameters));
                    break;
                case 0x07E0:
                    reply.Write((Int16)1);
                    reply.Write((Int16)2);
                    reply.Write((Int16)3);
                    reply.Write((Int16)4);
                    reply.Write(101);
                    reply.Write(102);
                    reply.Write(103);
                    reply.Write(104);
                    reply.Write(TitanSerial);
                    reply.Write((Int16)0x0110);
                    break;
                case 0x0800:
                    reply.Write((SByte)1);
                    reply.Write((SByte)2);
                    reply.Write((SByte)3);
                    reply.Write((SByte)4);
                    reply.Write((Int16)0x1301);
                    reply.Write((Int16)0x1302);
                    reply.Write((Int16)0x1303);
                    reply.Write((Int16)0x1304);
                    reply.Write((Int16)0x1305);
                    reply.Write((Int16)0x1406);
                    break;
                case 0x4003:
                    break;
                case 0x8000:
                    Keep(bulk, bulkLength);
                    break;
                case 0x8005:
                    if (parameters.ReadInt16() != 0)
                        Keep(bulk, bulkLength);
                    break;
                default:
                    throw new NotSupportedException("The Titan has no command 0x" + command.ToString("X4") + ".");
            }
            return reply;
        }

        private void Keep(Stream bulk, int bulkLength)
        {
            byte[] data = new byte[bulkLength];
            bulk.Position = 0;
            bulk.ReadExactly(data, 0, bulkLength);
            dspData.Write(data, 0, bulkLength);
        }

        private void Later(Action action)
        {
            lock (receivers)
                background = background.ContinueWith(previous => action());
        }

        private void Raise(ushort command, Parameters parameters, MemoryStream bulk)
        {
            NewRealtimeEventDelegate receiver;
            lock (receivers)
                receivers.TryGetValue(command, out receiver);
            if (receiver != null)
                receiver(command, ref parameters, bulk, (int)bulk.Length);
        }

        private void PullStimulus(Int16 channel, Int16 length, Parameters parameters)
        {
            MemoryStream pulled = new MemoryStream();
            MemoryStream request;
            do
            {
                request = new MemoryStream();
                Raise(0x07A3, parameters, request);
                request.WriteTo(pulled);
            } while (request.Length > 0 && pulled.Length < length);
            stimulus[channel] = pulled.ToArray().Take(length).ToArray();
        }

        private void Pressurize(Int16 target)
        {
            pressure = target;
            Parameters readings = new Parameters();
            readings.Write(pressure);
            readings.Write(pressure);
            readings.Write(pressure);
            Raise(0x16A0, readings, new MemoryStream());
        }

        private void StartStimulation(Int16 activated)
        {
            byte[] data = activated == 1 ? stimulus[0] : activated == 2 ? stimulus[1] : stimulus[0].Concat(stimulus[1]).ToArray();
            Parameters response = new Parameters();
            response.Write((Int16)data.Length);
            response.Write((Int16)0);
            response.Write((Single)1);
            response.Write(pressure);
            response.Write(pressure);
            response.Write(pressure);
            Raise(0x9690, response, new MemoryStream(data));
        }
    }
}
