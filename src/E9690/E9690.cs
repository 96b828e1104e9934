/*
 * Receives event 0x9690, which carries six parameter values and a bulk stream, and passes it to
 * subscribers of the Handler event. OnEvent unpacks the Parameters into a new Data and wraps the
 * stream in a Bulk. It then raises Handler and, in real-time mode, blocks until the application
 * calls eventIsHandled. Finally it overwrites the caller's Parameters with the reply built from
 * Data, which carries no values. There is no queue and no timeout, so in real-time mode the wait
 * lasts until eventIsHandled is called.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using IA.Common.StandardCommunication;
using TestLibrary;
using Bulk;

namespace E9690
{
    /// <summary>
    /// Values of one event: two Int16 fields, a Single, then three Int16 fields, in the order they
    /// are read and written.
    /// </summary>
    public class Data
    {
        private UInt16 id = 0x9690;

        public Int16 internalp0Bulksizeinbytes;
        public Int16 internalp1BulksizeMSB_notused_;
        /// <summary>
        /// The only Single among the fields, in third position. Reading it with ReadInt16, or
        /// moving it, would shift every later value.
        /// </summary>
        public Single internalp2Blockscalingfactor;
        public Int16 internalp3MainboardpressuresensorADCvalue_12bit_;
        public Int16 internalp4SafetypressuresensorADCvalue_12bit_;
        public Int16 internalp5S_B_pre_amppressuresensorADCvalue_12bit_;
        
        
        public UInt16 Id
        {
            get { return id; }
            set { id = value; }
        }


        #region properties
            

        #region *p0Bulksizeinbytes*
        public Int16 p0Bulksizeinbytes()
        {
            return internalp0Bulksizeinbytes;
        }
        public void p0Bulksizeinbytes(Int16 p0Bulksizeinbytes)
        {
            internalp0Bulksizeinbytes = p0Bulksizeinbytes;
        }
        #endregion

        #region *p1BulksizeMSB_notused_*
        public Int16 p1BulksizeMSB_notused_()
        {
            return internalp1BulksizeMSB_notused_;
        }
        public void p1BulksizeMSB_notused_(Int16 p1BulksizeMSB_notused_)
        {
            internalp1BulksizeMSB_notused_ = p1BulksizeMSB_notused_;
        }
        #endregion

        #region *p2Blockscalingfactor*
        public Single p2Blockscalingfactor()
        {
            return internalp2Blockscalingfactor;
        }
        public void p2Blockscalingfactor(Single p2Blockscalingfactor)
        {
            internalp2Blockscalingfactor = p2Blockscalingfactor;
        }
        #endregion

        #region *p3MainboardpressuresensorADCvalue_12bit_*
        public Int16 p3MainboardpressuresensorADCvalue_12bit_()
        {
            return internalp3MainboardpressuresensorADCvalue_12bit_;
        }
        public void p3MainboardpressuresensorADCvalue_12bit_(Int16 p3MainboardpressuresensorADCvalue_12bit_)
        {
            internalp3MainboardpressuresensorADCvalue_12bit_ = p3MainboardpressuresensorADCvalue_12bit_;
        }
        #endregion

        #region *p4SafetypressuresensorADCvalue_12bit_*
        public Int16 p4SafetypressuresensorADCvalue_12bit_()
        {
            return internalp4SafetypressuresensorADCvalue_12bit_;
        }
        public void p4SafetypressuresensorADCvalue_12bit_(Int16 p4SafetypressuresensorADCvalue_12bit_)
        {
            internalp4SafetypressuresensorADCvalue_12bit_ = p4SafetypressuresensorADCvalue_12bit_;
        }
        #endregion

        #region *p5S_B_pre_amppressuresensorADCvalue_12bit_*
        public Int16 p5S_B_pre_amppressuresensorADCvalue_12bit_()
        {
            return internalp5S_B_pre_amppressuresensorADCvalue_12bit_;
        }
        public void p5S_B_pre_amppressuresensorADCvalue_12bit_(Int16 p5S_B_pre_amppressuresensorADCvalue_12bit_)
        {
            internalp5S_B_pre_amppressuresensorADCvalue_12bit_ = p5S_B_pre_amppressuresensorADCvalue_12bit_;
        }
        #endregion

        #endregion

        #region bulk
        public Bulk.Bulk bulk;

        #endregion


        /// <summary>
        /// All six fields start at 0, including the Single.
        /// </summary>
        public Data()
        {
            SetParameters(0,0,0,0,0,0);
        }
        public Data(Int16 p0Bulksizeinbytes, Int16 p1BulksizeMSB_notused_, Single p2Blockscalingfactor, Int16 p3MainboardpressuresensorADCvalue_12bit_, Int16 p4SafetypressuresensorADCvalue_12bit_, Int16 p5S_B_pre_amppressuresensorADCvalue_12bit_)
        {
            SetParameters(p0Bulksizeinbytes,p1BulksizeMSB_notused_,p2Blockscalingfactor,p3MainboardpressuresensorADCvalue_12bit_,p4SafetypressuresensorADCvalue_12bit_,p5S_B_pre_amppressuresensorADCvalue_12bit_);
        }



        public void SetParameters(Int16 p0Bulksizeinbytes, Int16 p1BulksizeMSB_notused_, Single p2Blockscalingfactor, Int16 p3MainboardpressuresensorADCvalue_12bit_, Int16 p4SafetypressuresensorADCvalue_12bit_, Int16 p5S_B_pre_amppressuresensorADCvalue_12bit_)
        {

            this.internalp0Bulksizeinbytes = p0Bulksizeinbytes;
            this.internalp1BulksizeMSB_notused_ = p1BulksizeMSB_notused_;
            this.internalp2Blockscalingfactor = p2Blockscalingfactor;
            this.internalp3MainboardpressuresensorADCvalue_12bit_ = p3MainboardpressuresensorADCvalue_12bit_;
            this.internalp4SafetypressuresensorADCvalue_12bit_ = p4SafetypressuresensorADCvalue_12bit_;
            this.internalp5S_B_pre_amppressuresensorADCvalue_12bit_ = p5S_B_pre_amppressuresensorADCvalue_12bit_;      

        }
        
        /// <summary>
        /// Rewinds and reads Int16, Int16, Single, Int16, Int16, Int16, the exact order
        /// GetParameters writes. Changing one side without the other misaligns every following
        /// value.
        /// </summary>
        public void SetParameters(Parameters parameters)
        {

            parameters.Position = 0;

                        
            internalp0Bulksizeinbytes = parameters.ReadInt16(); 
                        
            internalp1BulksizeMSB_notused_ = parameters.ReadInt16(); 
                        
            internalp2Blockscalingfactor = parameters.ReadSingle(); 
                        
            internalp3MainboardpressuresensorADCvalue_12bit_ = parameters.ReadInt16(); 
                        
            internalp4SafetypressuresensorADCvalue_12bit_ = parameters.ReadInt16(); 
                        
            internalp5S_B_pre_amppressuresensorADCvalue_12bit_ = parameters.ReadInt16(); 
        
        }



        /// <summary>
        /// Only rewinds, because this event has no reply fields.
        /// </summary>
        public void SetReplyParameters(Parameters parameters)
        {
            parameters.Position = 0;

        }


        #region *GetParameters*
        public Parameters GetParameters()
        {
            Parameters parameters = new Parameters();


            parameters.Write(internalp0Bulksizeinbytes);

            parameters.Write(internalp1BulksizeMSB_notused_);

            parameters.Write(internalp2Blockscalingfactor);

            parameters.Write(internalp3MainboardpressuresensorADCvalue_12bit_);

            parameters.Write(internalp4SafetypressuresensorADCvalue_12bit_);

            parameters.Write(internalp5S_B_pre_amppressuresensorADCvalue_12bit_);



            return parameters;
          
        }
        #endregion


        #region *GetReplyParameters*
        /// <summary>
        /// Always returns an empty Parameters, and OnEvent sends it back as the reply.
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


    public class E9690
    {
        private IStandardCommunication communication = null;


        public E9690()
        {
            communication = null;
        }
        public E9690(ref IStandardCommunication comm)
        {
            communication = comm;
        }



        private EventHandler<Args> _Handler = null;
        /// <summary>
        /// Lock-free subscription. CompareExchange stores the new delegate only if _Handler still
        /// holds the value that was read; otherwise the loop retries with the newer value.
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
        /// Auto-reset, released by eventIsHandled. A Set made before OnEvent waits stays pending,
        /// so a handler that calls eventIsHandled synchronously does not block itself, and an extra
        /// call releases the next wait at once.
        /// </summary>
        AutoResetEvent eventHandled = new AutoResetEvent(false);

        /// <summary>
        /// False until isRealTime(true) is called. While false, OnEvent returns right after the
        /// handlers run.
        /// </summary>
        private bool _isRealTime { get; set; }
        public void isRealTime(bool isRealTime)
        {
            _isRealTime = isRealTime;
        }

        /// <summary>
        /// In real-time mode, each OnEvent blocks until this is called once, with no timeout.
        /// </summary>
        public void eventIsHandled()
        {
            eventHandled.Set(); // when application is done with processing data.
        }

        /// <summary>
        /// Handles an incoming event. It builds Data from the id, parameters and bulk, raises
        /// Handler, then replaces the caller's Parameters through ref with the reply.
        /// </summary>
        public void OnEvent(UInt16 id, ref Parameters parameters,System.IO.Stream bulk, int bulkLength)
        {
            Data data = new Data();
            data.Id = id;
            data.SetParameters(parameters);
            // Wraps the incoming stream; bulkLength is not passed on.
            data.bulk = new Bulk.Bulk(bulk);

            Args args = new Args(data);
            // Copying _Handler to a local keeps a concurrent unsubscribe from nulling it between
            // the check and the call.
            EventHandler<Args> handler = _Handler;
            if (handler != null)
            {
                handler(this, args);
                // Waits only when a subscriber exists, so with no subscribers OnEvent never
                // blocks, even in real-time mode.
                if (_isRealTime)
                {
                    eventHandled.WaitOne(); // allow the application to handle the incoming data until it's done.
                }
            }
            // Reads args.Data after the handlers have run, so a handler that assigns a different
            // Data to the public field changes the reply. The reply is empty here because this
            // Data has no reply fields.
            parameters = args.Data.GetReplyParameters();
        }



        
    }


}
