/*
 * A Freezable that holds one bindable Data value as a dependency property.
 */
using System.Windows;

namespace EvmeDex.Platform.Views.Developer.Common
{
	public class BindingProxy : Freezable
	{
		public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
				"Data",
				typeof(object),
				typeof(BindingProxy),
				new UIPropertyMetadata(null)
			);

		public object Data
		{
			get { return GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}

		#region Overrides of Freezable

		/// <summary>
		/// Freezable needs this override to create new instances of the same type when it is
		/// copied.
		/// </summary>
		protected override Freezable CreateInstanceCore()
		{
			return new BindingProxy();
		}

		#endregion
	}
}
