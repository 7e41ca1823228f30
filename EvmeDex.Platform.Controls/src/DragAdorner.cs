/*
 * Draws a floating visual over an adorned element, shifted by an offset. The visual is either a
 * supplied element or a half-transparent bordered label. GetDesiredTransform applies the offset as
 * a translation after the base transform. Every offset change asks the parent AdornerLayer to
 * update, so that transform is requested again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace EvmeDex.Platform.Controls
{
	public class DragAdorner : Adorner
	{
		private FrameworkElement _child;
		private double _offsetLeft;
		private double _offsetTop;

		/// <summary>
		/// A null text throws here because it is trimmed before display.
		/// </summary>
		public DragAdorner(UIElement adornedElement, string text) : base(adornedElement) {
			// This runs before the adorner is in a layer, so UpdateLocation finds no AdornerLayer
			// parent and only the fields are set.
			SetOffsets(0, 0);
			this.Opacity = 0.5;

			_child = new Border {
				BorderThickness = new Thickness(1), BorderBrush = Brushes.Black, Background = Brushes.LightGray,
				CornerRadius = new CornerRadius(3), Padding = new Thickness(3), IsHitTestVisible = false,
				Child = new TextBlock { Text = text.Trim() }
			};
		}

		public DragAdorner(UIElement adornedElement, FrameworkElement child) : base(adornedElement) {
			SetOffsets(0, 0);
			_child = child;
		}

		public override GeneralTransform GetDesiredTransform(GeneralTransform transform) {
			GeneralTransformGroup result = new GeneralTransformGroup();
			result.Children = new GeneralTransformCollection();
			result.Children.Add(base.GetDesiredTransform(transform));
			// The translation is added after the base transform, so offsets (10, 5) move the child
			// 10 units right and 5 down from where the adorner would otherwise sit.
			result.Children.Add(new TranslateTransform(_offsetLeft, _offsetTop));
			return result;
		}

		public double OffsetLeft {
			get { return _offsetLeft; }
			set { _offsetLeft = value; UpdateLocation(); }
		}

		public void SetOffsets(double left, double top) {
			_offsetLeft = left;
			_offsetTop = top;
			UpdateLocation();
		}

		public double OffsetTop {
			get { return _offsetTop; }
			set { _offsetTop = value; UpdateLocation(); }
		}

		protected override Size MeasureOverride(Size constraint) {
			_child.Measure(constraint);
			return _child.DesiredSize;
		}

		protected override Size ArrangeOverride(Size finalSize) {
			_child.Arrange(new Rect(finalSize));
			return finalSize;
		}

		/// <summary>
		/// The index is ignored because there is exactly one visual child.
		/// </summary>
		protected override Visual GetVisualChild(int index) {
			return _child;
		}

		protected override int VisualChildrenCount {
			get { return 1; }
		}

        private void UpdateLocation() {
            if (Parent is AdornerLayer) {
                ((AdornerLayer)Parent).Update(AdornedElement);
            }
        }
    }
}
