/*
 * Answers the markup generator's questions with fixed values. Settings per field type come from
 * four parallel static arrays indexed by the field type's number, while sequence and nesting
 * colours cycle through one shared palette. No state is kept per instance, so each getter returns
 * the same answer for the same input and calls can come in any order. A field type outside the
 * enum's range gets fallbacks: it is not processed, has empty marker text and is coloured black.
 */
using System.Drawing;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core.Assembler
{
    /// <summary>
    /// How the markup generator shows a template's fields in a document assembled with markup: which kinds of field are
    /// marked, the text around each kind, the colours, the text styles and the annotations. These are the defaults the
    /// parser assembles with.
    /// </summary>
    public class PrettyTplOpt
    {
        /// <summary>
        /// InRange checks against this bound. The arrays below hold six entries each, so indexing
        /// them by field type assumes FieldTypeCnt does not exceed six.
        /// </summary>
        private const int FieldTypeCount = (int)HDPrettyTplFieldType.FieldTypeCnt;

        /// <summary>
        /// The four arrays are parallel, with each entry at its field type's number. For example,
        /// field type 1 opens with "{", closes with "}" and is coloured dark green.
        /// </summary>
        private static readonly string[] s_beginText = { "«", "{", "[", "[", "[", "[" };
        private static readonly string[] s_endText = { "»", "}", "]", "]", "]", "]" };
        private static readonly Color[] s_fieldColor = { Color.Blue, Color.DarkGreen, Color.DarkRed, Color.DarkRed, Color.Purple, Color.Teal };
        private static readonly Color[] s_levelColor = { Color.DarkRed, Color.Purple, Color.DarkGreen, Color.Teal, Color.Blue, Color.Olive };

        /// <summary>
        /// Every in-range field type is marked, and any other type is not.
        /// </summary>
        public bool GetProcessField(HDPrettyTplFieldType fieldType) => InRange(fieldType);

        public string GetBeginText(HDPrettyTplFieldType fieldType) => InRange(fieldType) ? s_beginText[(int)fieldType] : string.Empty;
        public string GetEndText(HDPrettyTplFieldType fieldType) => InRange(fieldType) ? s_endText[(int)fieldType] : string.Empty;

        public Color GetFieldColor(HDPrettyTplFieldType fieldType) => InRange(fieldType) ? s_fieldColor[(int)fieldType] : Color.Black;
        public Color GetFieldBColor(HDPrettyTplFieldType fieldType) => Color.Empty;
        /// <summary>
        /// Abs and modulo wrap any index onto the six colours: 7 gives 1 (Purple) and -2 gives 2
        /// (DarkGreen). For int.MinValue, Math.Abs throws OverflowException.
        /// </summary>
        public Color GetSeqColor(int index) => s_levelColor[System.Math.Abs(index) % s_levelColor.Length];
        public Color GetSeqBColor(int index) => Color.Empty;
        /// <summary>
        /// Nesting levels share the sequence palette, so level 3 and sequence 3 are both Teal.
        /// </summary>
        public Color GetNestColor(int level) => s_levelColor[System.Math.Abs(level) % s_levelColor.Length];
        public Color GetNestBColor(int level) => Color.Empty;

        public HDClrScheme GetClrScheme() => HDClrScheme.RegularClrScheme;

        public bool GetUseDevCmtsForAnsFields() => false;
        public bool GetUseDevCmtsForTextBlocks() => false;
        public bool GetUseMCOptions() => true;
        public bool GetEncloseLabelsInMarkers() => true;
        public bool GetLabelEndOfField() => false;

        public bool GetColorMarkers() => true;
        public bool GetBoldMarkers() => true;
        public bool GetItalicMarkers() => false;
        public bool GetColorLabels() => true;
        public bool GetBoldLabels() => false;
        public bool GetItalicLabels() => false;

        public bool GetAnnotateFields() => false;
        public bool GetAnnotateEnd() => false;
        public HDAnnotStyle GetAnnotStyle() => HDAnnotStyle.NumbersStyle;
        public HDAnnotType GetAnnotType() => HDAnnotType.FootnoteType;

        /// <summary>
        /// The literal 0 converts to the enum, so the first test compares the underlying value.
        /// </summary>
        private static bool InRange(HDPrettyTplFieldType fieldType) => fieldType >= 0 && (int)fieldType < FieldTypeCount;
    }
}
