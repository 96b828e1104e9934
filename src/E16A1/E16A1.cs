/*
 * Defines the event payload Data, its EventArgs wrapper Args, and the E16A1 dispatcher. OnEvent
 * builds a Data from an incoming id and parameter block, raises Handler, and writes reply
 * parameters back through its ref argument. In real-time mode, set through isRealTime, OnEvent
 * waits after the subscribers return until eventIsHandled is called, and that wait has no timeout.
 * Subscribers receive the same Data instance that OnEvent later asks for the reply.
 */
using System;
using System.Text;
using System.Threading;
using IA.Common.StandardCommunication;

namespace E16A1
{
    // Data
    public class Data
    {
        // Parameters
        private UInt16 id;
        public UInt16 Id { get { return id; } set { id = value;} }

        // Encoder
        public Data()
        {
            // This is the default id for a fresh Data; OnEvent replaces it with the id it
            // receives.
            id = 5793;

            // Set Parameters
            SetParameters();
        }

        public void SetParameters()
        {   
            // Flow
        }
        /// <summary>
        /// Rewinds the caller's parameter block to position zero, so that it is read from the
        /// start.
        /// </summary>
        public void SetParameters(Parameters parameters)
        {   
            // Position
            parameters.Position = 0;

            // Flow
        }
        /// <summary>
        /// Rewinds the reply parameter block to position zero.
        /// </summary>
        public void SetReplyParameters(Parameters parameters)
        {   
            // Position
            parameters.Position = 0;

            // Flow
        }
        public Parameters GetParameters()
        {
            return default(Parameters);
        }
        /// <summary>
        /// Yields default(Parameters) whatever this instance holds, and OnEvent hands this result
        /// back to its caller.
        /// </summary>
        public Parameters GetReplyParameters()
        {
            return default(Parameters);
        }

    }

    // Args Data
    public class Args : EventArgs
    {   
        // Constructors    
        public Data Data;
        /// <summary>
        /// Keeps the reference, so any change a subscriber makes to Data is visible to OnEvent
        /// afterwards.
        /// </summary>
        public Args(Data t) { this.Data = t; }
    }

    public class E16A1
    {   
        // Variables    
        private IA.Common.StandardCommunication.IStandardCommunication communication;

        private EventHandler<Args> _Handler;
        /// <summary>
        /// Auto-reset: each Set releases one WaitOne, and a Set that comes before the wait is
        /// remembered.
        /// </summary>
        private AutoResetEvent eventHandled = new AutoResetEvent(false);

        // Constructors
        public E16A1(){
            communication = null;
        }
        public E16A1(ref IStandardCommunication comm){
            communication = comm;
        }

        // Handler
        public event EventHandler<Args> Handler { add{this._Handler += value;} remove{this._Handler -= value;}}
        private bool _isRealTime { get; set; }
        public void isRealTime(bool isRealTime) { _isRealTime = isRealTime; }
        public void eventIsHandled() { eventHandled.Set(); }

        // OnEvent
        public void OnEvent(UInt16 id, ref IA.Common.StandardCommunication.Parameters parameters, System.IO.Stream bulk, Int32 bulkLength)
        {   
            // Read 
            Data data = new Data();
            data.Id = id;
            data.SetParameters(parameters);

            Args eventArgs = new Args(data);

            // Command
            EventHandler<Args> handler = _Handler;
            // Works on a copy of the delegate, so an unsubscribe on another thread cannot race the
            // null check.
            if (handler != null)
            {
                // Invoke
                handler(this, eventArgs);

                // Blocks the calling thread with no timeout until eventIsHandled signals. With no
                // subscribers, this wait is skipped entirely.
                if (_isRealTime == true) { eventHandled.WaitOne(); }
            }
            // Get Parameters
            parameters = eventArgs.Data.GetReplyParameters();
        }
}
}
