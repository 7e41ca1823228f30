/*
 * Defines nested enums for a Word form processor, a factory that builds form processors, and a
 * position marker for walking a .docx document. The marker keeps a stack of marker levels: the
 * bottom entry is the main-document level pushed by the constructor, and the top entry is the
 * current position, with any nested levels (such as header/footer or section-property levels)
 * pushed above the bottom. Reset and SetPosToEnd pop back to the bottom level. Duplicate copies
 * each level with CreateCopy and gives the copy a new owner. Markers order themselves by first
 * checking their start and end flags, then pairing levels from the bottom upward and comparing
 * positions level by level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.FormProc;
using System.IO;
using System.Drawing.Imaging;
using EvmeDex.Platform.Utility;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml;
using nsOpenXml = DocumentFormat.OpenXml;
using DOW = DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using Word = DocumentFormat.OpenXml.Office2013.Word;
using Pic = DocumentFormat.OpenXml.Drawing.Pictures;
using System.Security.Cryptography;

namespace EvmeDex.Platform.FormProc.OpenXml
{
    public partial class DocxFormProc : DocxBaseFormProc, INotesBroker, IDisposable
    {
        #region Types

        /// <summary>
        /// Indexes a six-slot header/footer table where headers take 0–2 and footers take 3–5, and
        /// aliases share values: DefaultHdr=0, FirstHdr=1, EvenHdr=LastHdr=2, DefaultFtr=3,
        /// FirstFtr=4, EvenFtr=LastFtr=5, and Count=6.
        /// </summary>
        internal enum HdrFtrIndexes { Start = 0, StartHdr = 0, DefaultHdr = 0, FirstHdr, EvenHdr, LastHdr = 2, StartFtr, DefaultFtr = 3, FirstFtr, EvenFtr, LastFtr = 5, Count }

        [Flags]
        public enum InsertOptions { None = 0, KeepHeader = 0x1, KeepFooter = 0x2, ExtractImage = 0x4, All = 7 }

        private enum InsertionType { Insertion, Prepend, Replacement }

        #endregion
    }

    public static class DocxFormProcFactory
    {
        /// <summary>
        /// Each call passes a new IdGenerator, so processors built by separate calls do not share a
        /// generator.
        /// </summary>
        public static ITextFormProc CreateDocxFormProc(string filePath, FormProcMode mode, bool unfold)
        {
            return new DocxAsmFormProc(filePath, mode, unfold, new IdGenerator());
        }

        public static IDotCmdFormProc CreateDocxDotCodeFormProc(string filePath)
        {
            return new DocxDotCodeFormProcWrapper(filePath, new IdGenerator());
        }
    }

    public class DocxFormProcMkr : MarshalByRefObject, IComparable<DocxFormProcMkr>
    {
        /// <summary>
        /// Enumeration, ToArray and GetLevel all start at the top (the current position), so the
        /// last element is the bottom main-document level.
        /// </summary>
        private Stack<MarkerLevels.MarkerLevel> m_stack;
        /// <summary>
        /// Stays true until MovePastStart or SetPosToEnd clears it, and Reset sets it again;
        /// equality, hashing and ordering all read it.
        /// </summary>
        private bool m_atStart = true;
        private bool _useHD12Fields;

        #region Constructors
        public DocxFormProcMkr(DocxBaseFormProc formProc)
        {
            // Six is only the starting capacity; the stack grows if levels nest deeper.
            m_stack = new Stack<MarkerLevels.MarkerLevel>(6);
            _useHD12Fields = formProc.UseHD12Fields;
            PushLevel(new MarkerLevels.MainDocMarkerLevel(formProc.Doc.MainDocumentPart));
            m_atStart = true;
        }

        public DocxFormProcMkr(DocxFormProcMkr mkr)
        {
            // Sizes the new stack to the source depth, then copies the levels one by one through
            // Duplicate.
            m_stack = new Stack<MarkerLevels.MarkerLevel>(mkr.m_stack.Count());
            Duplicate(mkr);
        }

        public bool UseHD12Fields { get { return _useHD12Fields; } }
        #endregion

        #region Construction-related Methods
        public void Reset()
        {
            // Pops every nested level and keeps only the bottom one, which the cast expects to be
            // a MainDocMarkerLevel.
            while (m_stack.Count > 1)
                m_stack.Pop();
            (TopLevel as MarkerLevels.MainDocMarkerLevel).SetPosToStart();
            m_atStart = true;
        }

        public void Reset(OpenXmlElement newRoot)
        {
            while (m_stack.Count > 1)
                m_stack.Pop();
            // Moves the bottom level onto newRoot, so that later walks start from that element
            // instead of the previous node.
            var top = TopLevel as MarkerLevels.MainDocMarkerLevel;
            top.Node = newRoot;
            top.SetPosToStart();
            m_atStart = true;
        }

        public void Duplicate(DocxFormProcMkr mkr)
        {
            m_stack.Clear();
            // ToArray lists the top first, so pushing from the last element back to the first
            // rebuilds the same order; for example, [Text, HdrFtr, MainDoc] is pushed as MainDoc,
            // then HdrFtr, then Text, and each copy is re-owned by PushLevel.
            MarkerLevels.MarkerLevel[] levels = mkr.m_stack.ToArray();
            for (int i = levels.Length - 1; i >= 0; i -= 1)
                PushLevel(levels[i].CreateCopy());
            m_atStart = mkr.m_atStart;
            _useHD12Fields = mkr._useHD12Fields;
        }

        public void SetPosToEnd()
        {
            while (m_stack.Count > 1)
                m_stack.Pop();
            TopLevel.SetPosToEnd();
            m_atStart = false;
        }

        public bool AtSectProps { get { return TopLevel.Level == MarkerLevels.MarkerLevel.LevelType.SectProp; } }

        public bool AtStart { get { return m_atStart; } }

        /// <summary>
        /// This should only be called by DocxFormProc, when the last marker changes
        /// </summary>
        public void MovePastStart()
        {
            m_atStart = false;
        }

        /// <summary>
        /// A nested level that sits at its own end does not count; the marker is at the end only
        /// when it is back on the main-document level and that level is at its end.
        /// </summary>
        public bool AtEnd { get { return TopLevel.Level == MarkerLevels.MarkerLevel.LevelType.MainDoc && TopLevel.AtEnd; } }

        public bool AtLevelStart { get { return TopLevel.AtStart; } }

        public bool AtLevelEnd { get { return TopLevel.AtEnd; } }

        public bool AtHdrFtr { get { return TopLevel.Level == MarkerLevels.MarkerLevel.LevelType.HdrFtr; } }

        /// <summary>
        /// Because Stack enumeration runs top to bottom, Last() is the bottom level; its part is
        /// returned only when it is a MainDocumentPart, and otherwise the result is null.
        /// </summary>
        public MainDocumentPart MainDocumentPart { get { return m_stack.Count() > 0 ? m_stack.Last().Part as MainDocumentPart : null; } }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return this == null;

            DocxFormProcMkr mkr = obj as DocxFormProcMkr;
            if (mkr == null)
                return false;

            // _useHD12Fields is not compared; the start flag, the depth, and then each level pair
            // from the top (using the level's own Equals) must all match.
            if (m_atStart != mkr.m_atStart)
                return false;

            if (m_stack.Count() != mkr.m_stack.Count())
                return false;
            var iEnum = m_stack.GetEnumerator();
            var iEnum2 = mkr.m_stack.GetEnumerator();
            while (iEnum.MoveNext() && iEnum2.MoveNext())
                if (!iEnum.Current.Equals(iEnum2.Current))
                    return false;

            return true;
        }

        public override int GetHashCode()
        {
            if (this == null)
                return 0;

            // Builds a string such as "A/B/True" from each level's ident string, top to bottom,
            // followed by the start flag, so the hash uses the level order and the start flag, as
            // Equals does.
            string uniqueIdentString = "";
            foreach (MarkerLevels.MarkerLevel lvl in m_stack)
                uniqueIdentString += lvl.BuildIdentString() + "/";

            uniqueIdentString += m_atStart;
            
            return uniqueIdentString.GetHashCode();
        }
        #endregion

        #region Comparison Methods
        private static int CompareParts(OpenXmlPart left, OpenXmlPart right)
        {
            // Both null, or same instance
            if (object.ReferenceEquals(left, right))
                return 0;

            // https://docs.microsoft.com/en-us/openspecs/office_standards/ms-oi29500/7cff93cd-2c15-4fbb-b708-c37ac0eb305a
            // Not set out in the above spec, but makes sense
            if (left == null)
                return -1;

            // Only the unescaped URI path is compared, ordinally, so parts are ordered by their
            // package path.
            return Uri.Compare(left.Uri, right.Uri, UriComponents.Path, UriFormat.Unescaped, StringComparison.Ordinal);
        }

        private static bool FindHighestCommonLevel(DocxFormProcMkr left, DocxFormProcMkr right, out int leftIndex, out int rightIndex)
        {
            int c1 = left.LevelCount, c2 = right.LevelCount;
            // The simple case: Same levels should mean same parts, but let's check anyway
            if (left.TopLevel.Level == right.TopLevel.Level && CompareParts(left.TopLevel.Part, right.TopLevel.Part) == 0)
            {
                leftIndex = left.LevelCount - 1;
                rightIndex = right.LevelCount - 1;
                return true;
            }
            else
            {
                leftIndex = -1;
                rightIndex = -1;
            }

            // The complex case
            int rcIdx1 = c1 - 1, rcIdx2 = c2 - 1;
            // Walks both stacks from the bottom toward the top in step, passing over pairs that
            // have the same level type and part path.
            for (; rcIdx1 >= 0 && rcIdx2 >= 0; rcIdx1--, rcIdx2--)
            {
                MarkerLevels.MarkerLevel lvl1 = left.GetLevel(rcIdx1);
                MarkerLevels.MarkerLevel lvl2 = right.GetLevel(rcIdx2);

                if (lvl1.Level == lvl2.Level && CompareParts(lvl1.Part, lvl2.Part) == 0)
                    continue;

                // A mismatch at the bottom pair does not end the walk; only a mismatch after both
                // sides have moved past their bottom returns, and it gives the last matching pair,
                // one step nearer the bottom.
                if (rcIdx1 < c1 - 1 && rcIdx2 < c2 - 1)
                {
                    leftIndex = rcIdx1 + 1;
                    rightIndex = rcIdx2 + 1;
                    return true;
                }
            }

            // This is reached when a stack runs out. For example, with left depth 3 and right
            // depth 2 and all pairs matching, the indices go (2,1), (1,0), (0,-1), which returns
            // left 1 and right 0.
            if (rcIdx1 < 0 || rcIdx2 < 0)
            {
                leftIndex = rcIdx1 + 1;
                rightIndex = rcIdx2 + 1;
                return true;
            }

            // They really don't intersect! (Likely causes: One is A4 and the other is an H/F.)
            return false;
        }

        public static int CompareLevels(MarkerLevels.MarkerLevel lvl1, MarkerLevels.MarkerLevel lvl2)
        {
            // A level at its end sorts after one that is not at its end, and a level at its start
            // sorts before one that is not at its start.
            if (lvl1.AtEnd != lvl2.AtEnd)
                return lvl1.AtEnd ? 1 : -1;

            if (lvl1.AtStart != lvl2.AtStart)
                return lvl1.AtStart ? -1 : 1;

            // Text levels compare NodeTxtOffset first and then TxtOffset; for example, offsets
            // (4,10) against (4,2) give 1.
            if (lvl1.AtEnd == false && lvl1.IsTextLevel() && lvl2.IsTextLevel())
            {
                // For text levels, we should also compare text position
                MarkerLevels.TextMarkerLevel txtLvl1 = (MarkerLevels.TextMarkerLevel)lvl1;
                MarkerLevels.TextMarkerLevel txtLvl2 = (MarkerLevels.TextMarkerLevel)lvl2;

                if (txtLvl1.NodeTxtOffset != txtLvl2.NodeTxtOffset)
                    return txtLvl1.NodeTxtOffset <= txtLvl2.NodeTxtOffset ? -1 : 1;

                if (txtLvl1.TxtOffset != txtLvl2.TxtOffset)
                    return txtLvl1.TxtOffset <= txtLvl2.TxtOffset ? -1 : 1;
            }

            // Note: If lvl1 or lvl2 is at end, the return value of this call is meaningless (probably crash)
            int cmp = MarkerLevels.MarkerLevel.CompareNodes(lvl1, lvl2);
            if (cmp != 0)
                return cmp;

            return 0;
        }

        public static int CompareTo(DocxFormProcMkr left, DocxFormProcMkr right)
        {
            // Same is same
            if (left.m_atStart && right.m_atStart)
                return 0;
            if (left.AtEnd && right.AtEnd)
                return 0;

            // Since this property is whether FindNext() has been called once after creation, it's okay to compare it immediately
            // Also the level walking logic wouldn't work right if we didn't return an appropriate value here
            if (left.m_atStart != right.m_atStart)
                return left.m_atStart ? -1 : 1;
            if (left.AtEnd != right.AtEnd)
                return left.AtEnd ? 1 : -1;

            // Note that <this> and <other> end at the same level otherwise
            // But if they're at different depths, their base part may differ and will still be compared

            int lftIdx, rtIdx;
            // When no common level is found, the two markers are treated as equal.
            if (!FindHighestCommonLevel(left, right, out lftIdx, out rtIdx))
                return 0;
            int c1 = left.LevelCount, c2 = right.LevelCount;

            // Compares the paired levels from the common indices toward the top (index 0), and the
            // first pair that differs decides the result.
            for (; lftIdx >= 0 && rtIdx >= 0; lftIdx--, rtIdx--)
            {
                MarkerLevels.MarkerLevel lvl1 = left.GetLevel(lftIdx);
                MarkerLevels.MarkerLevel lvl2 = right.GetLevel(rtIdx);

                int r = CompareLevels(lvl1, lvl2);
                if (r != 0)
                    return r;
            }

            // One side still has levels, so the marker whose indices ran out first sorts before
            // the other; for example, left at -1 with right at 0 gives -1.
            if (lftIdx >= 0 || rtIdx >= 0)
            {
                if (lftIdx < 0 && rtIdx >= 0)
                    return -1;
                if (rtIdx < 0 && lftIdx >= 0)
                    return 1;

                // If we made it here, the parts are different. Go with part order.
                MarkerLevels.MarkerLevel bottomLft = left.GetLevel(c1 - 1);
                MarkerLevels.MarkerLevel bottomRt = right.GetLevel(c2 - 1);

                int c = CompareParts(bottomLft.Part, bottomRt.Part);
                if (c != 0)
                    return c;

                if (bottomLft.Level < bottomRt.Level)
                    return -1;
                if (bottomLft.Level > bottomRt.Level)
                    return 1;

                // This really should never happen
                // Slight possibility that there are undiscovered logic errors in the code above and it actually will be hit
            }

            // Both sides ran out together and every paired level compared equal.
            return 0;
        }

        public int CompareTo(DocxFormProcMkr other)
        {
            // Instance form of the static comparison, which lets markers be sorted through
            // IComparable.
            return CompareTo(this, other);
        }
        #endregion

        #region Internal Members
        internal void PushLevel(MarkerLevels.MarkerLevel level)
        {
            m_stack.Push(level);
            // The Owner link is set on every push, which includes the copies rebuilt by Duplicate.
            level.Owner = this;
        }

        internal MarkerLevels.MarkerLevel PopLevel()
        {
            return m_stack.Pop();
        }

        /// <summary>
        /// Stack.Peek throws InvalidOperationException if the stack is empty.
        /// </summary>
        internal MarkerLevels.MarkerLevel TopLevel { get { return m_stack.Peek(); } }

        internal MarkerLevels.MarkerLevel FindMatchingLevel(MarkerLevels.MarkerLevel lvl)
        {
            foreach (MarkerLevels.MarkerLevel lvl2 in m_stack)
            {
                // A match needs the same level type and the very same part instance, which is
                // stricter than the URI comparison in CompareParts; the search runs from the top,
                // so the level nearest the top wins.
                if (lvl2.Level == lvl.Level && object.ReferenceEquals(lvl2.Part, lvl.Part))
                    return lvl2;
            }
            return null;
        }

        internal int LevelCount { get { return m_stack.Count; } }

        internal MarkerLevels.MarkerLevel GetLevel(int i)
        {
            // ElementAt enumerates from the top, so i=0 is TopLevel and LevelCount-1 is the
            // bottom, and each call walks past i elements.
            return m_stack.ElementAt(i);
        }
        #endregion
    }
}
