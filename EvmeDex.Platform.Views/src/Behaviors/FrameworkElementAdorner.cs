/*
 * Adorner that draws a half-transparent red circle with a white outline at each corner of the
 * adorned element's desired size. It adds itself to the element's adorner layer on construction,
 * and callers toggle it with Update and Remove rather than detaching it.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace EvmeDex.Platform.Views.Behaviors
{
  public class FrameworkElementAdorner : Adorner
  {
    private AdornerLayer _adornerLayer;

    public FrameworkElementAdorner(UIElement adornedElement) : base(adornedElement)
    {
      this._adornerLayer = AdornerLayer.GetAdornerLayer(this.AdornedElement);
      this._adornerLayer.Add(this);
    }

    public void Update()
    {
      this._adornerLayer.Update(this.AdornedElement);
      this.Visibility = Visibility.Visible;
    }

    public void Remove()
    {
      // Hides rather than detaches, so the adorner stays in the layer and a later Update can show
      // it again.
      this.Visibility = Visibility.Hidden;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
      Rect rect = new Rect(this.AdornedElement.DesiredSize);
      SolidColorBrush renderBrush = new SolidColorBrush(Colors.Red) { Opacity = 0.5 };
      Pen renderPen = new Pen(new SolidColorBrush(Colors.White), 1.5);
      double ellipseSize = 5.0;

      drawingContext.DrawEllipse(renderBrush, renderPen, rect.TopLeft, ellipseSize, ellipseSize);
      drawingContext.DrawEllipse(renderBrush, renderPen, rect.TopRight, ellipseSize, ellipseSize);
      drawingContext.DrawEllipse(renderBrush, renderPen, rect.BottomLeft, ellipseSize, ellipseSize);
      drawingContext.DrawEllipse(renderBrush, renderPen, rect.BottomRight, ellipseSize, ellipseSize);
    }
  }
}
