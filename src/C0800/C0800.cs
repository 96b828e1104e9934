/*
 * Wraps a device command whose request is empty and whose reply holds ten production values: four
 * signed bytes followed by six Int16 fields. Send enqueues a CmdEntry holding the empty request
 * buffer and names Callback as the completion hook. Callback creates a new Data and reads the
 * reply buffer into its fields. It then either hands that Data to the blocked Send through an
 * AutoResetEvent and three shared fields or raises Handler.
 */
using System;
using System.Threading;
using System.IO;
using IA.Common.StandardCommunication;
using TestLibrary;


namespace C0800
{
    /// <summary>
    /// Request data: just an acknowledge,no function
    /// 
    /// Reply data:  Returns production parameters
    /// </summary>
    public class Data
    {
        #region Members

        

		/// <summary>
		/// Command identifier passed to CmdEntry; the constructor sets it and Callback overwrites
		/// it with the id it receives.
		/// </summary>
		private UInt16 id;

        /// <summary>
        /// Signed one-byte fields, range -128 to 127, read first from the reply.
        /// </summary>
        public  SByte internalp0rHWMajor;
        public  SByte internalp1rHWMinor;
        public  SByte internalp2rFW_MCU;
        public  SByte internalp3rFW_DSP;
        /// <summary>
        /// Six Int16 fields read after the four bytes; this code stores them as raw numbers without
        /// decoding dates or times.
        /// </summary>
        public  Int16 internalp4rFW_MCU_Date;
        public  Int16 internalp5rFW_MCU_Time;
        public  Int16 internalp6rFW_DSP_Date;
        public  Int16 internalp7rFW_DSP_Time;
        public  Int16 internalp8rCalib_Date;
        public  Int16 internalp9rNext_Calib_Date;



        public UInt16 Id
        {
            get { return id; }
            set { id = value; }
        }

        public SByte p0rHWMajor()
        {
           return internalp0rHWMajor;
        }
        public void  p0rHWMajor(SByte p0rHWMajor)
        {
            internalp0rHWMajor = p0rHWMajor;
        }



        public SByte p1rHWMinor()
        {
           return internalp1rHWMinor;
        }
        public void  p1rHWMinor(SByte p1rHWMinor)
        {
            internalp1rHWMinor = p1rHWMinor;
        }



        public SByte p2rFW_MCU()
        {
           return internalp2rFW_MCU;
        }
        public void  p2rFW_MCU(SByte p2rFW_MCU)
        {
            internalp2rFW_MCU = p2rFW_MCU;
        }



        public SByte p3rFW_DSP()
        {
           return internalp3rFW_DSP;
        }
        public void  p3rFW_DSP(SByte p3rFW_DSP)
        {
            internalp3rFW_DSP = p3rFW_DSP;
        }



        public Int16 p4rFW_MCU_Date()
        {
           return internalp4rFW_MCU_Date;
        }
        public void  p4rFW_MCU_Date(Int16 p4rFW_MCU_Date)
        {
            internalp4rFW_MCU_Date = p4rFW_MCU_Date;
        }



        public Int16 p5rFW_MCU_Time()
        {
           return internalp5rFW_MCU_Time;
        }
        public void  p5rFW_MCU_Time(Int16 p5rFW_MCU_Time)
        {
            internalp5rFW_MCU_Time = p5rFW_MCU_Time;
        }



        public Int16 p6rFW_DSP_Date()
        {
           return internalp6rFW_DSP_Date;
        }
        public void  p6rFW_DSP_Date(Int16 p6rFW_DSP_Date)
        {
            internalp6rFW_DSP_Date = p6rFW_DSP_Date;
        }



        public Int16 p7rFW_DSP_Time()
        {
           return internalp7rFW_DSP_Time;
        }
        public void  p7rFW_DSP_Time(Int16 p7rFW_DSP_Time)
        {
            internalp7rFW_DSP_Time = p7rFW_DSP_Time;
        }



        public Int16 p8rCalib_Date()
        {
           return internalp8rCalib_Date;
        }
        public void  p8rCalib_Date(Int16 p8rCalib_Date)
        {
            internalp8rCalib_Date = p8rCalib_Date;
        }



