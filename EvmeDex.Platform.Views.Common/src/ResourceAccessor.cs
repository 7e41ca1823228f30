/*
 * Looks up localized strings through the WPFLocalizeExtension LocalizeDictionary. Each lookup uses
 * a fixed source assembly name and dictionary name. The source is either given explicitly or taken
 * from the assembly that constructs the accessor. Lookups never throw: a missing value or an
 * exception both yield an empty string, and an exception is also written to Trace.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using WPFLocalizeExtension.Engine;

namespace EvmeDex.Platform.Views.Common
{
	public class ResourceAccessor
	{
		private readonly string _source;
		private readonly string _dictionary;

		public ResourceAccessor(string dictionary)
		{
			if (string.IsNullOrEmpty(dictionary))
			{
				throw new ArgumentNullException("dictionary");
			}

			// GetCallingAssembly is evaluated inside this constructor, so it names the assembly
			// whose code called new ResourceAccessor, not this one.
			_source = new AssemblyName(Assembly.GetCallingAssembly().FullName).Name;
			_dictionary = dictionary;
		}

		public ResourceAccessor(string source, string dictionary)
		{
			if (string.IsNullOrEmpty(source))
			{
				throw new ArgumentNullException("source");
			}

			if (string.IsNullOrEmpty(dictionary))
			{
				throw new ArgumentNullException("dictionary");
			}

			_source = source;
			_dictionary = dictionary;
		}

		public string GetLocalizedString(string key)
		{
			return GetLocalizedString(key, null);
		}

		public string GetLocalizedString(string key, System.Globalization.CultureInfo cultureInfo)
		{
			try
			{
				// A null cultureInfo, which the one-argument overload always passes, is handed to
				// the library unchanged.
				var result = LocalizeDictionary.Instance.GetLocalizedObject(_source, _dictionary, key, cultureInfo);
				if (result != null)
				{
					return result.ToString();
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("GetLocalizedString: exception thrown: " + ex.Message);
			}

			// Callers cannot tell a missing key from a failed lookup, because both end here.
			return string.Empty;
		} 
	}
}
