/*
 * Plain data holder for one licensing request; RequestTypeId chooses GetAuthToken or Deactivate,
 * and its nullable dates and previous id may stay unset.
 */
using System;

namespace EvmeDex.Licensing
{
	public class AuthRequest
	{
		public string LicenseKey { get; set; }
		public Nullable<DateTime> RequestDate { get; set; }
		public string MachineKey { get; set; }
		public Nullable<DateTime> ExpirationDate { get; set; }
		public int RequestId { get; set; }
		public Nullable<int> PrevRequestId { get; set; }
		public string IpAddress { get; set; }
		public RequestTypeEnum RequestTypeId { get; set; }
		public string PrevMachineKey { get; set; }
	}
}
