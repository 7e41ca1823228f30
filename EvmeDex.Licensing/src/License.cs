/*
 * Plain data holder for one license record; ExpirationDate and Period may be null, and an unset
 * PeriodUnitId reads as Days because that value is zero.
 */
using System;

namespace EvmeDex.Licensing
{
	public class License
	{
		public string LicenseKey { get; set; }
		public int ProductId { get; set; }
		public int Seats { get; set; }
		public Nullable<DateTime> ExpirationDate { get; set; }
		public LicenseTypeEnum LicenseTypeId { get; set; }
		public DateTime CreationDateTime { get; set; }
		public bool Enabled { get; set; }
		public Nullable<int> Period { get; set; }
		public PeriodUnitEnum PeriodUnitId { get; set; }
		public bool IsServerAllowed { get; set; }
	}
}
