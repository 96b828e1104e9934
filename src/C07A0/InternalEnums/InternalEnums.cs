/*
 * Short-backed enums whose members number consecutively from zero, so each one maps a setting's
 * small integer code to a named choice.
 */
namespace C07A0.InternalEnums
{
	public enum ep0Activatechannel : short
	{
		e0Both = 0,
		e1Ch1Left = 1,
		e2Ch2Right = 2,
	}
	/// <summary>
	/// Casting a short outside a listed range, such as 2 here, gives an unnamed value without an
	/// error.
	/// </summary>
	public enum ep10Samplingfrequency : short
	{
		e0n22050Hz = 0,
		e1n44100Hz = 1,
	}
	public enum ep11Useenvelopeonset : short
	{
		e0Off = 0,
		e1On = 1,
	}
	public enum ep3Setoutputswitch : short
	{
		e0Ch1Ch2inprobe = 0,
		e1Ch1LeftheadsetCh2probe = 1,
		e2Ch1probeRightheadset = 2,
		e3Ch1Ch2headset = 3,
	}
	public enum ep4Setoutputextendedrange_20dB_ : short
	{
		e0bothoffch03Vrmsoutput = 0,
		e1bothonch3Vrmsoutput = 1,
		e2ch1on3Vrmsoutput = 2,
		e3ch2on3Vrmsoutput = 3,
	}
	public enum ep6Setinputdamping_20dB_ : short
	{
		e0off0dBdamping = 0,
		e1on20dBdamping = 1,
	}
	public enum ep7Enablejitterindatasaving : short
	{
		e0off = 0,
		e1on = 1,
	}
	public enum ep8Inputsignaltype : short
	{
		e0Microphonesignal = 0,
		e1Electrodesignalnape = 1,
		e2Electrodesignalmastoid = 2,
	}
	public enum ep9Subblocksize_pressuresamplingrate_ : short
	{
		e0n128samplesonlyfor22050Hz = 0,
		e1n256samples = 1,
		e2n512samples = 2,
		e3n1024samples = 3,
	}
}
