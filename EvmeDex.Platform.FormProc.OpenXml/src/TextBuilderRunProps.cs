using System;

namespace EvmeDex.Platform.FormProc.OpenXml
{
    /// <summary>
    /// This class is used in the EvmeDexTextRun class and in various TextBuilder implementations to encapsulate
    /// some useful information about a run of text.
    /// </summary>
    internal class TextBuilderRunProps
    {
        /// <summary>
        /// Each value is a separate bit, so several can be held in one field and tested with a
        /// mask.
        /// </summary>
        [Flags]
        private enum CharPropFlags
        {
            Bold =          0x1,
            Italic =        0x2,
            Super =         0x4,
            FootnoteRef =   0x8,
            EndnoteRef =    0x10,
            Hidden =        0x20
        };


        // Constructors
        public TextBuilderRunProps()
        {
            Clear();
        }

        public TextBuilderRunProps(TextBuilderRunProps prop)
        {
            _flags = prop._flags;
            _fgndRed = prop._fgndRed;
            _fgndGreen = prop._fgndGreen;
            _fgndBlue = prop._fgndBlue;
            _hasFgndColor = prop._hasFgndColor;
            _footnoteEndnoteId = prop._footnoteEndnoteId;
        }

        // Public functions

        public void Clear()
        {
            _flags = 0;
            _fgndRed = 0;
            _fgndGreen = 0;
            _fgndBlue = 0;
            _hasFgndColor = false;
            // -1 marks that no footnote or endnote id has been set.
            _footnoteEndnoteId = -1;
        }

        // Supporting == and != operators and the object.Equals and object.GetHashCode
        // functions makes it easier to compare the run properties in our text generation functions.
        public static bool operator == (TextBuilderRunProps left, TextBuilderRunProps right)
        {
            return AreEqual(left, right);
        }

        public static bool operator != (TextBuilderRunProps left, TextBuilderRunProps right)
        {
            return !AreEqual(left, right);
        }

        public static bool AreEqual(TextBuilderRunProps left, TextBuilderRunProps right)
        {
            // Casting to object makes these null tests compare references. Using == on the
            // operands directly would call this overloaded operator again and recurse without end.
            if ((object)left == null && (object)right == null)
                return true;
            else if ((object)left == null || (object)right == null)
                return false;
            else
                return left.Equals(right);
        }

        public override bool Equals(object o)
        {
            // A null argument or any argument that is not a TextBuilderRunProps compares unequal.
            if (!(o is TextBuilderRunProps))
                return false;

            TextBuilderRunProps left = this;
            TextBuilderRunProps right = (TextBuilderRunProps)o;
            return
                left._flags == right._flags &&
                left._fgndRed == right._fgndRed &&
                left._fgndGreen == right._fgndGreen &&
                left._fgndBlue == right._fgndBlue &&
                left._hasFgndColor == right._hasFgndColor &&
                left._footnoteEndnoteId == right._footnoteEndnoteId;
            // Don't bother with the background color, since we don't use it.
        }

        public override int GetHashCode()
        {
            // Joins the same fields that Equals compares, in the same order, so equal objects
            // always give equal strings and therefore equal hashes. Background colour is left out
            // to match Equals. For example, bold text with foreground 255,0,0 and no note id gives
            // "Bold_255_0_0_True_-1".
            return (_flags.ToString() + "_" + _fgndRed.ToString() + "_" + _fgndGreen.ToString() + "_" + _fgndBlue.ToString() + "_" + _hasFgndColor.ToString() + "_" + _footnoteEndnoteId.ToString()).GetHashCode();
        }

        // Character properties (all stored in our flags member)
        public bool Bold
        {
            set
            {

                if (value)
                    _flags |= CharPropFlags.Bold;
                else
                    _flags &= ~CharPropFlags.Bold;

            }

            get { return (_flags & CharPropFlags.Bold) != 0; }
        }
        public bool Italic
        {
            set
            {
                if (value)
                    _flags |= CharPropFlags.Italic;
                else
                    _flags &= ~CharPropFlags.Italic;
            }

            get { return (_flags & CharPropFlags.Italic) != 0; }
        }
        public bool Hidden
        {
            set
            {
                if (value)
                    _flags |= CharPropFlags.Hidden;
                else
                    _flags &= ~CharPropFlags.Hidden;
            }

            get { return (_flags & CharPropFlags.Hidden) != 0; }
        }
        public bool Super
        {
            set
            {
                if (value)
                    _flags |= CharPropFlags.Super;
                else
                    _flags &= ~CharPropFlags.Super;
            }

            get { return (_flags & CharPropFlags.Super) != 0; }
        }


        // Colors

        // Setting background colors doesn't make a lot of sense in our target text files,
        // so they are not compared.
        //
        // Foreground (black) is the default setting. When we have a color, we'll store it in our _fgnd-Red/Green/Blue
        // members and set our _hasFgndColor member so that we'll know it's there when we get through comparing
        // it with other colors.
        public bool HasFgndColor
        {
            get { return _hasFgndColor; }
        }

        /// <summary>
        /// Once set, the colour flag stays on until Clear; no other member turns it off.
        /// </summary>
        public void SetFgndColor(byte red, byte green, byte blue)
        {
            _fgndRed = red;
            _fgndGreen = green;
            _fgndBlue = blue;
            _hasFgndColor = true;
        }

        /// <summary>
        /// With no colour set this returns 0,0,0, the same as an explicit black, so check
        /// HasFgndColor to tell them apart.
        /// </summary>
        public void GetFgndColor(out byte red, out byte green, out byte blue)
        {
            red = _fgndRed;
            green = _fgndGreen;
            blue = _fgndBlue;
        }

        public bool HasBgndColor
        {
            get { return _hasBgndColor; }
        }

        public void SetBgndColor(byte red, byte green, byte blue)
        {
            _bgndRed = red;
            _bgndGreen = green;
            _bgndBlue = blue;
            _hasBgndColor = true;
        }

        public void GetBgndColor(out byte red, out byte green, out byte blue)
        {
            red = _bgndRed;
            green = _bgndGreen;
            blue = _bgndBlue;
        }

        public bool HasFootnoteRef
        {
            get { return (_flags & CharPropFlags.FootnoteRef) != 0; }
        }

        public bool HasEndnoteRef
        {
            get { return (_flags & CharPropFlags.EndnoteRef) != 0; }
        }

        /// <summary>
        /// Footnotes and endnotes share one id field, and neither setter clears the other's flag.
        /// Calling both leaves both flags set, with the id from the later call.
        /// </summary>
        public void SetFootnoteRef(int id)
        {
            _flags |= CharPropFlags.FootnoteRef;
            _footnoteEndnoteId = id;
        }

        public void SetEndnoteRef(int id)
        {
            _flags |= CharPropFlags.EndnoteRef;
            _footnoteEndnoteId = id;
        }

        public int FootnoteEndnoteId
        {
            get { return _footnoteEndnoteId; }
        }


        // Private class members.

        private CharPropFlags _flags;
        private byte _fgndRed;
        private byte _fgndGreen;
        private byte _fgndBlue;
        private bool _hasFgndColor;
        private byte _bgndRed;
        private byte _bgndGreen;
        private byte _bgndBlue;
        private bool _hasBgndColor;
        private int _footnoteEndnoteId;
    }
}
