/*
 * State kept for one insert level: core processor, insert position, options, trailer text.
 */
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc
{
    internal struct STextFormProcInsertLevel
    {
        public PlainTextCoreFormProc _coreFormProc;
        public CTxtMarker _insertPos;
        public INSERT_FILE_OPTIONS _options;
        public string _insertTrailer;
    }
}
