using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer.Common
{
    /// <summary>
    /// Provides a way to bind to view model properties without hitting the VM's setter everytime WPF sends NotifyPropertyChanged().
    /// The target property is not actually bound, instead we put layers of abstraction in between to intercept model change events
    /// and funnel them through a throttle filter, and let WPF bind to a proxy property, then we send that value to the actual VM via
    /// reflection (because it is not bound).
    /// </summary>
    public class ThrottledBindingExtension<T> : MarkupExtension, IDisposable
    {
        private bool _initialized;

        private object _dataContext;

        private DependencyObject _target;

        private DependencyProperty _targetProperty;

        private DependencyPropertyWatcher _dependencyPropertyOwner;

        /// <summary>
        /// Current property value of the proxy intermediate property
        /// </summary>
        private T _intermediateTargetProperty;

        /// <summary>
        /// True while the intermediate property holds an edit not yet written to the view model
        /// </summary>
        private bool _hasPendingEdit;

        /// <summary>
        /// Subscription to our observable event stream responding to changes in the intermediate property from the UI
        /// </summary>
        private IDisposable _eventSubscription;

        /// <summary>
        /// Default value
        /// </summary>
        private T _defVal;

        private EventHandler<System.EventArgs> _intermediateTargetPropertyChanged;

        private bool _disposedValue;

        public ISchedulerProvider SchedulerProvider { get; set; } = new SchedulerProvider();
        

        /// <summary>
        /// This is the path to the ViewModel property that this extension will be bound to, i.e. "ActiveField.Name"
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// This is the binding Mode - OneTime, OneWay, OneWayToSource, TwoWay, etc.
        /// </summary>
        public BindingMode Mode { get; set; }

        public int Delay { get; set; }
        
        #region Initializaion

        public ThrottledBindingExtension()
        {
        }

        /// <summary>
        /// The default value for the intermediate target property.
        /// </summary>
        protected void SetPropertyDefault(T defVal)
        {
            _intermediateTargetProperty = _defVal = defVal;
        }

        /// <summary>
        /// Set up the event stream from the intermediate property - set with a reactive throttle filter
        /// </summary>
        private void SubscribeToIntermediatePropertyChanged()
        {
            // Each raise of the intermediate change event restarts the Delay timer on the thread
            // pool, so only the last edit in a burst is forwarded. With Delay = 500, edits at 0,
            // 200 and 400 ms cause one write, at about 900 ms.
            var throttle = Observable.Throttle(Observable.FromEvent<EventHandler<System.EventArgs>, System.EventArgs>(handler =>
                         (s, e) =>  handler(new System.EventArgs()),
                changeHandler => _intermediateTargetPropertyChanged += changeHandler,
                changeHandler => _intermediateTargetPropertyChanged -= changeHandler),
                TimeSpan.FromMilliseconds(Delay),
                SchedulerProvider.ThreadPool);

            // The throttled value arrives on a pool thread, so it is moved back to the dispatcher
            // before the view model setter runs, because WPF objects and bound properties expect
            // the UI thread.
            _eventSubscription = throttle.ObserveOn(SchedulerProvider.Dispatcher).Subscribe(e => OnThrottledIntermediatePropertyChanged());
        }

        /// <summary>
        /// Unsubscribes from the event stream of the intermediate property
        /// </summary>
        private void UnsubscribeToIntermediatePropertyChanged()
        {
            if (_eventSubscription != null)
            {
                _eventSubscription.Dispose();
                _eventSubscription = null;
            }
        }

        /// <summary>
        /// Provides the actual value for binding, which must be this initial value at first
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            Initialize(serviceProvider);
            return ProvideValue();
        }

        private void Initialize(IServiceProvider serviceProvider)
        {
            if (_initialized)
            {
                return;
            }
            // The flag is set before any work, so a second ProvideValue call on the same instance
            // never adds a second pair of Loaded and Unloaded handlers.
            _initialized = true;

            // The target/target property are listed under IProvideValueTarget, which will be set at this point
            InitializeTarget(serviceProvider);

            // We need to resist from initializing the data context until the loaded event has happened
            FrameworkElement.Loaded += (s, e) =>
            {
                // The order matters: the data context must be set before the source path can be
                // walked, the watcher must exist before the first push to the target, and the
                // throttle subscription comes last so the initial push is not echoed back as a
                // user edit.
                InitializeDataContext(serviceProvider);
                AttachToSource();
                AttachToTarget(serviceProvider);
                UpdateTargetFromSource();
                SubscribeToIntermediatePropertyChanged();


            };

            // We need unsubscribe from events when the control is unloaded, because otherwise we leak memory
            FrameworkElement.Unloaded += (s, e) =>
            {
                // This is the reverse of the Loaded steps. The throttle is stopped first so no
                // pending value is written to a view model that is being detached.
                UnsubscribeToIntermediatePropertyChanged();
                DetachFromTarget();
                DetachFromSource();
                UninitializeDataContext();
            };
        }

        #endregion Initializaion

        private void InitializeDataContext(IServiceProvider serviceProvider)
        {
            // If the data context changes then we have to unsubscribe from those events and resubscribe
            if (FrameworkElement != null)
            {
                FrameworkElement.DataContextChanged += FrameworkElement_DataContextChanged;
                SetDataContext(FrameworkElement.DataContext);
            }

        }

        private void FrameworkElement_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DetachFromSource();
            SetDataContext(e.NewValue);
            AttachToSource();
        }

        private void SetDataContext(object dataContext)
        {
            // The old subscriptions are removed before the field changes, because removal walks
            // the path of the data context that is still stored.
            UpdateSubscriptionToThrottledDataRequested(dataContext);
            _dataContext = dataContext;
        }

        private void UpdateSubscriptionToThrottledDataRequested(object dataContext)
        {
            // Update subscriptions to the new data context for notification that the control is being destroyed
            // and we should push any pending values
            TraversePath(_dataContext, (propOwner, propInfo) =>
            {
                var dataRequester = propOwner as IThrottledDataRequester;
                if (dataRequester != null)
                {
                    // Each owner along the path that can ask for pending data is unhooked here, so
                    // a replaced data context no longer writes into this extension's source.
                    dataRequester.ThrottledDataRequested -= DataContext_ThrottledDataRequested;
                }
            });

            TraversePath(dataContext, (propOwner, propInfo) =>
            {
                var dataRequester = propOwner as IThrottledDataRequester;
                if (dataRequester != null)
                {
                    dataRequester.ThrottledDataRequested += DataContext_ThrottledDataRequested;
                }
            });
        }

        private void DataContext_ThrottledDataRequested(object sender, System.EventArgs e)
        {
            // This writes the latest edit at once, without waiting out the throttle, when a view
            // model on the path asks for pending data.
            if (!_hasPendingEdit)
            {
                return;
            }

            SetSourceProperty(_intermediateTargetProperty);
        }

        private FrameworkElement FrameworkElement
        {
            get { return _target as FrameworkElement; }
        }

        private void UninitializeDataContext()
        {
            if (_dataContext != null && FrameworkElement != null)
            {
                FrameworkElement.DataContextChanged -= FrameworkElement_DataContextChanged;
            }

            TraversePath((propOwner, propInfo) =>
            {
                var dataRequester = propOwner as IThrottledDataRequester;
                if (dataRequester != null)
                {
                    dataRequester.ThrottledDataRequested -= DataContext_ThrottledDataRequested;
                }
            });

            _dataContext = null;
        }

        private void InitializeTarget(IServiceProvider serviceProvider)
        {
            var targetService = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));

            _target = targetService.TargetObject as DependencyObject;
            _targetProperty = targetService.TargetProperty as DependencyProperty;

            // Loaded, Unloaded and DataContextChanged exist only on FrameworkElement, so any other
            // target is rejected while the markup is being parsed.
            if (!(_target is FrameworkElement))
                throw new InvalidTargetException("The target must be of type FrameworkElement.");
        }

        /// <summary>
        /// Attaches to the source path of the view model so that future changes to intermediate values can be reacted to
        /// also applies an initial event subscription
        /// </summary>
        private void AttachToSource()
        {
            TraversePath((propOwner, propInfo) =>
            {
                SubscribeToPropertyChanged(propOwner);
            });
        }

        private void SubscribeToPropertyChanged(object obj)
        {
            var notifyPropertyChanged = obj as INotifyPropertyChanged;
            if (notifyPropertyChanged != null)
            {
                notifyPropertyChanged.PropertyChanged += OnSourcePropertyChanged;
            }
        }

        #region Event Subscriptions

        private void DetachFromSource()
        {
            TraversePath((propOwner, propInfo) =>
            {
                UnsubscribeFromPropertyChanged(propOwner);
            });
        }

        private void TraversePath(Action<object, PropertyInfo> operation)
        {
            TraversePath(_dataContext, operation);
        }

        /// <summary>
        /// The execution of the operation is out of context (do not call TraversePath from an operation)
        /// </summary>
        private void TraversePath(object dataContext, Action<object, PropertyInfo> operation)
        {
            if (dataContext == null)
            {
                return;
            }

            var propInfo = default(PropertyInfo);
            var dataContextType = dataContext.GetType();

            var propOwner = dataContext;
            var prevPropOwner = default(object);

            // An empty Path splits into one empty token, and GetProperty then returns null. Each
            // token must name a public property of the type reached so far, or PropertyType throws
            // on null.
            foreach (var token in Path.Split('.'))
            {
                if (prevPropOwner != null && propInfo != default(PropertyInfo))
                {
                    // Each owner after the first is read from the previous one, so a null value
                    // partway along the path is passed on as the owner of the next step.
                    propOwner = propInfo.GetValue(prevPropOwner);
                }

                propInfo = dataContextType.GetProperty(token);
                operation(propOwner, propInfo);

                dataContextType = propInfo.PropertyType;

                prevPropOwner = propOwner;
            }
        }

        private void UnsubscribeFromPropertyChanged(object obj)
        {
            var notifyPropertyChanged = obj as INotifyPropertyChanged;
            if (notifyPropertyChanged != null)
            {
                notifyPropertyChanged.PropertyChanged -= OnSourcePropertyChanged;
            }
        }

        #endregion Event Subscriptions

        private void AttachToTarget(IServiceProvider serviceProvider)
        {
            // The watcher binds to the target property by name, so a change made in the UI reaches
            // this extension without the real property being bound to the view model.
            _dependencyPropertyOwner = new DependencyPropertyWatcher(_target, _targetProperty.Name);
            _dependencyPropertyOwner.PropertyChanged += OnTargetPropertyChanged;
        }

        private void DetachFromTarget()
        {
            if (_dependencyPropertyOwner != null)
            {
                _dependencyPropertyOwner.PropertyChanged -= OnTargetPropertyChanged;
                _dependencyPropertyOwner.Dispose();
            }

            _dependencyPropertyOwner = null;
        }

        private void OnTargetPropertyChanged(object sender, ValueChangeEventArgs e)
        {
            // This appears to fire when the control loads and then at random times after that.  It seems to fire the
            // first time before the data context is available (data context loads in the Loaded event of the control).
            if (_dataContext == null)
            {
                return;
            }

            if (ModeWritesToSource)
            {
                RaiseIntermediateTargetPropertyChanged(e.Value);
            }
        }

        /// <summary>
        /// Broadcast new values from the intermediate property
        /// </summary>
        private void RaiseIntermediateTargetPropertyChanged(T newValue)
        {
            // The value is stored before the event is raised, so when the throttle fires it reads
            // the newest edit rather than one carried in the event.
            _intermediateTargetProperty = newValue;
            _hasPendingEdit = true;
            _intermediateTargetPropertyChanged?.Invoke(this, new System.EventArgs());
        }

        private void OnThrottledIntermediatePropertyChanged()
        {
            SetSourceProperty(_intermediateTargetProperty);
        }

        /// <summary>
        /// Update the view model with a new value
        /// </summary>
        private void SetSourceProperty(T value)
        {
            _hasPendingEdit = false;

            // The data context can be null whenever the control first loads and the data context is set
            // in the Loaded event of the control.
            if (_dataContext == null)
            {
                return;
            }

            GetPropertyInfo(out var propOwner, out var propInfo);
            if (propOwner != null)
            {
                propInfo.SetValue(propOwner, value);
            }
        }

        private void GetPropertyInfo(out object propOwner, out PropertyInfo propInfo)
        {
            // The last pair visited is the final segment of the path, and that is the property
            // that gets read or written.
            var propOwnerLast = _dataContext;
            var propInfoLast = default(PropertyInfo);

            TraversePath((po, pi) =>
            {
                propOwnerLast = po;
                propInfoLast = pi;
            });

            propOwner = propOwnerLast;
            propInfo = propInfoLast;
        }

        /// <summary>
        /// General case - Reflect property
        /// </summary>
        private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This appears to fire when the control loads and then at random times after that.  It seems to fire the
            // first time before the data context is available (data context loads in the Loaded event of the control).
            if (_dataContext == null)
            {
                return;
            }

            var properties = Path.Split('.');
            // Only the last name in the path is matched. A change to an earlier segment, such as
            // ActiveField itself, does not refresh the target.
            var lastProperty = properties[properties.Length - 1];

            if (e.PropertyName == lastProperty && ModeWritesToTarget)
            {
                UpdateTargetFromSource();
            }
        }

        private void UpdateTargetFromSource()
        {
            // The data context can be null whenever the control first loads and the data context is set
            // in the Loaded event of the control.
            if (_dataContext == null)
            {
                return;
            }

            // When Mode writes both ways, this write also reaches the watcher, which passes the
            // value back as an intermediate change and sends it to the source again after the
            // throttle.
            _target.SetValue(_targetProperty, GetSourcePropertyValue());
            _hasPendingEdit = false;
        }

        private T GetSourcePropertyValue()
        {
            GetPropertyInfo(out var propOwner, out var propInfo);
            return propOwner == null ? _defVal : (T)propInfo.GetValue(propOwner);
        }

        #region ViewModel Binding

        /// <summary>
        /// Used to determine if this extension should respond to changes in the intermediate value - allows for throttling
        /// either the front or the back end.
        /// </summary>
        private bool ModeWritesToSource => Mode == BindingMode.OneWayToSource ||
                                           Mode == BindingMode.TwoWay ||
                                           Mode == BindingMode.Default;

        /// <summary>
        /// Used to determine if this extension should push changes from the view model to the UI.
        /// </summary>
        private bool ModeWritesToTarget => Mode == BindingMode.OneWay ||
                                           Mode == BindingMode.TwoWay ||
                                           Mode == BindingMode.Default;

        private object ProvideValue()
        {
            // This returns the default value until Loaded has set the data context. ProvideValue runs while the
            // markup is parsed, so this first value is normally the default value.
            if (_dataContext == null)
            {
                return _defVal;
            }

            // This resolves Path as a single property name, so for a dotted path GetProperty
            // returns null and GetValue throws.
            return _dataContext.GetType().GetProperty(Path).GetValue(_dataContext);
        }
        #endregion

        #region IDisposable

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Only the throttle subscription is released here. The event handlers and the
                    // watcher are released in the Unloaded handler.
                    UnsubscribeToIntermediatePropertyChanged();
                }
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region Support Classes

        /// <summary>
        /// This class provides a proxy to automatically hook us into change events.  This binds that property
        /// with 'real' bindings through the MS framework, and anytime that property changes, we can react accordingly.
        /// </summary>
        private class DependencyPropertyWatcher : DependencyObject, IDisposable
        {
            public static readonly DependencyProperty ValueProperty =
                DependencyProperty.Register("Value", typeof(object), typeof(ThrottledBindingExtension<T>.DependencyPropertyWatcher), new PropertyMetadata(null, OnPropertyChanged));

            public event EventHandler<ValueChangeEventArgs> PropertyChanged;

            public DependencyPropertyWatcher(DependencyObject target, string propertyPath)
            {
                // A one-way binding with the target as its source copies each change of the named
                // property into Value, and that raises OnPropertyChanged.
                Target = target;
                var binding = new Binding
                {
                    Source = target,
                    Path = new PropertyPath(propertyPath),
                    Mode = BindingMode.OneWay
                };

                BindingOperations.SetBinding(this, ValueProperty, binding);
            }

            public DependencyObject Target { get; private set; }

            public T Value
            {
                get { return (T)GetValue(ValueProperty); }
            }

            /// <summary>
            /// The straigh-forward, passively listening to property changes on the target.
            /// </summary>
            public static void OnPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
            {
                var dependencyPropertyWatcher = (DependencyPropertyWatcher)sender;
                // The new value is cast to T, so a target value of another type throws an
                // InvalidCastException at this point.
                dependencyPropertyWatcher.PropertyChanged?.Invoke(
                    dependencyPropertyWatcher,
                    new ValueChangeEventArgs((T)args.NewValue));
            }

            public void Dispose()
            {
                // Clearing the value and the bindings cuts the binding to the target, so the
                // disposed watcher raises no more changes.
                ClearValue(ValueProperty);
                BindingOperations.ClearAllBindings(this);
            }
        }

        /// <summary>
        /// Wrapper means users don't have to mess with DependencyProperty classes
        /// </summary>
        private class ValueChangeEventArgs : System.EventArgs
        {
            public ValueChangeEventArgs(T val)
            {
                Value = val;
            }
            public T Value { get; }
        }

        #endregion Support Classes

    }
}
