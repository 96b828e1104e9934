/*
 * Short-backed enums; the ep0Type values other than zero are distinct single bits.
 */
namespace C0403.InternalEnums
{
	public enum ep0Type : short
	{
		e0None = 0,
		e1PCMonitor = 1,
		e2PCControled = 2,
		e3PCSynchronize = 4,
	}
	public enum ep1Monitor : short
	{
		e0All = 0,
		e1MCU = 1,
	}
}
