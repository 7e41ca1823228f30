/*
 * Bounds a marker level to a single comment: the level type is Comment, the given comment is both
 * the level's node and its bounding node, and any Comment element counts as a bounding node.
 * CreateCopy builds a new level holding the same comment.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EvmeDex.Platform.FormProc.OpenXml.MarkerLevels
{
    class CommentMarkerLevel : TextMarkerLevel
    {
        public CommentMarkerLevel(Comment cmt, OpenXmlPart part) : base(part)
        {
            Level = LevelType.Comment;
            m_node = cmt;
            Comment = cmt;
        }

		internal CommentMarkerLevel(CommentMarkerLevel level) : base(level)
		{
			Comment = level.Comment;
		}

		internal override bool AtBoundingNode(OpenXmlElement node)
        {
            return node is Comment;
        }

        internal override OpenXmlElement GetBoundingNode()
        {
            return Comment;
        }

		internal override MarkerLevel CreateCopy()
		{
			return new CommentMarkerLevel(this);
		}

		internal Comment Comment { get; private set; }
    }
}
