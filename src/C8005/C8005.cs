/*
 * Sends command 0x8005 through a shared command queue, with one Int16 request value (p0Length) and
 * a bulk payload. The reply carries no values. Each Send overload builds a Data from p0Length and
 * a Bulk, then calls Send(Data). Send(Data) enqueues a CmdEntry with Callback attached and, when
 * blocking, waits on an AutoResetEvent until Callback stores the reply whose Parameters instance
 * matches the one sent. Non-blocking replies are raised through the Handler event instead. The
 * hand-off fields and the event are shared per instance between the sending thread and the thread
 * that runs Callback.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using IA.Common.StandardCommunication;
using Bulk;
using TestLibrary;

namespace C8005
{
    /// <summary>
    /// One command instance: the id, the single request field internalp0Length and an optional
    /// Bulk. There are no reply fields.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Outgoing id 0x8005; Callback overwrites it with the id of the handled entry.
        /// </summary>
        private UInt16 id = 0x8005;
        public Int16 internalp0Length;
        
        
        public UInt16 Id
        {
            get { return id; }
            set { id = value; }
        }


        #region properties
            

        #region *p0Length*
        public Int16 p0Length()
        {
            return internalp0Length;
        }
        public void p0Length(Int16 p0Length)
        {
            internalp0Length = p0Length;
        }
        #endregion

        #endregion

        #region bulk
        public Bulk.Bulk bulk;

        #endregion


        /// <summary>
        /// Starts p0Length at 0.
        /// </summary>
        public Data()
        {
            SetParameters(0);
        }
        public Data(Int16 p0Length)
        {
            SetParameters(p0Length);
        }



        public void SetParameters(Int16 p0Length)
        {

            this.internalp0Length = p0Length;      

        }
        
        /// <summary>
        /// Rewinds, then reads one Int16, matching the single value GetParameters writes. Adding a
        /// field means changing both methods in the same order.
        /// </summary>
        public void SetParameters(Parameters parameters)
        {

            parameters.Position = 0;

                        
            internalp0Length = parameters.ReadInt16(); 
        
        }



        /// <summary>
        /// Only rewinds, because this command's reply carries no values.
        /// </summary>
        public void SetReplyParameters(Parameters parameters)
        {
            parameters.Position = 0;

        }


        #region *GetParameters*
        /// <summary>
        /// Returns a new Parameters holding p0Length. Send keeps this instance and matches the
        /// reply to it by reference.
        /// </summary>
        public Parameters GetParameters()
        {
            Parameters parameters = new Parameters();


            parameters.Write(internalp0Length);



            return parameters;
          
        }
        #endregion


        #region *GetReplyParameters*
        /// <summary>
        /// Always empty, since there are no reply fields.
        /// </summary>
        public Parameters GetReplyParameters()
        {
            Parameters parameters = new Parameters();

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


    public class C8005
    {
        private CmdQueue cmdQueue = null; //use Send(...) to enqueue data.
        private IStandardCommunication communication = null;

        public C8005()
        {
            communication = null;
            cmdQueue = null;
        }
        /// <summary>
        /// Stores the queue used by Send. The parameterless constructor leaves it null, so only
        /// instances built here can send.
        /// </summary>
        public C8005(ref IStandardCommunication comm,ref CmdQueue cmdQueue)
        {
            communication = comm;
            this.cmdQueue = cmdQueue;
        }


        #region Sendfunctions
        /// <summary>
        /// When blocking, returns Callback's Data for this send, rethrows the queue's latest
        /// exception, or throws TimeoutException. When not blocking, returns the argument
        /// unchanged, and the reply arrives through Handler.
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

            // The blocking loop below accepts a reply only if Callback receives this same
            // Parameters object for it.
            CmdEntry cmd = new CmdEntry(data.Id, parameters, data.bulk.GetStream(), data.bulk.GetStreamLength(), callback,isBlocking);

            cmdQueue.Enqueue(cmd);

            // Each WaitOne allows 2500 ms, and the first timeout ends the loop. A stale signal
            // restarts the wait, so one at 2000 ms can stretch the total to as much as 4500 ms.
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
                // Reached only after a timed-out wait. With the default id, the message reads "No
                // reply to 0x8005 within 2.5 seconds".
                throw new TimeoutException("No reply to 0x" + data.Id.ToString("X4") + " within 2.5 seconds");
            }
            return data;
        }
        /// <summary>
        /// Loads the bulk from a file and sends it with the given p0Length.
        /// </summary>
        public Data Send(Int16 p0Length, string bulkPath, bool isBlocking = true)
        {
            Data data = new Data(p0Length);
            data.bulk = new Bulk.Bulk();
            data.bulk.FromFile(bulkPath);
            return Send(data, isBlocking);
        }
        
    /// <summary>
    /// The array overloads differ only in the element type passed to the Bulk constructor.
    /// </summary>
    public Data Send(Int16 p0Length, byte[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Length);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
    public Data Send(Int16 p0Length, sbyte[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Length);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
    public Data Send(Int16 p0Length, UInt16[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Length);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
    public Data Send(Int16 p0Length, Int16[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Length);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
    public Data Send(Int16 p0Length, UInt32[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Length);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
    public Data Send(Int16 p0Length, Int32[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Length);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
    public Data Send(Int16 p0Length, UInt64[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Length);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
    public Data Send(Int16 p0Length, Int64[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Length);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
    public Data Send(Int16 p0Length, Single[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Length);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
    public Data Send(Int16 p0Length, Double[] bulk, bool isBlocking = true)
        {
            Data data = new Data(p0Length);
            data.bulk = new Bulk.Bulk(bulk);
            return Send(data, isBlocking);
        }
        #endregion
        


        private EventHandler<Args> _Handler = null;
        /// <summary>
        /// Lock-free subscription. Each pass builds a new delegate from the value it read, and
        /// CompareExchange stores it only if _Handler has not changed meanwhile; otherwise the loop
        /// retries.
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
        /// Written by Callback before cmdHandled.Set and read by the woken Send. Only the latest
        /// blocking reply is held.
        /// </summary>
        Data blockingData;
        Parameters blockingParameters;
        Exception blockingException;
        AutoResetEvent cmdHandled = new AutoResetEvent(false);


        /// <summary>
        /// Rebuilds a Data from the handled entry's id and request parameters. Blocking replies go
        /// to Send and never reach Handler, and a non-blocking reply with no subscriber is dropped.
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
                // The exception is read from the queue when the callback runs, and Send rethrows
                // it.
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
