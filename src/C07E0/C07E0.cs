/*
 * Wraps a device command whose request is empty and whose reply holds ten identification fields:
 * four type codes, five serial numbers and a firmware version. Send enqueues a CmdEntry with the
 * empty buffer from GetParameters and names Callback as the completion hook. Callback builds a new
 * Data and parses the reply buffer into the ten fields. It then either wakes the blocked Send
 * through an AutoResetEvent and three shared fields or raises Handler. The four classes of static
 * methods supply named Int16 codes that the type fields can be compared with.
 */
using System;
using System.Threading;
using System.IO;
using IA.Common.StandardCommunication;
using TestLibrary;


namespace C07E0
{
    /// <summary>
    /// Request data: just an acknowledge,no function
    /// 
    /// Reply data: results an identification of AC-transducer, Bone transducer and shoulder box/BERA amp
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
        /// Type codes read from the reply as Int16; compare them with the values returned by the
        /// static code classes below.
        /// </summary>
        public  Int16 internalp0rProbetype;
        public  Int16 internalp1rStereotransducertype;
        public  Int16 internalp2rMono_contra_transducertype;
        public  Int16 internalp3rShoulder_box_pre_amptype;

        /// <summary>
        /// Serial numbers, read as Int32 after the four type codes.
        /// </summary>
        public  Int32 internalp4rProbeserialnumber;
        public  Int32 internalp5rStereotransducerserialnumber;
        public  Int32 internalp6rMono_contra_transducerserialnumber;
        public  Int32 internalp7rShoulder_box_pre_ampserialnumber;
        public  Int32 internalp8rMainboardserialnumber;
        /// <summary>
        /// Final reply field, read after all five serial numbers.
        /// </summary>
        public  Int16 internalp9rFWversion;



        public UInt16 Id
        {
            get { return id; }
            set { id = value; }
        }
        /// <summary>
        /// Casts without a range check; a code with no named member in the enum still returns, as
        /// an unnamed enum value.
        /// </summary>
        public InternalEnums.ep0rProbetype p0rProbetype()
        {
           return (InternalEnums.ep0rProbetype)internalp0rProbetype;
        }
        public void  p0rProbetype(Int16 p0rProbetype)
        {
            internalp0rProbetype = p0rProbetype;
        }
        /// <summary>
        /// Stores the enum converted to Int16, the width used on the wire.
        /// </summary>
        public void p0rProbetype(InternalEnums.ep0rProbetype p0rProbetype)
        {
           internalp0rProbetype = (Int16)p0rProbetype;
        }
        public InternalEnums.ep1rStereotransducertype p1rStereotransducertype()
        {
           return (InternalEnums.ep1rStereotransducertype)internalp1rStereotransducertype;
        }
        public void  p1rStereotransducertype(Int16 p1rStereotransducertype)
        {
            internalp1rStereotransducertype = p1rStereotransducertype;
        }
        public void p1rStereotransducertype(InternalEnums.ep1rStereotransducertype p1rStereotransducertype)
        {
           internalp1rStereotransducertype = (Int16)p1rStereotransducertype;
        }
        public InternalEnums.ep2rMono_contra_transducertype p2rMono_contra_transducertype()
        {
           return (InternalEnums.ep2rMono_contra_transducertype)internalp2rMono_contra_transducertype;
        }
        public void  p2rMono_contra_transducertype(Int16 p2rMono_contra_transducertype)
        {
            internalp2rMono_contra_transducertype = p2rMono_contra_transducertype;
        }
        public void p2rMono_contra_transducertype(InternalEnums.ep2rMono_contra_transducertype p2rMono_contra_transducertype)
        {
           internalp2rMono_contra_transducertype = (Int16)p2rMono_contra_transducertype;
        }
        public InternalEnums.ep3rShoulder_box_pre_amptype p3rShoulder_box_pre_amptype()
        {
           return (InternalEnums.ep3rShoulder_box_pre_amptype)internalp3rShoulder_box_pre_amptype;
        }
        public void  p3rShoulder_box_pre_amptype(Int16 p3rShoulder_box_pre_amptype)
        {
            internalp3rShoulder_box_pre_amptype = p3rShoulder_box_pre_amptype;
        }
        public void p3rShoulder_box_pre_amptype(InternalEnums.ep3rShoulder_box_pre_amptype p3rShoulder_box_pre_amptype)
        {
           internalp3rShoulder_box_pre_amptype = (Int16)p3rShoulder_box_pre_amptype;
        }


