using System;
using System.Threading;
using System.IO;
using IA.Common.StandardCommunication;
using TestLibrary;

namespace C07A1
{
    /// <summary>
    /// Request data: pressurization control.
    /// 
    /// Reply data: returns nothing.
    /// </summary>
    public class Data
    {
        #region Members

		private UInt16 id;

        public  Int16 internalp0Targetpressure_700to400daPa_;
        public  Int16 internalp1Pumpmode;
        public  Int16 internalp2Pressuretolerance_2_50daPa_;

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
            Id = 0x07A1;
            SetParameters(0, 0, 0);
		}

        /// <summary>
        /// Updates all members.
        /// </summary>
        /// <param name="p0Targetpressure_700to400daPa_">target pressure, -700 to 400 daPa</param>
        /// <param name="p1Pumpmode">pump mode</param>
        /// <param name="p2Pressuretolerance_2_50daPa_">pressure tolerance, 2 to 50 daPa</param>
        public Data(Int16 p0Targetpressure_700to400daPa_, Int16 p1Pumpmode, Int16 p2Pressuretolerance_2_50daPa_)
        {
            Id = 0x07A1;
            SetParameters(p0Targetpressure_700to400daPa_, p1Pumpmode, p2Pressuretolerance_2_50daPa_);
        }
        #endregion

        #region SetParameters and GetParameters

        /// <summary>
        /// Updates all members.
        /// </summary>
        /// <param name="p0Targetpressure_700to400daPa_">target pressure, -700 to 400 daPa</param>
        /// <param name="p1Pumpmode">pump mode</param>
        /// <param name="p2Pressuretolerance_2_50daPa_">pressure tolerance, 2 to 50 daPa</param>
        public void SetParameters(Int16 p0Targetpressure_700to400daPa_, Int16 p1Pumpmode, Int16 p2Pressuretolerance_2_50daPa_)
        {
            // Values are stored as given; the ranges in the names are not checked here.
            internalp0Targetpressure_700to400daPa_ = p0Targetpressure_700to400daPa_;
            internalp1Pumpmode = p1Pumpmode;
            internalp2Pressuretolerance_2_50daPa_ = p2Pressuretolerance_2_50daPa_;
        }

		public  void SetParameters(Parameters parameters)
		{
            // Rewinds so the values are read from the start, in the order GetParameters writes
            // them.
            parameters.Position = 0;
			internalp0Targetpressure_700to400daPa_ = parameters.ReadInt16();
			internalp1Pumpmode = parameters.ReadInt16();
			internalp2Pressuretolerance_2_50daPa_ = parameters.ReadInt16();
		}
        public void SetReplyParameters(Parameters parameters)
        {
           parameters.Position = 0;
        }

		public Parameters GetParameters()
		{
			Parameters parameters = new Parameters();

			parameters.Write(internalp0Targetpressure_700to400daPa_);
			parameters.Write(internalp1Pumpmode);
			parameters.Write(internalp2Pressuretolerance_2_50daPa_);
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

	public class C07A1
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
		/// <summary>
		/// Send needs a queue; with this constructor cmdQueue stays null.
		/// </summary>
		public C07A1()
		{
			communication = null;
			cmdQueue = null;
		}
		public C07A1(ref IStandardCommunication comm, ref CmdQueue cmdQueue)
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

			// Each wake-up restarts the 2500 ms wait, so a stale reply arriving first can stretch
			// the total wait past 2.5 s. With isBlocking false the short-circuit skips the wait
			// entirely.
			while (isBlocking && cmdHandled.WaitOne(2500))
			{
				// The wait ends only when the callback received the very Parameters instance built
				// above. The event is shared, so a reply left over from a timed-out send can
				// signal it first.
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
			// A non-blocking send returns the request as given; the result arrives later through
			// Handler.
			return data;
		}

		public Data Send(
			Int16 p0Targetpressure_700to400daPa_,
			Int16 p1Pumpmode,
			Int16 p2Pressuretolerance_2_50daPa_,
			bool isBlocking = true)
		{
			Data d = new Data(
				p0Targetpressure_700to400daPa_,
				p1Pumpmode,
				p2Pressuretolerance_2_50daPa_);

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
			// The reply carries no data, so the Data handed back is rebuilt from the request
			// parameters.
			Data data = new Data();
			data.Id = id;

			data.SetParameters(parameters);
			data.SetReplyParameters(replyParameters);

			if (isBlocking)
			{
				blockingData = data;
				blockingException = cmdQueue.LatestException;
				blockingParameters = parameters;
				cmdHandled.Set();
			}
			else
			{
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
