using System;
using EvmeDex.Platform.Views.Common;
using Prism.Mvvm;
using EvmeDex.Platform.Views.Common.Interfaces;

namespace EvmeDex.Platform.Views.Options
{
    /// <summary>
    /// Class the holds information about the options page being managed by an <see cref="OptionsView"/> instance.
    /// Derived from <see cref="BindableBase"/> to support property change notification.
    /// </summary>
    public class OptionsPageDetails : BindableBase
    {
        #region fields
        /// <summary>
        /// Unsubscribing and subscribing here keeps at most one ErrorsChanged hook on the current
        /// model.
        /// </summary>
        private IOptionsPageViewModel _vm;
        #endregion

        #region construction

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsPageDetails"/> class.
        /// </summary>
        /// <param name="pageType">Type of <see cref="OptionsPage"/>.</param>
        /// <param name="injectMethod">Method used to create <see cref="IOptionsPageViewModel"/>.</param>
        public OptionsPageDetails(OptionsPage pageType, InjectNewOptionsPageViewModel injectMethod)
        {
            if(injectMethod == null)
                throw new ArgumentNullException(nameof(injectMethod));

            Type = pageType;
            InjectViewModel = injectMethod;
        }

        #endregion

        #region properties

        /// <summary>
        /// Type of options page.
        /// </summary>
        public OptionsPage Type { get; private set; }

        /// <summary>
        /// Model associated with this options page.
        /// </summary>
        public IOptionsPageViewModel Model {
            get { return _vm; }
            set {
                if(!ReferenceEquals(_vm, value)) {
                    var hadError = false;
                    if(_vm != null) {
                        _vm.ErrorsChanged -= HandleErrorsChanged;
                        // hadError first records the old error state, then becomes true only if
                        // the new model's state differs from it.
                        hadError = _vm.HasErrors;
                    }
                    _vm = value;
                    if(_vm != null) {
                        _vm.ErrorsChanged += HandleErrorsChanged;
                        // A null new model leaves hadError equal to the old state, so clearing a
                        // model that had errors still raises ErrorChanged.
                        hadError = hadError != _vm.HasErrors;
                    }
                    RaisePropertyChanged("Model");
                    if(hadError)
                        OnErrorChanged();
                }
            }
        }

        /// <summary>
        /// Method used to inject <see cref="OptionsView"/>/<see cref="IOptionsPageViewModel"/> pairs.
        /// </summary>
        public InjectNewOptionsPageViewModel InjectViewModel { get; private set; }

        public bool HasError {
            get {
                if (_vm == null)
                    return false;
                return _vm.HasErrors;
            }
        }
        #endregion

        #region event handling methods
        private void HandleErrorsChanged(object sender, System.EventArgs e)
        {
            OnErrorChanged();
        }

        public event System.EventHandler ErrorChanged;

        private void OnErrorChanged()
        {
            // The HasError binding is refreshed before ErrorChanged listeners run, so both see the
            // same state.
            RaisePropertyChanged("HasError");
            var evt = ErrorChanged;
            if (evt != null)
                evt(this, new System.EventArgs());
        }
        #endregion
    }
}
