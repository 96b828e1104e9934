/*
 * Short-backed enums of type codes. Values up to 256 are single bits. The larger values are other
 * codes, and all of them fit within a short's 32767 limit.
 */
namespace C07E0.InternalEnums
{
	public enum ep0rProbetype : short
	{
		e0Notconnectedundefined = 0,
		e1IOWProbe = 1,
		e2TDH39 = 2,
		e3CIR55 = 4,
		e4EarTone3A = 8,
		e5EarTone5A = 16,
		e6HDA200 = 32,
		e7HDA280 = 64,
		e8EarCupsSanibel = 128,
		e9DD45 = 256,
		e10IOWALPC = 2051,
		e11IP30 = 8240,
		e12HDA300 = 17152,
		e13BERAphone = 25088,
		e14IP30EarCupsSanibel = 28801,
		/// <summary>
		/// Shares 25088 with e13BERAphone, so both names parse to the same value, and turning 25088
		/// back into text may give either name.
		/// </summary>
		e15BERAPhone = 25088,
	}
	public enum ep1rStereotransducertype : short
	{
		e0Notconnectedundefined = 0,
		e1IOWProbe = 1,
		e2TDH39 = 2,
		e3CIR55 = 4,
		e4EarTone3A = 8,
		e5EarTone5A = 16,
		e6HDA200 = 32,
		e7HDA280 = 64,
		e8EarCupsSanibel = 128,
		e9DD45 = 256,
		e10IP30 = 8240,
		e11HDA300 = 17152,
		e12BERAphone = 25088,
		e13IP30EarCupsSanibel = 28801,
		/// <summary>
		/// Same 25088 value as e12BERAphone.
		/// </summary>
		e14BERAPhone = 25088,
	}
	public enum ep2rMono_contra_transducertype : short
	{
		e0Notconnectedundefined = 0,
		e1IOWProbe = 1,
		e2TDH39 = 2,
		e3CIR55 = 4,
		e4EarTone3A = 8,
		e5EarTone5A = 16,
		e6HDA200 = 32,
		e7HDA280 = 64,
		e8EarCupsSanibel = 128,
		e9DD45 = 256,
		e10IP30 = 8240,
		e11HDA300 = 17152,
		e12BERAphone = 25088,
		e13IP30EarCupsSanibel = 28801,
		/// <summary>
		/// Same 25088 value as e12BERAphone.
		/// </summary>
		e14BERAPhone = 25088,
	}
	public enum ep3rShoulder_box_pre_amptype : short
	{
		e0Notconnectedundefined = 0,
		e1IMPSB = 1,
		e2ABRPreAmp = 2,
		e3IOWALPC = 2051,
		e4IOWAGSISB = 2054,
		e5IOWAROMESB = 2058,
		e6BERAphone = 25088,
	}
}
