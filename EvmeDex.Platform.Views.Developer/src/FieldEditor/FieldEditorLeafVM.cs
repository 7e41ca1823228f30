/*
 * Base view model for field editor leaves that insert a field. It holds the user notification
 * service and builds InsertCommand around the subclass's ExecuteInsert and CanExecuteInsert. Any
 * exception thrown during an insert is turned into a message for the user instead of escaping the
 * command.
 */
using System;
using System.Threading.Tasks;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.LocalResources;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer.FieldEditor
{
    public abstract class FieldEditorLeafVM : FieldEditorNodeVM
    {
        #region fields

        protected readonly IUserNotification _userNotification;

        #endregion

        #region constructors

        protected FieldEditorLeafVM(IUserNotification userNotification, IEventAggregator eventAggregator)
            : base(eventAggregator)
        {
            // Initialize fields.
            if (userNotification == null) { throw new ArgumentNullException("userNotification"); }
            _userNotification = userNotification;
            // Built in the base constructor, so the command exists before any subclass constructor
            // body runs, and subclasses can call RaiseCanExecuteChanged from their own
            // constructors.
            InsertCommand = new FieldEditorVSTOSafeCommand(ExecuteInsertInternal, CanExecuteInsert);
        }

        #endregion

        #region properties

        public FieldEditorVSTOSafeCommand InsertCommand { get; }

        #endregion

        #region overrides

        private async Task ExecuteInsertInternal()
        {
            try
            {
                await ExecuteInsert();
            }
            catch (UnsupportedFieldLocationException e)
            {
                // An unsupported location is reported with its own message under the error title,
                // and every other exception goes through the generic exception notification below.
                _userNotification.RaiseNotificationRequest(FieldEditorLocResources.ErrorTitle, e.Message);
            }
            catch (Exception e)
            {
                _userNotification.RaiseNotificationRequestOfException(e);
            }
        }

        protected abstract Task ExecuteInsert();

        protected abstract bool CanExecuteInsert();

        #endregion
    }
}
