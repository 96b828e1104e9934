/*
 * Short-backed enums with every value set explicitly, so a cast to or from short yields these
 * numbers and does not depend on member order.
 */
namespace C040E.InternalEnums
{
	public enum ep0Module : short
	{
		/// <summary>
		/// Module values run consecutively from 13312 to 13316.
		/// </summary>
		e0ProgramTypeTitanImpedance = 13312,
		e1ProgramTypeTitanDPOAE = 13313,
		e2ProgramTypeTitanABRIS = 13314,
		e3ProgramTypeTitanDPOAE = 13315,
		e4ProgramTypeTitanRESEARCH = 13316,
	}
	public enum ep0rIsLicensed : short
	{
		e0No = 0,
		e1Yes = 1,
	}
	public enum ep1Feature : short
	{
		/// <summary>
		/// Feature values fall in separate blocks: 416 to 427, 704 to 715 and 1472 to 1473, with
		/// zero for none. Casting a short outside these blocks gives an unnamed enum value without
		/// any error, and Enum.IsDefined is the way to detect one.
		/// </summary>
		e0measureTypeNone = 0,
		e1measureTypeTympanometry = 416,
		e2measureTypeReflexFixedIntensity = 417,
		e3measureTypeTitanImpedanceManualTympanometry = 418,
		e4measureTypeReflexGrowth = 419,
		e5measureTypeReflexDecay = 420,
		e6measureTypeReflexLatency = 421,
		e7measureTypeEtf1 = 422,
		e8measureTypeEtf2 = 423,
		e9measureTypeEtf3 = 424,
		e10measureTypeSweeptProbeTone = 425,
		e11measureTypeTitanImpedanceReflexContra = 426,
		e12measureTypeTitanImpedanceHighProbeTone = 427,
		e13measureTypeTitanTEOAE = 704,
		e14measureTypeTitanTEOAESOAE = 705,
		e15measureTypeTitanTEOAE2CEOAE = 706,
		e16measureTypeTitanTEOAEResponseFrequencyRange = 707,
		e17measureTypeTitanTEOAEExtendedNumberOfBands = 708,
		e18measureTypeTitanTEOAENormativeData = 709,
		e19measureTypeTitanTEOAEMaximumTestTime = 710,
		e20measureTypeTitanTEOAEExtendedTestingCapability = 711,
		e21measureTypeTitanTEOAEGraphDisplayFFT = 712,
		e22measureTypeTitanTEOAEGraphDisplayAdvanced = 713,
		e23measureTypeTitanTEOAEFlexibleSegmentationBandConfiguration = 714,
		e24measureTypeTitanTEOAEPressurizedMeasurements = 715,
		e25measureTypeTitanRESEARCHBasic = 1472,
		e26measureTypeTitanRESEARCHKeef = 1473,
	}
}
