/*
 * Holds the text-layout settings shared by textual fields: format name and type, nonbreaking flag,
 * width, alignment, fill character, unanswered text and font name. Every setter except FormatType
 * compares with the stored value and calls MakeDirty on a change, which clears the cached text
 * that ToString rebuilds. Duplicate copies all eight settings after the base copy, and subclasses
 * call it first before copying their own.
 */
using System;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Parser.Fields {

    public abstract class TextualField : Field {

        // Private Members
        private bool _isNonbreaking;
        private int _fieldWidth;
        private Align _alignment;
        private char _fillCharacter;
        private string _formatName = "";
        private CompType _formatType = CompType.lastType;
        private string _unansweredText = "";
        private string _fontName = "";

        // Methods
        protected TextualField(string fieldID, FieldType fieldType)
            : base(fieldID, fieldType) { }

        protected override void Duplicate(Field src) {
            base.Duplicate(src);

            TextualField f = (TextualField)src;
            FormatName = f.FormatName;
            FormatType = f.FormatType;

            IsNonbreaking = f.IsNonbreaking;
            FieldWidth = f.FieldWidth;
            Alignment = f.Alignment;
            FillCharacter = f.FillCharacter;
            UnansweredText = f.UnansweredText;
            FontName = f.FontName;
        }

        // Properties
        public string FormatName {
            get => _formatName;
            set {
                // A null value is stored as an empty string, so FormatName never returns null, and
                // setting null on an already empty name leaves the cached text alone.
                string formatName = (value == null) ? String.Empty : value;
                if (_formatName != formatName) {
                    _formatName = formatName;
                    MakeDirty();
                }
            }
        }

        public CompType FormatType {
            get => _formatType;
            // This setter neither compares nor calls MakeDirty, so changing FormatType alone
            // leaves any cached field text as it was until another setting changes.
            set => _formatType = value;
        }

        public Boolean IsNonbreaking {
            get => _isNonbreaking;
            set {
                if (_isNonbreaking != value) {
                    _isNonbreaking = value;
                    MakeDirty();
                }
            }
        }

        public int FieldWidth {
            get => _fieldWidth;
            set {
                if (_fieldWidth != value) {
                    _fieldWidth = value;
                    MakeDirty();
                }
            }
        }

        public Align Alignment {
            get => _alignment;
            set {
                if (_alignment != value) {
                    _alignment = value;
                    MakeDirty();
                }
            }
        }

        public char FillCharacter {
            get => _fillCharacter;
            set {
                if (_fillCharacter != value) {
                    _fillCharacter = value;
                    MakeDirty();
                }
            }
        }

        public string UnansweredText {
            get => _unansweredText;
            set {
                if (_unansweredText != value) {
                    _unansweredText = value;
                    MakeDirty();
                }
            }
        }

        public string FontName {
            get => _fontName;
            set {
                if (_fontName != value) {
                    _fontName = value;
                    MakeDirty();
                }
            }
        }

        /// <summary>
        /// Alignment starts as Left, the first member, because the constructor never assigns it.
        /// </summary>
        public enum Align {
            Left,
            Right
        }
    }
}
