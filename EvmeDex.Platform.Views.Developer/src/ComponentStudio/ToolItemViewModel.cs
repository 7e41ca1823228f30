/*
 * Holds the state of one docking tool window for data binding: its dock side, its initial docking
 * state, a content object and a title. Data, IsOpen and IsActive raise change notifications so the
 * view can track them, and IsOpen starts as true.
 */
using ActiproSoftware.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class ToolItemViewModel : Prism.Mvvm.BindableBase
	{
		public ToolItemViewModel(Side dockSide, ActiproSoftware.Windows.Controls.Docking.DockingWindowState state, object data, string title)
		{
			DockSide = dockSide;
			DockState = state;
			Data = data;
			Title = title;

			// The title is copied once into the read-only serialization id, so a later Title
			// change in a subclass leaves the id as it was.
			SerializationId = title;
		}

		private object _data;
		public object Data 
		{ 
			get { return _data; } 
			set
			{
				// On object, != compares references, so assigning an equal but distinct object
				// still raises a notification.
				if (_data != value)
				{
					_data = value;
					RaisePropertyChanged(nameof(Data));
				}
			}
		}

		private bool _isOpen = true;
		public bool IsOpen
		{ 
			get { return _isOpen; } 
			set
			{
				if (_isOpen != value)
				{
					_isOpen = value;
					RaisePropertyChanged(nameof(IsOpen));
				}
			}
		}

		private bool _isActive;
		public bool IsActive
		{ 
			get { return _isActive; } 
			set
			{
				if (_isActive != value)
				{
					_isActive = value;
					RaisePropertyChanged(nameof(IsActive));
				}
			}
		}

		public virtual string Title { get; protected set; }		
		public Side DockSide { get; private set; }
		public ActiproSoftware.Windows.Controls.Docking.DockingWindowState DockState { get; private set; }
		public string SerializationId { get; }
	}
}
