// Stand-in for the device maker's library IA.Common.StandardCommunication, which can't be had here:
// only the members that TestLibrary calls, written from how it calls them.
using System;
using System.Collections.Generic;
using System.IO;

namespace IA.Common.StandardCommunication
{
    /// <summary>
    /// Receives an event or a real-time request from the device.
    /// </summary>
    public delegate void NewRealtimeEventDelegate(UInt16 command, ref Parameters parameters, Stream data, int inBulkLength);

    public enum CommandStatus
    {
        NonRealtime,
        Realtime,
    }

    /// <summary>
    /// A device on the bus.
    /// </summary>
    public interface IStandardCommunication
    {
        IList<long> FindDevices();
        bool Connect(long serial);
        void Disconnect();
        void SetEventReceiver(ushort command, NewRealtimeEventDelegate receiver);

        /// <summary>
        /// Sends a command with its parameters and bulk, and returns the device's reply parameters.
        /// A bulk that the device returns is written to the bulk stream.
        /// </summary>
        Parameters Send(ushort command, Parameters parameters, Stream bulk, int bulkLength);
    }

    /// <summary>
    /// The parameters of a command, a reply or an event, little-endian.
    /// </summary>
    public class Parameters
    {
        private MemoryStream stream = new MemoryStream();
        private BinaryReader reader;
        private BinaryWriter writer;

        public Parameters()
        {
            reader = new BinaryReader(stream);
            writer = new BinaryWriter(stream);
        }

        public long Position
        {
            get { return stream.Position; }
            set { stream.Position = value; }
        }

        public Int16 ReadInt16() { return reader.ReadInt16(); }
        public Int32 ReadInt32() { return reader.ReadInt32(); }
        public SByte ReadSByte() { return reader.ReadSByte(); }
        public Single ReadSingle() { return reader.ReadSingle(); }

        public void Write(Int16 value) { writer.Write(value); }
        public void Write(Int32 value) { writer.Write(value); }
        public void Write(SByte value) { writer.Write(value); }
        public void Write(Single value) { writer.Write(value); }
    }
}
