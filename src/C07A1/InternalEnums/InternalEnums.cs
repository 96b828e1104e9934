/*
 * ep1Pumpmode codes run 0 through 4 in one short-backed enum.
 */
namespace C07A1.InternalEnums
{
	public enum ep1Pumpmode : short
	{
		e0Hittarget = 0,
		e1Sweepveryslow = 1,
		e2Sweepslow = 2,
		e3Sweepmedium = 3,
		e4Sweepfast = 4,
	}
}
