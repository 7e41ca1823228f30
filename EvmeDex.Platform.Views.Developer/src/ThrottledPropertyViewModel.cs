namespace EvmeDex.Platform.Views.Developer
{
    using System;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using Prism.Commands;
    using Prism.Mvvm;


    /// <summary>
    /// A ViewModel that can be bound to an event, momentarily delay setting a property (throttle), and update a UI when
    /// the property change has been persisted.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <typeparam name="TEventArg">The type of the event argument.</typeparam>
    /// <seealso cref="Prism.Mvvm.BindableBase" />
    /// <seealso cref="System.IDisposable" />
    public abstract class ThrottledPropertyViewModel<TValue, TEventArg> : BindableBase, IDisposable
    {
        #region Fields
        private Action<TValue> _setProperty;
        private TValue _value;
        private IDisposable _observable;
        protected bool _disposed;
        #endregion

        #region Properties
        public DelegateCommand<TEventArg> ValueChangedCommand { get; }
        public TValue Value
        {
            get
            {
                return _value;
            }
            set
            {
                // A null value always passes, so setting null twice calls the setter twice; equal
                // non-null values are skipped and never persisted again.
                if (value == null ||  !value.Equals(_value))
                {
                    _value = value;
                    // The setter runs before the change notification, so bound UI reflects the
                    // value only after it has been persisted.
                    _setProperty(_value);
                    RaisePropertyChanged(nameof(Value));
                }
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ThrottledPropertyViewModel{TValue, TEventArg}" /> class.
        /// </summary>
        /// <param name="initialValue">The initial value.</param>
        /// <param name="setProperty">The property setter.</param>
        /// <param name="schedulerProvider">The scheduler provider used to control the delay.</param>
        /// <param name="throttleMilliseconds">The delay before the <paramref name="setProperty" /> is invoked.</param>
        /// <exception cref="ArgumentNullException">
        /// setProperty
        /// or 
        /// schedulerProvider
        /// </exception>
        protected ThrottledPropertyViewModel(TValue initialValue, Action<TValue> setProperty, ISchedulerProvider schedulerProvider, int throttleMilliseconds = 500)
        {
            if (setProperty == null)
            {
                throw new ArgumentNullException(nameof(setProperty));
            }

            if (schedulerProvider == null)
            {
                throw new ArgumentNullException(nameof(schedulerProvider));
            }

            _setProperty = setProperty;
            // The initial value is stored without calling the setter; only later changes are
            // persisted.
            _value = initialValue;
         
            var subject = new System.Reactive.Subjects.Subject<TValue>();
            // Throttle waits for a quiet period: with 500 ms, keystrokes at 0, 300 and 700 ms emit
            // only the 700 ms value, at 1200 ms.
            _observable = subject.Throttle(TimeSpan.FromMilliseconds(throttleMilliseconds), schedulerProvider.ThreadPool)
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(v => { Value = v; });
            
            ValueChangedCommand = new DelegateCommand<TEventArg>(ev => {
                // A null event argument is ignored rather than passed to ExtractValue.
                if (ev != null)
                {
                    subject.OnNext(ExtractValue(ev));
                }
            });
        }

        /// <summary>
        /// Extracts the value from the event arg, allowing consumers to determine which property to be watching.
        /// </summary>
        /// <param name="eventArg">The event argument.</param>
        /// <returns>TValue</returns>
        protected abstract TValue ExtractValue(TEventArg eventArg);
        #endregion

        #region IDispose Implemetation


        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Guards against disposing the subscription twice; after disposal, commands still push
            // into the subject but nothing reaches the setter.
            if (!_disposed)
            {
                if (disposing)
                {
                    _observable.Dispose();
                }

                _disposed = true;
            }
        }
        #endregion
    }
}
