using System;
using System.Threading;
using System.IO;
using IA.Common.StandardCommunication;
using TestLibrary;

namespace C07A2
{
    /// <summary>
    /// Request data: stops the stimulation using envelope offset if configured.
    /// 
    /// Reply data: returns nothing.
    /// </summary>
    public class Data
    {
        #region Members

		private UInt16 id;

        public  Int16 internalp0Useenvelope_offset_;

        public UInt16 Id
        {
            get { return id; }
            set { id = value; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Members will get default values.
        /// </summary>
        public Data()
        {
            Id = 0x07A2;
            SetParameters(0);
		}

        /// <summary>
        /// Updates all members.
        /// </summary>
        /// <param name="p0Useenvelope_offset_">envelope offset</param>
        public Data(Int16 p0Useenvelope_offset_)
        {
            Id = 0x07A2;
            SetParameters(p0Useenvelope_offset_);
        }
        #endregion

        #region SetParameters and GetParameters

        /// <summary>
        /// Updates all members.
        /// </summary>
        /// <param name="p0Useenvelope_offset_">envelope offset</param>
        public void SetParameters(Int16 p0Useenvelope_offset_)
        {
            internalp0Useenvelope_offset_ = p0Useenvelope_offset_;
        }

		public  void SetParameters(Parameters parameters)
		{
            // Rewinds first, so the single Int16 is read from the start whatever the current
            // position.
            parameters.Position = 0;
			internalp0Useenvelope_offset_ = parameters.ReadInt16();
		}
        public void SetReplyParameters(Parameters parameters)
        {
           parameters.Position = 0;
        }

		public Parameters GetParameters()
		{
			Parameters parameters = new Parameters();

			parameters.Write(internalp0Useenvelope_offset_);
            return parameters;
        }
        public Parameters GetReplyParameters()
        {
            Parameters parameters = new Parameters();
           return parameters;
        }

   		#endregion
	}

    /// <summary>
    /// Evet container class
    /// </summary>
    public class Args : EventArgs
    {
        public Data Data;

        public Args(Data t)
        {
            Data = t;
        }
    }

	public class C07A2
	{
		#region Members
		CmdQueue cmdQueue;
		IStandardCommunication communication;
		public event EventHandler<Args> Handler;
		private AutoResetEvent cmdHandled = new AutoResetEvent(false);
		Data blockingData;
		Parameters blockingParameters;
		Exception blockingException;
		#endregion

		#region Constructors
		public C07A2()
		{
			communication = null;
			cmdQueue = null;
		}
		public C07A2(ref IStandardCommunication comm, ref CmdQueue cmdQueue)
		{
			this.communication = comm;
			this.cmdQueue = cmdQueue;
		}
		#endregion

		#region Send
		public Data Send(Data data, bool isBlocking = true)
		{
			Parameters parameters = data.GetParameters();
			CmdEntry cmdEntry = new CmdEntry(data.Id, parameters, null, 0, Callback, isBlocking);

			cmdQueue.Enqueue(cmdEntry);

			// Each signal restarts the 2.5 s wait. A non-blocking send skips the loop because of
			// the short-circuit.
			while (isBlocking && cmdHandled.WaitOne(2500))
			{
				// Only a reply whose Parameters is the instance created above ends the wait.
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
					return blockingData;
				}
			}
			if (isBlocking)
			{
				throw new TimeoutException("No reply to 0x" + data.Id.ToString("X4") + " within 2.5 seconds");
			}
			// Non-blocking sends return the request itself; the reply is delivered to Handler.
			return data;
		}

		public Data Send(
			Int16 p0Useenvelope_offset_,
			bool isBlocking = true)
		{
			Data d = new Data(
				p0Useenvelope_offset_);

			return Send(d, isBlocking);
		}

		#endregion
		public void Callback(UInt16 id,
							Parameters parameters,
							Parameters replyParameters,
							System.IO.Stream bulk,
							Int32 bulkLength,
							bool isBlocking)
		{
			Data data = new Data();
			data.Id = id;

			data.SetParameters(parameters);
			data.SetReplyParameters(replyParameters);

			if (isBlocking)
			{
				blockingData = data;
				// The event and these fields are shared by every blocking Send on this instance,
				// so blocking sends must go one at a time.
				blockingException = cmdQueue.LatestException;
				blockingParameters = parameters;
				// Set comes last, so the waiter wakes only after all three fields are filled.
				cmdHandled.Set();
			}
			else
			{
				// Copying to a local keeps the null check and the call on the same delegate if a
				// subscriber leaves meanwhile.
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
