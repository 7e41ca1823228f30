/*
 * Stores an upload target as string settings keyed by name, and raises PropertyChanged with the
 * key whenever a value is added, changed or removed. The typed accessors and the named properties
 * all read through GetString and write through SetString or Remove, so every change passes the
 * same event point. Assign and Clear are built from those same calls, so listeners see one event
 * per key that actually changes. Equality compares the full key and value contents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace EvmeDex.Platform.Utility
{
	public class UploadDestination : IEnumerable<KeyValuePair<String, String>>, IEquatable<UploadDestination>, INotifyPropertyChanged
	{
		private Dictionary<String, String> _properties;

		public UploadDestination()
		{
			_properties = new Dictionary<string, string>();
		}

		/// <summary>
		/// Creates a writable copy of an upload destination.
		/// </summary>
		public UploadDestination(UploadDestination other)
		{
			if (other == null)
				throw new ArgumentNullException("other");

			// The copy has its own dictionary, and the values are immutable strings, so later
			// edits on either side leave the other unchanged.
			_properties = new Dictionary<string, string>(other._properties);
		}

		public UploadDestination DeepCopy()
		{
			return new UploadDestination(this);
		}

		public int Count
		{
			get { return _properties.Count; }
		}

		/// <summary>
		/// A null source is treated as empty, which removes every key. Returns true if the contents
		/// differed. Example: this holds {A:1, B:2} and other holds {A:1, C:3}. B is queued for
		/// removal, C is added with one event, then B is removed with one event; A is unchanged and
		/// raises nothing.
		/// </summary>
		public bool Assign(UploadDestination other)
		{
			if (other == null)
				other = new UploadDestination();

			if (!Equals(other))
			{
				// The keys to drop are collected first because removing entries from the
				// dictionary while it is being enumerated would throw.
				List<String> keysToDelete = new List<string>();

				foreach (KeyValuePair<String, String> pair in _properties)
				{
					if (!other._properties.ContainsKey(pair.Key))
						keysToDelete.Add(pair.Key);
				}

				foreach (KeyValuePair<String, String> pair in other._properties)
					SetString(pair.Key, pair.Value);

				foreach (String key in keysToDelete)
					this.Remove(key);

				return true;
			}

			return false;
		}

		/*** Locals ***/

		public String GetString(String name, String dfltVal = "")
		{
			String val;
			// A stored empty string counts as missing, so the default is returned for it too.
			if (_properties.TryGetValue(name, out val) && !String.IsNullOrEmpty(val))
				return val;
			else
				return dfltVal;
		}

		bool GetBool(String name, bool dfltVal = false)
		{
			return Util.StrToBool(GetString(name, dfltVal ? "true" : "false"), dfltVal);
		}

		int GetInt(String name, int dfltVal = 0)
		{
			int val;
			// A stored value that does not parse as an int yields dfltVal rather than throwing.
			if (int.TryParse(GetString(name, dfltVal.ToString()), out val))
				return val;
			else
				return dfltVal;
		}

		public void SetString(String name, String val)
		{
			// An empty name is rejected the same way as a null one.
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			// A null value removes the key, so null is never stored.
			if (val == null)
			{
				this.Remove(name);
				return;
			}

			String oldVal;
			if (_properties.TryGetValue(name, out oldVal))
			{
				// Writing the same value again raises no event.
				if (oldVal != val)
				{
					_properties[name] = val;
					OnPropertyChanged(name);
				}
			}
			else
			{
				_properties[name] = val;
				OnPropertyChanged(name);
			}
		}

		void SetBool(String name, bool val)
		{
			SetString(name, val ? bool.TrueString : bool.FalseString);
		}

		void SetInt(String name, int val)
		{
			SetString(name, val.ToString());
		}

		String[] GetStrings(String name, char separator = '|')
		{
			// A missing or empty entry comes back as null and gives an empty array. Example: "a|b"
			// splits to ["a", "b"]. An empty array written by SetStrings is joined to "", which
			// also reads back as empty.
			String val = GetString(name, null);
			if (val == null)
				return new String[0];

			return val.Split(new char[] { separator });
		}

		void SetStrings(String name, String[] val, char separator = '|')
		{
			// A null array passes null on, which removes the key.
			SetString(name, val != null ? String.Join(separator.ToString(), val) : null);
		}

		public bool Contains(String name)
		{
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			return _properties.ContainsKey(name);
		}

		public bool Remove(String name)
		{
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			String val;
			if (_properties.TryGetValue(name, out val))
			{
				_properties.Remove(name);
				OnPropertyChanged(name);
				return true;
			}
			return false;
		}

		public void Clear()
		{
			// The keys are copied before removing so that the dictionary is not changed
			// mid-enumeration, and each Remove raises its own event.
			List<String> keysToDelete = new List<string>();
			foreach (KeyValuePair<String, String> pair in _properties)
				keysToDelete.Add(pair.Key);
			foreach (String key in keysToDelete)
				this.Remove(key);
		}

		/*** Properties ***/

		public String Name
		{
			get { return GetString("Name", ""); }
			set { SetString("Name", value); }
		}

		public TemplateHubType HubProductType
		{
			get
			{
				TemplateHubType val;
				// A stored value that does not parse as TemplateHubType falls back to
				// EvmeDexClassic.
				if (Enum.TryParse(GetString("HubProductType", TemplateHubType.EvmeDexClassic.ToString()), out val))
					return val;
				else
					return TemplateHubType.EvmeDexClassic;
			}
			// Stored as the enum member's name, which the getter parses back.
			set { SetString("HubProductType", value.ToString()); }
		}

		public String UploadUrl
		{
			get { return GetString("UploadUrl", ""); }
			set { SetString("UploadUrl", value); }
		}

		public String SessionUrl
		{
			get { return GetString("SessionUrl", ""); }
			set { SetString("SessionUrl", value); }
		}
		public String RedirectUrl
		{
			get { return GetString("RedirectUrl", ""); }
			set { SetString("RedirectUrl", value); }
		}	

		public String IdentityServer
		{
			get { return GetString("IdentityServer", ""); }
			set { SetString("IdentityServer", value); }
		}

		public String ClientId
		{
			get { return GetString("ClientId", ""); }
			set { SetString("ClientId", value); }
		}

		public String Secret
		{
			get { return GetString("Secret", ""); }
			set { SetString("Secret", value); }
		}

		public String AuthorizationUrl
		{
			get { return GetString("AuthorizationUrl", ""); }
			set { SetString("AuthorizationUrl", value); }
		}

		public String ReturnUrl
		{
			get { return GetString("ReturnUrl", ""); }
			set { SetString("ReturnUrl", value); }
		}	

		/*** IEnumerable ***/

		public IEnumerator<KeyValuePair<String, String>> GetEnumerator()
		{
			// This enumerates the live dictionary, so calling a setter during the loop makes the
			// enumerator throw.
			return _properties.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/*** INotifyPropertyChanged ***/

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The argument is the raw setting key, which for the named properties matches the property
		/// name, such as "Name".
		/// </summary>
		protected virtual void OnPropertyChanged(string propName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}

		/*** IEquatable ***/

		public override bool Equals(object obj)
		{
			return Equals(obj as UploadDestination);
		}

		public bool Equals(UploadDestination other)
		{
			// other can be null since it is a reference type
			if ((object)other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;
			// Once the counts match, finding every key of this instance in other with the same
			// value proves that both hold the same set of keys.
			if (_properties.Count != other._properties.Count)
				return false;
			foreach (KeyValuePair<String, String> pair in _properties)
			{
				string v;
				if (!other._properties.TryGetValue(pair.Key, out v) || v != pair.Value)
					return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			// The contents can change after an instance is hashed, so the hash stays constant;
			// equal instances always agree, and every instance shares one hash value.
			return 0;
		}

		public static bool Equals(UploadDestination a, UploadDestination b)
		{
			if ((object)a != null)
				return a.Equals(b);
			// Reached only when a is null, so two nulls count as equal.
			return (object)b == null;
		}

		public static bool operator ==(UploadDestination a, UploadDestination b)
		{
			return Equals(a, b);
		}

		public static bool operator !=(UploadDestination a, UploadDestination b)
		{
			return !Equals(a, b);
		}
	}
}
