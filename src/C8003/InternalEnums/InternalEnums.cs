/*
 * Short-backed enums with module values 13312 to 13315 in sequence, plus a zero/one flag.
 */
namespace C8003.InternalEnums
{
	public enum ep0Module : short
	{
		e0ProgramTypeTitanImpedance = 13312,
		e1ProgramTypeTitanDPOAE = 13313,
		e2ProgramTypeTitanABRIS = 13314,
		e3ProgramTypeTitanTEOAE = 13315,
	}
	public enum ep0rLicenseSaved : short
	{
		e0No = 0,
		e1Yes = 1,
	}
}
