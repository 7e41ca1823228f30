/*
 * Routes each preference read and write to one of two component repositories. The typed getters
 * and setters, Contains and Remove each ask GetEffectiveRepository which store owns the name, then
 * forward the call with the same arguments. With no linked store, every call goes to the primary
 * one. Otherwise the preference's class and a per-class flag read from the primary decide. Undo
 * groups span both stores when the linked one is present.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;
using System;

namespace EvmeDex.Platform.Content {
  public sealed class ComponentRepositoryPreferences : Preferences {
    public ComponentRepositoryPreferences(IComponentRepository primaryComponentRepository)
      : this(primaryComponentRepository, null) {
    }

    /// <summary>
    /// The primary store is required, while the linked store may be null, in which case
    /// GetEffectiveRepository always returns the primary.
    /// </summary>
    public ComponentRepositoryPreferences(IComponentRepository primaryComponentRepository, IComponentRepository pointedToComponentRepository) {
      _primaryComponentRepository = primaryComponentRepository ?? throw new ArgumentNullException(nameof(primaryComponentRepository));
      _pointedToComponentRepository = pointedToComponentRepository;
    }

    private IComponentRepository _primaryComponentRepository;

    private IComponentRepository _pointedToComponentRepository;

    private IComponentRepository GetEffectiveRepository(string name) {
      if (_pointedToComponentRepository == null)
        return _primaryComponentRepository;
      PreferenceClass prefClass = GetPreferenceClass(name);
      // Privileged and miscellaneous settings stay in the primary store even when a linked store exists.
      if (prefClass == PreferenceClass.HiddenData || prefClass == PreferenceClass.Miscellaneous) 
        return _primaryComponentRepository;
      // The routing flag for a class lives in the primary store, even when its values go
      // elsewhere.
      string boolName = GetUseSharedPreferenceName(prefClass);
      // The flag defaults to true, so a class with no stored flag uses the linked store. Only an
      // explicit false keeps that class's values in the primary store.
      if (!_primaryComponentRepository.GetBoolPreference(boolName, true))
        return _primaryComponentRepository;
      return _pointedToComponentRepository;
    }

    public override string GetString(string name, string dfltVal = "") {
      return GetEffectiveRepository(name).GetStringPreference(name, dfltVal);
    }

    protected override void SetString(string name, string val) {
      GetEffectiveRepository(name).SetStringPreference(name, val);
    }

    public override bool GetBool(string name, bool dfltVal = false) {
      return GetEffectiveRepository(name).GetBoolPreference(name, dfltVal);
    }

    protected override void SetBool(string name, bool val) {
      GetEffectiveRepository(name).SetBoolPreference(name, val);
    }

    public override int GetInt(string name, int dfltVal = 0) {
      return GetEffectiveRepository(name).GetIntPreference(name, dfltVal);
    }

    protected override void SetInt(string name, int val) {
      GetEffectiveRepository(name).SetIntPreference(name, val);
    }

    public override bool Contains(string name) {
      return GetEffectiveRepository(name).ContainsPreference(name);
    }

    public override bool Remove(string name) {
      return GetEffectiveRepository(name).RemovePreference(name);
    }

    /// <summary>
    /// When a linked store exists, each store opens an undo group with the same message, and both
    /// are returned as one Aggregate, so changes routed to either store fall under the caller's
    /// group.
    /// </summary>
    public override IDisposable UndoGroup(string msg = null) {
      if (_pointedToComponentRepository != null)
        return new Aggregate(_primaryComponentRepository.UndoGroup(msg), _pointedToComponentRepository.UndoGroup(msg));
      else
        return _primaryComponentRepository.UndoGroup(msg);
    }
  }
}
