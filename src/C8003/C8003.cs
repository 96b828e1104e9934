/*
 * Sends command 0x8003 through a shared command queue, with one Int16 request value (p0Module) and
 * a bulk payload. The reply carries one Int16, p0rLicenseSaved. Data packs p0Module into
 * Parameters for the request and unpacks both values from the request and reply Parameters that
 * Callback receives. Send(Data) enqueues a CmdEntry and, when blocking, waits on an AutoResetEvent
 * until Callback stores the matching reply. Non-blocking replies go to the Handler event.
 * ep0Module and ep0rLicenseSaved supply named Int16 constants for the two fields.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using IA.Common.StandardCommunication;
using Bulk;
using TestLibrary;

namespace C8003
{
    /// <summary>
    /// One command instance: the request field internalp0Module, the reply field
    /// internalp0rLicenseSaved, the id and an optional Bulk.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Outgoing id 0x8003; Callback overwrites it with the id of the handled entry.
        /// </summary>
        private UInt16 id = 0x8003;
        public Int16 internalp0Module;
        public Int16 internalp0rLicenseSaved;
        
        
        public UInt16 Id
        {
            get { return id; }
            set { id = value; }
        }


        #region enums
        #region *p0Module*
        /// <summary>
        /// These accessors cast the stored Int16 to and from InternalEnums types. A number with no
        /// named member passes through the cast unchanged.
        /// </summary>
        public InternalEnums.ep0Module p0Module()
        {
            return (InternalEnums.ep0Module)internalp0Module;
        }
        public void p0Module(Int16 p0Module)
        {
            internalp0Module = p0Module;
        }
        public void p0Module(InternalEnums.ep0Module p0Module)
        {
            internalp0Module = (Int16)p0Module;
        }
        #endregion

        #region *p0rLicenseSaved*
        public InternalEnums.ep0rLicenseSaved p0rLicenseSaved()
        {
            return (InternalEnums.ep0rLicenseSaved)internalp0rLicenseSaved;
        }
        public void p0rLicenseSaved(Int16 p0rLicenseSaved)
        {
            internalp0rLicenseSaved = p0rLicenseSaved;
        }
        public void p0rLicenseSaved(InternalEnums.ep0rLicenseSaved p0rLicenseSaved)
        {
            internalp0rLicenseSaved = (Int16)p0rLicenseSaved;
        }
        #endregion

        #endregion


        #region properties

    
    
        #endregion

        #region bulk
        public Bulk.Bulk bulk;

        #endregion


        public Data()
        {
            // Starts p0Module at 0. internalp0rLicenseSaved keeps its default 0 until a reply is
            // unpacked.
            SetParameters(0);
        }
        public Data(Int16 p0Module)
        {
            SetParameters(p0Module);
        }



        public void SetParameters(Int16 p0Module)
        {

            this.internalp0Module = p0Module;      

        }
        
        /// <summary>
        /// Unpacks a request. It rewinds, then reads one Int16, the same single value GetParameters
        /// writes; the two stay aligned only while their field order and types match.
        /// </summary>
        public void SetParameters(Parameters parameters)
        {

            parameters.Position = 0;

                        
            internalp0Module = (Int16)parameters.ReadInt16(); 
        
        }



        /// <summary>
        /// Unpacks the reply Parameters handed to Callback. Rewinding first makes the read start at
        /// the first value whatever the stream position was.
        /// </summary>
        public void SetReplyParameters(Parameters parameters)
        {
            parameters.Position = 0;


            internalp0rLicenseSaved = (Int16)parameters.ReadInt16();

        }


        #region *GetParameters*
        /// <summary>
        /// Returns a new Parameters holding only p0Module. Send keeps this instance to match the
        /// reply by reference.
        /// </summary>
        public Parameters GetParameters()
        {
            Parameters parameters = new Parameters();


            parameters.Write(internalp0Module);



            return parameters;
          
        }
        #endregion


        #region *GetReplyParameters*
        /// <summary>
        /// Writes the reply value at the position SetReplyParameters reads it from.
        /// </summary>
        public Parameters GetReplyParameters()
        {
            Parameters parameters = new Parameters();


            parameters.Write(internalp0rLicenseSaved);




            return parameters;
          
        }
        #endregion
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
    /// Named values for p0Module: four consecutive Int16 constants, 13312 through 13315. Pass one
    /// to Data(Int16) or to any Send overload.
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
        public static Int16 e3ProgramTypeTitanTEOAE()
        {
            return 13315;
        }
    }

    /// <summary>
    /// Named values for p0rLicenseSaved: 0 and 1.
    /// </summary>
    public class ep0rLicenseSaved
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
    
    public class C8003
    {
        private CmdQueue cmdQueue = null; //use Send(...) to enqueue data.
        private IStandardCommunication communication = null;

        public C8003()
        {
            communication = null;
            cmdQueue = null;
        }
        /// <summary>
        /// Stores the queue that Send enqueues on. The parameterless constructor leaves it null, so
        /// only instances built here can send.
        /// </summary>
        public C8003(ref IStandardCommunication comm,ref CmdQueue cmdQueue)
        {
            communication = comm;
            this.cmdQueue = cmdQueue;
        }


        #region Sendfunctions
        /// <summary>
        /// When blocking, returns Callback's Data for this send, whose reply value is read with
        /// p0rLicenseSaved(), or rethrows the queue's latest exception, or throws TimeoutException.
        /// When not blocking, returns the argument unchanged.
        /// </summary>
        public Data Send(Data data,bool isBlocking =true)
        {
            Parameters parameters = data.GetParameters();

            if (data.bulk == null)
            {
                // 'bulk' is optional in functions to send, receive, and announce data.
                // Hence, a null value for 'bulk' may mean (1) the function should throw an error, or (2) the function does not support bulk within the current configurations
                throw new InvalidOperationException("bulk = null is not allowed when sending bulk data");               
            }

            CmdCallback callback = Callback;

            // Callback later receives a parameters argument for this entry. The blocking loop
            // accepts the reply only if it is this same Parameters object.
            CmdEntry cmd = new CmdEntry(data.Id, parameters, data.bulk.GetStream(), data.bulk.GetStreamLength(), callback,isBlocking);

            cmdQueue.Enqueue(cmd);

            // Each WaitOne allows 2500 ms. A signal from an earlier send restarts the wait, so a
            // stale signal at 1000 ms stretches the total to as much as 3500 ms.
            while (isBlocking && cmdHandled.WaitOne(2500))
            {
                if (!ReferenceEquals(blockingParameters, parameters))
                {
                    continue; // the late reply to an earlier send
                }
                if (blockingException != null)
                {
                    throw blockingException;
                }
                else
                {
                    return this.blockingData;
                }
            }
            if (isBlocking)
            {
                // Reached only after a wait timed out. With the default id, the message names
                // 0x8003.
                throw new TimeoutException("No reply to 0x" + data.Id.ToString("X4") + " within 2.5 seconds");
            }
            return data;
        }
        /// <summary>
        /// Loads the bulk from a file and sends it with the given p0Module.
        /// </summary>
        public Data Send(Int16 p0Module, string bulkPath, bool isBlocking = true)
        {
            Data data = new Data(p0Module);
            data.bulk = new Bulk.Bulk();
            data.bulk.FromFile(bulkPath);
            return Send(data, isBlocking);
        }
        
    /// <summary>
    /// The array overloads differ only in the element type passed to the Bulk constructor.
    /// </summary>
    public Data Send(Int16 p0Module, byte[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Module);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
    public Data Send(Int16 p0Module, sbyte[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Module);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
    public Data Send(Int16 p0Module, UInt16[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Module);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
    public Data Send(Int16 p0Module, Int16[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Module);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
    public Data Send(Int16 p0Module, UInt32[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Module);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
    public Data Send(Int16 p0Module, Int32[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Module);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
    public Data Send(Int16 p0Module, UInt64[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Module);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
    public Data Send(Int16 p0Module, Int64[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Module);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
    public Data Send(Int16 p0Module, Single[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Module);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
    public Data Send(Int16 p0Module, Double[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Module);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
        #endregion
        


        private EventHandler<Args> _Handler = null;
        /// <summary>
        /// Lock-free subscription. CompareExchange installs the combined or reduced delegate only
        /// if _Handler still equals the value that was read; otherwise the loop retries with the
        /// value another thread stored.
        /// </summary>
        public event EventHandler<Args> Handler
        {
            add
            {
                EventHandler<Args> oldHandler;
                EventHandler<Args> assumedValue;

                oldHandler = _Handler;

                do
                {
                    assumedValue = oldHandler;
                    EventHandler<Args> newHandler = (EventHandler<Args>)Delegate.Combine(
                            assumedValue, value);

                    oldHandler = System.Threading.Interlocked.CompareExchange(ref _Handler, newHandler, assumedValue);

                } while (oldHandler != assumedValue);
            }
            remove
            { 
                EventHandler<Args> oldHandler;
                EventHandler<Args> assumedValue;

                oldHandler = _Handler;

                do
                {
                    assumedValue = oldHandler;
                    EventHandler<Args> newHandler = (EventHandler<Args>)Delegate.Remove(
                            assumedValue, value);

                    oldHandler = System.Threading.Interlocked.CompareExchange(ref _Handler, newHandler, assumedValue);

                } while (oldHandler != assumedValue);
            }
        }

        /// <summary>
        /// Reply hand-off fields, written by Callback before cmdHandled.Set and read by the woken
        /// Send. A later blocking reply overwrites them.
        /// </summary>
        Data blockingData;
        Parameters blockingParameters;
        Exception blockingException;
        AutoResetEvent cmdHandled = new AutoResetEvent(false);

		public ep0Module ep0Module;
		public ep0rLicenseSaved ep0rLicenseSaved;

        /// <summary>
        /// Builds a fresh Data from the handled entry, unpacking p0Module from the request and
        /// p0rLicenseSaved from the reply. Blocking entries go to Send and never reach Handler, and
        /// a non-blocking reply with no subscriber is dropped.
        /// </summary>
        public void Callback(ushort id, Parameters parameters, Parameters replyParameters, System.IO.Stream bulk, int bulkLength, bool isBlocking)
        {
            Data data = new Data();
            data.Id = id;
            data.SetParameters(parameters);
            data.SetReplyParameters(replyParameters);

            EventHandler<Args> handler = _Handler;
            if (isBlocking)
            {
                blockingData = data;
                // The exception is taken from the queue when the callback runs and is rethrown by
                // Send.
                blockingException = cmdQueue.LatestException;
                blockingParameters = parameters;
                cmdHandled.Set();

            }
            else  if (handler != null)
            {

                Args args = new Args(data);
                handler(this, args);
            }
        }
    }


}
