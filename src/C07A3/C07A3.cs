/*
 * Wraps one device command whose request carries a channel, a start address and a bulk length.
 * Data holds the three values and writes them into a Parameters buffer in a fixed Int16, Int32,
 * Int16 order. C07A3.Send puts that buffer in a CmdEntry, enqueues it on the shared CmdQueue and
 * names its own Callback as the completion hook. Callback rebuilds a Data from the buffer it is
 * handed. It then either wakes a blocked Send through an AutoResetEvent and three shared fields,
 * or raises Handler for non-blocking sends. The reply buffer contributes no values to that Data.
 */
using System;
using System.Threading;
using System.IO;
using IA.Common.StandardCommunication;
using TestLibrary;


namespace C07A3
{
    /// <summary>
    /// Send the probe address parameters. The contents of the reply will be
    /// identical to the request.
    /// 
    /// </summary>
    public class Data
    {
        #region Members

        

		/// <summary>
		/// Command identifier handed to CmdEntry; both constructors set it, and Callback overwrites
		/// it with the id it receives.
		/// </summary>
		private UInt16 id;

        /// <summary>
        /// Backing values of the request; GetParameters writes them and SetParameters(Parameters)
        /// reads them back in this same order.
        /// </summary>
        public  Int16 internalp0Channel;
        public  Int32 internalp1Startaddress;
        public  Int16 internalp2Bulklengthinbytes;



        public UInt16 Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Casts the stored Int16 to the enum without a range check, so a number with no named
        /// member still comes back as an unnamed enum value.
        /// </summary>
        public InternalEnums.ep0Channel p0Channel()
        {
           return (InternalEnums.ep0Channel)internalp0Channel;
        }
        public void  p0Channel(Int16 p0Channel)
        {
            internalp0Channel = p0Channel;
        }
        public void p0Channel(InternalEnums.ep0Channel p0Channel)
        {
           internalp0Channel = (Int16)p0Channel;
        }



        public Int32 p1Startaddress()
        {
           return internalp1Startaddress;
        }
        public void  p1Startaddress(Int32 p1Startaddress)
        {
            internalp1Startaddress = p1Startaddress;
        }



