/*
 * A serializable data object for script items, identified by the HDPasteFormat name. It pairs
 * display text with paste text and holds three optional result-type fields plus drag adorner
 * details.
 */
using System;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Answers;
using System.Windows;

namespace EvmeDex.Platform.Controls
{
    [Serializable]
    public class HDScriptClipboardData
    {
        /// <summary>
        /// The format name under which this data is identified.
        /// </summary>
        public static readonly String HDPasteFormat = "HDScriptPasteFormat";

        public string DisplayText { get; set; }

        public string PasteText { get; set; }

        public CompType? ResultType { get; set; }

        public DialogItemType? DialogItemResultType { get; set; }

        public ValType? ValueResultType { get; set; }

        public HDScriptDragAdornerInfo DragAdornerInfo { get; set; }
    }
}
