/*
 * Base window for field editor popups that places itself at a stored device-pixel point and limits
 * its height to stay on screen. SetTopLeftPosition records the point; activation and location
 * changes reapply it, activation also focuses the subclass view and marks the view model active,
 * and deactivation clears that flag.
 */
using System;
using System.Windows;

namespace EvmeDex.Platform.Views.Developer
{
	public abstract class FieldEditorPopup : Window
	{
		#region Fields

		private const double MaxWindowHeight = 400;
		/// <summary>
		/// Held in device pixels and converted to WPF units on each placement.
		/// </summary>
		private Point _topLeftPosition;

		#endregion Fields

		#region Properties

		public MergeFieldShortcutViewModel ViewModel
		{
			get { return DataContext as MergeFieldShortcutViewModel; }
			set { DataContext = value; }
		}

		#endregion Properties

		#region Methods
		protected abstract void SetFocusOnView();

		/// <summary>
		/// Before the window has a presentation source the point is only stored, and OnActivated
		/// applies it later.
		/// </summary>
		public void SetTopLeftPosition(Point topLeft)
		{
			_topLeftPosition = topLeft;

			var source = PresentationSource.FromVisual(this);
			if (source != null)
				SetWindowLocation(_topLeftPosition, source);
		}
		
		protected override void OnActivated(EventArgs e)
		{
			var source = PresentationSource.FromVisual(this);
			if (source != null)
				SetWindowLocation(_topLeftPosition, source);

			base.OnActivated(e);

			SetFocusOnView();

			if (ViewModel != null)
				ViewModel.IsWindowActive = true;
		}

		protected override void OnDeactivated(EventArgs e)
		{
			base.OnDeactivated(e);
			if (ViewModel != null)
				ViewModel.IsWindowActive = false;
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			base.OnLocationChanged(e);
			var source = PresentationSource.FromVisual(this);
			if (source != null)
				SetWindowBounds(_topLeftPosition, source);
		}

		private void SetWindowLocation(Point topLeft, PresentationSource source)
		{
			var rc = new Rect(_topLeftPosition, _topLeftPosition);
			if (source != null)
				rc.Transform(source.CompositionTarget.TransformFromDevice);
			Top = rc.Top;
			Left = rc.Left;
		}

		private void SetWindowBounds(Point topLeft, PresentationSource source)
		{	
			topLeft = source.CompositionTarget.TransformFromDevice.Transform(topLeft);
			// The first screen containing the window's top-right corner sets the limit; if none
			// does, MaxHeight stays unchanged.
			foreach (var screen in System.Windows.Forms.Screen.AllScreens)
			{
				var screenRect = new Rect(screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height);
				screenRect.Transform(source.CompositionTarget.TransformFromDevice);

				if (screenRect.Contains(topLeft.X + Width, topLeft.Y))
				{
					// How far a full-height window would pass the screen bottom: Y 900 on a screen
					// spanning 0 to 1080 gives 220, so MaxHeight becomes 180.
					var height = (topLeft.Y + MaxWindowHeight) - (screenRect.Top + screenRect.Height);
					if (height > 0)
					{
						MaxHeight = MaxWindowHeight - height;
					}
					else
					{
						MaxHeight = MaxWindowHeight;
					}
					break;
				}
			}
		}
		#endregion Methods
	}
}
