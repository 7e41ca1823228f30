/*
 * Adapts an interop Shape to IWordShape. Each read of its anchor, group items or text frame
 * property creates a new wrapper object, and its Office shape type is reduced to three kinds.
 */
using Microsoft.Office.Interop.Word;
using EvmeDex.Platform.WordInterface;

namespace EvmeDex.Platform.WordAddIn {
	class WordShape : WordEnumeratedItem<Shape>, IWordShape {
		public WordShape()
			: base() {
		}

		#region IWordShape Members
		public IWordRange Anchor {
			get {
				return new WordRange(CoreItem.Anchor);
			}
		}

		public IWordGroupShapes GroupItems {
			get {
				return new WordGroupShapes(CoreItem.GroupItems);
			}
		}

		public IWordTextFrame TextFrame {
			get {
				return new WordTextFrame(CoreItem.TextFrame);
			}
		}

		public WordShapeType Type {
			get {
				return GetShapeType();
			}
		}

		/// <summary>
		/// Only msoGroup and msoTextBox get their own values; any other MsoShapeType, such as
		/// msoPicture, becomes Other.
		/// </summary>
		private WordShapeType GetShapeType() {
			Microsoft.Office.Core.MsoShapeType msoShapeType = CoreItem.Type;
			switch (msoShapeType) {
				case Microsoft.Office.Core.MsoShapeType.msoGroup:
					return WordShapeType.Group;
				case Microsoft.Office.Core.MsoShapeType.msoTextBox:
					return WordShapeType.TextBox;
				default:
					return WordShapeType.Other;
			}
		}
		#endregion
	}
}
