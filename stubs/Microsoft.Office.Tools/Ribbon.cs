// Stand-in for the VSTO runtime's Microsoft.Office.Tools.Ribbon: ribbon objects that hold their controls and raise
// their events (a control's PerformClick raises Click, as a user's click would); nothing is drawn.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools.Ribbon
{
	public class RibbonControlEventArgs : EventArgs
	{
		public RibbonControlEventArgs(RibbonControl control) { Control = control; }

		public RibbonControl Control { get; }
	}

	public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

	public class RibbonUIEventArgs : EventArgs { }

	public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

	public abstract class RibbonComponent : Component
	{
		public string Name { get; set; }
		public string Label { get; set; }
		public string KeyTip { get; set; }
		public object Tag { get; set; }

		/// <summary>
		/// These three do nothing in this stub, unlike VSTO, where SuspendLayout and ResumeLayout
		/// suspend and resume the control's layout logic.
		/// </summary>
		public void SuspendLayout() { }
		public void ResumeLayout(bool performLayout) { }
		public void PerformLayout() { }
	}

	public abstract class RibbonControl : RibbonComponent
	{
		public bool Visible { get; set; } = true;
		public bool Enabled { get; set; } = true;
		public string ScreenTip { get; set; }
		public string SuperTip { get; set; }
	}

	public class RibbonButton : RibbonControl
	{
		public Image Image { get; set; }
		public bool ShowImage { get; set; }
		public RibbonControlSize ControlSize { get; set; }

		public event RibbonControlEventHandler Click;

		/// <summary>Raises Click as a user's click on an enabled, visible button would.</summary>
		public virtual void PerformClick()
		{
			if (Enabled && Visible)
				Click?.Invoke(this, new RibbonControlEventArgs(this));
		}
	}

	public class RibbonToggleButton : RibbonButton
	{
		public bool Checked { get; set; }

		public override void PerformClick()
		{
			if (!Enabled || !Visible) return;
			// Checked flips before Click is raised, so handlers read the new state, as they do
			// after a user's click in Office.
			Checked = !Checked;
			base.PerformClick();
		}
	}

	public class RibbonMenu : RibbonControl
	{
		public Image Image { get; set; }
		public bool ShowImage { get; set; }
		public RibbonControlSize ControlSize { get; set; }
		public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
	}

	public class RibbonGroup : RibbonComponent
	{
		public bool Visible { get; set; } = true;
		public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
	}

	public class RibbonTab : RibbonComponent
	{
		public bool Visible { get; set; } = true;
		public IList<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
	}

	/// <summary>Creates ribbon controls and keeps the ribbons made with it.</summary>
	public class RibbonFactory
	{
		internal readonly List<RibbonBase> Ribbons = new List<RibbonBase>();

		/// <summary>The ribbons the add-in has made, as its host shows them.</summary>
		public IReadOnlyList<RibbonBase> LoadedRibbons => Ribbons;

		public RibbonTab CreateRibbonTab() => new RibbonTab();
		public RibbonGroup CreateRibbonGroup() => new RibbonGroup();
		public RibbonButton CreateRibbonButton() => new RibbonButton();
		public RibbonToggleButton CreateRibbonToggleButton() => new RibbonToggleButton();
		public RibbonMenu CreateRibbonMenu() => new RibbonMenu();
	}

	public class RibbonBase : Component
	{
		public RibbonBase(RibbonFactory factory)
		{
			Factory = factory ?? throw new ArgumentNullException(nameof(factory));
			factory.Ribbons.Add(this);
		}

		public RibbonFactory Factory { get; }
		public string Name { get; set; }
		public string RibbonType { get; set; }
		public IList<RibbonTab> Tabs { get; } = new List<RibbonTab>();

		public event RibbonUIEventHandler Load;

		/// <summary>
		/// These are empty here too, unlike VSTO's ribbon, which suspends its layout logic between
		/// these calls.
		/// </summary>
		public void SuspendLayout() { }
		public void ResumeLayout(bool performLayout) { }
		public void PerformLayout() { }

		/// <summary>Raised by the add-in's host once the ribbon's UI is loaded.</summary>
		internal void OnLoad() => Load?.Invoke(this, new RibbonUIEventArgs());

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Factory.Ribbons.Remove(this);
			base.Dispose(disposing);
		}
	}

	public abstract class RibbonCollectionBase
	{
		readonly RibbonFactory _factory;

		protected RibbonCollectionBase(RibbonFactory factory) { _factory = factory; }

		public T GetRibbon<T>() where T : RibbonBase => _factory.Ribbons.OfType<T>().FirstOrDefault();
	}
}
