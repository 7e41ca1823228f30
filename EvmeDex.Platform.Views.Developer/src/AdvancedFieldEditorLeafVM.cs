/*
 * Tracks whether a field editor's advanced mode is on by combining a user-set flag with a lock
 * that comes from the shared common field properties. Whenever those properties raise
 * AdvancedPropertyChanged, the lock is recomputed as "properties are not default". Turning the
 * lock on also forces the mode on, and while the lock holds, the mode cannot be switched off.
 */
using System;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer
{
  public abstract class AdvancedFieldEditorLeafVM : FieldEditorLeafVM
  {
    private bool _advancedModeOn;
    private bool _advancedModeLockedOn;

    protected AdvancedFieldEditorLeafVM(
		  IAdvancedCommonFieldPropsVM commonFieldProps,
		  IUserNotification exceptionNotification,
		  Prism.Events.IEventAggregator eventAggregator)
			: base(exceptionNotification, eventAggregator)
    {
			if (commonFieldProps == null)
			{
				throw new ArgumentNullException("commonFieldProps");
			}

			CommonFieldProps = commonFieldProps;
			CommonFieldProps.AdvancedPropertyChanged += (s, e) =>
			{
				UpdateAdvancedModeLockedOn();
			};
		}

		public bool AdvancedModeOn
    {
      get
      {
	      return AdvancedModeLockedOn || _advancedModeOn;
      }
      set
      {
        if (value != _advancedModeOn)
        {
	        // Blocks turning the flag off while locked. For example, if the lock is on and the
	        // flag is true, setting false is ignored. After unlocking, the flag stays true until
	        // it is set false again, for example by ClearAdvancedMode.
	        if (!AdvancedModeLockedOn || !_advancedModeOn)
	        {
		        _advancedModeOn = value;
		        RaisePropertyChanged(nameof(AdvancedModeOn));
	        }
        }
      }
    }

    public IAdvancedCommonFieldPropsVM CommonFieldProps { get; }

    public bool AdvancedModeLockedOn
    {
	    get
	    {
		    return _advancedModeLockedOn;
	    }
	    set
	    {
		    if (value != _advancedModeLockedOn)
		    {
			    _advancedModeLockedOn = value;
			    RaisePropertyChanged( nameof(AdvancedModeLockedOn) );
			    if (_advancedModeLockedOn)
			    {
				    AdvancedModeOn = true;
			    }
		    }
	    }
	}

    public override void ClearAdvancedMode()
    {
	    AdvancedModeOn = false;
    }

    protected void UpdateAdvancedModeLockedOn()
    {
	    AdvancedModeLockedOn = !AdvancedPropertiesAreDefault();
	}

		protected virtual bool AdvancedPropertiesAreDefault()
		{
			return CommonFieldProps.PropertiesAreDefault;
		}
	}
}
