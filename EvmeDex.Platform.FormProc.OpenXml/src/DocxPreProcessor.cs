using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;

namespace EvmeDex.Platform.FormProc.OpenXml
{
    // Class to perform pre-processing of OpenXML documents to work around Office quirks found
    // during testing

    internal class DocxPreProcessor
    {
        // Returns true if the file was modified, false otherwise. If the file is modified, it means
        // changes were made to the document's XML. These changes are typically done to remove certain
        // elements and promote their children to be children of the parent element

        private bool _modified = false;

        public bool ProcessFile(DocxFile file)
        {
            PreProcessDoc(file.Doc);
            return _modified;
        }

        // Pre-process the document

        private void PreProcessDoc(WordprocessingDocument doc)
        {
            // The flag is reset once per document, so a single DocxPreProcessor reports only the
            // most recent ProcessFile call.
            _modified = false;

            PreProcessPart(doc.MainDocumentPart);
        }

        // This method recursively processes all the parts in the document

        private void PreProcessPart(OpenXmlPart part)
        {
            // Only body, header, footer, footnote and endnote parts are rewritten; every part,
            // including those skipped here, is still recursed into below.
            if (part is MainDocumentPart || part is HeaderPart || part is FooterPart || part is FootnotesPart || part is EndnotesPart)
            {
                // These are the parts that contain stuff we are interested in... Other parts are media files,
                // packaging stuff, etc.
                
                OpenXmlElement root = part.RootElement; 
                if (root != null)
                {
                    if (PreProcessElement(root))
                    {
                        // The method did in fact some processing... We are going to flatten the tree
                        // so we don't visit any node more than once.

                        string inner = root.InnerXml;
                        // Re-parsing the serialized children replaces every element object under
                        // the root, so the tree the next pass or the caller sees is built fresh
                        // from the promoted markup.
                        root.RemoveAllChildren();
                        root.InnerXml = inner;
                    }
                }
            }
            
            // Part relationships can reach the same part more than once, and it is then processed
            // again; a repeat pass finds no smartTag left and leaves the tree as is.
            foreach (DocumentFormat.OpenXml.Packaging.IdPartPair idpartpair in part.Parts)
            {
                PreProcessPart(idpartpair.OpenXmlPart);                
            }
        }

        // This method recursively processes all the nodes starting at the specified node, visiting
        // all it's descendants

        private bool PreProcessElement(OpenXmlElement node)
        {
            if (node == null)
            {
                return false;
            }

            bool found = false;

            OpenXmlElement child = node.FirstChild;
            while (child != null)
            {
                // 01: Smart Tags workaround

                // These "elements" are <o:SmartTagType> nodes inside the XML. They have no InnerText, and
                // definitely make it more complex to traverse the tree, so we eliminate them by 
                // promoting their children.

                if (child is OpenXmlUnknownElement && child.LocalName == "smartTag")
                {
                    // RemoveNode returns the sibling after the old smartTag, not its first
                    // promoted child, so the promoted nodes are not visited in this pass; nested
                    // smartTags they hold stay until the root is processed again.
                    child = RemoveNode(child);
                    found = true;
                    // Skipping the recursion and the NextSibling step is required because child
                    // already points at the next node to examine, which may be null.
                    continue;
                }

                // These are <o:SmartTagPr> nodes inside the XML. Same rationale as above.

                if (child!= null && child is OpenXmlUnknownElement && child.LocalName == "smartTagPr")
                {
                    // The next sibling has to be taken before Remove, because a detached element
                    // no longer has siblings.
                    OpenXmlElement remove = child;
                    child = child.NextSibling();
                    // Unlike RemoveNode, this drops the properties element together with its
                    // children and does not set _modified, so a document that holds only
                    // smartTagPr still makes ProcessFile return false.
                    remove.Remove();
                    found = true;
                    // When a sibling follows, it falls through to the recursion below without
                    // being checked as a smartTag itself.
                    if (child == null)
                    {
                        // Last child removed

                        break;
                    }
                }

                // Recursively visit the child node

                if (PreProcessElement(child))
                {
                    found = true;
                }

                // Visit next node

                child = child.NextSibling();
            }

            return found;
        }

        // This method removes a node and promotes its child nodes to be child of the removed node's
        // parent - The top node isn't removed, its child nodes left to the right of it are placed
        // at the same level. Itreturns the next node after the ones that were removed, which is
        // follows the last node promoted. Example:

        // <a>                   <a>
        //   <b1>                  <c1>
        //     <c1>           ->   <c2>
        //     <c2>                <d1>
        //       <d1>              <e1>
        //        <e1>       	   ...
        // <z>                   <z>

        // This method is used to remove Smart Tag nodes, which for example can contain a simple text
        // node in the middle of a paragraph, cause hugely complex trees. Removing these elements
        // simplify the tree by moving the inner nodes to their parents. Other text processing work
        // is still necessary to handle the moved nodes, for example to avoid having multiple text nodes
        // in a sibling group.

        private OpenXmlElement RemoveNode(OpenXmlElement node)
        {
            // Flag that we are about to modify the document

            _modified = true;

            // Transplant the child nodes

            OpenXmlElement child = node.FirstChild;

            if (child != null)
            {
                // The node isn't empty          

                OpenXmlElement pred = node;

                do
                {
                    child.Remove();
                    // Each child is inserted after the previous one, so the promoted nodes keep
                    // their original order and take the removed node's place.
                    pred.InsertAfterSelf(child);
                    pred = child;
                    // Reading FirstChild again after every move empties the node one child at a
                    // time until it has none left.
                    child = node.FirstChild;
                }
                while (child != null);   
            }

            // Finally remove the node

            OpenXmlElement next = node.NextSibling();
            // An empty node is removed the same way; it just promotes nothing.
            node.Remove();

            return next;
        }
    }
}
