/*
 * Base view model for one node of the field editor. It holds an active flag that is changed only
 * by Activate and Deactivate, and it leaves Update and PersistField abstract. It gives no-op or
 * already-completed-task defaults for initialization, clearing choices, clearing advanced mode,
 * navigation and loading from a field, which derived nodes override as needed. The event
 * subscription hooks are empty here.
 */
using System.Threading.Tasks;
using EvmeDex.Platform.Parser.Fields;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
  public abstract class FieldEditorNodeVM : ManagedEventsBaseViewModel, IFieldEditorNodeVM
  {
    public FieldEditorNodeVM( IEventAggregator eventAggregator )
      : base( eventAggregator )
    {
    }

    public override void SubscribeToEvents()
    {
    }

    public override void UnSubscribeFromEvents()
    {
    }

    //
    // Active/Inactive
    //
    public void Activate()
    {
      IsActive = true;
    }

    public void Deactivate()
    {
      IsActive = false;
    }

    public bool IsActive { get; private set; }

    //
    // IFieldEditorNodeVM
    //
    public abstract void Update();

    public abstract void PersistField( Field field );

    //
    // Virtuals
    //
    public virtual Task Initialize()
    {
      return Task.CompletedTask;
    }

    public virtual void ClearAdvancedMode()
    {
    }

    public virtual Task OnClearAllChoices()
    {
      return Task.CompletedTask;
    }

    /// <summary>
    /// Defaults to false, so only nodes that override this report being in replace mode.
    /// </summary>
    public virtual bool GetInReplaceMode()
    {
      return false;
    }

    public virtual void OnNavigationOutsideField()
    {
    }

    public virtual void OnLoadedPropertiesFromField(Field field)
    {
    }
  }
}
