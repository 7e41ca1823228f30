/*
 * Outline view model that stores a text template model and an event aggregator, both required at
 * construction, as private state for the view.
 */
using Prism.Events;
using Prism.Mvvm;
using System;

namespace EvmeDex.Platform.Views.Developer
{
  public class OutlineViewModel : BindableBase
  {
    private ITextTemplateModel _model = null;
    private IEventAggregator _eventAggregator = null;

    public OutlineViewModel(ITextTemplateModel model, IEventAggregator eventAggregator)
    {
      // Both null checks run before any field is assigned, so a failed construction leaves no
      // half-set state.
      if (null == model) { throw new ArgumentNullException("model"); }
      if (null == eventAggregator) { throw new ArgumentNullException("eventAggregator"); }

      _model = model;
      _eventAggregator = eventAggregator;
    }
  }
}
