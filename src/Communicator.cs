using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using IA.Common.StandardCommunication;
using IA.Common.StandardCommunication.Tools;
using IA.Common.UsbCommunication;


namespace TestLibrary {
    // Container for command communication classes
    public class Communicator: MarshalByRefObject
    {




		public C0403.C0403 C0403;
		public C040C.C040C C040C;
		public C040E.C040E C040E;
		public C07A0.C07A0 C07A0;
		public C07A1.C07A1 C07A1;
		public C07A2.C07A2 C07A2;
		public C07A3.C07A3 C07A3;
		public C07E0.C07E0 C07E0;
		public C0800.C0800 C0800;
		public C4003.C4003 C4003;
		public C8000.C8000 C8000;
		public C8003.C8003 C8003;
		public C8005.C8005 C8005;
		public E9690.E9690 E9690;
		public E16A0.E16A0 E16A0;
		public E16A1.E16A1 E16A1;
		
        // Strings for the GUI
        public string[] cmdNames = { "SetPCConnection", 
									 "BootDSP", 
									 "IsLicensed", 
									 "SetupandStartStimulation", 
									 "Setuppressurization", 
									 "Stopstimulation", 
									 "DownloadstimulusdatatoDSP", 
									 "GetHWconfigurationandFWversion", 
									 "GetMCUFirmware", 
									 "GetLicenseKey", 
									 "WriteCPUorDSPdata", 
									 "SetLicenseKey", 
									 "WriteBulktoDSP", 
									 "Eventpressureandresponsedatabulk",
									 "Eventpressure",
									 "Eventstimulationstopped"};
        /// <summary>
        /// Each entry lists the request parameters after "Parameters" and the reply fields after
        /// "Reply", one per CRLF-separated line. Reply field names carry an "r" after the index,
        /// for example p0rStatus. A command with no parameters or no reply fields has nothing
        /// between the headers.
        /// </summary>
        public string[] cmdDescriptions = { "Parameters\r\np0Type\r\np1Monitor\r\nReply\r\np0rStatus\r\n", 
											"Parameters\r\np0Code\r\nReply\r\np0rStatus\r\np1rError\r\n", 
											"Parameters\r\np0Module\r\np1Feature\r\nReply\r\np0rIsLicensed\r\n", 
											"Parameters\r\np0Activatechannel\r\np1Ch1Attenuation_range0_1200_0_120dB_\r\np2Ch2Attenuation_range0_1200_0_120dB_\r\np3Setoutputswitch\r\np4Setoutputextendedrange_20dB_\r\np5Inputgain_range0_10_11_65\r\np6Setinputdamping_20dB_\r\np7Enablejitterindatasaving\r\np8Inputsignaltype\r\np9Subblocksize_pressuresamplingrate_\r\np10Samplingfrequency\r\np11Useenvelopeonset\r\nReply\r\n", 
											"Parameters\r\np0Targetpressure_700to400daPa_\r\np1Pumpmode\r\np2Pressuretolerance_2_50daPa_\r\nReply\r\n", 
											"Parameters\r\np0Useenvelope_offset_\r\nReply\r\n", 
											"Parameters\r\np0Channel\r\np1Startaddress\r\np2Bulklengthinbytes\r\nReply\r\n", 
											"Parameters\r\nReply\r\np0rProbetype\r\np1rStereotransducertype\r\np2rMono_contra_transducertype\r\np3rShoulder_box_pre_amptype\r\np4rProbeserialnumber\r\np5rStereotransducerserialnumber\r\np6rMono_contra_transducerserialnumber\r\np7rShoulder_box_pre_ampserialnumber\r\np8rMainboardserialnumber\r\np9rFWversion\r\n", 
											"Parameters\r\nReply\r\np0rHWMajor\r\np1rHWMinor\r\np2rFW_MCU\r\np3rFW_DSP\r\np4rFW_MCU_Date\r\np5rFW_MCU_Time\r\np6rFW_DSP_Date\r\np7rFW_DSP_Time\r\np8rCalib_Date\r\np9rNext_Calib_Date\r\n", 
											"Parameters\r\np0Module\r\nReply\r\n", 
											"Parameters\r\nReply\r\n", 
											"Parameters\r\np0Module\r\nReply\r\np0rLicenseSaved\r\n", 
											"Parameters\r\np0Length\r\nReply\r\n", 
											"Parameters\r\np0Bulksizeinbytes\r\np1BulksizeMSB_notused_\r\np2Blockscalingfactor\r\np3MainboardpressuresensorADCvalue_12bit_\r\np4SafetypressuresensorADCvalue_12bit_\r\np5S_B_pre_amppressuresensorADCvalue_12bit_\r\nReply\r\n", 
											"Parameters\r\np0Mainboardpressuresensor\r\np1Safetypressuresensor\r\np2S_B_pre_amppressuresensor\r\nReply\r\n", 
											"Parameters\r\nReply\r\n" };

