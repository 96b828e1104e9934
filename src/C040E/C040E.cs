/*
 * Wraps command 1038 (0x040E), which sends a module code and a feature code, both Int16, and gets
 * back an Int16 licence flag. Data stores request and reply fields, writes and reads them through
 * Parameters in a fixed order, and exposes typed views through InternalEnums casts. ep0Module,
 * ep1Feature and ep0rIsLicensed give named numbers for those three fields. C040E.Send enqueues the
 * request on a shared CmdQueue. Callback then builds the reply Data and either wakes a blocking
 * Send through an AutoResetEvent or raises Handler.
 */
using System;
using System.Threading;
using System.IO;
using IA.Common.StandardCommunication;
using TestLibrary;

namespace C040E
{

    public class Data
    {
        private ushort id;
        /// <summary>
        /// Raw wire values. The typed accessors below cast them, so an unnamed number is kept as it
        /// is rather than rejected.
        /// </summary>
        public short internalp0Module;
        public short internalp1Feature;
        public short internalp0rIsLicensed;
        public ushort Id
        {
            get { return id; }
            set { id = value; }
        }
        public InternalEnums.ep0Module p0Module()
        {
            return (InternalEnums.ep0Module)internalp0Module;
        }
        public void p0Module(short p0Module)
        {
            this.internalp0Module = p0Module;
        }
        public void p0Module(InternalEnums.ep0Module p0Module)
        {
            this.internalp0Module = (short)p0Module;
        }
        public InternalEnums.ep1Feature p1Feature()
        {
            return (InternalEnums.ep1Feature)internalp1Feature;
        }
        public void p1Feature(short p1Feature)
        {
            this.internalp1Feature = p1Feature;
        }
        public void p1Feature(InternalEnums.ep1Feature p1Feature)
        {
            this.internalp1Feature = (short)p1Feature;
        }
        /// <summary>
        /// Typed view of the reply; 0 and 1 are the values named in ep0rIsLicensed.
        /// </summary>
        public InternalEnums.ep0rIsLicensed p0rIsLicensed()
        {
            return (InternalEnums.ep0rIsLicensed)internalp0rIsLicensed;
        }
        public void p0rIsLicensed(short p0rIsLicensed)
        {
            this.internalp0rIsLicensed = p0rIsLicensed;
        }
        public void p0rIsLicensed(InternalEnums.ep0rIsLicensed p0rIsLicensed)
        {
            this.internalp0rIsLicensed = (short)p0rIsLicensed;
        }
        public Data()
        {
            id = 1038;
            // The explicit short casts select the two-argument Int16 overload. Both request fields
            // start at 0, and id 1038 prints as 0x040E.
            SetParameters((short)0, (short)0);
        }
        public Data(Int16 p0Module, Int16 p1Feature)
        {
            id = 1038;
            SetParameters(p0Module, p1Feature);
        }
        public void SetParameters(Int16 p0Module, Int16 p1Feature)
        {
            this.internalp0Module = p0Module;
            this.internalp1Feature = p1Feature;
        }
        public void SetParameters(Parameters parameters)
        {
            // The position reset lets a freshly written Parameters be read back. Module is read
            // before feature, mirroring GetParameters.
            parameters.Position = 0;
            this.internalp0Module = parameters.ReadInt16();
            this.internalp1Feature = parameters.ReadInt16();
        }
        public void SetReplyParameters(Parameters parameters)
        {
            parameters.Position = 0;
            // Only the first Int16 of the reply is used.
            this.internalp0rIsLicensed = parameters.ReadInt16();
        }
        /// <summary>
        /// Writing module, then feature, defines the request layout, and SetParameters(Parameters)
        /// reads it back in the same order.
        /// </summary>
        public Parameters GetParameters()
        {
            Parameters parameters = new Parameters();
            parameters.Write(this.internalp0Module);
            parameters.Write(this.internalp1Feature);
            return parameters;
        }
        public Parameters GetReplyParameters()
        {
            Parameters parameters = new Parameters();
            parameters.Write(this.internalp0rIsLicensed);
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

    /// <summary>
    /// Five consecutive module numbers, 13312 to 13316, all within Int16 range, so each fits the
    /// two-byte request field directly.
    /// </summary>
    public class ep0Module
    {
        public static Int16 e0ProgramTypeTitanImpedance()
        {
            return 13312;
        }
        public static Int16 e1ProgramTypeTitanDPOAE()
        {
            return 13313;
        }
        public static Int16 e2ProgramTypeTitanABRIS()
        {
            return 13314;
        }
        public static Int16 e3ProgramTypeTitanDPOAE()
        {
            return 13315;
        }
        public static Int16 e4ProgramTypeTitanRESEARCH()
        {
            return 13316;
        }
    }
    /// <summary>
    /// Feature numbers come in separate runs: 416 to 427, 704 to 715 and 1472 to 1473, plus 0 for
    /// none. The eN prefix counts entries, not values; for example e13 is 704 and e25 is 1472.
    /// </summary>
    public class ep1Feature
    {
        public static Int16 e0measureTypeNone()
        {
            return 0;
        }
        public static Int16 e1measureTypeTympanometry()
        {
            return 416;
        }
        public static Int16 e2measureTypeReflexFixedIntensity()
        {
            return 417;
        }
        public static Int16 e3measureTypeTitanImpedanceManualTympanometry()
        {
            return 418;
        }
        public static Int16 e4measureTypeReflexGrowth()
        {
            return 419;
        }
        public static Int16 e5measureTypeReflexDecay()
        {
            return 420;
        }
        public static Int16 e6measureTypeReflexLatency()
        {
            return 421;
        }
        public static Int16 e7measureTypeEtf1()
        {
            return 422;
        }
        public static Int16 e8measureTypeEtf2()
        {
            return 423;
        }
        public static Int16 e9measureTypeEtf3()
        {
            return 424;
        }
        public static Int16 e10measureTypeSweeptProbeTone()
        {
            return 425;
        }
        public static Int16 e11measureTypeTitanImpedanceReflexContra()
        {
            return 426;
        }
        public static Int16 e12measureTypeTitanImpedanceHighProbeTone()
        {
            return 427;
        }
        public static Int16 e13measureTypeTitanTEOAE()
        {
            return 704;
        }
        public static Int16 e14measureTypeTitanTEOAESOAE()
        {
            return 705;
        }
        public static Int16 e15measureTypeTitanTEOAE2CEOAE()
        {
            return 706;
        }
        public static Int16 e16measureTypeTitanTEOAEResponseFrequencyRange()
        {
            return 707;
        }
        public static Int16 e17measureTypeTitanTEOAEExtendedNumberOfBands()
        {
            return 708;
        }
        public static Int16 e18measureTypeTitanTEOAENormativeData()
        {
            return 709;
        }
        public static Int16 e19measureTypeTitanTEOAEMaximumTestTime()
        {
            return 710;
        }
        public static Int16 e20measureTypeTitanTEOAEExtendedTestingCapability()
        {
            return 711;
        }
        public static Int16 e21measureTypeTitanTEOAEGraphDisplayFFT()
        {
            return 712;
        }
        public static Int16 e22measureTypeTitanTEOAEGraphDisplayAdvanced()
        {
            return 713;
        }
        public static Int16 e23measureTypeTitanTEOAEFlexibleSegmentationBandConfiguration()
        {
            return 714;
        }
        public static Int16 e24measureTypeTitanTEOAEPressurizedMeasurements()
        {
            return 715;
        }
        public static Int16 e25measureTypeTitanRESEARCHBasic()
        {
            return 1472;
        }
        public static Int16 e26measureTypeTitanRESEARCHKeef()
        {
            return 1473;
        }
    }
    /// <summary>
    /// Values matching the reply short that p0rIsLicensed reads.
    /// </summary>
    public class ep0rIsLicensed
    {
        public static Int16 e0No()
        {
            return 0;
        }
        public static Int16 e1Yes()
        {
            return 1;
        }
    }

    public class C040E
    {

        AutoResetEvent cmdHandled = new AutoResetEvent(false);
        CmdQueue cmdQueue;
        IStandardCommunication communication;
        public event EventHandler<Args> Handler;
        /// <summary>
        /// Reply hand-off slots: Callback writes them, and then Set wakes the Send waiting on
        /// cmdHandled.
        /// </summary>
        Data blockingData;
        Parameters blockingParameters;
        Exception blockingException;

        public ep0Module ep0Module;
        public ep1Feature ep1Feature;
        public ep0rIsLicensed ep0rIsLicensed;

        /// <summary>
        /// No queue is set here; Send requires the constructor that takes one.
        /// </summary>
        public C040E()
        {
            communication = null;
            cmdQueue = null;
        }
        public C040E(ref IStandardCommunication comm, ref CmdQueue cmdQueue)
        {
            communication = comm;
            this.cmdQueue = cmdQueue;
        }

        /// <summary>
        /// Builds the request and queues it. A blocking call then waits in 2500 ms windows for a
        /// signal carrying the Parameters object it sent, and a stale signal starts a new window.
        /// It returns the reply Data, rethrows the queue's exception, or times out with a message
        /// naming 0x040E. A non-blocking call returns the request at once.
        /// </summary>
        public Data Send(Data data, bool isBlocking = true)
        {
            Parameters p = data.GetParameters();
            CmdEntry ce = new CmdEntry(data.Id, p, null, 0, Callback, isBlocking);
            cmdQueue.Enqueue(ce);

            if (isBlocking)
            {
                while (cmdHandled.WaitOne(2500))
                {
                    // Reference comparison: the callback's parameters argument must be this exact
                    // object.
                    if (!ReferenceEquals(blockingParameters, p))
                        continue; // the late reply to an earlier send
                    if (blockingException != null)
                        throw blockingException;
                    return blockingData;
                }
                throw new TimeoutException("No reply to 0x" + data.Id.ToString("X4") + " within 2.5 seconds");
            }
            // The returned object is the request, so its licence field is still 0; the answer
            // arrives later through Handler.
            return data;
        }

        /// <summary>
        /// Convenience overload; Send(13312, 416) sends module 13312 and feature 416 and, when
        /// blocking, returns the Data holding the reply flag.
        /// </summary>
        public Data Send(Int16 p0Module, Int16 p1Feature, bool isBlocking = true)
        {
            Data data = new Data(p0Module, p1Feature);
            return Send(data, isBlocking);
        }

        public void Callback(UInt16 id, Parameters parameters, Parameters replyParameters, Stream bulk, int bulkLength, bool isBlocking)
        {
            // Reconstructs Data from the echoed request and the reply; this command does not use
            // the bulk stream or length.
            Data data = new Data();
            data.Id = id;
            data.SetParameters(parameters);
            data.SetReplyParameters(replyParameters);
            if (isBlocking)
            {
                blockingData = data;
                // Captured when the reply arrives, so Send can rethrow it on the caller's thread.
                blockingException = cmdQueue.LatestException;
                blockingParameters = parameters;
                // Set comes last, so all three slots are filled by the time Send wakes.
                cmdHandled.Set();
            }
            else
            {
                // The local copy guards against the event losing its last subscriber between the
                // null check and the call.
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
