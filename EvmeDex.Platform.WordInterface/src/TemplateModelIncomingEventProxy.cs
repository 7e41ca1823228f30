using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.WordInterface
{
    /// <summary>
    /// This class ensures that Word API Content Control events invoke on 
    /// the main GUI dispatcher and serves as a proxy for consuming 
    /// content control events.
    /// </summary>
    public sealed class TemplateModelIncomingEventProxy : ITemplateModelIncomingEventProxy
    {
        private bool _disposed;

        private readonly IWordDocument _document;

        private Dispatcher _dispatcher;

        DispatcherTimer _selectionChangeTimer;
        /// <summary>
        /// Delay in milliseconds between the last selection change and the throttled event. It
        /// defaults to 250.
        /// </summary>
        private readonly int _selectionChangeTimeoutMS = (int)Util.GetHDRegInt("Development", "Selection Delay", Util.HDIE_SELECTION_DELAY_DEFREGINT);
        /// <summary>
        /// An empty string means the caret is in no content control.
        /// </summary>
        private string _currentControlID = "";

        public TemplateModelIncomingEventProxy(IWordDocument doc, Dispatcher dispatcher)
        {
            _document = doc;
            _dispatcher = dispatcher;

            // A DispatcherTimer built this way ticks on the constructing thread's dispatcher, so
            // this object should be created on the thread that owns dispatcher.
            _selectionChangeTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(_selectionChangeTimeoutMS)
            };
            _selectionChangeTimer.Tick += SelectionChangeTimer_Tick;

            _document.SelectionChange += Document_SelectionChange;
            _document.ContentControlAfterAdd += Document_ContentControlAfterAdd;
            _document.ContentControlBeforeDelete += Document_ContentControlBeforeDelete;
            _document.ContentControlOnEnter += Document_ContentControlOnEnter;
            _document.ContentControlOnExit += Document_ContentControlOnExit;
        }

        public event Action WordThrottledSelectionChanged;
        public event Action WordUnthrottledSelectionChanged;
        public event Action<IWordContentControl> ContentControlAfterAdd;
        public event Action<FieldTag> ContentControlBeforeDelete;
        public event Action<IWordContentControl> ContentControlOnEnter;
        public event Action<IWordContentControl> ContentControlOnExit;

        public bool PauseSelectionChangeEvents { get; set; }
        public bool PauseControlAddEvents { get; set; }
        public bool PauseControlEnterExitEvents { get; set; }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Dispose can be called more than once. Only the first call detaches the listeners.
            if (_disposed)
                return;

            if (disposing)
            {
                _selectionChangeTimer.Tick -= SelectionChangeTimer_Tick;
                _document.SelectionChange -= Document_SelectionChange;
                _document.ContentControlAfterAdd -= Document_ContentControlAfterAdd;
                _document.ContentControlBeforeDelete -= Document_ContentControlBeforeDelete;
                _document.ContentControlOnEnter -= Document_ContentControlOnEnter;
                _document.ContentControlOnExit -= Document_ContentControlOnExit;
            }

            _disposed = true;
        }

        #endregion

        #region Incoming events from Word DOM

        private async void Document_ContentControlAfterAdd(IWordContentControl control)
        {
            ThrowIfNotReady();
            if (!PauseControlAddEvents)
            {
                // The event's delegate list is passed as it stands now. Handlers added before the
                // dispatcher runs it are not called.
                await InvokeAsync(ContentControlAfterAdd, control);
            }
        }

        private async void Document_ContentControlBeforeDelete(IWordContentControl control)
        {
            ThrowIfNotReady();
            // Retain the control ID for use in the callbacks.
            string controlID = control.ID;
            // The field tag is read here, before the handoff to the dispatcher, while the control
            // can still be read.
            FieldTag fieldTag = GetFieldTag(control);
            await _dispatcher.InvokeAsync(() =>
            {
                RaiseContentControlBeforeDelete(fieldTag);
            });

            // Several events (at various layers) live in the Word based proxy that listens to things happening
            // in the Word object model, and translates them into typed Word content controls. In
            // some cases, if Word has more than one change to all content controls for a given event, we've
            // seen that those are batched together and both the "after add" and "before delete" event fire.
            //
            // In one of these scenarios, this extra notification that this field is "before delete"
            // fires after the add event and fails out with an exception because that control ID is no
            // longer in the control collection. There are other "SelectionChanged" dispatch events that
            // also fire that are rendered somewhat pointless by the typing of the content control failing.
            // In the worst case, the DocProps model ends up out of sync with placer controls or command 
            // controls.
            //
            // This code ensures that we send the AfterAdd event after the before delete on its next pass.
            await _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Only controls with a non-null Tag get the extra add notice. BeginInvoke queues
                // it behind the delete handlers, so listeners always see the delete first.
                RaiseMissingContentControlAfterAddEvent(control);
            }));

            // When the deleted control was the one the caret was in, the current ID is cleared and
            // a selection change is raised so listeners stop treating it as current. Two awaits
            // have passed by now, so an enter or exit in between may already have changed the ID.
            if (_currentControlID == controlID)
            {
                _currentControlID = "";
                await _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    OnSelectionChange();
                }));
            }
        }

        private void RaiseContentControlBeforeDelete( FieldTag fieldTag )
        {
            ContentControlBeforeDelete?.Invoke( fieldTag );
        }

        private void RaiseMissingContentControlAfterAddEvent( IWordContentControl control )
        {
            string tag;
            try
            {
                // A control that Word has already removed can no longer be read.
                tag = control.Tag;
            }
            catch (Exception)
            {
                return;
            }

            if (tag != null)
            {
                RaiseContentControlAfterAdd(control);
            }
        }

        private void RaiseContentControlAfterAdd(IWordContentControl control)
        {
            ContentControlAfterAdd?.Invoke(control);
        }

        private async void Document_ContentControlOnEnter(IWordContentControl control)
        {
            ThrowIfNotReady();
            // The current ID is tracked even while enter and exit events are paused.
            _currentControlID = control.ID;

            if (!PauseControlEnterExitEvents)
            {
                await InvokeAsync(ContentControlOnEnter, control);

                // Entering or leaving a control also counts as a selection change. Pausing enter
                // and exit events suppresses this change too.
                OnSelectionChange();
            }
        }

        private async void Document_ContentControlOnExit(IWordContentControl control)
        {
            ThrowIfNotReady();
            _currentControlID = "";

            if (!PauseControlEnterExitEvents)
            {
                await InvokeAsync(ContentControlOnExit, control);

                OnSelectionChange();
            }
        }

        private void Document_SelectionChange()
        {
            ThrowIfNotReady();

            if (!PauseSelectionChangeEvents)
            {
                _dispatcher.InvokeAsync(() =>
                {
                    OnSelectionChange();
                });
            }
        }

        #endregion

        #region Synthetic selection change events off Word DOM events

        private void OnSelectionChange()
        {
            WordUnthrottledSelectionChanged?.Invoke();

            // Stop then Start restarts the full interval, so a burst yields one throttled event
            // after it goes quiet. For example, with 250 ms and changes at 0, 100 and 200 ms, the
            // throttled event fires once at about 450 ms. The unthrottled event fires for every
            // change.
            _selectionChangeTimer.Stop();
            _selectionChangeTimer.Start();
        }

        private void SelectionChangeTimer_Tick(object sender, EventArgs e)
        {
            // Stopping makes the timer fire once per burst instead of every interval.
            _selectionChangeTimer.Stop();
            WordThrottledSelectionChanged?.Invoke();
        }

        #endregion

        #region Helpers

        private FieldTag GetFieldTag(IWordContentControl control)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            FieldTag tag;
            if (control.Type == WordContentControlType.Text && 
                !string.IsNullOrEmpty(control.Tag) && 
                FieldTag.TryParse(control.Tag, out tag))
            {
                return tag;
            }

            // Null is returned for controls that are not plain text or whose tag is empty or fails
            // to parse. Delete listeners receive that null.
            return null;
        }

        private async Task InvokeAsync(Action<IWordContentControl> ev, IWordContentControl control)
        {
            await _dispatcher.InvokeAsync(() =>
            {
                ev?.Invoke(control);
            });
        }

        private void ThrowIfNotReady()
        {
            // Every Word handler checks this first, so any event arriving after disposal throws.
            if (_disposed)
                throw new ObjectDisposedException("TemplateModelIncomingEventProxy");
        }

        #endregion
    }
}
