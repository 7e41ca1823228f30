// Stand-in for WPFLocalizeExtension's Engine.LocalizeDictionary: looks a key up in the .resx dictionary (resource base name
// ending in the dictionary name) of the source assembly, for the given culture or else the current UI culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace WPFLocalizeExtension.Engine
{
	public class LocalizeDictionary
	{
		readonly Dictionary<string, ResourceManager> _managers = new Dictionary<string, ResourceManager>();

		public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

		public CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;

		/// <summary>The resource's value, or null when the assembly, dictionary or key is not found.</summary>
		public object GetLocalizedObject(string source, string dictionary, string key, CultureInfo culture)
		{
			var manager = GetResourceManager(source, dictionary);
			return manager?.GetObject(key, culture ?? Culture);
		}

		ResourceManager GetResourceManager(string source, string dictionary)
		{
			var cacheKey = source + ":" + dictionary;
			lock (_managers)
			{
				if (_managers.TryGetValue(cacheKey, out var cached))
					return cached;
				var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == source) ?? TryLoad(source);
				var resourceName = assembly?.GetManifestResourceNames()
					.FirstOrDefault(n => n == dictionary + ".resources" || n.EndsWith("." + dictionary + ".resources", StringComparison.Ordinal));
				var manager = resourceName == null ? null : new ResourceManager(resourceName.Substring(0, resourceName.Length - ".resources".Length), assembly);
				_managers[cacheKey] = manager;
				return manager;
			}
		}

		static Assembly TryLoad(string name)
		{
			try
			{
				return Assembly.Load(new AssemblyName(name));
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
