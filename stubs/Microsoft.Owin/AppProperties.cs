// Stand-in for Microsoft.Owin.BuilderProperties.AppProperties: typed access to the app builder's properties.
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Owin.BuilderProperties
{
	public struct AppProperties
	{
		internal const string OnAppDisposingKey = "host.OnAppDisposing";

		readonly IDictionary<string, object> _dictionary;

		public AppProperties(IDictionary<string, object> dictionary)
		{
			_dictionary = dictionary;
		}

		/// <summary>Cancelled when the host is disposed.</summary>
		public CancellationToken OnAppDisposing
			=> _dictionary != null && _dictionary.TryGetValue(OnAppDisposingKey, out var value) && value is CancellationToken token ? token : CancellationToken.None;
	}
}
