/*
 * Static helpers for editing WordprocessingML through the Open XML SDK: recognising XML
 * whitespace, writing w:t text with xml:space handling, stepping to the next leaf in document
 * order, finding the last paragraph, run or text under a root, making a marker's position writable
 * as a w:t, and trimming a trailing run-less paragraph from a package XML string. The insertion
 * helpers share state only through the DocxFormProcMkr passed in. FindLastInsPos resets it and
 * points its top TextMarkerLevel at the found node. CreateInsertPos reads that level and repoints
 * it at an existing or newly inserted Text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using MarkerLevels = EvmeDex.Platform.FormProc.OpenXml.MarkerLevels;
using DocumentFormat.OpenXml.Office2010.Word;

namespace EvmeDex.Platform.FormProc.OpenXml
{
    /// <summary>
    /// Some utility functions put here to keep OpenXmlUtil.cs cleaner.
    /// </summary>
    public class DocxUtil
    {
        /// <summary>
        /// Set once per process by the static constructor and never changed afterwards.
        /// </summary>
        static bool s_isDocxValidationEnabled;

        static DocxUtil()
        {
            // GetValue returns null when the key is missing and the supplied default false when
            // the value is missing, so both cases end up false.
            var isDocxValidationEnabledValue =
                Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\EvmeDex\EvmeDex\Internal",
                    "Is DOCX Validation Enabled", false);

            // A registry DWORD comes back as an int, which is neither bool nor string, so it
            // counts as false; only a string equal to "true" in any letter case turns the flag on.
            if (isDocxValidationEnabledValue is bool b)
                s_isDocxValidationEnabled = b;

            // We allow the flag to be a boolean or a string. If it cannot be evaluated,
            // assume it's false (don't enable validation)
            else if (!(isDocxValidationEnabledValue is string s))
                s_isDocxValidationEnabled = false;

            else if (String.Compare(s, "true", StringComparison.InvariantCultureIgnoreCase) == 0)
                s_isDocxValidationEnabled = true;
            else
                s_isDocxValidationEnabled = false;
        }

        #region Check XML character type

        /// <summary>
        /// These four characters are exactly the whitespace (S) set defined by the XML
        /// specification.
        /// </summary>
        public static bool IsXml_S(char ch)
        {
            return ch == ' ' || ch == '\t' || ch == '\r' || ch == '\n';
        }

        #endregion

        #region Set text field of an XML leaf node

        /// <summary>
        /// Whitespace at either end of a w:t is only kept when xml:space="preserve" is set, so " a"
        /// or "a\n" gets the attribute while "a b" does not; an attribute already on the node is
        /// never removed, and an empty string adds nothing.
        /// </summary>
        public static void SetNodeText(Text node, string s)
        {
            node.Text = s;
            if (s.Length > 0)
            {
                if (IsXml_S(s[0]) || IsXml_S(s[s.Length - 1]))
                    node.SetAttribute(new OpenXmlAttribute("xml", "space", XNamespace.Xml.NamespaceName, "preserve"));
            }
        }

        #endregion

        #region Find next leaf node

        /// <summary>
        /// Returns the next leaf in document order: the next sibling of the node or of its nearest
        /// ancestor that has one, then descends through first children to the deepest one. At the
        /// end of the tree it sets leaf to null and returns false.
        /// </summary>
        public static bool FindNextLeaf(ref OpenXmlElement leaf)
        {
            OpenXmlElement next = leaf.NextSibling();
            if (next == null)
            {
                for (OpenXmlElement p = leaf.Parent; p != null; p = p.Parent)
                {
                    next = p.NextSibling();
                    if (next != null)
                        break;
                }
            }
            if (next != null)
            {
                for (OpenXmlElement child = next.FirstChild; child != null; child = child.FirstChild)
                    next = child;
            }
            leaf = next;
            return (leaf != null);
        }

        #endregion

        #region Insert position finding and creating

        /// <summary>
        /// Find the last inserted node up to the cursor
        /// </summary>
        public static bool FindLastInsPos(DocxFormProcMkr mkr, OpenXmlElement root)
        {
            // Offset sums the lengths of every Text under root, because FindLastInsNode adds each
            // Text's length as it walks. For a paragraph with runs holding "ab" and "cde",
            // lastNode is the "cde" Text, offset is 5 and txtLen is 3, so SetTxtOffset gets 2 and
            // 3.
            int offset = 0;
            OpenXmlElement lastNode = FindLastInsNode(root, ref offset);
            if (lastNode == null)
                return false;

            // Find last insertion position and last insertion node
            int txtLen = 0;
            if (lastNode is Text)
                txtLen = ((Text)lastNode).Text.Length;
            mkr.Reset();
            // Requires that the top level after Reset is a TextMarkerLevel; otherwise txtLevel is
            // null and the next line throws.
            MarkerLevels.TextMarkerLevel txtLevel = mkr.TopLevel as MarkerLevels.TextMarkerLevel;
            txtLevel.Node = lastNode;
            txtLevel.SetTxtOffset(offset - txtLen, txtLen, false);
            return true;
        }

        /// <summary>
        /// Post-order walk: the last child subtree that contains a paragraph, run or text supplies
        /// the result, so the deepest, last such node wins. Root is chosen only when nothing below
        /// it qualifies, and only then is a Text's length added to offset.
        /// </summary>
        public static OpenXmlElement FindLastInsNode(OpenXmlElement root, ref int offset)
        {
            OpenXmlElement lastNode = null;

            for (OpenXmlElement child = root.FirstChild; child != null; child = child.NextSibling())
            {
                OpenXmlElement node = FindLastInsNode(child, ref offset);
                if (node != null)
                    lastNode = node;
            }

            if (lastNode == null)
            {
                if (IsInsNode(root))
                {
                    lastNode = root;
                    if (root is Text)
                    {
                        Text node = (Text)root;
                        offset += node.Text.Length;
                    }
                }
            }

            return lastNode;
        }

        public static bool IsInsNode(OpenXmlElement node)
        {
            return node is Paragraph || node is Run || node is Text;
        }

        /// <summary>
        /// Makes the marker's top level point at a w:t it can write into. If it sits at the start
        /// of a node, an existing Text below it is reused. Otherwise a new empty Text is added to a
        /// run, either the current one or one created after or inside the node. When none of the
        /// branches applies, nothing is inserted and the marker is left unchanged.
        /// </summary>
        public static void CreateInsertPos(DocxFormProcMkr pos)
        {
            // Captured before MoveToTextChild, which only changes the marker when it returns true,
            // so node is still the marker's node in the branches below.
            var node = pos.TopLevel.Node;

            if (MoveToTextChild(pos))
            {
                return;
            }

            // Make sure we're either in or before a `w:r`.
            Run run = null;
            OpenXmlElement insertAfter = null;
            if (node is Run)
            {
                run = (Run)node;
            }

            // If we're before or after a `w:r` and we can have `w:r`s as children,
            // which can happen at the start or end of a paragraph, add a new
            // Run after this node.
            else if (CanNodeHaveRunChildren(node.Parent))
            {
                // Starts at node itself and walks backwards, so the new run copies the formatting
                // of the closest preceding run: a shallow clone plus deep-cloned properties,
                // without its text.
                OpenXmlElement prevRun = node;
                while ((prevRun != null) && !(prevRun is Run))
                    prevRun = prevRun.PreviousSibling();
                if (prevRun != null)
                {
                    run = (Run)((Run)prevRun).CloneNode(false);
                    var prevRunProps = ((Run)prevRun).RunProperties;
                    if (prevRunProps != null)
                        run.RunProperties = (RunProperties)prevRunProps.CloneNode(true);
                }
                else
                {
                    run = new Run();
                }
                if (run.RunProperties == null)
                {
                    run.RunProperties = new RunProperties();
                }
                if (run != null)
                    node.InsertAfterSelf(run);
            }

            // If we're before or after a node that can have `w:r` children, add a
            // `w:r` as a child of that node, probably just inside a body node.
            else if (CanNodeHaveRunChildren(node))
            {
                // A run appended as the node's last child gets no RunProperties, unlike the cloned
                // run above.
                run = new Run();
                node.AppendChild(run);
            }

            // If we're between properities of a `w:r`, add a `w:t` as a child of that `w:r`,
            // immediately after the `w:r`s properties
            else if (node.Parent is Run)
            {
                // Used when node is, for example, the run's RunProperties, so the new Text goes
                // straight after it instead of at the end of the run.
                run = (Run)node.Parent;
                insertAfter = node;
            }

            // Add a new `w:t` to our `w:r`, if we have one.
            Text newText = null;
            MarkerLevels.TextMarkerLevel txtLevel = (MarkerLevels.TextMarkerLevel)pos.TopLevel;
            if ((run != null) && (txtLevel != null))
            {
                newText = new Text();
                if (insertAfter != null)
                    run.InsertAfter(newText, insertAfter);
                else
                    run.AppendChild(newText);
            
                txtLevel.Node = newText;
                // The new Text is empty, so the combined NodeTxtOffset + TxtOffset becomes its
                // start offset and the length is 0.
                txtLevel.SetTxtOffset(txtLevel.NodeTxtOffset + txtLevel.TxtOffset, 0, true);
            }
        }

        /// <summary>
        /// Only used when the marker is at the start of its node. It follows first children
        /// downward and skips one leading property element per level, so Paragraph, pPr, Run, rPr,
        /// Text reaches the Text. The walk stops at the first non-property child that is not on
        /// such a path and returns false.
        /// </summary>
        private static bool MoveToTextChild(DocxFormProcMkr pos)
        {
            // If we have a Text element as a child, move to it.
            MarkerLevels.TextMarkerLevel txtLevel = (MarkerLevels.TextMarkerLevel)pos.TopLevel;
            if (!txtLevel.AtNodeStart)
                return false;
            OpenXmlElement node = txtLevel.Node;
            while (node != null)
            {
                if (node is Text)
                {
                    txtLevel.Node = node;
                    return true;
                }
                node = node.FirstChild;
                if (IsChildPropOfParent(node))
                    node = node.NextSibling();
            }
            return false;
        }

        /// <summary>
        /// Element types that hold formatting or the grid for their parent rather than content, so
        /// descent skips over them.
        /// </summary>
        internal static bool IsChildPropOfParent(OpenXmlElement node)
        {
            return
                node is ParagraphProperties ||
                node is RunProperties ||
                node is TableProperties ||
                node is TableRowProperties ||
                node is TableGrid ||
                node is TableCellProperties;
        }

        /// <summary>
        /// Container types whose children may include w:r elements; null gives false so callers can
        /// pass node.Parent directly.
        /// </summary>
        private static bool CanNodeHaveRunChildren(OpenXmlElement node)
        {
            if (node == null)
                return false;

            return
                node is Paragraph ||
                node is Hyperlink ||
                node is CustomXmlElement ||
                node is Deleted ||
                node is SimpleField ||
                node is InsertedRun ||
                node is RubyContent ||
                node is RubyBase ||
                node is SdtContentRun;
        }

        /// <summary>
        /// Matches on the local name only, so a namespace-prefixed attribute such as pkg:name also
        /// matches "name".
        /// </summary>
        private static bool HasAttribute(XElement element, string name, string value)
        {
            if (element.HasAttributes)
                foreach (var attr in element.Attributes())
                    if (attr.Name.LocalName == name && attr.Value == value)
                        return true;
            return false;
        }

        /// <summary>
        /// Loads a package XML string, finds the part named /word/document.xml, and steps through
        /// first children to the body. It removes the body's last w:p only if that paragraph has no
        /// direct w:r child; runs nested deeper, for example in a hyperlink, do not count. It
        /// returns true and rewrites flatXml only when it removes a paragraph. Any parse error, or
        /// an XElement cast on a text or comment node, is caught and returns false with flatXml
        /// unchanged.
        /// </summary>
        public static bool RemoveEndingEmptyDocxPara(ref string flatXml)
        {
            try
            {
                XDocument doc = XDocument.Load(new System.IO.StringReader(flatXml));
                XElement pkg = doc.Root;
                if (pkg.Name.LocalName != "package")
                    return false;
                XElement part;
                for (part = (XElement)pkg.FirstNode; part != null; part = (XElement)part.NextNode)
                {
                    if (HasAttribute(part, "name", "/word/document.xml"))
                        break;
                }
                if (part == null)
                    return false;
                XElement xmlData = (XElement)part.FirstNode;
                if (xmlData == null)
                    return false;
                XElement docRoot = (XElement)xmlData.FirstNode;
                if (docRoot == null)
                    return false;
                XElement body = (XElement)docRoot.FirstNode;
                if (body == null)
                    return false;
                XElement last;
                for (last = (XElement)body.LastNode; last != null; last = (XElement)last.PreviousNode)
                    if (last.Name.LocalName == "p")
                        break;
                if (last == null)
                    return false;
                XElement child;
                for (child = (XElement)last.FirstNode; child != null; child = (XElement)child.NextNode)
                    if (child.Name.LocalName == "r")
                        return false;
                if (child != null)
                    return false;
                last.Remove();
                var sb = new System.Text.StringBuilder();
                // Saving through a StringWriter writes the XML declaration with the writer's
                // UTF-16 encoding.
                doc.Save(new System.IO.StringWriter(sb));
                flatXml = sb.ToString();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region Node ancestory checking

        /// <summary>
        /// Strict ancestry: the walk starts at node.Parent, so a node is not its own ancestor.
        /// </summary>
        public static bool NodeHasAncestor(OpenXmlElement node, OpenXmlElement ancestor)
        {
            for (OpenXmlElement p = node.Parent; p != null; p = p.Parent)
            {
                if (p == ancestor)
                    return true;
            }
            return false;
        }

        #endregion
    }
}
