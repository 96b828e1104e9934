/*
 * Turns an incoming id and parameter block into an Args object, raises the Handler event with it,
 * and writes the reply parameters back through the ref argument. When real-time mode is switched
 * on through isRealTime, OnEvent blocks after the subscribers return until some thread calls
 * eventIsHandled. A subscriber in that mode must therefore signal, or the caller waits
 * indefinitely.
 */
using System;
using System.Threading;
using IA.Common.StandardCommunication;

namespace E16A0
{
    public class E16A0
    {   
        // Variables    
        private IA.Common.StandardCommunication.IStandardCommunication communication;

        private EventHandler<Args> _Handler;
        /// <summary>
        /// Starts unsignaled. Each Set lets one WaitOne through, and a Set made before the wait is
        /// kept, so a subscriber may signal during its own call.
        /// </summary>
        private AutoResetEvent eventHandled = new AutoResetEvent(false);

        // Constructors
        public E16A0(){
            communication = null;
        }
        public E16A0(ref IStandardCommunication comm){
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
            // The delegate was copied first, so a subscriber removed on another thread cannot make
            // the call null between the check and the invoke.
            if (handler != null)
            {
                // Invoke
                handler(this, eventArgs);

                if (_isRealTime == true) { eventHandled.WaitOne(); }
            }
            // Get Parameters
            parameters = eventArgs.Data.GetReplyParameters();
        }
    }
}
