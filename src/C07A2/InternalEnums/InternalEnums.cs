/*
 * A two-value short enum in which zero is off and one is on.
 */
namespace C07A2.InternalEnums
{
	public enum ep0Useenvelope_offset_ : short
	{
		e0Off = 0,
		e1On = 1,
	}
}