        public Int16 p2Bulklengthinbytes()
        {
           return internalp2Bulklengthinbytes;
        }
        public void  p2Bulklengthinbytes(Int16 p2Bulklengthinbytes)
        {
            internalp2Bulklengthinbytes = p2Bulklengthinbytes;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Members will get default values.
        /// </summary>
        public Data()
        {
            // Both constructors set the same Id; in Send's timeout message 1955 is printed in hex
            // as 07A3.
            Id = 1955;
            SetParameters(0, 0, 0);
		}

        /// <summary>
        /// Updates all members.
        /// </summary>
        /// <param name="p0Channel">ep0 channel</param>
        /// <param name="p1Startaddress">Start address of communication (see usage)</param>
        /// <param name="p2Bulklengthinbytes">modified to be endianess independed</param>
        public Data(Int16 p0Channel, Int32 p1Startaddress, Int16 p2Bulklengthinbytes)
        {
            Id = 1955;
            SetParameters(p0Channel, p1Startaddress, p2Bulklengthinbytes);
        }
        #endregion

        #region SetParameters and GetParameters

        /// <summary>
        /// Updates all members.
        /// </summary>
        /// <param name="p0Channel">ep0 channel</param>
        /// <param name="p1Startaddress">Start address of communication (see usage)</param>
        /// <param name="p2Bulklengthinbytes">modified to be endianess independed</param>
        public void SetParameters(Int16 p0Channel, Int32 p1Startaddress, Int16 p2Bulklengthinbytes)
        {
            internalp0Channel = p0Channel;
            internalp1Startaddress = p1Startaddress;
            internalp2Bulklengthinbytes = p2Bulklengthinbytes;
        }
            


		/// <summary>
		/// Rewinds to position 0 so the read starts at the beginning even if the buffer was used
		/// before. The read order must mirror GetParameters, or each field picks up bytes meant for
		/// its neighbour.
		/// </summary>
		public  void SetParameters(Parameters parameters)
		{           
            parameters.Position = 0;
			internalp0Channel = parameters.ReadInt16();
			internalp1Startaddress = parameters.ReadInt32();
			internalp2Bulklengthinbytes = parameters.ReadInt16();
		}
        /// <summary>
        /// Only rewinds; no field is read from the reply, so a Data built in Callback holds the
        /// values taken from the request buffer.
        /// </summary>
        public void SetReplyParameters(Parameters parameters)
        {
           parameters.Position = 0;
             
        }



		/// <summary>
		/// Builds a new buffer on every call; Send matches its reply by the identity of this
		/// instance.
		/// </summary>
		public Parameters GetParameters()
		{
			Parameters parameters = new Parameters();

			parameters.Write(internalp0Channel);
			parameters.Write(internalp1Startaddress);
			parameters.Write(internalp2Bulklengthinbytes);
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


	/// <summary>
	/// Static helpers returning the two raw channel codes, 0 and 1, for the Int16 overloads of
	/// p0Channel and Send.
	/// </summary>
	public class ep0Channel
	{
		public static Int16 e0Ch1()
		{
			return 0;
		}

		
		public static Int16 e1Ch2()
		{
			return 1;
		}

		
	}

	/// <summary>
	/// One instance keeps a single set of hand-off fields and one event, so blocking Sends running
	/// at the same time on the same instance share them.
	/// </summary>
	public class C07A3
	{
		#region Members
		CmdQueue cmdQueue;
		IStandardCommunication communication;
		public event EventHandler<Args> Handler;
		/// <summary>
		/// Auto-reset: each Set releases one WaitOne and then re-arms; Callback sets it once per
		/// blocking reply.
		/// </summary>
		private AutoResetEvent cmdHandled = new AutoResetEvent(false);
		/// <summary>
		/// Hand-off slots that Callback writes before signalling and Send reads after waking.
		/// </summary>
		Data blockingData;
		Parameters blockingParameters;
		Exception blockingException;
		public ep0Channel ep0Channel;
		#endregion

		#region Constructors
		/// <summary>
		/// Leaves cmdQueue null, so Send on an instance made this way throws NullReferenceException
		/// at Enqueue.
		/// </summary>
		public C07A3()
		{
			communication = null;
			cmdQueue = null;
		}
		public C07A3(ref IStandardCommunication comm, ref CmdQueue cmdQueue)
		{
			this.communication = comm;
			this.cmdQueue = cmdQueue;
		}
		#endregion

		#region Send
		/// <summary>
		/// Blocking mode returns a new Data built in Callback; non-blocking mode returns the
		/// argument at once and the reply arrives later through Handler.
		/// </summary>
		public Data Send(Data data, bool isBlocking = true)
		{
			Parameters parameters = data.GetParameters();
			CmdEntry cmdEntry = new CmdEntry(data.Id, parameters, null, 0, Callback, isBlocking);

			cmdQueue.Enqueue(cmdEntry);

			// Each pass waits up to 2500 ms afresh, and a false from WaitOne ends the loop and
			// leads to the timeout. A stale signal restarts the full wait, so the total wait can
			// exceed 2.5 seconds while older replies keep arriving.
			while (isBlocking && cmdHandled.WaitOne(2500))
			{
				// A reply belongs to this call only if Callback received the very Parameters
				// object built above; any other is skipped.
				if (!ReferenceEquals(blockingParameters, parameters))
				{
					continue; // the late reply to an earlier send
				}
				if (blockingException != null)
				{
					// An error the queue recorded for this reply is rethrown on the caller's
					// thread instead of returning data.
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
			return data;
		}

		public Data Send(
			Int16 p0Channel,
			Int32 p1Startaddress,
			Int16 p2Bulklengthinbytes,
			bool isBlocking = true)
		{
			Data d = new Data(
				p0Channel,
				p1Startaddress,
				p2Bulklengthinbytes);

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
				// All three slots are filled before Set, so Send reads a complete, matching set
				// once it wakes.
				blockingData = data;
				// Captures the queue's error as of this reply; null means Send will return the
				// data.
				blockingException = cmdQueue.LatestException;
				blockingParameters = parameters;
				cmdHandled.Set();
			}
			else
			{
				// Copying the delegate first means an unsubscribe between the null check and the
				// call cannot lead to invoking null.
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
