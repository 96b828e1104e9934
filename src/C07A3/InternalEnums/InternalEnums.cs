/*
 * A two-value short enum with channel codes zero and one.
 */
namespace C07A3.InternalEnums
{
	public enum ep0Channel : short
	{
		e0Ch1 = 0,
		e1Ch2 = 1,
	}
}