        IStandardCommunication communication;
        CmdQueue cmdQueue;

        /// <summary>
        /// This is the same list object as interpreter.CommandList. It stays null after the
        /// parameterless constructor.
        /// </summary>
        public List<CommandDefinition> commandList;
        private CommandInterpreter interpreter;

        // Constructor
        public Communicator() {
            communication = null;
            commandList = null;
        }

        /// <summary>
        /// pidFile is handed to CommandInterpreter, whose CommandList becomes the public
        /// commandList. The interpreter is kept for the cmdId lookups done by
        /// SetRealTimeEventReceiver.
        /// </summary>
        public Communicator(ushort id, string pidFile)
        {
            // The id is widened to int for UsbCommunication. Every ushort value fits, so no value
            // is lost.
            communication = new UsbCommunication((int)id);

            interpreter = new CommandInterpreter(pidFile);
            commandList = interpreter.CommandList;

            // cmdQueue has to be built after communication and before the command objects, since
            // each C-prefixed command receives both.
            cmdQueue = new CmdQueue(communication);

			C0403 = new C0403.C0403(ref communication, ref cmdQueue);
			C040C = new C040C.C040C(ref communication, ref cmdQueue);
			C040E = new C040E.C040E(ref communication, ref cmdQueue);
			C07A0 = new C07A0.C07A0(ref communication, ref cmdQueue);
			C07A1 = new C07A1.C07A1(ref communication, ref cmdQueue);
			C07A2 = new C07A2.C07A2(ref communication, ref cmdQueue);
			C07A3 = new C07A3.C07A3(ref communication, ref cmdQueue);
			C07E0 = new C07E0.C07E0(ref communication, ref cmdQueue);
			C0800 = new C0800.C0800(ref communication, ref cmdQueue);
			C4003 = new C4003.C4003(ref communication, ref cmdQueue);
			C8000 = new C8000.C8000(ref communication, ref cmdQueue);
			C8003 = new C8003.C8003(ref communication, ref cmdQueue);
			C8005 = new C8005.C8005(ref communication, ref cmdQueue);
			// The E-prefixed objects receive only communication, not the queue. They are the
			// handlers wired up in SetupEventReceivers.
			E9690 = new E9690.E9690(ref communication);
			E16A0 = new E16A0.E16A0(ref communication);
			E16A1 = new E16A1.E16A1(ref communication);
			
        }

		/// <summary>
		/// Convenience non-realtime commands
		/// </summary>

