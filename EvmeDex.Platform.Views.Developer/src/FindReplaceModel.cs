/*
 * Tracks one find-and-replace pass in which occurrences of the currently selected document text
 * are replaced by fields, while all document work is handed to the template model.
 * EnterReplaceModeImplementation takes the selection as the search text and resets the counters.
 * FindNextReplacementLocation then searches for the next occurrence, and ReplaceSelectionWithField
 * swaps it for a field, with both steps counted. The first replacement made with atStart records a
 * start location that later searches receive and GoToReplaceModeStart reselects, until Reset
 * clears it.
 */
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;


namespace EvmeDex.Platform.Views.Developer
{
    public class FindReplaceModel : Common.Interfaces.IFindReplaceModel
    {
        private static ResourceAccessor s_resourceAccessor = new ResourceAccessor("FieldEditorLocResources");

        private string _findText = string.Empty;
        private IFieldEditorTemplateModel _model;
        private IUserNotification _exceptionNotifier;
        private ITemplateContentLocation _startFieldLocation;

        private ISelectionMonitor _selectionMonitor;

        private int _findFieldReplaceCount;
        private int _findFieldTotalCount;

        public FindReplaceModel(IFieldEditorTemplateModel model, ISelectionMonitor selectionMonitor, IUserNotification exceptionNotifier)
        {
            this._model = model;
            this._exceptionNotifier = exceptionNotifier;
            this._selectionMonitor = selectionMonitor;
        }

        public void EnterReplaceModeImplementation()
        {
            this._findText = this._model.GetSelectedText();
            this._findFieldReplaceCount = 0;
            // Starts at 1 because the selected text is itself the first occurrence; later ones are
            // added only after a successful find.
            this._findFieldTotalCount = 1;
        }

        public void GoToReplaceModeStart()
        {
            if (this._startFieldLocation != null)
            {
                this._model.SelectLocation(this._startFieldLocation);
            }
        }

        public bool FindNextReplacementLocation()
        {
            // Before any replacement made with atStart, the start location passed here is null.
            bool foundNextLocation = this._model.FindNextText(this._findText, this._startFieldLocation);

            if (foundNextLocation)
            {
                this._findFieldTotalCount++;
            }

            return foundNextLocation;
        }
        public void ReplaceSelectionWithField(Field field, bool atStart)
        {
            this._model.ReplaceSelectionWithField(field);
            this._findFieldReplaceCount++;

            if (atStart)
            {
                // Kept for GoToReplaceModeStart and passed to every later FindNextText call.
                this._startFieldLocation = this._model.GetFieldContentLocation(field);
            }
        }

        public void BeginUndoGroup(string undoRecordName)
        {
            this._model.BeginUndoGroup(undoRecordName);
        }

        public void EndUndoGroup()
        {
            this._model.EndUndoGroup();
        }

        public void BeginProgSelChange()
        {
            this._model.BeginProgSelChange();
        }

        public void EndProgSelChange()
        {
            this._model.EndProgSelChange();
        }

        public string NewFieldId()
        {
            return this._model.NewFieldId();
        }

        public void UpdateFieldText(Field field)
        {
            this._model.UpdateFieldText(field);
        }

        public Field SelectedField
        {
            get
            {
                return this._selectionMonitor.SelectedField;
            }
        }

        public bool ScreenUpdating
        {
            get
            {
                return this._model.ScreenUpdating;
            }
            set
            {
                this._model.ScreenUpdating = value;
            }
        }

        public string GetReplacedFieldCountString()
        {
            // Example: after three replacements out of four occurrences, the localized message
            // gets "3" and "4" as its two arguments, in that order.
            return string.Format(s_resourceAccessor.GetLocalizedString("FieldsReplacedMessage"),
                                this._findFieldReplaceCount.ToString(), this._findFieldTotalCount.ToString());
        }

        public void Reset()
        {
            // Only the start location and search text are cleared; the counters stay until the
            // next EnterReplaceModeImplementation.
            if (this._startFieldLocation != null)
            {
                this._startFieldLocation = null;
            }

            this._findText = string.Empty;
        }
    }
}
