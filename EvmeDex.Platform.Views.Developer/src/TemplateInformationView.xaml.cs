using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Interaction logic for TemplateInformationView.xaml
    /// </summary>
    public partial class TemplateInformationView : UserControl
    {
        private TemplateInformationViewModel _viewModel;

        // Minimum heights of the expanders that make up this view
        private double _templateErrorsMinHeight;
        private double _auxiliaryTemplatesMinHeight;

        public const int DropDownItemHeight = 30;

        /// <summary>
        /// Initializes a new TemplateInformationView
        /// </summary>
        public TemplateInformationView()
        {
            InitializeComponent();

            TemplateErrorsExpander.SizeChanged += TemplateErrorsExpander_SizeChanged;
            AuxiliaryTemplatesExpander.SizeChanged += AuxiliaryTemplatesExpander_SizeChanged;

            // The old view model is unsubscribed before it is replaced, so it no longer drives
            // this view. The cast throws if the DataContext is some other type.
            this.DataContextChanged += (s, e) =>
            {
                if (_viewModel != null) { _viewModel.PropertyChanged -= ViewModel_PropertyChanged; }
                _viewModel = (TemplateInformationViewModel)e.NewValue;
                if (_viewModel != null) 
                { 
                    _viewModel.PropertyChanged += ViewModel_PropertyChanged;
                    // The minimum height depends on the new model's HasErrors and
                    // HasAuxiliaryTemplates, so it is recomputed on every model change.
                    RaiseMinHeightChangedEvent();
                }                
            };
        }

        // These handlers are necessary because the size of the expander is not known at startup, because the sub-views do not have their data contexts set at startup.
        // These handlers should only get called one time.
        private void TemplateErrorsExpander_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The first change from zero height records the natural height as the minimum. The
            // handler is then removed so later resizes, such as expanding, do not overwrite it.
            if (e.PreviousSize.Height == 0.0 && e.NewSize.Height > 0.0)
            {
                _templateErrorsMinHeight = e.NewSize.Height;
                TemplateErrorsExpander.SizeChanged -= TemplateErrorsExpander_SizeChanged;
                RaiseMinHeightChangedEvent();
            }
        }
        private void AuxiliaryTemplatesExpander_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.PreviousSize.Height == 0.0 && e.NewSize.Height > 0.0)
            {
                AuxiliaryTemplatesExpander.SizeChanged -= AuxiliaryTemplatesExpander_SizeChanged;
                _auxiliaryTemplatesMinHeight = e.NewSize.Height;
                RaiseMinHeightChangedEvent();
            }
        }

        /// <summary>
        /// Event notification for when this view is being expanded
        /// </summary>
        public event EventHandler Expanded;

        /// <summary>
        /// Event notificaiton for when this view is being collapsed
        /// </summary>
        public event EventHandler Collapsed;

        /// <summary>
        /// Event notification for when the minimum height of the view has changed.
        /// </summary>
        public event EventHandler<MinHeightEvevtArgs> MinHeightChanged;

        #region Private methods

        /// <summary>
        /// Handler for property changes.
        /// </summary>
        /// <param name="sender">Who raised the event</param>
        /// <param name="e">Event data</param>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsExpanded")
            {
                if (_viewModel.IsExpanded)
                {
                    Expanded?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    Collapsed?.Invoke(this, EventArgs.Empty);
                }
            }
            else if (e.PropertyName == "IsErrorsExpanded")
            {
                if (_viewModel.IsErrorsExpanded)
                {
                    // An expanded row takes a share of the remaining space, and a collapsed row
                    // shrinks to its content.
                    TemplateErrorsRowDefinition.Height = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    TemplateErrorsRowDefinition.Height = GridLength.Auto;
                }                
            }
            else if (e.PropertyName == "IsAuxiliaryTemplatesExpanded")
            {
                if (_viewModel.IsAuxiliaryTemplatesExpanded)
                {
                    AuxiliaryTemplatesRowDefinition.Height = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    AuxiliaryTemplatesRowDefinition.Height = GridLength.Auto;
                }
            }
            else if (e.PropertyName == "HasErrors" || e.PropertyName == "HasAuxiliaryTemplates")
            {
                RaiseMinHeightChangedEvent();
            }
        }

        /// <summary>
        /// Adds the heights of only the sections that are present. For example, with errors at 40
        /// and auxiliary templates at 60, and only errors present, the result is 40. Nothing is
        /// raised when there are no listeners or no view model.
        /// </summary>
        private void RaiseMinHeightChangedEvent()
        {
            EventHandler<MinHeightEvevtArgs> handler = MinHeightChanged;
            if (handler != null && _viewModel != null)
            {
                // The recorded heights stay 0 until their expander first sizes, so an early result
                // can be too small. It is raised again once the heights are known.
                double minHeight = 0.0;
                if (_viewModel.HasErrors)
                {
                    minHeight += _templateErrorsMinHeight;
                }
                if (_viewModel.HasAuxiliaryTemplates)
                {
                    minHeight += _auxiliaryTemplatesMinHeight;
                }
                handler(this, new MinHeightEvevtArgs(minHeight));
            }
        }
        #endregion
    }
}