		/// <summary>
		/// Class representing a Non-realtime Command: Measurement_start_stop_command
		/// Description: Sets measurement start and stop.
		/// </summary>
		public C0403.Data C0403SetPCConnection(C0403.Data data, bool isBlocking = true)
        {
			// Every wrapper below forwards unchanged to the matching command object's Send.
			// isBlocking defaults to true in each of them.
			return C0403.Send(data, isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Measurement_start_stop_command
		/// Description: Sets measurement start and stop.
		/// </summary>
		public C0403.Data C0403SetPCConnection(short p0Type,
										   short p1Monitor, 
										   bool isBlocking = true)
        {
			return C0403.Send(p0Type,
									 p1Monitor, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_DSP
		/// Description: Boot DSP
		/// </summary>
		public C040C.Data C040CBootDSP(C040C.Data data, bool isBlocking = true)
        {
			return C040C.Send(data, isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_DSP
		/// Description: Boot DSP
		/// </summary>
		public C040C.Data C040CBootDSP(sbyte p0Code, 
										   bool isBlocking = true)
        {
			return C040C.Send(p0Code, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Feature_licensing_query
		/// Description: Is licensed
		/// </summary>
		public C040E.Data C040EIsLicensed(C040E.Data data, bool isBlocking = true)
        {
			return C040E.Send(data, isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Feature_licensing_query
		/// Description: Is licensed
		/// </summary>
		public C040E.Data C040EIsLicensed(short p0Module,
										   short p1Feature, 
										   bool isBlocking = true)
        {
			return C040E.Send(p0Module,
									 p1Feature, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Setup_and_start_stimulation
		/// Description: Activates the channels, sets the output switch and outputs the indicated signal with the specified modification.
		/// </summary>
		public C07A0.Data C07A0SetupandStartStimulation(C07A0.Data data, bool isBlocking = true)
        {
			return C07A0.Send(data, isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Setup_and_start_stimulation
		/// Description: Activates the channels, sets the output switch and outputs the indicated signal with the specified modification.
		/// </summary>
		public C07A0.Data C07A0SetupandStartStimulation(short p0Activatechannel,
										   short p1Ch1Attenuation_range0_1200_0_120dB_,
										   short p2Ch2Attenuation_range0_1200_0_120dB_,
										   short p3Setoutputswitch,
										   short p4Setoutputextendedrange_20dB_,
										   short p5Inputgain_range0_10_11_65,
										   short p6Setinputdamping_20dB_,
										   short p7Enablejitterindatasaving,
										   short p8Inputsignaltype,
										   short p9Subblocksize_pressuresamplingrate_,
										   short p10Samplingfrequency,
										   short p11Useenvelopeonset, 
										   bool isBlocking = true)
        {
			return C07A0.Send(p0Activatechannel,
									 p1Ch1Attenuation_range0_1200_0_120dB_,
									 p2Ch2Attenuation_range0_1200_0_120dB_,
									 p3Setoutputswitch,
									 p4Setoutputextendedrange_20dB_,
									 p5Inputgain_range0_10_11_65,
									 p6Setinputdamping_20dB_,
									 p7Enablejitterindatasaving,
									 p8Inputsignaltype,
									 p9Subblocksize_pressuresamplingrate_,
									 p10Samplingfrequency,
									 p11Useenvelopeonset, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Pressurization_control
		/// Description: Instructions
		/// </summary>
		public C07A1.Data C07A1Setuppressurization(C07A1.Data data, bool isBlocking = true)
        {
			return C07A1.Send(data, isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Pressurization_control
		/// Description: Instructions
		/// </summary>
		public C07A1.Data C07A1Setuppressurization(short p0Targetpressure_700to400daPa_,
										   short p1Pumpmode,
										   short p2Pressuretolerance_2_50daPa_, 
										   bool isBlocking = true)
        {
			return C07A1.Send(p0Targetpressure_700to400daPa_,
									 p1Pumpmode,
									 p2Pressuretolerance_2_50daPa_, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Stop_stimulation
		/// Description: Stops the stimulation using envelope offset if configured
		/// </summary>
		public C07A2.Data C07A2Stopstimulation(C07A2.Data data, bool isBlocking = true)
        {
			return C07A2.Send(data, isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Stop_stimulation
		/// Description: Stops the stimulation using envelope offset if configured
		/// </summary>
		public C07A2.Data C07A2Stopstimulation(short p0Useenvelope_offset_, 
										   bool isBlocking = true)
        {
			return C07A2.Send(p0Useenvelope_offset_, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Download_stimulus_data_to_DSP
		/// Description: Data download for A or B channel
		/// </summary>
		public C07A3.Data C07A3DownloadstimulusdatatoDSP(C07A3.Data data, bool isBlocking = true)
        {
			return C07A3.Send(data, isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Download_stimulus_data_to_DSP
		/// Description: Data download for A or B channel
		/// </summary>
		public C07A3.Data C07A3DownloadstimulusdatatoDSP(short p0Channel,
										   int p1Startaddress,
										   short p2Bulklengthinbytes, 
										   bool isBlocking = true)
        {
			return C07A3.Send(p0Channel,
									 p1Startaddress,
									 p2Bulklengthinbytes, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Get_HW_configuration_and_FW_version
		/// Description: Gets HW configuration and FW version
		/// </summary>
		public C07E0.Data C07E0GetHWconfigurationandFWversion(C07E0.Data data, bool isBlocking = true)
        {
			return C07E0.Send(data, isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Get_HW_configuration_and_FW_version
		/// Description: Gets HW configuration and FW version
		/// </summary>
		public C07E0.Data C07E0GetHWconfigurationandFWversion(
                                           bool isBlocking = true)
        {
			// This command takes no request parameters, so only isBlocking is forwarded.
			return C07E0.Send(
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: GET_MCU_FIRMWARE
		/// Description: Reads FW revision strings from the bootable area in the MCU.
		/// </summary>
		public C0800.Data C0800GetMCUFirmware(C0800.Data data, bool isBlocking = true)
        {
			return C0800.Send(data, isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: GET_MCU_FIRMWARE
		/// Description: Reads FW revision strings from the bootable area in the MCU.
		/// </summary>
		public C0800.Data C0800GetMCUFirmware(
                                           bool isBlocking = true)
        {
			return C0800.Send(
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Get_license_key_2
		/// Description: Requests the license key for the module to be written
		/// </summary>
		public C4003.Data C4003GetLicenseKey(C4003.Data data, bool isBlocking = true)
        {
			return C4003.Send(data, isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Get_license_key_2
		/// Description: Requests the license key for the module to be written
		/// </summary>
		public C4003.Data C4003GetLicenseKey(short p0Module, 
										   bool isBlocking = true)
        {
			return C4003.Send(p0Module, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Get_license_key_2
		/// Description: Requests the license key for the module to be written
		/// </summary>
		public C4003.Data C4003GetLicenseKey(short p0Module, string bulkPath, 
										   bool isBlocking = true)
        {
			// This overload adds a bulk file path that is forwarded with the module number.
			return C4003.Send(p0Module, bulkPath,
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_CPU_or_DSP_data
		/// Description: Instructions
		/// </summary>
		public C8000.Data C8000WriteCPUorDSPdata(C8000.Data data, bool isBlocking = true)
        {
			return C8000.Send(data, isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_CPU_or_DSP_data
		/// Description: Instructions
		/// </summary>
		public C8000.Data C8000WriteCPUorDSPdata(byte[] bulk, 
										   bool isBlocking = true)
        {
			return C8000.Send(bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_CPU_or_DSP_data
		/// Description: Instructions
		/// </summary>
		public C8000.Data C8000WriteCPUorDSPdata(sbyte[] bulk, 
										   bool isBlocking = true)
        {
			return C8000.Send(bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_CPU_or_DSP_data
		/// Description: Instructions
		/// </summary>
		public C8000.Data C8000WriteCPUorDSPdata(ushort[] bulk, 
										   bool isBlocking = true)
        {
			return C8000.Send(bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_CPU_or_DSP_data
		/// Description: Instructions
		/// </summary>
		public C8000.Data C8000WriteCPUorDSPdata(short[] bulk, 
										   bool isBlocking = true)
        {
			return C8000.Send(bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_CPU_or_DSP_data
		/// Description: Instructions
		/// </summary>
		public C8000.Data C8000WriteCPUorDSPdata(uint[] bulk, 
										   bool isBlocking = true)
        {
			return C8000.Send(bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_CPU_or_DSP_data
		/// Description: Instructions
		/// </summary>
		public C8000.Data C8000WriteCPUorDSPdata(int[] bulk, 
										   bool isBlocking = true)
        {
			return C8000.Send(bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_CPU_or_DSP_data
		/// Description: Instructions
		/// </summary>
		public C8000.Data C8000WriteCPUorDSPdata(ulong[] bulk, 
										   bool isBlocking = true)
        {
			return C8000.Send(bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_CPU_or_DSP_data
		/// Description: Instructions
		/// </summary>
		public C8000.Data C8000WriteCPUorDSPdata(long[] bulk, 
										   bool isBlocking = true)
        {
			return C8000.Send(bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_CPU_or_DSP_data
		/// Description: Instructions
		/// </summary>
		public C8000.Data C8000WriteCPUorDSPdata(float[] bulk, 
										   bool isBlocking = true)
        {
			return C8000.Send(bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_CPU_or_DSP_data
		/// Description: Instructions
		/// </summary>
		public C8000.Data C8000WriteCPUorDSPdata(double[] bulk, 
										   bool isBlocking = true)
        {
			return C8000.Send(bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_CPU_or_DSP_data
		/// Description: Instructions
		/// </summary>
		public C8000.Data C8000WriteCPUorDSPdata(string bulkPath, 
										   bool isBlocking = true)
        {
			return C8000.Send(bulkPath, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Feature_licensing
		/// Description: Module licensing
		/// </summary>
		public C8003.Data C8003SetLicenseKey(C8003.Data data, bool isBlocking = true)
        {
			return C8003.Send(data, isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Feature_licensing
		/// Description: Module licensing
		/// </summary>
		public C8003.Data C8003SetLicenseKey(short p0Module,
										   byte[] bulk, 
										   bool isBlocking = true)
        {
			return C8003.Send(p0Module, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Feature_licensing
		/// Description: Module licensing
		/// </summary>
		public C8003.Data C8003SetLicenseKey(short p0Module,
										   sbyte[] bulk, 
										   bool isBlocking = true)
        {
			return C8003.Send(p0Module, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Feature_licensing
		/// Description: Module licensing
		/// </summary>
		public C8003.Data C8003SetLicenseKey(short p0Module,
										   ushort[] bulk, 
										   bool isBlocking = true)
        {
			return C8003.Send(p0Module, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Feature_licensing
		/// Description: Module licensing
		/// </summary>
		public C8003.Data C8003SetLicenseKey(short p0Module,
										   short[] bulk, 
										   bool isBlocking = true)
        {
			return C8003.Send(p0Module, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Feature_licensing
		/// Description: Module licensing
		/// </summary>
		public C8003.Data C8003SetLicenseKey(short p0Module,
										   uint[] bulk, 
										   bool isBlocking = true)
        {
			return C8003.Send(p0Module, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Feature_licensing
		/// Description: Module licensing
		/// </summary>
		public C8003.Data C8003SetLicenseKey(short p0Module,
										   int[] bulk, 
										   bool isBlocking = true)
        {
			return C8003.Send(p0Module, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Feature_licensing
		/// Description: Module licensing
		/// </summary>
		public C8003.Data C8003SetLicenseKey(short p0Module,
										   ulong[] bulk, 
										   bool isBlocking = true)
        {
			return C8003.Send(p0Module, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Feature_licensing
		/// Description: Module licensing
		/// </summary>
		public C8003.Data C8003SetLicenseKey(short p0Module,
										   long[] bulk, 
										   bool isBlocking = true)
        {
			return C8003.Send(p0Module, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Feature_licensing
		/// Description: Module licensing
		/// </summary>
		public C8003.Data C8003SetLicenseKey(short p0Module,
										   float[] bulk, 
										   bool isBlocking = true)
        {
			return C8003.Send(p0Module, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Feature_licensing
		/// Description: Module licensing
		/// </summary>
		public C8003.Data C8003SetLicenseKey(short p0Module,
										   double[] bulk, 
										   bool isBlocking = true)
        {
			return C8003.Send(p0Module, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Feature_licensing
		/// Description: Module licensing
		/// </summary>
		public C8003.Data C8003SetLicenseKey(short p0Module,
										   string bulkPath, 
										   bool isBlocking = true)
        {
			return C8003.Send(p0Module,
									 bulkPath, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_channel_Address_Length_Data
		/// Description: Starts the boot process. Sets channel, address and length. Data blocked in packets of 1kb. Ends process by sending DataLength=0
		/// </summary>
		public C8005.Data C8005WriteBulktoDSP(C8005.Data data, bool isBlocking = true)
        {
			return C8005.Send(data, isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_channel_Address_Length_Data
		/// Description: Starts the boot process. Sets channel, address and length. Data blocked in packets of 1kb. Ends process by sending DataLength=0
		/// </summary>
		public C8005.Data C8005WriteBulktoDSP(short p0Length,
										   byte[] bulk, 
										   bool isBlocking = true)
        {
			// p0Length and the bulk are forwarded independently, so nothing here checks that
			// p0Length agrees with the bulk size.
			return C8005.Send(p0Length, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_channel_Address_Length_Data
		/// Description: Starts the boot process. Sets channel, address and length. Data blocked in packets of 1kb. Ends process by sending DataLength=0
		/// </summary>
		public C8005.Data C8005WriteBulktoDSP(short p0Length,
										   sbyte[] bulk, 
										   bool isBlocking = true)
        {
			return C8005.Send(p0Length, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_channel_Address_Length_Data
		/// Description: Starts the boot process. Sets channel, address and length. Data blocked in packets of 1kb. Ends process by sending DataLength=0
		/// </summary>
		public C8005.Data C8005WriteBulktoDSP(short p0Length,
										   ushort[] bulk, 
										   bool isBlocking = true)
        {
			return C8005.Send(p0Length, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_channel_Address_Length_Data
		/// Description: Starts the boot process. Sets channel, address and length. Data blocked in packets of 1kb. Ends process by sending DataLength=0
		/// </summary>
		public C8005.Data C8005WriteBulktoDSP(short p0Length,
										   short[] bulk, 
										   bool isBlocking = true)
        {
			return C8005.Send(p0Length, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_channel_Address_Length_Data
		/// Description: Starts the boot process. Sets channel, address and length. Data blocked in packets of 1kb. Ends process by sending DataLength=0
		/// </summary>
		public C8005.Data C8005WriteBulktoDSP(short p0Length,
										   uint[] bulk, 
										   bool isBlocking = true)
        {
			return C8005.Send(p0Length, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_channel_Address_Length_Data
		/// Description: Starts the boot process. Sets channel, address and length. Data blocked in packets of 1kb. Ends process by sending DataLength=0
		/// </summary>
		public C8005.Data C8005WriteBulktoDSP(short p0Length,
										   int[] bulk, 
										   bool isBlocking = true)
        {
			return C8005.Send(p0Length, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_channel_Address_Length_Data
		/// Description: Starts the boot process. Sets channel, address and length. Data blocked in packets of 1kb. Ends process by sending DataLength=0
		/// </summary>
		public C8005.Data C8005WriteBulktoDSP(short p0Length,
										   ulong[] bulk, 
										   bool isBlocking = true)
        {
			return C8005.Send(p0Length, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_channel_Address_Length_Data
		/// Description: Starts the boot process. Sets channel, address and length. Data blocked in packets of 1kb. Ends process by sending DataLength=0
		/// </summary>
		public C8005.Data C8005WriteBulktoDSP(short p0Length,
										   long[] bulk, 
										   bool isBlocking = true)
        {
			return C8005.Send(p0Length, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_channel_Address_Length_Data
		/// Description: Starts the boot process. Sets channel, address and length. Data blocked in packets of 1kb. Ends process by sending DataLength=0
		/// </summary>
		public C8005.Data C8005WriteBulktoDSP(short p0Length,
										   float[] bulk, 
										   bool isBlocking = true)
        {
			return C8005.Send(p0Length, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_channel_Address_Length_Data
		/// Description: Starts the boot process. Sets channel, address and length. Data blocked in packets of 1kb. Ends process by sending DataLength=0
		/// </summary>
		public C8005.Data C8005WriteBulktoDSP(short p0Length,
										   double[] bulk, 
										   bool isBlocking = true)
        {
			return C8005.Send(p0Length, 
									 bulk, 
									 isBlocking);
        }

		/// <summary>
		/// Class representing a Non-realtime Command: Boot_command_Write_channel_Address_Length_Data
		/// Description: Starts the boot process. Sets channel, address and length. Data blocked in packets of 1kb. Ends process by sending DataLength=0
		/// </summary>
		public C8005.Data C8005WriteBulktoDSP(short p0Length,
										   string bulkPath, 
										   bool isBlocking = true)
        {
			return C8005.Send(p0Length,
									 bulkPath, 
									 isBlocking);
        }

        /// <summary>
        /// Attempts to connect to UVCMon device
        /// </summary>
        /// <returns>Boolean if the connection was successful</returns>
        public bool Connect()
        {
            // With no communication object this returns false rather than throwing. This overload
            // passes serial 0 to the same Connect call used by Connect(long).
            return (communication != null) && communication.Connect(0);
        }

        /// <summary>
        /// Attempts to connect to UVCMon device
        /// </summary>
        /// <param name="serial">The serial number of the device to connect to</param>
        /// <returns>Boolean if the connection was successful</returns>
        public bool Connect(long serial) {
            // Returns false without touching the device layer when the parameterless constructor
            // was used.
            return (communication != null) && communication.Connect(serial);
        }

        /// <summary>
        /// Disconnects from UVCmon device
        /// </summary>
        public void Disconnect() {
            // Calling this with no communication object is a no-op.
            if (communication != null)
            {
                communication.Disconnect();
            }
        }

        /// <summary>
        /// Finds compatible devices connected via USB
        /// </summary>
        /// <returns>A list of serial numbers of devices found.</returns>
        public IList<long> FindDevices()
        {
            if (communication != null) {
                return communication.FindDevices();
            }
            // Returns an empty list rather than null when there is no communication object, so
            // callers can iterate the result directly.
            return new List<long>();
        }

        /// <summary>
        /// Sets the receiver for real-time messages from UVCMon
        /// </summary>
        /// <param name="cmdId">The id of the command/message to receive</param>
        /// <param name="filename">The name of the file if the command contains bulk</param>
        /// <param name="readSize">Length of bulk to read. If zero, reads the entire file.</param>
        public void SetRealTimeEventReceiver(ushort cmdId, string filename, uint readSize) {
            // The handler created here is not stored in a field. It stays reachable only through
            // the Handler delegate it registers with SetEventReceiver, and the opened file stays
            // open until its finalizer runs. FileMode.Open throws if the file does not exist. A
            // readSize of 0 makes every event send the whole file.
            new RealTimeHandler( communication, interpreter.GetCommandDefinition(cmdId), new FileStream(filename, FileMode.Open, FileAccess.Read), readSize);
        }

        /// <summary>
        /// Sets the receiver for real-time messages from UVCMon
        /// </summary>
        /// <param name="cmdId">The id of the command/message to receive</param>
        /// <param name="bulk">The data to be transfered with the command/message.</param>
        /// <param name="readSize">Length of bulk to read. If zero, reads the entire bulk.</param>
        public void SetRealTimeEventReceiver(ushort cmdId, byte[] bulk, uint readSize) {
            // Same as the file overload, except the source is the given array wrapped by Bulk.
            // This also requires the constructor that sets interpreter and communication.
            new RealTimeHandler( communication, interpreter.GetCommandDefinition(cmdId), new Bulk.Bulk(bulk).GetStream(), readSize);
        }

        /// <summary>
        /// Sets the receiver for real-time messages from UVCMon
        /// </summary>
        /// <param name="cmdId">The id of the command/message to receive</param>
        /// <param name="bulk">The data to be transfered with the command/message.</param>
        /// <param name="readSize">Length of bulk to read. If zero, reads the entire bulk.</param>
        public void SetRealTimeEventReceiver(ushort cmdId, sbyte[] bulk, uint readSize) {
            new RealTimeHandler( communication, interpreter.GetCommandDefinition(cmdId), new Bulk.Bulk(bulk).GetStream(), readSize);
        }

        /// <summary>
        /// Sets the receiver for real-time messages from UVCMon
        /// </summary>
        /// <param name="cmdId">The id of the command/message to receive</param>
        /// <param name="bulk">The data to be transfered with the command/message.</param>
        /// <param name="readSize">Length of bulk to read. If zero, reads the entire bulk.</param>
        public void SetRealTimeEventReceiver(ushort cmdId, ushort[] bulk, uint readSize) {
            new RealTimeHandler( communication, interpreter.GetCommandDefinition(cmdId), new Bulk.Bulk(bulk).GetStream(), readSize);
        }

        /// <summary>
        /// Sets the receiver for real-time messages from UVCMon
        /// </summary>
        /// <param name="cmdId">The id of the command/message to receive</param>
        /// <param name="bulk">The data to be transfered with the command/message.</param>
        /// <param name="readSize">Length of bulk to read. If zero, reads the entire bulk.</param>
        public void SetRealTimeEventReceiver(ushort cmdId, short[] bulk, uint readSize) {
            new RealTimeHandler( communication, interpreter.GetCommandDefinition(cmdId), new Bulk.Bulk(bulk).GetStream(), readSize);
        }

        /// <summary>
        /// Sets the receiver for real-time messages from UVCMon
        /// </summary>
        /// <param name="cmdId">The id of the command/message to receive</param>
        /// <param name="bulk">The data to be transfered with the command/message.</param>
        /// <param name="readSize">Length of bulk to read. If zero, reads the entire bulk.</param>
        public void SetRealTimeEventReceiver(ushort cmdId, uint[] bulk, uint readSize) {
            new RealTimeHandler( communication, interpreter.GetCommandDefinition(cmdId), new Bulk.Bulk(bulk).GetStream(), readSize);
        }

        /// <summary>
        /// Sets the receiver for real-time messages from UVCMon
        /// </summary>
        /// <param name="cmdId">The id of the command/message to receive</param>
        /// <param name="bulk">The data to be transfered with the command/message.</param>
        /// <param name="readSize">Length of bulk to read. If zero, reads the entire bulk.</param>
        public void SetRealTimeEventReceiver(ushort cmdId, int[] bulk, uint readSize) {
            new RealTimeHandler( communication, interpreter.GetCommandDefinition(cmdId), new Bulk.Bulk(bulk).GetStream(), readSize);
        }

        /// <summary>
        /// Sets the receiver for real-time messages from UVCMon
        /// </summary>
        /// <param name="cmdId">The id of the command/message to receive</param>
        /// <param name="bulk">The data to be transfered with the command/message.</param>
        /// <param name="readSize">Length of bulk to read. If zero, reads the entire bulk.</param>
        public void SetRealTimeEventReceiver(ushort cmdId, ulong[] bulk, uint readSize) {
            new RealTimeHandler( communication, interpreter.GetCommandDefinition(cmdId), new Bulk.Bulk(bulk).GetStream(), readSize);
        }

        /// <summary>
        /// Sets the receiver for real-time messages from UVCMon
        /// </summary>
        /// <param name="cmdId">The id of the command/message to receive</param>
        /// <param name="bulk">The data to be transfered with the command/message.</param>
        /// <param name="readSize">Length of bulk to read. If zero, reads the entire bulk.</param>
        public void SetRealTimeEventReceiver(ushort cmdId, long[] bulk, uint readSize) {
            new RealTimeHandler( communication, interpreter.GetCommandDefinition(cmdId), new Bulk.Bulk(bulk).GetStream(), readSize);
        }

        /// <summary>
        /// Sets the receiver for real-time messages from UVCMon
        /// </summary>
        /// <param name="cmdId">The id of the command/message to receive</param>
        /// <param name="bulk">The data to be transfered with the command/message.</param>
        /// <param name="readSize">Length of bulk to read. If zero, reads the entire bulk.</param>
        public void SetRealTimeEventReceiver(ushort cmdId, float[] bulk, uint readSize) {
            new RealTimeHandler( communication, interpreter.GetCommandDefinition(cmdId), new Bulk.Bulk(bulk).GetStream(), readSize);
        }

        /// <summary>
        /// Sets the receiver for real-time messages from UVCMon
        /// </summary>
        /// <param name="cmdId">The id of the command/message to receive</param>
        /// <param name="bulk">The data to be transfered with the command/message.</param>
        /// <param name="readSize">Length of bulk to read. If zero, reads the entire bulk.</param>
        public void SetRealTimeEventReceiver(ushort cmdId, double[] bulk, uint readSize) {
            new RealTimeHandler( communication, interpreter.GetCommandDefinition(cmdId), new Bulk.Bulk(bulk).GetStream(), readSize);
        }



        /// <summary>
        /// Routes the three unsolicited device messages to their E-prefixed handler objects. Call
        /// it after construction with an id. The shown code does not call it itself.
        /// </summary>
        public void SetupEventReceivers() {
        // These ids are the hex values in the event class names: 38544 = 0x9690, 5792 = 0x16A0,
        // 5793 = 0x16A1. Change the id and the field together. This needs the Communicator(ushort,
        // string) constructor, because communication is null after the parameterless one.
        communication.SetEventReceiver(38544, E9690.OnEvent);
		communication.SetEventReceiver(5792, E16A0.OnEvent);
		communication.SetEventReceiver(5793, E16A1.OnEvent);
        }



        // Handling real-time events
        private class RealTimeHandler {
            CommandDefinition cmdDef;
            IStandardCommunication communication;
            Stream stream;
            uint readSize;
            byte[] realtimeData;
            public RealTimeHandler(IStandardCommunication communication, CommandDefinition cmdDef, Stream stream, uint readSize) {
                this.communication = communication;
                this.cmdDef = cmdDef;
                this.stream = stream;
                this.readSize = readSize;
                communication.SetEventReceiver(cmdDef.CommandId, Handler);

                // A readSize of 0 sizes the buffer to the whole stream. Otherwise each event
                // carries exactly readSize bytes, whatever the stream length.
                if (readSize == 0) {
                    realtimeData = new byte[stream.Length];
                }
                else
                {
                    realtimeData = new byte[readSize];
                }
            }
            /// <summary>
            /// This finalizer is the only place the source stream is disposed. A file passed by
            /// name therefore stays open for as long as the handler is reachable.
            /// </summary>
            ~RealTimeHandler() {
                if (stream != null) {
                    stream.Dispose();
                }
            }


            private void Handler(UInt16 command, ref Parameters parameters, System.IO.Stream data, int inBulkLength) {
                // Messages whose definition is not Realtime are ignored. Nothing is read from the
                // source or written to data, so the source position does not advance.
                if (cmdDef.CommandType != CommandStatus.Realtime)
                    return;

                // Worked example with a 10-byte stream and a readSize of 4. The first event sends
                // bytes 0-3 and the second sends 4-7. On the third, Read returns only 2 bytes
                // (8-9). The stream is rewound and bytes 0-1 fill the last 2 slots, so the next
                // event continues from byte 2.
                int n = stream.Read(realtimeData, 0, realtimeData.Length);
                if (n < realtimeData.Length)
                {
                    // The rewind needs a seekable stream. Only one rewind is done per event.
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.Read(realtimeData, n, realtimeData.Length - n);
                }

                // The byte count written comes only from the buffer size fixed at construction.
                // inBulkLength and parameters are not consulted.
                data.Write(realtimeData, 0, realtimeData.Length);
            }
        }
    }
}
