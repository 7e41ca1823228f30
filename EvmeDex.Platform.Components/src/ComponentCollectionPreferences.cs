using System;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// This type represents a collection of preferences for a given ComponentCollection.
	/// </summary>
	public sealed class ComponentCollectionPreferences : Preferences
	{
		private ComponentCollection _primaryCollection;
		private ComponentCollection _pointedToCollection;

		/// <summary>
		/// Initializes a new instance of the ComponentCollectionPreferences class with the given
		/// component collection.
		/// </summary>
		/// <param name="primaryCollection">The ComponentCollection containing the preferences.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="primaryCollection"/> is <c>null</c>.</exception>
		public ComponentCollectionPreferences(ComponentCollection primaryCollection) :
			this(primaryCollection, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ComponentCollectionPreferences class with the given
		/// component collection and pointed-to component collection.
		/// </summary>
		/// <param name="primaryCollection">The ComponentCollection containing the preferences.</param>
		/// <param name="pointedToCollection">
		/// The pointed-to ComponentCollection whose preferences may be shared.
		/// </param>
		/// <exception cref="System.ArgumentNullException"><paramref name="primaryCollection"/> is <c>null</c>.</exception>
		public ComponentCollectionPreferences(ComponentCollection primaryCollection, ComponentCollection pointedToCollection)
		{
			_primaryCollection = primaryCollection ?? throw new ArgumentNullException("primaryCollection");
			_pointedToCollection = pointedToCollection;
		}

		// Gets the component collection from which the specified preference will be retrieved.
		private ComponentCollection GetEffectiveCollection(string name)
		{
			// Without a pointed-to collection there is no sharing, so every preference is read
			// from and written to the primary collection.
			if (_pointedToCollection == null)
				return _primaryCollection;

			// Privileged preferences are never shared.
			PreferenceClass prefClass = GetPreferenceClass(name);
			// Miscellaneous preferences also stay in the primary collection, even when their group
			// would otherwise be shared.
			if (prefClass == PreferenceClass.HiddenData || prefClass == PreferenceClass.Miscellaneous)
				return _primaryCollection;

			// If the preference is associated with a shared preference group, check to see if the group is shared.
			// If the group is shared, return the pointed-to collection.
			string useSharedPrefName = GetUseSharedPreferenceName(prefClass);
			// The use-shared flag is always read from the primary collection and defaults to true,
			// so a group is shared unless the primary collection explicitly turns it off.
			return _primaryCollection.GetPrefBool(useSharedPrefName, true) ? _pointedToCollection : _primaryCollection;
		}

		#region Preferences Overrides

		public override string GetString(string name, string dfltVal = "")
		{
			return GetEffectiveCollection(name).GetPrefString(name, dfltVal);
		}

		protected override void SetString(string name, string val)
		{
			GetEffectiveCollection(name).SetPrefString(name, val);
		}

		public override bool GetBool(string name, bool dfltVal = false)
		{
			return GetEffectiveCollection(name).GetPrefBool(name, dfltVal);
		}

		protected override void SetBool(string name, bool val)
		{
			GetEffectiveCollection(name).SetPrefBool(name, val);
		}

		public override int GetInt(string name, int dfltVal = 0)
		{
			return GetEffectiveCollection(name).GetPrefInt(name, dfltVal);
		}

		protected override void SetInt(string name, int val)
		{
			GetEffectiveCollection(name).SetPrefInt(name, val);
		}

		public override bool Contains(string name)
		{
			return GetEffectiveCollection(name).ContainsPref(name);
		}

		public override bool Remove(string name)
		{
			return GetEffectiveCollection(name).RemovePref(name);
		}

		public override IDisposable UndoGroup(string msg = null)
		{
			// One change may write to both collections, so both undo groups are opened and
			// combined into one disposable that closes them together.
			if (_pointedToCollection != null)
				return new Utility.Aggregate(_primaryCollection.UndoGroup(msg), _pointedToCollection.UndoGroup(msg));

			return _primaryCollection.UndoGroup(msg);
		}

		#endregion
	}
}