        public Int16 p9rNext_Calib_Date()
        {
           return internalp9rNext_Calib_Date;
        }
        public void  p9rNext_Calib_Date(Int16 p9rNext_Calib_Date)
        {
            internalp9rNext_Calib_Date = p9rNext_Calib_Date;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Members will get default values.
        /// </summary>
        public Data()
        {
            // In Send's timeout message the Id 2048 is printed in hex as 0800; the request has no
            // fields to set.
            Id = 2048;
            SetParameters();
		}

        #endregion

        #region SetParameters and GetParameters
		public  void SetParameters()
		{
		}
            


		/// <summary>
		/// No request fields exist, so this only rewinds the buffer.
		/// </summary>
		public  void SetParameters(Parameters parameters)
		{           
            parameters.Position = 0;
        }
        /// <summary>
        /// Reads four SByte values, then six Int16 values, starting at position 0. The order and
        /// widths must match the reply layout and GetReplyParameters, or every following field is
        /// misaligned.
        /// </summary>
        public void SetReplyParameters(Parameters parameters)
        {
           parameters.Position = 0;
            internalp0rHWMajor = parameters.ReadSByte();
            internalp1rHWMinor = parameters.ReadSByte();
            internalp2rFW_MCU = parameters.ReadSByte();
            internalp3rFW_DSP = parameters.ReadSByte();
            internalp4rFW_MCU_Date = parameters.ReadInt16();
            internalp5rFW_MCU_Time = parameters.ReadInt16();
            internalp6rFW_DSP_Date = parameters.ReadInt16();
            internalp7rFW_DSP_Time = parameters.ReadInt16();
            internalp8rCalib_Date = parameters.ReadInt16();
            internalp9rNext_Calib_Date = parameters.ReadInt16();       
        }



		/// <summary>
		/// A new empty buffer each call; Send uses this object's identity to recognise its own
		/// reply.
		/// </summary>
		public Parameters GetParameters()
		{
			Parameters parameters = new Parameters();

            return parameters;
        }
        /// <summary>
        /// Mirrors SetReplyParameters field for field, so a written buffer reads back to the same
        /// values.
        /// </summary>
        public Parameters GetReplyParameters()
        {
            Parameters parameters = new Parameters();
            parameters.Write(internalp0rHWMajor);
            parameters.Write(internalp1rHWMinor);
            parameters.Write(internalp2rFW_MCU);
            parameters.Write(internalp3rFW_DSP);
            parameters.Write(internalp4rFW_MCU_Date);
            parameters.Write(internalp5rFW_MCU_Time);
            parameters.Write(internalp6rFW_DSP_Date);
            parameters.Write(internalp7rFW_DSP_Time);
            parameters.Write(internalp8rCalib_Date);
            parameters.Write(internalp9rNext_Calib_Date);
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
	/// One event and one set of hand-off fields per instance; blocking Sends running at the same
	/// time on one instance share them.
	/// </summary>
	public class C0800
	{
		#region Members
		CmdQueue cmdQueue;
		IStandardCommunication communication;
		public event EventHandler<Args> Handler;
		/// <summary>
		/// Auto-reset: each Set releases one WaitOne, then re-arms.
		/// </summary>
		private AutoResetEvent cmdHandled = new AutoResetEvent(false);
		/// <summary>
		/// Written by Callback before signalling and read by Send after waking.
		/// </summary>
		Data blockingData;
		Parameters blockingParameters;
		Exception blockingException;
		#endregion

		#region Constructors
		/// <summary>
		/// Leaves cmdQueue null, so Send on such an instance throws NullReferenceException at
		/// Enqueue.
		/// </summary>
		public C0800()
		{
			communication = null;
			cmdQueue = null;
		}
		public C0800(ref IStandardCommunication comm, ref CmdQueue cmdQueue)
		{
			this.communication = comm;
			this.cmdQueue = cmdQueue;
		}
		#endregion

		#region Send
		/// <summary>
		/// Blocking mode returns the Data Callback filled from the reply; non-blocking mode returns
		/// the argument straight away, and the reply arrives through Handler.
		/// </summary>
		public Data Send(Data data, bool isBlocking = true)
		{
			Parameters parameters = data.GetParameters();
			CmdEntry cmdEntry = new CmdEntry(data.Id, parameters, null, 0, Callback, isBlocking);

			cmdQueue.Enqueue(cmdEntry);

			// Each pass waits up to 2500 ms afresh; a stale signal restarts the wait, so the total
			// can exceed 2.5 seconds.
			while (isBlocking && cmdHandled.WaitOne(2500))
			{
				// Replies whose Callback got a different Parameters object belong to an earlier
				// send and are skipped.
				if (!ReferenceEquals(blockingParameters, parameters))
				{
					continue; // the late reply to an earlier send
				}
				if (blockingException != null)
				{
					// Rethrows the queue's recorded error on the caller's thread.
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
			// The returned argument keeps zero in every field; only Callback's new Data carries
			// the reply values.
			return data;
		}

		/// <summary>
		/// Convenience overload; with no request values it only builds a default Data.
		/// </summary>
		public Data Send(
			bool isBlocking = true)
		{
			Data d = new Data(
				);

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
			// A new Data per reply, so results already handed out stay unchanged.
			Data data = new Data();
			data.Id = id;

			data.SetParameters(parameters);
			data.SetReplyParameters(replyParameters);
			
			if (isBlocking)
			{
				// All three slots are set before Set so the woken Send reads a matching set.
				blockingData = data;
				blockingException = cmdQueue.LatestException;
				blockingParameters = parameters;
				cmdHandled.Set();
			}
			else
			{
				// The local copy keeps a concurrent unsubscribe from leading to invoking null
				// after the check.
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
