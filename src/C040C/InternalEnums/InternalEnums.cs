/*
 * A single sbyte-backed enum with consecutive codes from 0 through 5.
 */
namespace C040C.InternalEnums
{
	public enum ep0Code : sbyte
	{
		e0ImpedanceWBT = 0,
		e1Calibration = 1,
		e2OAE = 2,
		e3TEOAE = 3,
		e4ABRIS = 4,
		e5POWERSAVE = 5,
	}
}
