/*
 * Enumerations with explicit values starting at zero, so an unset field reads as Trial, Days or
 * GetAuthToken.
 */
namespace EvmeDex.Licensing
{
	// list of License Types
	public enum LicenseTypeEnum
	{
		Trial = 0,
		Perpetual = 1,
		Temporary = 2,
		Subscription = 3,
		Volume = 4,
		ValueAddPack = 5,
	}

	public enum PeriodUnitEnum
	{
		Days = 0,
		Months = 1,
	}

	public enum RequestTypeEnum
	{
		GetAuthToken = 0,
		Deactivate = 1,
	}
}
