/*
 * Wraps command 1036 (0x040C): one signed-byte code goes out, and a reply made of an Int16 status
 * and an Int32 error comes back. Data keeps request and reply fields and moves them to and from
 * Parameters in a fixed order, while ep0Code names the six codes 0 to 5. C040C.Send queues the
 * request on a shared CmdQueue. A blocking send then waits on an AutoResetEvent that Callback sets
 * after storing the reply, and non-blocking replies go to the Handler event instead.
 */
using System;
using System.Threading;
using System.IO;
using IA.Common.StandardCommunication;
using TestLibrary;

namespace C040C
{

    public class Data
    {
        private ushort id;
        public SByte internalp0Code;
        public short internalp0rStatus;
        public Int32 internalp1rError;
        public ushort Id
        {
            get { return id; }
            set { id = value; }
        }
        public InternalEnums.ep0Code p0Code()
        {
            // The cast does not validate, so a code outside the enum's names is returned as its
            // raw number.
            return (InternalEnums.ep0Code)internalp0Code;
        }
        public void p0Code(SByte p0Code)
        {
            this.internalp0Code = p0Code;
        }
        public void p0Code(InternalEnums.ep0Code p0Code)
        {
            this.internalp0Code = (SByte)p0Code;
        }
        public short p0rStatus()
        {
            return internalp0rStatus;
        }
        public void p0rStatus(short p0rStatus)
        {
            this.internalp0rStatus = p0rStatus;
        }
        public Int32 p1rError()
        {
            return internalp1rError;
        }
        public void p1rError(Int32 p1rError)
        {
            this.internalp1rError = p1rError;
        }
        public Data()
        {
            id = 1036;
            // The literal 0 binds to SetParameters(SByte), because a constant int within range
            // converts to sbyte. The id 1036 prints as 0x040C in Send's timeout text.
            SetParameters(0);
        }
        public Data(SByte p0Code)
        {
            id = 1036;
            SetParameters(p0Code);
        }
        public void SetParameters(SByte p0Code)
        {
            this.internalp0Code = p0Code;
        }
        public void SetParameters(Parameters parameters)
        {
            // Reads exactly one signed byte from the start, matching the single Write in
            // GetParameters.
            parameters.Position = 0;
            this.internalp0Code = parameters.ReadSByte();
        }
        public void SetReplyParameters(Parameters parameters)
        {
            // Reply order is status, then error, the same order GetReplyParameters writes them.
            parameters.Position = 0;
            this.internalp0rStatus = parameters.ReadInt16();
            this.internalp1rError = parameters.ReadInt32();
        }
        public Parameters GetParameters()
        {
            Parameters parameters = new Parameters();
            parameters.Write(this.internalp0Code);
            return parameters;
        }
        public Parameters GetReplyParameters()
        {
            Parameters parameters = new Parameters();
            parameters.Write(this.internalp0rStatus);
            parameters.Write(this.internalp1rError);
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

    public class ep0Code
    {
        public static SByte e0ImpedanceWBT()
        {
            return 0;
        }
        public static SByte e1Calibration()
        {
            return 1;
        }
        public static SByte e2OAE()
        {
            return 2;
        }
        public static SByte e3TEOAE()
        {
            return 3;
        }
        public static SByte e4ABRIS()
        {
            return 4;
        }
        public static SByte e5POWERSAVE()
        {
            return 5;
        }
    }

    public class C040C
    {

        AutoResetEvent cmdHandled = new AutoResetEvent(false);
        CmdQueue cmdQueue;
        IStandardCommunication communication;
        public event EventHandler<Args> Handler;
        /// <summary>
        /// Reply slots shared between Callback and a Send waiting on this instance.
        /// </summary>
        Data blockingData;
        Parameters blockingParameters;
        Exception blockingException;

        public ep0Code ep0Code;

        public C040C()
        {
            communication = null;
            cmdQueue = null;
        }
        public C040C(ref IStandardCommunication comm, ref CmdQueue cmdQueue)
        {
            communication = comm;
            this.cmdQueue = cmdQueue;
        }

        /// <summary>
        /// Waits in 2500 ms windows and restarts after each skipped signal. It times out only when
        /// a whole window passes with no signal at all.
        /// </summary>
        public Data Send(Data data, bool isBlocking = true)
        {
            Parameters p = data.GetParameters();
            // The entry carries the callback and the blocking flag, so the reply comes back
            // through Callback below.
            CmdEntry ce = new CmdEntry(data.Id, p, null, 0, Callback, isBlocking);
            cmdQueue.Enqueue(ce);

            if (isBlocking)
            {
                while (cmdHandled.WaitOne(2500))
                {
                    if (!ReferenceEquals(blockingParameters, p))
                        continue; // the late reply to an earlier send
                    // An exception recorded by the queue is rethrown to the caller instead of
                    // returning data.
                    if (blockingException != null)
                        throw blockingException;
                    return blockingData;
                }
                throw new TimeoutException("No reply to 0x" + data.Id.ToString("X4") + " within 2.5 seconds");
            }
            // Non-blocking: the request object itself comes back, with its reply fields still 0.
            return data;
        }

        public Data Send(SByte p0Code, bool isBlocking = true)
        {
            Data data = new Data(p0Code);
            return Send(data, isBlocking);
        }

        public void Callback(UInt16 id, Parameters parameters, Parameters replyParameters, Stream bulk, int bulkLength, bool isBlocking)
        {
            // new Data() sets id 1036, and the received id then overwrites it before both
            // parameter sets are read.
            Data data = new Data();
            data.Id = id;
            data.SetParameters(parameters);
            data.SetReplyParameters(replyParameters);
            if (isBlocking)
            {
                blockingData = data;
                // Read from the queue when the reply arrives, and kept for Send to rethrow on the
                // caller's thread.
                blockingException = cmdQueue.LatestException;
                blockingParameters = parameters;
                cmdHandled.Set();
            }
            else
            {
                // The local copy keeps the delegate from turning null between the null check and
                // the call.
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
