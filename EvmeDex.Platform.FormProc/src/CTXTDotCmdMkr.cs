/*
 * A dot-command text marker holding the current and previous character, a per-step size, a
 * position and a CDotCmdCharProps state. Assign copies values into this marker's existing state
 * object, while Duplicate gives it a new state copied from the source.
 */
namespace EvmeDex.Platform.FormProc
{
    public class CTXTDotCmdMkr : IDotCmdMkr
    {
        public int _ch;      //current character
        public int _chPrev;  //prev character
        public long _size;   //char size offset for each step in + or - direction
        private long _lPos;
        private CDotCmdCharProps _charProps;

        public CTXTDotCmdMkr()
        {
            _ch = 0;
            _chPrev = 0;
            _size = 0;
            _lPos = 0;
            _charProps = new CDotCmdCharProps();
        }

        public CTXTDotCmdMkr(CTXTDotCmdMkr src)
        {
            // Duplicate is used rather than Assign because _charProps is still null here, and
            // Assign would call Assign on it.
            Duplicate(src);
        }

        public void Assign(CTXTDotCmdMkr src)
        {
            _ch = src._ch;
            _chPrev = src._chPrev;
            _size = src._size;
            _lPos = src._lPos;
            _charProps.Assign(src._charProps);
        }

        public void Duplicate(CTXTDotCmdMkr src)
        {
            _ch = src._ch;
            _chPrev = src._chPrev;
            _size = src._size;
            _lPos = src._lPos;
            _charProps = new CDotCmdCharProps(src._charProps);
        }

        public long GetPos() { return _lPos; }

        public void SetPos(long lPos) { _lPos = lPos; }

        /// <summary>
        /// Returns the held state object itself, so a caller's changes to it change this marker.
        /// </summary>
        public CDotCmdCharProps GetState() { return _charProps; }
    }
}
