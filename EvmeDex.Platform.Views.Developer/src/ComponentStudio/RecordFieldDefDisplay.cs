using System;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.LocalResources;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    /// <summary>
    ///     Wrapper class to add Display features (Image(based on type casting), etc.) to record
    ///     field info displayable in a data grid
    /// </summary>
    public class RecordFieldDefDisplay : RecordFieldDef
    {
        private Uri _imageUri;
        private DialogItemType? _dialogItemType;
        private bool _isEmpty;

        public RecordFieldDefDisplay()
        {
            // An empty placeholder row never gets an image.
            _isEmpty = true;
        }

        public RecordFieldDefDisplay(RecordFieldDef recordFieldDef)
            : base(recordFieldDef)
        {
            _isEmpty = false;
        }

        public DialogItemType DialogItemType
        {
            // Reads as a text element when no type has been set, but the image lookup in ImageUri checks
            // the raw nullable value.
            get => _dialogItemType ?? DialogItemType.TextDialogElement;
            set
            {
                if (_dialogItemType != value)
                    _dialogItemType = value;
                // Any assignment, even of the same value, marks the row as not empty.
                _isEmpty = false;
            }
        }

        public Uri ImageUri
        {
            get
            {
                // The result is cached once it is found. If neither map matches, it stays null and
                // is looked up again on the next read.
                if (_imageUri == null && !_isEmpty)
                {
                    // Get the dialog type image if one exists
                    if (_dialogItemType.HasValue && ComponentDisplayInfo.DialogItemTypeDataMap.ContainsKey(DialogItemType))
                        _imageUri = ComponentDisplayInfo.DialogItemTypeDataMap[DialogItemType].ImagePath;
                    // or the variable image if we know the ValType of the item
                    else if (ComponentDisplayInfo.ValTypeStringMap.ContainsKey(Type))
                        _imageUri = CreateUriFromValType(Type);
                }
                return _imageUri;
            }
            set
            {
                if (_imageUri != value)
                    _imageUri = value;
            }
        }

        /// <summary>
        /// Maps a value type to a component type that has an icon. Types with no match fall back to
        /// Text, because typeToFind starts as Text.
        /// </summary>
        private Uri CreateUriFromValType(ValType type)
        {
            CompType typeToFind = CompType.textVarType;
            switch (type)
            {
                case ValType.Text:
                    typeToFind = CompType.textVarType;
                    break;
                case ValType.Number:
                    typeToFind = CompType.numberVarType;
                    break;
                case ValType.Date:
                    typeToFind = CompType.dateVarType;
                    break;
                case ValType.TrueFalse:
                    typeToFind = CompType.trueFalseVarType;
                    break;
                case ValType.Undefined:
                    typeToFind = CompType.lastType;
                    break;

                case ValType.Image:
                    break;
                case ValType.RecordList:
                    break;
                default:
                    break;
            }
            // If no icon is found, the indeterminate image is used.
            if (ComponentDisplayInfo.CompTypeDataMap.ContainsKey(typeToFind))
                return ComponentDisplayInfo.CompTypeDataMap[typeToFind].ImagePath;
            else
                return new Uri("/EvmeDex.Platform.Views;component/Images/Components/Indeterminate.png", UriKind.Relative);
        }
    }
}
