/*
 * Presents a server certificate check: the realm, the certificate, and flags for date, name and
 * authority problems, with inverted flags that bind to passing checks. Only SaveCert raises change
 * notifications, so the other values reach a view only if set before binding.
 */
using EvmeDex.Platform.SubversionPlugin.Controls.Resources;
using Prism.Ioc;
using Prism.Mvvm;
using System.Security.Cryptography.X509Certificates;

namespace EvmeDex.Platform.SubversionPlugin.Controls {
	public class SslServerTrustViewModel : BindableBase {
		public string Realm { get; set; }

		/// <summary>
		/// Formats the realm into a localized message; a null Realm formats as empty text.
		/// </summary>
		public string ConnectionErrorMessage => string.Format(SubversionPluginControlsResources.ConnectionErrorMessage, Realm);

		public bool IsNotYetValid { get; set; }

		public bool IsExpired { get; set; }

		/// <summary>
		/// True only when both date flags are false.
		/// </summary>
		public bool IsValidDate => !IsExpired && !IsNotYetValid;

		public bool HasCommonNameMismatch { get; set; }

		public bool HasCommonNameMatch => !HasCommonNameMismatch;

		public bool IsUnknownCA { get; set; }

		public bool IsKnownCA => !IsUnknownCA;

		public bool MaySave { get; set; }

		public X509Certificate2 Certificate { get; set; }

		private bool _saveCert;
		public bool SaveCert {
			get { return _saveCert; }
			set {
				if (_saveCert != value) {
					_saveCert = value;
					RaisePropertyChanged(nameof(SaveCert));
				}
			}
		}
	}
}
