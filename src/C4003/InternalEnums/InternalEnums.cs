/*
 * A one-member short enum holding the module value 13312.
 */
namespace C4003.InternalEnums
{
	public enum ep0Module : short
	{
		e0ProgramTypeTitanImpedance = 13312,
	}
}
