using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using IA.Common.StandardCommunication;

namespace TestLibrary
{
    /// <summary>
    /// Called with the request's parameters and the device's reply parameters once an entry was sent.
    /// </summary>
    public delegate void CmdCallback(UInt16 id, Parameters parameters, Parameters replyParameters, Stream bulk, Int32 bulkLength, bool isBlocking);

    /// <summary>
    /// A command waiting to be sent to the device.
    /// </summary>
    public class CmdEntry
    {
        public UInt16 Id;
        public Parameters Parameters;
        public Stream Bulk;
        public Int32 BulkLength;
        public CmdCallback Callback;
        public bool IsBlocking;

        public CmdEntry(UInt16 id, Parameters parameters, Stream bulk, Int32 bulkLength, CmdCallback callback, bool isBlocking)
        {
            Id = id;
            Parameters = parameters;
            Bulk = bulk;
            BulkLength = bulkLength;
            Callback = callback;
            IsBlocking = isBlocking;
        }
    }

    /// <summary>
    /// Sends the enqueued commands to the device in order, on one background thread.
    /// </summary>
    public class CmdQueue
    {
        private IStandardCommunication communication;
        private BlockingCollection<CmdEntry> entries = new BlockingCollection<CmdEntry>();

        /// <summary>
        /// The failure of the latest command sent, null if it succeeded.
        /// </summary>
        public Exception LatestException;

        public CmdQueue(IStandardCommunication communication)
        {
            this.communication = communication;
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Enqueue(CmdEntry entry)
        {
            entries.Add(entry);
        }

        private void Run()
        {
            foreach (CmdEntry entry in entries.GetConsumingEnumerable())
            {
                Parameters replyParameters;
                try
                {
                    replyParameters = communication.Send(entry.Id, entry.Parameters, entry.Bulk, entry.BulkLength);
                    LatestException = null;
                }
                catch (Exception e)
                {
                    LatestException = e;
                    replyParameters = NoReply();
                }
                entry.Callback(entry.Id, entry.Parameters, replyParameters, entry.Bulk, entry.BulkLength, entry.IsBlocking);
            }
        }

        /// <summary>
        /// A failed command has no reply: its callback reads zeros, as many as the longest reply holds (0x07E0: 30 bytes).
        /// </summary>
        private static Parameters NoReply()
        {
            Parameters replyParameters = new Parameters();
            for (int i = 0; i < 8; i++)
            {
                replyParameters.Write(0);
            }
            return replyParameters;
        }
    }
}