        public Int32 p4rProbeserialnumber()
        {
           return internalp4rProbeserialnumber;
        }
        public void  p4rProbeserialnumber(Int32 p4rProbeserialnumber)
        {
            internalp4rProbeserialnumber = p4rProbeserialnumber;
        }

        public Int32 p5rStereotransducerserialnumber()
        {
           return internalp5rStereotransducerserialnumber;
        }
        public void  p5rStereotransducerserialnumber(Int32 p5rStereotransducerserialnumber)
        {
            internalp5rStereotransducerserialnumber = p5rStereotransducerserialnumber;
        }

        public Int32 p6rMono_contra_transducerserialnumber()
        {
           return internalp6rMono_contra_transducerserialnumber;
        }
        public void  p6rMono_contra_transducerserialnumber(Int32 p6rMono_contra_transducerserialnumber)
        {
            internalp6rMono_contra_transducerserialnumber = p6rMono_contra_transducerserialnumber;
        }

        public Int32 p7rShoulder_box_pre_ampserialnumber()
        {
           return internalp7rShoulder_box_pre_ampserialnumber;
        }
        public void  p7rShoulder_box_pre_ampserialnumber(Int32 p7rShoulder_box_pre_ampserialnumber)
        {
            internalp7rShoulder_box_pre_ampserialnumber = p7rShoulder_box_pre_ampserialnumber;
        }

        public Int32 p8rMainboardserialnumber()
        {
           return internalp8rMainboardserialnumber;
        }
        public void  p8rMainboardserialnumber(Int32 p8rMainboardserialnumber)
        {
            internalp8rMainboardserialnumber = p8rMainboardserialnumber;
        }

