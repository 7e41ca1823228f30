/*
 * Seven case choices numbered 1 to 7, so default(CaseType), which is 0, matches no member.
 */
namespace EvmeDex.Platform.Utility {
	public enum CaseType {
		caseAllLower        = 1,
		caseFirstUpper      = 2,
		caseInitialUpper    = 3,
		caseAllUpper        = 4,
		case1stUpNC         = 5,
		caseSpaceCaps       = 6,
		caseNoChange        = 7,
	}
}
