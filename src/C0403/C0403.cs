/*
 * Wraps command 1027 (0x0403), which sends two Int16 values and receives one Int16 status. Data
 * holds both request and reply fields and converts them to and from Parameters in a fixed order,
 * while ep0Type and ep1Monitor give named Int16 values for the two request fields. C0403.Send
 * serializes a Data into a CmdEntry on a shared CmdQueue, and the queue later calls Callback.
 * Callback either hands the result to a thread blocked in Send, through an AutoResetEvent and
 * three shared fields, or raises Handler for non-blocking sends.
 */
using System;
using System.Threading;
using System.IO;
using IA.Common.StandardCommunication;
using TestLibrary;

namespace C0403
{

    public class Data
    {
        private ushort id;
        public short internalp0Type;
        public short internalp1Monitor;
        public short internalp0rStatus;
        public ushort Id
        {
            get { return id; }
            set { id = value; }
        }
        /// <summary>
        /// The enum cast does no range check, so an unknown code comes back as an unnamed enum
        /// value instead of failing.
        /// </summary>
        public InternalEnums.ep0Type p0Type()
        {
            return (InternalEnums.ep0Type)internalp0Type;
        }
        public void p0Type(short p0Type)
        {
            this.internalp0Type = p0Type;
        }
        public void p0Type(InternalEnums.ep0Type p0Type)
        {
            this.internalp0Type = (short)p0Type;
        }
        public InternalEnums.ep1Monitor p1Monitor()
        {
            return (InternalEnums.ep1Monitor)internalp1Monitor;
        }
        public void p1Monitor(short p1Monitor)
        {
            this.internalp1Monitor = p1Monitor;
        }
        public void p1Monitor(InternalEnums.ep1Monitor p1Monitor)
        {
            this.internalp1Monitor = (short)p1Monitor;
        }
        public short p0rStatus()
        {
            return internalp0rStatus;
        }
        public void p0rStatus(short p0rStatus)
        {
            this.internalp0rStatus = p0rStatus;
        }
        public Data()
        {
            // 1027 is 0x0403, the value Send prints in its timeout message; both request fields
            // start at 0.
            id = 1027;
            SetParameters(0, 0);
        }
        public Data(Int16 p0Type, Int16 p1Monitor)
        {
            id = 1027;
            SetParameters(p0Type, p1Monitor);
        }
        public void SetParameters(Int16 p0Type, Int16 p1Monitor)
        {
            this.internalp0Type = p0Type;
            this.internalp1Monitor = p1Monitor;
        }
        public void SetParameters(Parameters parameters)
        {
            // Rewinds so a Parameters that was just written can be read back. Fields are read in
            // GetParameters' write order: p0Type, then p1Monitor.
            parameters.Position = 0;
            this.internalp0Type = parameters.ReadInt16();
            this.internalp1Monitor = parameters.ReadInt16();
        }
        public void SetReplyParameters(Parameters parameters)
        {
            // The reply carries only the status short.
            parameters.Position = 0;
            this.internalp0rStatus = parameters.ReadInt16();
        }
        public Parameters GetParameters()
        {
            Parameters parameters = new Parameters();
            parameters.Write(this.internalp0Type);
            parameters.Write(this.internalp1Monitor);
            return parameters;
        }
        public Parameters GetReplyParameters()
        {
            Parameters parameters = new Parameters();
            parameters.Write(this.internalp0rStatus);
            return parameters;
        }
    }

    public class Args : EventArgs
    {
        public Data Data;

        public Args(Data t)
        {
            Data = t;
        }
    }

    public class ep0Type
    {
        public static Int16 e0None()
        {
            return 0;
        }
        public static Int16 e1PCMonitor()
        {
            return 1;
        }
        public static Int16 e2PCControled()
        {
            return 2;
        }
        public static Int16 e3PCSynchronize()
        {
            return 4;
        }
    }
    public class ep1Monitor
    {
        public static Int16 e0All()
        {
            return 0;
        }
        public static Int16 e1MCU()
        {
            return 1;
        }
    }

    public class C0403
    {

        AutoResetEvent cmdHandled = new AutoResetEvent(false);
        CmdQueue cmdQueue;
        IStandardCommunication communication;
        public event EventHandler<Args> Handler;
        /// <summary>
        /// Slots that Callback fills for the thread waiting in Send. There is one set per instance,
        /// so every blocking send on this object reads the same slots.
        /// </summary>
        Data blockingData;
        Parameters blockingParameters;
        Exception blockingException;

        public ep0Type ep0Type;
        public ep1Monitor ep1Monitor;

        public C0403()
        {
            // Leaves cmdQueue null, so Send needs the constructor that takes a queue.
            communication = null;
            cmdQueue = null;
        }
        public C0403(ref IStandardCommunication comm, ref CmdQueue cmdQueue)
        {
            communication = comm;
            this.cmdQueue = cmdQueue;
        }

        /// <summary>
        /// A blocking send waits for Callback to signal cmdHandled. Each signal restarts the 2500
        /// ms wait, and a signal that carries a different Parameters object is skipped. A matching
        /// reply returns the Data built in Callback, or rethrows the queue's exception. A
        /// non-blocking send returns the request Data at once, and its reply arrives through
        /// Handler.
        /// </summary>
        public Data Send(Data data, bool isBlocking = true)
        {
            Parameters p = data.GetParameters();
            // No bulk stream and a length of 0. Callback and the blocking flag travel with the
            // entry so the reply can be routed back here.
            CmdEntry ce = new CmdEntry(data.Id, p, null, 0, Callback, isBlocking);
            cmdQueue.Enqueue(ce);

            if (isBlocking)
            {
                while (cmdHandled.WaitOne(2500))
                {
                    // Matches only when the callback receives the very Parameters object built
                    // above, so identity, not content, links a reply to its request.
                    if (!ReferenceEquals(blockingParameters, p))
                        continue; // the late reply to an earlier send
                    if (blockingException != null)
                        throw blockingException;
                    return blockingData;
                }
                throw new TimeoutException("No reply to 0x" + data.Id.ToString("X4") + " within 2.5 seconds");
            }
            return data;
        }

        public Data Send(Int16 p0Type, Int16 p1Monitor, bool isBlocking = true)
        {
            Data data = new Data(p0Type, p1Monitor);
            return Send(data, isBlocking);
        }

        public void Callback(UInt16 id, Parameters parameters, Parameters replyParameters, Stream bulk, int bulkLength, bool isBlocking)
        {
            // Rebuilds a Data from the echoed request and the reply; the bulk arguments are not
            // used.
            Data data = new Data();
            data.Id = id;
            data.SetParameters(parameters);
            data.SetReplyParameters(replyParameters);
            if (isBlocking)
            {
                blockingData = data;
                blockingException = cmdQueue.LatestException;
                // All three slots are written before Set, so the woken Send finds them filled.
                blockingParameters = parameters;
                cmdHandled.Set();
            }
            else
            {
                // Copying the delegate first keeps it from becoming null between the check and the
                // call if the last subscriber leaves on another thread.
                EventHandler<Args> handler = Handler;
                if (handler != null)
                {
                    Args args = new Args(data);
                    handler(this, args);
                }
            }
        }
    }

}
