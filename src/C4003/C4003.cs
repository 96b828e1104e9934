/*
 * Wraps a device command whose request carries one Int16 module code plus a bulk stream, and whose
 * reply carries no parameter values. Send writes the module code, makes sure the Data has a Bulk,
 * and passes that Bulk's stream to the CmdEntry it enqueues, with Callback as the completion hook.
 * Callback rebuilds a Data from the request buffer and wraps the stream it receives in a new Bulk.
 * It then wakes the blocked Send through an AutoResetEvent and three shared fields or raises
 * Handler.
 */
using System;
using System.Threading;
using System.IO;
using IA.Common.StandardCommunication;
using TestLibrary;

namespace C4003
{
    /// <summary>
    /// Request data: Requests a program download to the flash memory of the device. 
    /// 
    /// Note that only one program at a time can be updated and the earlier uploaded program will be destroyed.
    /// 
    /// Reply data: returns nothing.
    /// </summary>
    public class Data
    {
        #region Members

        

		private UInt16 id;

        public  Int16 internalp0Module;
        /// <summary>
        /// Bulk payload; Send creates one when null, and Callback gives its new Data one that wraps
        /// the stream it receives.
        /// </summary>
        public Bulk.Bulk bulk;


        public UInt16 Id
        {
            get { return id; }
            set { id = value; }
        }

        public InternalEnums.ep0Module p0Module()
        {
           return (InternalEnums.ep0Module)internalp0Module;
        }
        public void  p0Module(Int16 p0Module)
        {
            internalp0Module = p0Module;
        }
        public void p0Module(InternalEnums.ep0Module p0Module)
        {
           internalp0Module = (Int16)p0Module;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Members will get default values.
        /// </summary>
        public Data()
        {
            // In Send's timeout message the Id 16387 is printed in hex as 4003.
            Id = 16387;
            SetParameters(0);
		}

        /// <summary>
        /// Updates all members.
        /// </summary>
        /// <param name="p0Module">Program type</param>
        public Data(Int16 p0Module)
        {
            Id = 16387;
            SetParameters(p0Module);
        }
        #endregion

        #region SetParameters and GetParameters

        /// <summary>
        /// Updates all members.
        /// </summary>
        /// <param name="p0Module">Program type</param>
        public void SetParameters(Int16 p0Module)
        {
            internalp0Module = p0Module;
        }
            


		/// <summary>
		/// Rewinds, then reads the one Int16 that GetParameters writes.
		/// </summary>
		public  void SetParameters(Parameters parameters)
		{           
            parameters.Position = 0;
			internalp0Module = parameters.ReadInt16();
		}
        /// <summary>
        /// The reply has no fields, so this only rewinds the buffer.
        /// </summary>
        public void SetReplyParameters(Parameters parameters)
        {
           parameters.Position = 0;
        }



		public Parameters GetParameters()
		{
			Parameters parameters = new Parameters();

			parameters.Write(internalp0Module);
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
	/// Single named code for the module field; it returns 13312.
	/// </summary>
	public class ep0Module
	{
		public static Int16 e0ProgramTypeTitanImpedance()
		{
			return 13312;
		}

		
	}

	/// <summary>
	/// One event and one set of hand-off fields per instance, shared by blocking Sends running at
	/// the same time on it.
	/// </summary>
	public class C4003
	{
		#region Members
		CmdQueue cmdQueue;
		IStandardCommunication communication;
		public event EventHandler<Args> Handler;
		private AutoResetEvent cmdHandled = new AutoResetEvent(false);
		Data blockingData;
		Parameters blockingParameters;
		Exception blockingException;
		public ep0Module ep0Module;
		#endregion

		#region Constructors
		public C4003()
		{
			communication = null;
			cmdQueue = null;
		}
		public C4003(ref IStandardCommunication comm, ref CmdQueue cmdQueue)
		{
			this.communication = comm;
			this.cmdQueue = cmdQueue;
		}
		#endregion

		#region Send
		public Data Send(Data data, bool isBlocking = true)
		{
			Parameters parameters = data.GetParameters();
			// Ensures there is a stream for CmdEntry; without it the GetStream call would throw
			// NullReferenceException.
			if (data.bulk == null)
            {
                data.bulk = new Bulk.Bulk();    
            }           
            // Bulk length goes in as 0 even though a stream is attached.
            CmdEntry cmdEntry = new CmdEntry(data.Id, parameters, data.bulk.GetStream(), 0, Callback, isBlocking);

			cmdQueue.Enqueue(cmdEntry);

			// Each pass waits up to 2500 ms afresh; stale signals restart the wait, so the total
			// can exceed 2.5 seconds.
			while (isBlocking && cmdHandled.WaitOne(2500))
			{
				// Only a reply whose Callback received this exact Parameters object ends the wait.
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
			// Non-blocking: returns the caller's own Data with the Bulk it was sent with, not the
			// reply's.
			return data;
		}

		/// <summary>
		/// Sends, then calls ToFile(bulkPath) on the bulk of the Data that Send returned. In
		/// blocking mode that Bulk wraps the stream given to Callback; in non-blocking mode it is
		/// the one assigned here before sending. A timeout or queued error throws from Send before
		/// ToFile runs.
		/// </summary>
		public Data Send(
			Int16 p0Module,
			string bulkPath,
			bool isBlocking = true)
		{
			Data d = new Data(p0Module);
            d.bulk = new Bulk.Bulk();
			d = Send(d, isBlocking);
			d.bulk.ToFile(bulkPath);
			return d;
		}

		public Data Send(
			Int16 p0Module,
			bool isBlocking = true)
		{
			Data d = new Data(
				p0Module);
			// Always replaces any Bulk with a new one before sending.
			d.bulk = new Bulk.Bulk();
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
			// Wraps the stream passed in; this Bulk is what blocking callers and Handler
			// subscribers receive.
			data.bulk = new Bulk.Bulk(bulk);
			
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
				// The local copy keeps an unsubscribe after the null check from leading to
				// invoking null.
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