        public Int16 p9rFWversion()
        {
           return internalp9rFWversion;
        }
        public void  p9rFWversion(Int16 p9rFWversion)
        {
            internalp9rFWversion = p9rFWversion;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Members will get default values.
        /// </summary>
        public Data()
        {
            // In Send's timeout message the Id 2016 is printed in hex as 07E0. The parameterless
            // SetParameters call leaves every field at zero because the request has nothing to
            // set.
            Id = 2016;
            SetParameters();
		}

        #endregion

        #region SetParameters and GetParameters
		public  void SetParameters()
		{
		}
            


		/// <summary>
		/// The request has no fields, so this only rewinds the buffer.
		/// </summary>
		public  void SetParameters(Parameters parameters)
		{           
            parameters.Position = 0;
        }
        /// <summary>
        /// Reads ten values in fixed order: four Int16 type codes, five Int32 serial numbers, then
        /// one Int16 version. Order and widths must match the reply layout and GetReplyParameters,
        /// since swapping any two fields shifts every later one. Rewinding first keeps earlier
        /// reads of the same buffer from offsetting this one.
        /// </summary>
        public void SetReplyParameters(Parameters parameters)
        {
           parameters.Position = 0;
            internalp0rProbetype = parameters.ReadInt16();
            internalp1rStereotransducertype = parameters.ReadInt16();
            internalp2rMono_contra_transducertype = parameters.ReadInt16();
            internalp3rShoulder_box_pre_amptype = parameters.ReadInt16();
            internalp4rProbeserialnumber = parameters.ReadInt32();
            internalp5rStereotransducerserialnumber = parameters.ReadInt32();
            internalp6rMono_contra_transducerserialnumber = parameters.ReadInt32();
            internalp7rShoulder_box_pre_ampserialnumber = parameters.ReadInt32();
            internalp8rMainboardserialnumber = parameters.ReadInt32();
            internalp9rFWversion = parameters.ReadInt16();       
        }



		/// <summary>
		/// Returns a new, empty buffer per call; Send recognises its own reply by the identity of
		/// this object, so each request needs its own instance.
		/// </summary>
		public Parameters GetParameters()
		{
			Parameters parameters = new Parameters();

            return parameters;
        }
        /// <summary>
        /// Writes the fields in the order SetReplyParameters reads them, so reading this buffer
        /// back restores the same values.
        /// </summary>
        public Parameters GetReplyParameters()
        {
            Parameters parameters = new Parameters();
            parameters.Write(internalp0rProbetype);
            parameters.Write(internalp1rStereotransducertype);
            parameters.Write(internalp2rMono_contra_transducertype);
            parameters.Write(internalp3rShoulder_box_pre_amptype);
            parameters.Write(internalp4rProbeserialnumber);
            parameters.Write(internalp5rStereotransducerserialnumber);
            parameters.Write(internalp6rMono_contra_transducerserialnumber);
            parameters.Write(internalp7rShoulder_box_pre_ampserialnumber);
            parameters.Write(internalp8rMainboardserialnumber);
            parameters.Write(internalp9rFWversion);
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
	/// Each method returns a fixed Int16 code, and the code is not the index in the name: e3CIR55
	/// returns 4 and e10IOWALPC returns 2051. e13BERAphone and e15BERAPhone both return 25088, so
	/// that code read from the device cannot be mapped back to a single name.
	/// </summary>
	public class ep0rProbetype
	{
		public static Int16 e0Notconnectedundefined()
		{
			return 0;
		}

		
		public static Int16 e1IOWProbe()
		{
			return 1;
		}

		
		public static Int16 e2TDH39()
		{
			return 2;
		}

		
		public static Int16 e3CIR55()
		{
			return 4;
		}

		
		public static Int16 e4EarTone3A()
		{
			return 8;
		}

		
		public static Int16 e5EarTone5A()
		{
			return 16;
		}

		
		public static Int16 e6HDA200()
		{
			return 32;
		}

		
		public static Int16 e7HDA280()
		{
			return 64;
		}

		
		public static Int16 e8EarCupsSanibel()
		{
			return 128;
		}

		
		public static Int16 e9DD45()
		{
			return 256;
		}

		
		public static Int16 e10IOWALPC()
		{
			return 2051;
		}

		
		public static Int16 e11IP30()
		{
			return 8240;
		}

		
		public static Int16 e12HDA300()
		{
			return 17152;
		}

		
		public static Int16 e13BERAphone()
		{
			return 25088;
		}

		
		public static Int16 e14IP30EarCupsSanibel()
		{
			return 28801;
		}

		
		public static Int16 e15BERAPhone()
		{
			return 25088;
		}

		
	}

	/// <summary>
	/// Same codes as the probe list without its 2051 entry, so names from e10 on sit one index
	/// lower. For example, e10IP30 here and e11IP30 in the probe list both return 8240.
	/// </summary>
	public class ep1rStereotransducertype
	{
		public static Int16 e0Notconnectedundefined()
		{
			return 0;
		}

		
		public static Int16 e1IOWProbe()
		{
			return 1;
		}

		
		public static Int16 e2TDH39()
		{
			return 2;
		}

		
		public static Int16 e3CIR55()
		{
			return 4;
		}

		
		public static Int16 e4EarTone3A()
		{
			return 8;
		}

		
		public static Int16 e5EarTone5A()
		{
			return 16;
		}

		
		public static Int16 e6HDA200()
		{
			return 32;
		}

		
		public static Int16 e7HDA280()
		{
			return 64;
		}

		
		public static Int16 e8EarCupsSanibel()
		{
			return 128;
		}

		
		public static Int16 e9DD45()
		{
			return 256;
		}

		
		public static Int16 e10IP30()
		{
			return 8240;
		}

		
		public static Int16 e11HDA300()
		{
			return 17152;
		}

		
		public static Int16 e12BERAphone()
		{
			return 25088;
		}

		
		public static Int16 e13IP30EarCupsSanibel()
		{
			return 28801;
		}

		
		public static Int16 e14BERAPhone()
		{
			return 25088;
		}

		
	}

	/// <summary>
	/// Returns, name for name, the same codes as ep1rStereotransducertype.
	/// </summary>
	public class ep2rMono_contra_transducertype
	{
		public static Int16 e0Notconnectedundefined()
		{
			return 0;
		}

		
		public static Int16 e1IOWProbe()
		{
			return 1;
		}

		
		public static Int16 e2TDH39()
		{
			return 2;
		}

		
		public static Int16 e3CIR55()
		{
			return 4;
		}

		
		public static Int16 e4EarTone3A()
		{
			return 8;
		}

		
		public static Int16 e5EarTone5A()
		{
			return 16;
		}

		
		public static Int16 e6HDA200()
		{
			return 32;
		}

		
		public static Int16 e7HDA280()
		{
			return 64;
		}

		
		public static Int16 e8EarCupsSanibel()
		{
			return 128;
		}

		
		public static Int16 e9DD45()
		{
			return 256;
		}

		
		public static Int16 e10IP30()
		{
			return 8240;
		}

		
		public static Int16 e11HDA300()
		{
			return 17152;
		}

		
		public static Int16 e12BERAphone()
		{
			return 25088;
		}

		
		public static Int16 e13IP30EarCupsSanibel()
		{
			return 28801;
		}

		
		public static Int16 e14BERAPhone()
		{
			return 25088;
		}

		
	}

	/// <summary>
	/// Codes for the shoulder box field. e3IOWALPC returns 2051, the same code as e10IOWALPC in the
	/// probe list, and e6BERAphone shares 25088 with the transducer lists.
	/// </summary>
	public class ep3rShoulder_box_pre_amptype
	{
		public static Int16 e0Notconnectedundefined()
		{
			return 0;
		}

		
		public static Int16 e1IMPSB()
		{
			return 1;
		}

		
		public static Int16 e2ABRPreAmp()
		{
			return 2;
		}

		
		public static Int16 e3IOWALPC()
		{
			return 2051;
		}

		
		public static Int16 e4IOWAGSISB()
		{
			return 2054;
		}

		
		public static Int16 e5IOWAROMESB()
		{
			return 2058;
		}

		
		public static Int16 e6BERAphone()
		{
			return 25088;
		}

		
	}

	/// <summary>
	/// One instance holds a single event and one set of hand-off fields, so blocking Sends running
	/// at the same time on the same instance share them.
	/// </summary>
	public class C07E0
	{
		#region Members
		CmdQueue cmdQueue;
		IStandardCommunication communication;
		public event EventHandler<Args> Handler;
		/// <summary>
		/// Auto-reset: each Set releases one waiting WaitOne and re-arms; Callback sets it once per
		/// blocking reply.
		/// </summary>
		private AutoResetEvent cmdHandled = new AutoResetEvent(false);
		/// <summary>
		/// Slots Callback fills before signalling and Send reads after waking.
		/// </summary>
		Data blockingData;
		Parameters blockingParameters;
		Exception blockingException;
		public ep0rProbetype ep0rProbetype;
		public ep1rStereotransducertype ep1rStereotransducertype;
		public ep2rMono_contra_transducertype ep2rMono_contra_transducertype;
		public ep3rShoulder_box_pre_amptype ep3rShoulder_box_pre_amptype;
		#endregion

		#region Constructors
		/// <summary>
		/// Leaves cmdQueue null, so Send on such an instance throws NullReferenceException at
		/// Enqueue.
		/// </summary>
		public C07E0()
		{
			communication = null;
			cmdQueue = null;
		}
		public C07E0(ref IStandardCommunication comm, ref CmdQueue cmdQueue)
		{
			this.communication = comm;
			this.cmdQueue = cmdQueue;
		}
		#endregion

		#region Send
		/// <summary>
		/// Blocking mode returns the Data that Callback filled from the reply; non-blocking mode
		/// returns the argument at once, and the reply comes through Handler.
		/// </summary>
		public Data Send(Data data, bool isBlocking = true)
		{
			Parameters parameters = data.GetParameters();
			// The request goes without a bulk stream and with a bulk length of 0; its payload is
			// the empty buffer.
			CmdEntry cmdEntry = new CmdEntry(data.Id, parameters, null, 0, Callback, isBlocking);

			cmdQueue.Enqueue(cmdEntry);

			// Every pass waits up to 2500 ms from the start, and a false from WaitOne ends the
			// loop. A stale signal restarts that full wait, so the total can exceed 2.5 seconds.
			while (isBlocking && cmdHandled.WaitOne(2500))
			{
				// Only a reply whose Callback received this exact Parameters object counts;
				// signals from earlier sends are skipped.
				if (!ReferenceEquals(blockingParameters, parameters))
				{
					continue; // the late reply to an earlier send
				}
				if (blockingException != null)
				{
					// The queue's recorded error for this reply surfaces here as an exception on
					// the caller's thread.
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
			// The returned argument still has all ten fields at zero, because only the Data built
			// in Callback is filled from the reply.
			return data;
		}

		/// <summary>
		/// Convenience overload; the request has no values, so it only builds a default Data.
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
			// A new Data per reply, so data handed to an earlier caller or event subscriber is
			// never overwritten.
			Data data = new Data();
			data.Id = id;

			data.SetParameters(parameters);
			// This is where the identification fields get their values; the request buffer adds
			// nothing.
			data.SetReplyParameters(replyParameters);
			
			if (isBlocking)
			{
				// All three slots are set before Set, so Send reads a matching set once it wakes.
				blockingData = data;
				// Captures the queue's latest error at reply time; null lets Send return data.
				blockingException = cmdQueue.LatestException;
				blockingParameters = parameters;
				cmdHandled.Set();
			}
			else
			{
				// The local copy keeps a concurrent unsubscribe between the null check and the
				// call from leading to invoking null.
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
