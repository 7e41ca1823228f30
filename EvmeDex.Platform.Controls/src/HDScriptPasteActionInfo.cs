/*
 * Internal value type pairing a paste action with a text offset and a snapshot range to replace.
 */
using System;
using ActiproSoftware.Text;

namespace EvmeDex.Platform.Controls
{
    struct HDScriptPasteActionInfo
    {
        internal HDScriptPasteAction Action { get; set; }
        internal int Offset { get; set; }
        internal TextSnapshotRange ReplaceTagRange { get; set; }
    }
}
