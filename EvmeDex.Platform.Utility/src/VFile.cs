namespace EvmeDex.Platform.Utility
{
    using System;
    using System.Text;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Text File, emulates Pascal File Of Char.
    /// </summary>
    public class VFile : TextDef, IEquatable<VFile>
    {
        public const string MN = "VFile";

        public const byte CR = 13;
        public const byte LF = 10;
        public const byte NUL = 0;

        private const short BlkSize = 1024;

        /// <summary>
        /// Cursor into the block list. Its absolute position is _start + _ix, where _start is the
        /// total length of all blocks before _ptr. _ix may equal _ptr._len, which puts the cursor
        /// just past the block's last byte.
        /// </summary>
        private class BlkRdr
        {
            public BlkPtr _ptr;	// block pointer
            public long _start;	// beginning position in buffer
            public short _ix;       // index within block
        }

        /// <summary>
        /// Node of the doubly linked block list. _data always has BlkSize capacity (see
        /// NewBlkPtr), and _len counts the bytes in use.
        /// </summary>
        private class BlkPtr
        {
            public BlkPtr _prev;    // previous block pointer
            public BlkPtr _next;    // next block pointer
            public short _len;      // length of this block (preceding blocks not counted!)
            public byte[] _data;    // data goes here
        }

        /// <summary>
        /// Sticky result code, 0 on success. Most operations return at once while it is nonzero,
        /// and SetPos resets it to 0. Codes set here: 1 I/O failure or short stream, 2 bad
        /// argument, 3 change during TXF_NOTIFYING, 4 flag bit 2 blocks changes, 5 block allocation
        /// failed, 6 target file exists, 14 file not found, 15 short write, 16 length would exceed
        /// TX_MAXLEN.
        /// </summary>
        public int res;                   // result of last operation
        /// <summary>
        /// Reflects the last read attempt. Eof() instead compares the position with the length.
        /// </summary>
        public bool eof;                  // end of file flag

        public int radix;                 // default: 10 (for decimal), but can be 2 (binary), or 16 (hex)

        /// <summary>
        /// Kept equal to _cur._start + _cur._ix.
        /// </summary>
        protected long _curpos;		// offset of current position in file
        protected long _length;		// length of entire buffer (i.e. file length)
        /// <summary>
        /// Flag bit 1 makes the Write* methods and ReadFromFile insert instead of overwrite. Bit 2
        /// makes every edit fail with res 4. Bit 32 makes each content change raise bit 8 (see
        /// PostChange).
        /// </summary>
        protected int _flags;
        protected int _type;               // cached info on file type so we don't have to forever look for breakers

        /// <summary>
        /// Never null: Init creates one block, and CheckCurLen never unlinks the only remaining
        /// block.
        /// </summary>
        private BlkPtr _first;	// first buffer block
        private BlkPtr _last;		// last buffer block

        /// <summary>
        /// Return true if the stream is missing or can be neither read nor written
        /// </summary>
        public static bool OSFileNotOpen(Stream fHandle)
        {
            // A closed Stream reports both CanRead and CanWrite as false, so it counts as not
            // open.
            return fHandle == null || !fHandle.CanRead && !fHandle.CanWrite;
        }

        /// <summary>
        /// Read up to len bytes from the stream; return -1 on I/O error
        /// </summary>
        public static int OSReadBytes(Stream fHandle, byte[] buf, int len)
        {
            try
            {
                // Read may return fewer than len bytes, and 0 at end of stream. Only IOException
                // maps to -1; other exceptions propagate.
                return fHandle.Read(buf, 0, len);
            }
            catch (IOException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Write len bytes to the stream; return -1 on I/O error
        /// </summary>
        public static int OSWriteBytes(Stream fHandle, byte[] buf, int len)
        {
            try
            {
                fHandle.Write(buf, 0, len);
                // Stream.Write either writes everything or throws, so success reports len.
                return len;
            }
            catch (IOException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Return the result code for a failed file operation
        /// </summary>
        public static int GetFileRes()
        {
            // Every I/O failure maps to result code 1.
            return TXE_NOTDONE;
        }

        private BlkRdr _cur = new BlkRdr();
        private readonly int _tid = Thread.CurrentThread.ManagedThreadId;

        /// <summary>
        /// Create and initialize a VFile with reasonable values
        /// </summary>
        public VFile()
        {
            Init();
        }

        /// <summary>
        /// Create VFile containing n bytes of value ch
        /// </summary>
        public VFile(byte ch, int n = 1)
        {
            Init();
            ReplaceCh(0, 0, ch, n);
        }

        /// <summary>
        /// Create VFile containing string s
        /// </summary>
        public VFile(byte[] s)
        {
            Init();
            // Constructors fill the fresh buffer through AppendC, which skips the flag checks and
            // the PreChange/PostChange calls of ReplaceBuf.
            AppendC(s, HSys.Strlen(s));
        }

        /// <summary>
        /// Create VFile containing string of specified length
        /// </summary>
        public VFile(byte[] s, int len)
        {
            Init();
            AppendC(s, len);
        }

        /// <summary>
        /// Create VFile containing contents of another VFile
        /// </summary>
        public VFile(VFile other, long pos = 0, long len = TX_MAXLEN)
        {
            Init();
            ReplaceTxt(0, 0, other, pos, len);
        }

        /// <summary>
        /// Create VFile containing contents of file
        /// </summary>
        public VFile(Stream fHandle, long len = TX_MAXLEN)
        {
            Init();
            ReplaceFile(0, 0, fHandle, len);
        }

        /// <summary>
        /// Read file into buffer
        /// </summary>
        public void ReadFromFile(Stream fHandle, long len = TX_MAXLEN)
        {
            // With flag bit 1 set, the stream data is inserted at the current position. Otherwise
            // it overwrites as many bytes as were read (TX_SAMELEN).
            ReplaceFile(_curpos, (_flags & TXF_INSERT) != 0 ? 0 : TX_SAMELEN, fHandle, len);
        }

        /// <summary>
        /// Write buffer out to file
        /// </summary>
        public void WriteToFile(Stream fHandle, long len = TX_MAXLEN)
        {
            if (res != 0) return;
            if (len < 0 || OSFileNotOpen(fHandle))
            {
                res = TXE_CALLERROR;
                return;
            }
            // Writing starts at the current position and never passes the end. E.g. length 5000,
            // position 1000, len TX_MAXLEN writes 4000 bytes and leaves the position at 5000.
            if (len > _length - _curpos) len = _length - _curpos;
            const int temp1Len = BlkSize;
            byte[] temp1 = new byte[temp1Len];
            while (len > 0)
            {
                // ReadBytes advances the current position, which is what walks the loop through
                // the buffer.
                int n = ReadBytes(temp1, len < temp1Len ? (int)len : temp1Len);
                int m = OSWriteBytes(fHandle, temp1, n);
                if (m == -1)
                {
                    res = GetFileRes();
                    break;
                }
                if (m != n)
                {
                    res = TXE_DISKFULL;
                    break;
                }
                len -= n;
            }
        }

        /// <summary>
        /// Read file into buffer
        /// </summary>
        public void ReadFile(string fname, FileShare shareMode = FileShare.Read)
        {
            if (res != 0) return;
            if ((_flags & TXF_NOTIFYING) != 0)
            {
                res = TXE_CONTEXTERROR;
                return;
            }
            if ((_flags & TXF_READONLY) != 0)
            {
                res = TXE_READONLY;
                return;
            }
            if (String.IsNullOrEmpty(fname))
            {
                res = TXE_CALLERROR;
                return;
            }

            if (! File.Exists(fname)) {
                res = TXE_NOTFOUND;
                return;
            }

            try {
                using (var file = new FileStream(fname, FileMode.Open, FileAccess.Read, shareMode))
                    ReadFromFile(file, TX_MAXLEN);
            }
            catch (Exception) {
                // Any exception while opening or reading maps to res 1.
                res = TXE_NOTDONE;
            }
        }

        /// <summary>
        /// Load file fname into buffer
        /// </summary>
        public void Load(string fname, FileShare shareMode = FileShare.Read)
        {
            // Reset clears a leftover res, without which Delete and ReadFile would do nothing.
            // Delete with its defaults empties the buffer, so the read lands at position 0.
            Reset();
            Delete();
            ReadFile(fname, shareMode);
            // On success the caller starts reading from the beginning.
            if (res == 0) Reset();
        }

        /// <summary>
        /// Write buffer out to file
        /// </summary>
        public void WriteFile(String fileName, bool replacefile = true)
        {
            if (res != 0) return;
            if (String.IsNullOrEmpty(fileName))
            {
                res = TXE_CALLERROR;
                return;
            }
            if (!replacefile && File.Exists(fileName)) {
                res = TXE_ALREADYEXISTS;
                return;
            }

            try {
                // OpenOrCreate keeps the old bytes. SetLength below trims the tail when the new
                // content is shorter, e.g. an old 10,000-byte file holding a 4,000-byte buffer is
                // cut to 4,000.
                using (FileStream file = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None)) {
                    long oldLength = file.Length;
                    // WriteToFile writes from the current position, so rewind first.
                    Reset();
                    WriteToFile(file, TX_MAXLEN);
                    if (oldLength > _length) file.SetLength(_length);
                }
            } catch (Exception) {
                res = TXE_NOTDONE;
            }
        }

        /// <summary>
        /// Save buffer to file fname; replacefile specifies what to do if file aready exists
        /// </summary>
        public void Save(string fname, bool replacefile = true)
        {
            // Reset clears res, so the save is attempted even after an earlier failure.
            Reset();
            WriteFile(fname, replacefile);
        }

        /// <summary>
        /// Return total length, i.e. size
        /// </summary>
        public long Length()
        {
            return _length;
        }

        /// <summary>
        /// Absolute seek
        /// </summary>
        public void SetPos(long pos = TX_MAXLEN)
        {
            if (pos < 0)
            {
                res = TXE_CALLERROR;
                return;
            }
            ClipPos(ref pos, _length);
            ShiftBlkRdr(_cur, _first, _last, _length, pos, false);
            _curpos = pos;
            // A successful seek clears res and eof, so seeking is how callers recover after a
            // failed operation.
            res = 0;
            eof = false;
        }

        /// <summary>
        /// Relative seek; seekdir: 0 (absolute), 1 (from current position) or 2 (from end)
        /// </summary>
        public void SetPos(long pos, int seekdir)
        {
            // Modes 1 and 2 add pos to the current position or to the length, so a negative pos
            // moves back. E.g. length 100 and SetPos(-10, 2) gives 90. A result below 0 fails with
            // res 2.
            switch (seekdir)
            {
                case 0:
                    SetPos(pos);
                    break;
                case 1:
                    SetPos(_curpos + pos);
                    break;
                case 2:
                    SetPos(_length + pos);
                    break;
                default:
                    res = TXE_CALLERROR;
                    break;
            }
        }

        /// <summary>
        /// Absolute seek to beginning
        /// </summary>
        public void Reset()
        {
            SetPos(0);
        }

        /// <summary>
        /// Return current absolute file position
        /// </summary>
        public long GetPos()
        {
            return _curpos;
        }

        /// <summary>
        /// Return whether or not we're at end of file
        /// </summary>
        public bool Eof()
        {
            return _curpos >= _length;
        }

        /// <summary>
        /// Return whether or not we're at beginning of file
        /// </summary>
        public bool Bof()
        {
            return _curpos <= 0;
        }

        /// <summary>
        /// Does nothing; the buffer lives in memory only
        /// </summary>
        public void Flush()
        {
            return;
        }

        /// <summary>
        /// Read a single byte
        /// </summary>
        public void ReadByte(out byte b)
        {
            // An exhausted block is left for the next one before reading. At end of data the
            // position stays put, b is 0 and eof is set.
            while (true)
            {
                if (_cur._ix < _cur._ptr._len)
                {
                    b = _cur._ptr._data[_cur._ix++];
                    ++_curpos;
                    eof = false;
                    return;
                }
                if (_cur._ptr._next == null)
                {
                    b = 0;
                    eof = true;
                    return;
                }
                _cur._start += _cur._ptr._len;
                _cur._ix = 0;
                _cur._ptr = _cur._ptr._next;
            }
        }

        /// <summary>
        /// Move current position to previous byte and return that
        /// </summary>
        public void ReadPrevByte(out byte b)
        {
            // Mirror of ReadByte. It stops at _ix 0 of _first, returning 0 with eof set.
            while (true)
            {
                if (_cur._ix > 0)
                {
                    b = _cur._ptr._data[--_cur._ix];
                    --_curpos;
                    eof = false;
                    return;
                }
                if (_cur._ptr == _first)
                {
                    b = 0;
                    eof = true;
                    return;
                }
                _cur._ptr = _cur._ptr._prev;
                _cur._start -= _cur._ptr._len;
                _cur._ix = _cur._ptr._len;
            }
        }

        /// <summary>
        /// Return no. of bytes we were able to read (could be less than whole line if eof intercepted)
        /// </summary>
        public int ReadBytes(byte[] buf, int len)
        {
            if (len < 0 || buf == null && len > 0)
            {
                res = TXE_CALLERROR;
                return 0;
            }
            int innerLen;
            int copied = 0;	// actual number of buf chars
            int total = 0;		// total chars read
            // Copies whole runs per block. It returns fewer than len only at the end of the
            // buffer, with eof set.
            while (len > 0)
            {
                if (_cur._ix < _cur._ptr._len)
                {
                    innerLen = _cur._ptr._len - _cur._ix;
                    if (innerLen > len) innerLen = len;
                    Buffer.BlockCopy(_cur._ptr._data, _cur._ix, buf, copied, innerLen);
                    copied += innerLen;
                    total += innerLen;
                    len -= innerLen;
                    _cur._ix += (short)innerLen;
                    _curpos += innerLen;
                    continue;
                }
                if (_cur._ptr._next == null)
                {
                    eof = true;
                    return total;
                }
                _cur._start += _cur._ptr._len;
                _cur._ix = 0;
                _cur._ptr = _cur._ptr._next;
            }
            eof = false;
            return total;
        }

        /// <summary>
        /// These read into the shared _bytes scratch, and HSys.Unpack decodes what it then holds.
        /// </summary>
        public void ReadWord(out short w) { ReadBytes(_bytes, 2); HSys.Unpack(_bytes, out w); }
        public void ReadWord(out ushort w) { ReadBytes(_bytes, 2); HSys.Unpack(_bytes, out w); }
        public void ReadDWord(out int dw) { ReadBytes(_bytes, 4); HSys.Unpack(_bytes, out dw); }
        public void ReadDWord(out uint dw) { ReadBytes(_bytes, 4); HSys.Unpack(_bytes, out dw); }
        public void ReadQWord(out long qw) { ReadBytes(_bytes, 8); HSys.Unpack(_bytes, out qw); }
        public void ReadQWord(out ulong qw) { ReadBytes(_bytes, 8); HSys.Unpack(_bytes, out qw); }

        /// <summary>
        /// Shared scratch for the single-byte and packed-value methods. Each call fills it and
        /// passes it on at once, so it carries nothing between calls.
        /// </summary>
        private byte[] _bytes = new byte[8];

        /// <summary>
        /// Return no. of chars we were able to read (could be fewer than whole line if max was exceeded)
        /// </summary>
        public int ReadLine(byte[] s, int maxsize)
        {
            if (s == null || maxsize <= 0)
            {
                res = TXE_CALLERROR;
                return 0;
            }
            int n = 0;
            while (true)
            {
                byte ch;
                long pos;
                ReadByte(out ch);
                if (eof) break;
                // CR followed by LF ends the line as one break. A lone CR also ends it, and the
                // position is moved back so the byte after it stays for the next read. E.g.
                // "ab\rcd" returns "ab" and leaves the position at 'c'.
                if (ch == CR)
                {
                    pos = GetPos();		// handle correct EOL non-Windows case
                    ReadByte(out ch);
                    if (!eof && ch == LF) break;
                    SetPos(pos);
                    break;
                }
                if (ch == LF) break;
                // Bytes beyond maxsize-1 are consumed but dropped, leaving room for the NUL below.
                // E.g. maxsize 4 on "abcdef\n" stores "abc" and returns 3.
                if (n < maxsize - 1) s[n++] = ch;
            }
            s[n] = NUL;
            return n;
        }

        /// <summary>
        /// Return actual no. of chars read from file; pos is file position and len is max no. of chars to read
        /// </summary>
        public int ReadTxt(byte[] s, int maxsize, long pos = 0, long len = TX_MAXLEN)
        {
            if (s == null || maxsize <= 0 || pos < 0 || len < 0)
            {
                res = TXE_CALLERROR;
                return 0;
            }
            ClipPosLen(ref pos, ref len, _length);
            // One byte is reserved for the NUL, so maxsize 10 with 50 bytes available reads 9.
            int rlen = (len >= maxsize) ? maxsize - 1 : (int)len;	// chars to read
            // This moves the current position, which ends just after the bytes read.
            SetPos(pos);
            rlen = ReadBytes(s, rlen);
            s[rlen] = NUL;
            return rlen;
        }

        /// <summary>
        /// Insert new byte <paramref name="b"/> at current position
        /// </summary>
        public void InsertByte(byte b)
        {
            _bytes[0] = b;
            ReplaceBuf(_curpos, 0, _bytes, 1);
        }

        /// <summary>
        /// Insert len bytes of buffer buf at current position
        /// </summary>
        public void InsertBytes(byte[] buf, int len)
        {
            ReplaceBuf(_curpos, 0, buf, len);
        }

        /// <summary>Insert new packed WORD w at current position</summary>
        public void InsertWord(short w) { HSys.Pack(_bytes, w); ReplaceBuf(_curpos, 0, _bytes, 2); }
        public void InsertWord(ushort w) { HSys.Pack(_bytes, w); ReplaceBuf(_curpos, 0, _bytes, 2); }
        public void InsertDWord(int dw) { HSys.Pack(_bytes, dw); ReplaceBuf(_curpos, 0, _bytes, 4); }
        public void InsertDWord(uint dw) { HSys.Pack(_bytes, dw); ReplaceBuf(_curpos, 0, _bytes, 4); }
        public void InsertQWord(long qw) { HSys.Pack(_bytes, qw); ReplaceBuf(_curpos, 0, _bytes, 8); }
        public void InsertQWord(ulong qw) { HSys.Pack(_bytes, qw); ReplaceBuf(_curpos, 0, _bytes, 8); }

        /// <summary>
        /// Insert n new chars with value <paramref name="ch"/> at current position
        /// </summary>
        public void Insert(byte ch, int n = 1)
        {
            ReplaceCh(_curpos, 0, ch, n);
        }

        /// <summary>
        /// Insert new string s at current position
        /// </summary>
        public void Insert(byte[] s)
        {
            ReplaceBuf(_curpos, 0, s, HSys.Strlen(s));
        }

        /// <summary>
        /// Insert portion of f starting at <paramref name="pos"/> and containing length <paramref name="len"/> at current position
        /// </summary>
        public void Insert(VFile f, long pos = 0, long len = TX_MAXLEN)
        {
            ReplaceTxt(_curpos, 0, f, pos, len);
        }

        /// <summary>
        /// Insert <paramref name="len"/> bytes of data from file into current buffer at current position
        /// </summary>
        public void InsertFromFile(Stream fHandle, long len = TX_MAXLEN)
        {
            ReplaceFile(_curpos, 0, fHandle, len);
        }

        /// <summary>
        /// Replace the byte at the current position
        /// </summary>
        public void ReplaceByte(byte b)
        {
            _bytes[0] = b;
            ReplaceBuf(_curpos, 1, _bytes, 1);
        }

        /// <summary>
        /// Replace len bytes starting at current position with data from buffer buf
        /// </summary>
        public void ReplaceBytes(byte[] buf, int len)
        {
            ReplaceBuf(_curpos, len, buf, len);
        }

        /// <summary>Replace bytes from current position with new packed WORD w</summary>
        public void ReplaceWord(short w) { HSys.Pack(_bytes, w); ReplaceBuf(_curpos, 2, _bytes, 2); }
        public void ReplaceWord(ushort w) { HSys.Pack(_bytes, w); ReplaceBuf(_curpos, 2, _bytes, 2); }
        public void ReplaceDWord(int dw) { HSys.Pack(_bytes, dw); ReplaceBuf(_curpos, 4, _bytes, 4); }
        public void ReplaceDWord(uint dw) { HSys.Pack(_bytes, dw); ReplaceBuf(_curpos, 4, _bytes, 4); }
        public void ReplaceQWord(long qw) { HSys.Pack(_bytes, qw); ReplaceBuf(_curpos, 8, _bytes, 8); }
        public void ReplaceQWord(ulong qw) { HSys.Pack(_bytes, qw); ReplaceBuf(_curpos, 8, _bytes, 8); }

        /// <summary>
        /// Replace n chars starting at current position with character <paramref name="ch"/>
        /// </summary>
        public void Replace(byte ch, int n = 1)
        {
            // Deletes n bytes and writes n copies of ch, so the length is kept unless the end is
            // reached.
            ReplaceCh(_curpos, n, ch, n);
        }

        /// <summary>
        /// Replace some text starting at current position with string s
        /// </summary>
        public void Replace(byte[] s)
        {
            ReplaceBuf(_curpos, TX_SAMELEN, s, HSys.Strlen(s));
        }

        /// <summary>
        /// Replace some text starting at current position with portion from f starting at <paramref name="pos"/> and containing length <paramref name="len"/>
        /// </summary>
        public void Replace(VFile f, long pos = 0, long len = TX_MAXLEN)
        {
            ReplaceTxt(_curpos, TX_SAMELEN, f, pos, len);
        }

        /// <summary>
        /// Replace some text starting at current position with <paramref name="len"/> bytes of data from file
        /// </summary>
        public void ReplaceFromFile(Stream fHandle, long len = TX_MAXLEN)
        {
            ReplaceFile(_curpos, TX_SAMELEN, fHandle, len);
        }

        /// <summary>
        /// Write the given <paramref name="b"/> at current position, overwriting buffer length
        /// </summary>
        public void WriteByte(byte b)
        {
            _bytes[0] = b;
            // Flag bit 1 turns the delete count to 0, so the byte is inserted rather than
            // overwritten. The same rule holds for the Write* methods below.
            ReplaceBuf(_curpos, (_flags & TXF_INSERT) != 0 ? 0 : 1, _bytes, 1);
        }

        /// <summary>
        /// Write len bytes of buffer <paramref name="buf"/> starting at current position, 
        /// overwriting the buffer's value of len 
        /// </summary>
        public void WriteBytes(byte[] buf, int len)
        {
            ReplaceBuf(_curpos, (_flags & TXF_INSERT) != 0 ? 0 : len, buf, len);
        }

        public void WriteWord(short w) { HSys.Pack(_bytes, w); ReplaceBuf(_curpos, (_flags & TXF_INSERT) != 0 ? 0 : 2, _bytes, 2); }
        public void WriteWord(ushort w) { HSys.Pack(_bytes, w); ReplaceBuf(_curpos, (_flags & TXF_INSERT) != 0 ? 0 : 2, _bytes, 2); }
        public void WriteDWord(int dw) { HSys.Pack(_bytes, dw); ReplaceBuf(_curpos, (_flags & TXF_INSERT) != 0 ? 0 : 4, _bytes, 4); }
        public void WriteDWord(uint dw) { HSys.Pack(_bytes, dw); ReplaceBuf(_curpos, (_flags & TXF_INSERT) != 0 ? 0 : 4, _bytes, 4); }
        public void WriteQWord(long qw) { HSys.Pack(_bytes, qw); ReplaceBuf(_curpos, (_flags & TXF_INSERT) != 0 ? 0 : 8, _bytes, 8); }
        public void WriteQWord(ulong qw) { HSys.Pack(_bytes, qw); ReplaceBuf(_curpos, (_flags & TXF_INSERT) != 0 ? 0 : 8, _bytes, 8); }

        /// <summary>
        /// Write the given <paramref name="ch"/> n times at current position, overwriting buffer length if there and 
        /// appending to it otherwise
        /// </summary>
        public void Write(byte ch, int n = 1)
        {
            ReplaceCh(_curpos, (_flags & TXF_INSERT) != 0 ? 0 : n, ch, n);
        }

        /// <summary>
        /// Write s at current position, overwriting buffer length if there and appending to it otherwise
        /// </summary>
        public void Write(byte[] s)
        {
            ReplaceBuf(_curpos, (_flags & TXF_INSERT) != 0 ? 0 : TX_SAMELEN, s, HSys.Strlen(s));
        }

        /// <summary>
        /// Write given portion of buffer f at current position; overwrite current buffer
        /// length if some data is already there; append to buffer otherwise
        /// </summary>
        public void Write(VFile f, long pos = 0, long len = TX_MAXLEN)
        {
            ReplaceTxt(_curpos, (_flags & TXF_INSERT) != 0 ? 0 : TX_SAMELEN, f, pos, len);
        }

        /// <summary>
        /// Write <paramref name="len"/> bytes of data from file to current position, overwrite current buffer 
        /// length if there is already data there; append to buffer otherwise
        /// </summary>
        public void WriteFromFile(Stream fHandle, long len = TX_MAXLEN)
        {
            ReplaceFile(_curpos, (_flags & TXF_INSERT) != 0 ? 0 : TX_SAMELEN, fHandle, len);
        }

        /// <summary>
        /// Add <paramref name="b"/> at end of buffer
        /// </summary>
        public void AppendByte(byte b)
        {
            _bytes[0] = b;
            ReplaceBuf(_length, 0, _bytes, 1);
        }

        /// <summary>
        /// Append len bytes of buffer <paramref name="buf"/> to end of current file
        /// </summary>
        public void AppendBytes(byte[] buf, int len)
        {
            ReplaceBuf(_length, 0, buf, len);
        }

        public void AppendWord(short w) { HSys.Pack(_bytes, w); ReplaceBuf(_length, 0, _bytes, 2); }
        public void AppendWord(ushort w) { HSys.Pack(_bytes, w); ReplaceBuf(_length, 0, _bytes, 2); }
        public void AppendDWord(int dw) { HSys.Pack(_bytes, dw); ReplaceBuf(_length, 0, _bytes, 4); }
        public void AppendDWord(uint dw) { HSys.Pack(_bytes, dw); ReplaceBuf(_length, 0, _bytes, 4); }
        public void AppendQWord(long qw) { HSys.Pack(_bytes, qw); ReplaceBuf(_length, 0, _bytes, 8); }
        public void AppendQWord(ulong qw) { HSys.Pack(_bytes, qw); ReplaceBuf(_length, 0, _bytes, 8); }

        /// <summary>
        /// Add <paramref name="ch"/>, n chars long, to end of buffer
        /// </summary>
        public void Append(byte ch, int n = 1)
        {
            ReplaceCh(_length, 0, ch, n);
        }

        /// <summary>
        /// Add s to end of buffer
        /// </summary>
        public void Append(byte[] s)
        {
            ReplaceBuf(_length, 0, s, HSys.Strlen(s));
        }

        /// <summary>
        /// Add portion of f of length <paramref name="len"/> starting at <paramref name="pos"/> to end of buffer
        /// </summary>
        public void Append(VFile f, long pos = 0, long len = TX_MAXLEN)
        {
            ReplaceTxt(_length, 0, f, pos, len);
        }

        /// <summary>
        /// Add, at end of buffer, <paramref name="len"/> bytes of data from file fHandle
        /// </summary>
        public void AppendFromFile(Stream fHandle, long len = TX_MAXLEN)
        {
            ReplaceFile(_length, 0, fHandle, len);
        }

        public void PrependByte(byte b)
        {
            _bytes[0] = b;
            ReplaceBuf(0, 0, _bytes, 1);
        }

        /// <summary>
        /// Add, at beginning of buffer len bytes of buffer <paramref name="buf"/> 
        /// </summary>
        public void PrependBytes(byte[] buf, int len)
        {
            ReplaceBuf(0, 0, buf, len);
        }

        public void PrependWord(short w) { HSys.Pack(_bytes, w); ReplaceBuf(0, 0, _bytes, 2); }
        public void PrependWord(ushort w) { HSys.Pack(_bytes, w); ReplaceBuf(0, 0, _bytes, 2); }
        public void PrependDWord(int dw) { HSys.Pack(_bytes, dw); ReplaceBuf(0, 0, _bytes, 4); }
        public void PrependDWord(uint dw) { HSys.Pack(_bytes, dw); ReplaceBuf(0, 0, _bytes, 4); }
        public void PrependQWord(long qw) { HSys.Pack(_bytes, qw); ReplaceBuf(0, 0, _bytes, 8); }
        public void PrependQWord(ulong qw) { HSys.Pack(_bytes, qw); ReplaceBuf(0, 0, _bytes, 8); }

        /// <summary>
        /// Add n <paramref name="ch"/>s to beginning of buffer
        /// </summary>
        public void Prepend(byte ch, int n = 1)
        {
            ReplaceCh(0, 0, ch, n);
        }

        /// <summary>
        /// Add s to beginning of buffer
        /// </summary>
        public void Prepend(byte[] s)
        {
            ReplaceBuf(0, 0, s, HSys.Strlen(s));
        }

        /// <summary>
        /// Add portion of f containing length <paramref name="len"/> starting at <paramref name="pos"/> to beginning of buffer
        /// </summary>
        public void Prepend(VFile f, long pos = 0, long len = TX_MAXLEN)
        {
            ReplaceTxt(0, 0, f, pos, len);
        }

        /// <summary>
        /// Insert <paramref name="len"/> bytes of data from file into current buffer at beginning
        /// </summary>
        public void PrependFromFile(Stream fHandle, long len = TX_MAXLEN)
        {
            ReplaceFile(0, 0, fHandle, len);
        }

        /// <summary>
        /// Delete range from buffer
        /// </summary>
        public void Delete(long pos = 0, long len = TX_MAXLEN)
        {
            // With the defaults the whole buffer is deleted.
            ReplaceBuf(pos, len, null, 0);
        }

        /// <summary>
        /// Delete text from current position to end of buffer
        /// </summary>
        public void Truncate()
        {
            ReplaceBuf(_curpos, TX_MAXLEN, null, 0);
        }

        /// <summary>
        /// Replace <paramref name="del"/> chars at <paramref name="at"/> with <paramref name="len"/> chars of buffer buf
        /// </summary>
        public void ReplaceBuf(long at, long del, byte[] buf, int len)
        {
            if (res != 0) return;
            // TX_SAMELEN means "delete as many bytes as are inserted" and is resolved before the
            // range checks.
            if (del == TX_SAMELEN)
            {
                del = len;
            }
            if (at < 0 || del < 0 || len < 0)
            {
                res = TXE_CALLERROR;
                return;
            }
            if (buf == null && len > 0)
            {
                res = TXE_CALLERROR;
                return;
            }
            if ((_flags & TXF_NOTIFYING) != 0)
            {
                res = TXE_CONTEXTERROR;
                return;
            }
            if ((_flags & TXF_READONLY) != 0)
            {
                res = TXE_READONLY;
                return;
            }
            ClipPosLen(ref at, ref del, _length);
            // Written as a subtraction so that _length + len cannot overflow. A change that would
            // pass TX_MAXLEN leaves the buffer untouched with res 16.
            if (_length - del > TX_MAXLEN - len)
            {
                res = TXE_TOOLONG;
                return;
            }
            if (del > 0 || len > 0)
            {
                // Places _cur at `at`. When `at` begins a block and the previous block has room,
                // the cursor is put at the end of that previous block instead, so small inserts
                // fill it.
                InitChange(at);
                if (res != 0) return;
                if (_type > 0 && len > 0 && (_flags & TXF_NOTIFYEOL) != 0 && (_flags & TXF_NOTIFY) == 0)
                {
                    CheckEOL(buf, len);
                }
                // Fast path: the deleted range lies inside the current block behind _ix, and the
                // block's new length (_len - del + len) fits its capacity. E.g. _len 900, del 10,
                // len 50 gives 940.
                if (del <= _cur._ptr._len - _cur._ix && len <= BlkSize - (_cur._ptr._len - del))
                {
                    int N;
                    int ldel = (int)del;
                    // PreChange can still veto here, before any byte moves.
                    res = PreChange(at, del, len);
                    if (res != 0) return;
                    N = _cur._ptr._len - _cur._ix - ldel;
                    // Shifts the bytes behind the deleted range to their new place.
                    // Buffer.BlockCopy handles the overlap within one array.
                    if (N > 0 && ldel != len) Buffer.BlockCopy(_cur._ptr._data, _cur._ix + ldel, _cur._ptr._data, _cur._ix + len, N);
                    if (len > 0) Buffer.BlockCopy(buf, 0, _cur._ptr._data, _cur._ix, len);
                    _cur._ptr._len += (short)(len - ldel);
                    // Unlinks the block if this edit emptied it.
                    CheckCurLen();
                }
                else
                {
                    // Slow path: the inserted bytes are split into a head that fits behind _ix in
                    // the current block (temp1, lens bytes), then full-capacity blocks, then one
                    // final short block. All of it is built before anything in the list changes.
                    int lens = 0;
                    int len1;
                    BlkPtr p1 = null;
                    BlkPtr p2 = null;
                    const int temp1Len = BlkSize;
                    byte[] temp1 = new byte[temp1Len];
                    if (len > 0)
                    {
                        int ix1 = 0;
                        int nn = len;
                        // lens is the free space behind _ix, capped at len.
                        lens = BlkSize - _cur._ix;
                        if (len < lens) lens = len;
                        Buffer.BlockCopy(buf, ix1, temp1, 0, lens);
                        ix1 += lens;
                        nn -= lens;
                        if (nn >= BlkSize)
                        {
                            p1 = NewBlkPtr(null, null, BlkSize);
                            p2 = p1;
                            if (p2 == null)
                            {
                                DisposeBlkPtrList(ref p1);
                                res = TXE_HEAPOVERFLOW;
                                return;
                            }
                            Buffer.BlockCopy(buf, ix1, p2._data, 0, BlkSize);
                            ix1 += BlkSize;
                            nn -= BlkSize;
                            while (nn >= BlkSize)
                            {
                                p2._next = NewBlkPtr(p2, null, BlkSize);
                                p2 = p2._next;
                                if (p2 == null)
                                {
                                    DisposeBlkPtrList(ref p1);
                                    res = TXE_HEAPOVERFLOW;
                                    return;
                                }
                                Buffer.BlockCopy(buf, ix1, p2._data, 0, BlkSize);
                                ix1 += BlkSize;
                                nn -= BlkSize;
                            }
                        }
                        if (nn > 0)
                        {
                            len1 = nn;
                            if (p1 == null)
                            {
                                p1 = NewBlkPtr(null, null, (short)len1);
                                p2 = p1;
                            }
                            else
                            {
                                p2._next = NewBlkPtr(p2, null, (short)len1);
                                p2 = p2._next;
                            }
                            if (p2 == null)
                            {
                                DisposeBlkPtrList(ref p1);
                                res = TXE_HEAPOVERFLOW;
                                return;
                            }
                            Buffer.BlockCopy(buf, ix1, p2._data, 0, len1);
                        }
                    }
                    // PreChange runs after the new chain is built. A veto, or an allocation
                    // failure above, leaves the buffer unchanged and only drops the chain.
                    res = PreChange(at, del, len);
                    if (res != 0)
                    {
                        DisposeBlkPtrList(ref p1);
                        return;
                    }
                    DoChange(del, temp1, lens, p1, p2);
                }
                _length -= del;
                _length += len;
                PostChange(at, del, len);
            }
            // Runs even when nothing changed. It leaves the position just after the inserted bytes
            // and clears res.
            SetPos(at + len);
        }

        /// <summary>
        /// Replace <paramref name="del"/> chars at <paramref name="at"/> with <paramref name="n"/> <paramref name="ch"/>s
        /// </summary>
        public void ReplaceCh(long at, long del, byte ch, int n = 1)
        {
            // n of 0 only deletes. A negative n fails in ReplaceBuf with res 2.
            if (n <= 1)
            {
                _bytes[0] = ch;
                ReplaceBuf(at, del, _bytes, n);
            }
            else
            {
                // At most one chunk is filled with ch and then reused for every call.
                const int temp1Len = BlkSize;
                byte[] temp1 = new byte[temp1Len];
                int len = (n > BlkSize) ? BlkSize : n;
                for (int i = 0; i < len; ++i) temp1[i] = ch;
                int lens;
                do
                {
                    lens = (n > len) ? len : n;
                    // Every chunk goes to the same `at`, and since all bytes equal ch the order
                    // does not matter. The deletion happens only with the first chunk.
                    ReplaceBuf(at, del, temp1, lens);
                    del = 0;
                    // Stops at the first failure, and chunks already inserted stay in place.
                    if (res != 0) break;
                    n -= lens;
                } while (n > 0);
            }
        }

        /// <summary>
        /// Replace <paramref name="del"/> chars at <paramref name="at"/> with <paramref name="len"/> chars from <paramref name="f"/> at <paramref name="pos"/>
        /// </summary>
        public void ReplaceTxt(long at, long del, VFile f, long pos = 0, long len = TX_MAXLEN)
        {
            bool samelen = false;
            if (res != 0) return;
            // Here TX_SAMELEN means "delete as many bytes as are actually copied", so it is
            // resolved only after the source range is clipped below.
            if (del == TX_SAMELEN)
            {
                samelen = true;
                del = 0;
            }
            if (at < 0 || del < 0 || pos < 0 || len < 0)
            {
                res = TXE_CALLERROR;
                return;
            }
            if ((_flags & TXF_NOTIFYING) != 0)
            {
                res = TXE_CONTEXTERROR;
                return;
            }
            if ((_flags & TXF_READONLY) != 0)
            {
                res = TXE_READONLY;
                return;
            }
            ClipPosLen(ref pos, ref len, f._length);
            if (samelen) del = len;
            ClipPosLen(ref at, ref del, _length);
            if (_length - del > TX_MAXLEN - len)
            {
                res = TXE_TOOLONG;
                return;
            }
            if (del > 0 || len > 0)
            {
                const int temp1Len = BlkSize;
                byte[] temp1 = new byte[temp1Len];

                InitChange(at);
                if (res != 0) return;
                if (del <= _cur._ptr._len - _cur._ix && len <= BlkSize - (_cur._ptr._len - del))
                {
                    int N;
                    int ldel = (int)del;
                    int llen = (int)len;
                    // The source is read through its own cursor, so f's current position does not
                    // move.
                    BlkRdr sourcecur = new BlkRdr();
                    res = PreChange(at, del, len);
                    if (res != 0) return;
                    N = _cur._ptr._len - _cur._ix - ldel;
                    if (llen > 0)
                    {
                        f.SetPosC(sourcecur, pos);
                        f.ReadBytesC(sourcecur, temp1, llen);
                    }
                    if (N > 0 && ldel != llen) Buffer.BlockCopy(_cur._ptr._data, _cur._ix + ldel, _cur._ptr._data, _cur._ix + llen, N);
                    if (llen > 0) Buffer.BlockCopy(temp1, 0, _cur._ptr._data, _cur._ix, llen);
                    _cur._ptr._len = (short)(_cur._ptr._len - ldel + llen);
                    CheckCurLen();
                }
                else
                {
                    int lens = 0;
                    int len1;
                    BlkPtr p1 = null;
                    BlkPtr p2 = null;
                    const int temp1Length = BlkSize;
                    byte[] temp1a = new byte[temp1Length];

                    if (len > 0)
                    {
                        // Same split as in ReplaceBuf, but the bytes are pulled from f through a
                        // private cursor.
                        BlkRdr sourcecur = new BlkRdr();
                        long nn;
                        nn = len;
                        lens = BlkSize - _cur._ix;
                        if (len < lens) lens = (int)len;
                        f.SetPosC(sourcecur, pos);
                        f.ReadBytesC(sourcecur, temp1a, lens);
                        nn -= lens;
                        if (nn >= BlkSize)
                        {
                            p1 = NewBlkPtr(null, null, BlkSize);
                            p2 = p1;
                            if (p2 == null)
                            {
                                DisposeBlkPtrList(ref p1);
                                res = TXE_HEAPOVERFLOW;
                                return;
                            }
                            f.ReadBytesC(sourcecur, temp1, BlkSize);
                            Buffer.BlockCopy(temp1, 0, p2._data, 0, BlkSize);
                            nn -= BlkSize;
                            while (nn >= BlkSize)
                            {
                                p2._next = NewBlkPtr(p2, null, BlkSize);
                                p2 = p2._next;
                                if (p2 == null)
                                {
                                    DisposeBlkPtrList(ref p1);
                                    res = TXE_HEAPOVERFLOW;
                                    return;
                                }
                                f.ReadBytesC(sourcecur, temp1, BlkSize);
                                Buffer.BlockCopy(temp1, 0, p2._data, 0, BlkSize);
                                nn -= BlkSize;
                            }
                        }
                        if (nn > 0)
                        {
                            len1 = (int)nn;
                            if (p1 == null)
                            {
                                p1 = NewBlkPtr(null, null, (short)len1);
                                p2 = p1;
                            }
                            else
                            {
                                p2._next = NewBlkPtr(p2, null, (short)len1);
                                p2 = p2._next;
                            }
                            if (p2 == null)
                            {
                                DisposeBlkPtrList(ref p1);
                                res = TXE_HEAPOVERFLOW;
                                return;
                            }
                            f.ReadBytesC(sourcecur, temp1, len1);
                            Buffer.BlockCopy(temp1, 0, p2._data, 0, len1);
                        }
                    }
                    // As in ReplaceBuf, a veto only drops the chain built above.
                    res = PreChange(at, del, len);
                    if (res != 0)
                    {
                        DisposeBlkPtrList(ref p1);
                        return;
                    }
                    DoChange(del, temp1a, lens, p1, p2);
                }
                _length -= del;
                _length += len;
                PostChange(at, del, len);
            }
            SetPos(at + len);
        }

        /// <summary>
        /// Replace <paramref name="del"/> chars at <paramref name="at"/> with <paramref name="len"/> bytes of data from file
        /// </summary>
        public void ReplaceFile(long at, long del, Stream fHandle, long len = TX_MAXLEN)
        {
            const int temp1Length = BlkSize;
            byte[] temp1 = new byte[temp1Length];
            bool samelen = false;
            if (res != 0) return;
            if (del == TX_SAMELEN)
            {
                samelen = true;
                del = 0;
            }
            if (at < 0 || del < 0 || OSFileNotOpen(fHandle) || len < 0)
            {
                res = TXE_CALLERROR;
                return;
            }
            if ((_flags & TXF_NOTIFYING) != 0)
            {
                res = TXE_CONTEXTERROR;
                return;
            }
            if ((_flags & TXF_READONLY) != 0)
            {
                res = TXE_READONLY;
                return;
            }
            // The requested part of the stream is read into a detached chain first, so a read
            // error leaves the buffer unchanged.
            long actuallen = 0;
            long tempLen = len;
            BlkPtr p1 = null;
            BlkPtr p2 = null;
            while (tempLen > 0)
            {
                // Each Read result becomes its own block, which may be shorter than capacity when
                // the stream returns fewer bytes.
                int temp = (tempLen > BlkSize) ? BlkSize : (int)tempLen;
                temp = OSReadBytes(fHandle, temp1, temp);
                if (temp < 0)
                {
                    DisposeBlkPtrList(ref p1);
                    res = GetFileRes();
                    return;
                }
                if (temp == 0) break;
                if (p1 == null)
                {
                    p1 = NewBlkPtr(null, null, (short)temp);
                    p2 = p1;
                }
                else
                {
                    p2._next = NewBlkPtr(p2, null, (short)temp);
                    p2 = p2._next;
                }
                if (p2 == null)
                {
                    DisposeBlkPtrList(ref p1);
                    res = TXE_HEAPOVERFLOW;
                    return;
                }
                Buffer.BlockCopy(temp1, 0, p2._data, 0, temp);
                actuallen += temp;
                tempLen -= temp;
            }
            // With an explicit len, a stream that ends early fails with res 1 and nothing is
            // inserted. TX_MAXLEN means read until the stream ends.
            if (actuallen < len && len != TX_MAXLEN)
            {
                DisposeBlkPtrList(ref p1);
                res = TXE_NOTDONE;
                return;
            }
            len = actuallen;
            if (samelen) del = len;
            ClipPosLen(ref at, ref del, _length);
            if (_length - del > TX_MAXLEN - len)
            {
                DisposeBlkPtrList(ref p1);
                res = TXE_TOOLONG;
                return;
            }
            if (del > 0 || len > 0)
            {
                InitChange(at);
                if (res != 0)
                {
                    DisposeBlkPtrList(ref p1);
                    return;
                }
                res = PreChange(at, del, len);
                if (res != 0)
                {
                    DisposeBlkPtrList(ref p1);
                    return;
                }
                // temp1 is passed with length 0, since all data is already in the chain.
                DoChange(del, temp1, 0, p1, p2);
                _length -= del;
                _length += len;
                PostChange(at, del, len);
            }
            else
            {
                DisposeBlkPtrList(ref p1);
            }
            SetPos(at + len);
        }


        /// <summary>
        /// Return start of the line if <paramref name="at"/> is given offset
        /// </summary>
        public long LineStart(long at)
        {
            if (at < 0)
            {
                res = TXE_CALLERROR;
                return 0;
            }
            ClipPos(ref at, _length);
            if (at == 0) return at;
            SetPos(at);
            byte lastread;
            ReadPrevByte(out lastread);
            // A CR just before `at`: if `at` holds LF, then `at` sits inside a CRLF pair and
            // belongs to the line that pair ends, so step back over the CR and keep scanning.
            // Otherwise `at` starts the line that follows a lone CR.
            if (lastread == CR)
            {
                SetPos(at);
                ReadByte(out lastread);
                if (lastread != LF) return at;
                SetPos(at);
                ReadPrevByte(out lastread);
                at--;
                ReadPrevByte(out lastread);
            }
            // Walks back until the byte before `at` is CR or LF. E.g. in "ab\r\ncd", at 3 yields 0
            // and at 5 yields 4.
            while (at > 0 && lastread != CR && lastread != LF)
            {
                --at;
                ReadPrevByte(out lastread);
            }
            return at;
        }

        /// <summary>
        /// Return end of the line if <paramref name="at"/> is given offset
        /// </summary>
        public long LineEnd(long at, bool afternewline = true)	// default is TRUE
        {
            if (at < 0)
            {
                res = TXE_CALLERROR;
                return 0;
            }
            long start, len, eollen;
            LineSize(at, out start, out len, out eollen);
            // E.g. in "ab\r\ncd" with at 1: start 0, len 4, eollen 2, so the result is 4 after the
            // newline or 2 before it.
            return afternewline ? start + len : start + len - eollen;
        }

        /// <summary>
        /// Return indent of the line if <paramref name="at"/> is given offset
        /// </summary>
        public long LineIndent(long at)
        {
            long indent = 0;
            if (at < 0)
            {
                res = TXE_CALLERROR;
                return 0;
            }
            const byte blank = 32;
            byte ch;
            SetPos(LineStart(at));
            do
            {
                // Only spaces count. At the end, ReadByte yields 0, which ends the loop.
                ReadByte(out ch);
                if (ch != blank) break;
                ++indent;
            } while (true);
            return indent;
        }

        /// <summary>
        /// Return start of the line, its length, and length of newline char if <paramref name="at"/> is given offset
        /// </summary>
        public void LineSize(long at, out long start, out long len, out long eollen)
        {
            if (at < 0)
            {
                res = TXE_CALLERROR;
                start = at;
                len = 0;
                eollen = 0;
                return;
            }
            // len includes the line break. eollen is 0 when the line ends at the buffer end, 1 for
            // a lone CR or LF, and 2 for CRLF. E.g. in "ab\r\ncd" with at 5: start 4, len 2,
            // eollen 0.
            start = LineStart(at);
            SetPos(start);
            len = 0;
            byte ch;
            do
            {
                ReadByte(out ch);
                len++;
                if (eof)
                {
                    --len;
                    eollen = 0;
                    return;
                }
                if (ch == CR)
                {
                    eollen = 1;
                    // A lone CR counts as a 1-byte break, and the byte read after it is not part
                    // of the line.
                    ReadByte(out ch);
                    if (ch == LF)
                    {
                        ++len;
                        ++eollen;
                    }
                    return;
                }
            } while (ch != LF);
            eollen = 1;
        }

        /// <summary>
        /// Return TRUE if <paramref name="at"/> is before CR/LF at given offset
        /// </summary>
        public bool BeforeCRLF(long at)
        {
            // True when the bytes at `at` and `at`+1 are CR, LF. This and the next two helpers
            // move the current position.
            SetPos(at);
            byte ch;
            ReadByte(out ch);
            if (ch == CR)
            {
                ReadByte(out ch);
                return (ch == LF);
            }
            return false;
        }

        /// <summary>
        /// Return TRUE if <paramref name="at"/> is at CR/LF at given offset
        /// </summary>
        public bool BetweenCRLF(long at)
        {
            // True when `at`-1 holds CR and `at` holds LF.
            if (at > 0)
            {
                SetPos(at - 1);
                byte ch;
                ReadByte(out ch);
                if (ch == CR)
                {
                    ReadByte(out ch);
                    return (ch == LF);
                }
            }
            return false;
        }

        /// <summary>
        /// Return TRUE if <paramref name="at"/> is after CR/LF at given offset
        /// </summary>
        public bool AfterCRLF(long at)
        {
            // True when `at`-2 holds CR and `at`-1 holds LF.
            SetPos(at);
            byte ch;
            ReadPrevByte(out ch);
            if (ch == LF)
            {
                ReadPrevByte(out ch);
                return (ch == CR);
            }
            return false;
        }

        // helper function for Find and FindBack below
        // this function treats lowercase and uppercase of the same characters equally if `ignoreCase` is true
        private static bool EqualCh(byte ch1, byte ch2, bool ignoreCase)
        {
            // Bytes widen to chars 0–255, and Char.ToUpper follows the current culture.
            return ignoreCase ? Char.ToUpper((char)ch1) == Char.ToUpper((char)ch2) : ch1 == ch2;
        }

        /// <summary>
        /// Find next occurence of string s starting at <paramref name="at"/>; ignore the letter case if <paramref name="ignoreCase"/> is TRUE;
        /// match whole words only if <paramref name="matchWord"/> is TRUE
        /// </summary>
        public bool Find(ref long at, byte[] s, bool ignoreCase = false, bool matchWord = false)
        {
            // On success `at` becomes the position just past the match, not its start. E.g. "xabc"
            // with s "bc" and at 0 gives at 4. The current position moves as well.
            if (at < 0)
            {
                res = TXE_CALLERROR;
                return false;
            }
            int i, n, j;
            const int temp = 1;
            int pi = HSys.Strlen(s);
            // An empty pattern matches at once without moving `at`.
            if (pi == 0) return true;
            if (matchWord)
            {
                // Reruns the plain search from the end of the last candidate and rejects a match
                // preceded or followed by a letter or digit. Reads past either buffer edge return
                // 0, which counts as a boundary.
                while (Find(ref at, s, ignoreCase, false))
                {
                    SetPos(at);
                    byte charAt;
                    ReadByte(out charAt);
                    if (Char.IsLetterOrDigit((char)charAt)) continue;
                    // at - pi is the match start, so ReadPrevByte yields the byte before it.
                    SetPos(at - pi);
                    ReadPrevByte(out charAt);
                    if (!Char.IsLetterOrDigit((char)charAt)) return true;
                }
                return false;
            }
            n = 0;
            byte firstChar = s[0];
            SetPos(at);
            byte c;
            ReadByte(out c);
            // `at` is kept just past c, the byte now being tested.
            at++;
            while (!eof)
            {
                if (EqualCh(c, firstChar, ignoreCase))
                {
                    ++n;
                    ReadByte(out c);
                    at++;
                    while (true)
                    {
                        while (n < pi && EqualCh(c, s[n], ignoreCase))
                        {
                            ++n;
                            ReadByte(out c);
                            at++;
                        }
                        if (n == pi)
                        {
                            // One byte was read beyond the match.
                            at--;
                            return true;
                        }
                        // Finds the next shorter prefix of s that is also a suffix of the n bytes
                        // matched so far, so scanning goes on with the current c without stepping
                        // back in the buffer. E.g. s "aab" matched "aa" and then meets 'a': shift
                        // i 1 leaves n 1. If none remains, n drops to 0 and the outer loop retests
                        // c as a first byte.
                        i = temp;
                        while (true)
                        {
                            for (j = 0; i + j < n && EqualCh(s[j], s[i + j], ignoreCase); ++j) ;
                            if (i + j == n)
                            {
                                n -= i;
                                break;
                            }
                            ++i;
                        }
                        if (n == 0) break;
                    }
                }
                else
                {
                    ReadByte(out c);
                    at++;
                }
            }
            return false;
        }

        /// <summary>
        /// Find previous occurence of string s moving backwards from <paramref name="at"/>; ignore the letter case if 
        /// <paramref name="ignoreCase"/> is TRUE; match whole words only if <paramref name="matchWord"/> is TRUE
        /// </summary>
        public bool FindBack(ref long at, byte[] s, bool ignoreCase = false, bool matchWord = false)	// s = pattern
        {
            // On success `at` becomes the match start, and only bytes before `at` are searched.
            // E.g. "abcab" with s "ab" and at 5 gives 3.
            if (at < 0)
            {
                res = TXE_CALLERROR;
                return false;
            }
            int i, n, j, last;
            const int temp = 1;
            int lens = HSys.Strlen(s);
            if (lens == 0) return true;
            if (matchWord)
            {
                while (FindBack(ref at, s, ignoreCase, false))
                {
                    SetPos(at);
                    byte charAt;
                    ReadPrevByte(out charAt);
                    if (Char.IsLetterOrDigit((char)charAt)) continue;	// see if previous char is letter or digit
                    // at + lens is the byte just after the match.
                    SetPos(at + lens);
                    ReadByte(out charAt);
                    if (!Char.IsLetterOrDigit((char)charAt)) return true;
                }
                return false;
            }
            n = 0;
            last = lens - 1;
            // Matching runs backward from the pattern's last byte.
            byte firstChar = s[last];
            SetPos(at);
            byte c;
            ReadPrevByte(out c);
            at--;
            while (!eof)
            {
                if (EqualCh(c, firstChar, ignoreCase))
                {
                    ++n;
                    ReadPrevByte(out c);
                    at--;
                    while (true)
                    {
                        while (n < lens && EqualCh(c, s[last - n], ignoreCase))
                        {
                            ++n;
                            ReadPrevByte(out c);
                            at--;
                        }
                        if (n == lens)
                        {
                            // One byte was read before the match start.
                            at++;
                            return true;
                        }
                        i = temp;
                        while (true)
                        {
                            // Mirror of the shift in Find, comparing suffixes of s from its end.
                            for (j = 0; i + j < n && EqualCh(s[lens - 1 - j], s[lens - 1 - i - j], ignoreCase); ++j) ;
                            if (i + j == n)
                            {
                                n -= i;
                                break;
                            }
                            ++i;
                        }
                        if (n == 0) break;
                    }
                }
                else
                {
                    ReadPrevByte(out c);
                    at--;
                }
            }
            return false;
        }

        /// <summary>
        /// Replace oldS with newS everywhere in buffer and return replacement count
        /// </summary>
        public long ReplaceGlobal(byte[] olds, byte[] news, bool ignoreCase = false, bool matchWord = false)
        {
            long pos = 0;
            long count = 0;
            int lenOlds = HSys.Strlen(olds);
            int lenNews = HSys.Strlen(news);

            while (Find(ref pos, olds, ignoreCase, matchWord))
            {
                // Find leaves pos after the match, so its start is pos - lenOlds. Scanning resumes
                // after the inserted text, which is never rescanned. E.g. "aaa" with "a" → "aa"
                // makes 3 replacements and gives "aaaaaa".
                ReplaceBuf(pos - lenOlds, lenOlds, news, lenNews);
                // Stops at the first failure, and count reports only the completed replacements.
                if (res != 0) break;
                pos = GetPos();
                ++count;
            }
            return count;
        }

        /// <summary>
        /// Return current flags
        /// </summary>
        public int GetFlags()
        {
            return _flags;
        }

        /// <summary>
        /// Set flags to <paramref name="flags"/>; only user defined flags are changed
        /// </summary>
        public void SetFlags(int flags)
        {
            // XOR yields exactly the bits that differ. E.g. _flags 0101 and flags 0011 toggle
            // 0110.
            ToggleFlag(flags ^ _flags);
        }

        /// <summary>
        /// Return true it the specified flag is on
        /// </summary>
        public bool FlagOn(int flag)
        {
            return (_flags & flag) != 0;
        }

        /// <summary>
        /// Set or clear the specified flag
        /// </summary>
        public void SetFlag(int flag, bool on)
        {
            // When on, this picks the requested bits that are now off. When off, it picks those
            // that are now on.
            ToggleFlag(flag & (on ? ~_flags : _flags));
        }

        /// <summary>
        /// Turn the specified flag on if it is off
        /// </summary>
        public void InclFlag(int flag)
        {
            ToggleFlag(flag & ~_flags);
        }

        /// <summary>
        /// Turn the specified flag off if it is on
        /// </summary>
        public void ExclFlag(int flag)
        {
            ToggleFlag(flag & _flags);
        }

        /// <summary>
        /// Toggle the specified flag from on to off or vise versa
        /// </summary>
        public void ToggleFlag(int flag)
        {
            if (res != 0) return;
            if ((_flags & TXF_NOTIFYING) != 0) {
                res = TXE_CONTEXTERROR;
                return;
            }
            if (flag != 0)	// convenience tuning for situation when nothing needs to be done (which is actually quite frequent)
            {
                int bit = 1;
                // Only bits within TXF_USERFLAGS change.
                flag &= TXF_USERFLAGS;		// all other flags should retain their values
                while (flag != 0)
                {
                    if ((flag & bit) != 0)
                    {
                        if ((_flags & bit) != 0)
                        {
                            _flags &= ~bit;
                            // PostChangeFlag is called once per bit, after that bit has changed.
                            PostChangeFlag(bit, false);
                        }
                        else
                        {
                            _flags |= bit;
                            PostChangeFlag(bit, true);
                        }
                        flag &= ~bit;
                    }
                    bit <<= 1;
                }
            }
        }

        /// <summary>
        /// Replace entire buffer with <paramref name="ch"/>
        /// </summary>
        public void Assign(byte ch)
        {
            _bytes[0] = ch;
            ReplaceBuf(0, _length, _bytes, 1);
        }

        /// <summary>
        /// Replace entire buffer with buffer <paramref name="s"/> of length <paramref name="len"/>
        /// </summary>
        public void Assign(byte[] s, int len)
        {
            ReplaceBuf(0, _length, s, len);
        }

        /// <summary>
        /// Replace entire buffer with buffer <paramref name="s"/>
        /// </summary>
        public void Assign(byte[] s)
        {
            // Takes the whole array length, unlike Append(byte[]), which uses HSys.Strlen.
            ReplaceBuf(0, _length, s, s.Length);
        }

        /// <summary>
        /// Replace entire buffer with portion of VFile f starting at <paramref name="pos"/> and containing length <paramref name="len"/>
        /// </summary>
        public void Assign(VFile f, long pos = 0, long len = TX_MAXLEN)
        {
            ReplaceTxt(0, _length, f, pos, len);
        }

        public override bool Equals(Object obj)
        {
            return Equals(obj as VFile);
        }

        // compares all bytes
        public bool Equals(VFile other)
        {
            if ((object)other == null) {
                return false;
            }
            if (Object.ReferenceEquals(this, other)) {
                return true;
            }

            VFile leftText = this;
            VFile rightText = other;

            BlkRdr leftReader = new BlkRdr();
            BlkRdr rightReader = new BlkRdr();
            const int bufferSize = BlkSize;
            byte[] leftBuffer = new byte[bufferSize];
            byte[] rightBuffer = new byte[bufferSize];

            // if they have different lengths, they're not equal
            if (leftText._length != rightText._length) {
                return false;
            }

            // iterate over the bytes of both VFiles
            long remaining = leftText._length;
            // Private cursors leave both current positions unchanged.
            leftText.SetPosC(leftReader, 0);
            rightText.SetPosC(rightReader, 0);
            while (remaining > 0) {
                int batchSize = remaining > BlkSize ? bufferSize : (int)remaining;
                leftText.ReadBytesC(leftReader, leftBuffer, batchSize);
                rightText.ReadBytesC(rightReader, rightBuffer, batchSize);

                // compare what's been pulled from both VFiles
                for (int i = 0; i < batchSize; i++) {
                    if (leftBuffer[i] != rightBuffer[i]) {
                        return false;
                    }
                }
                remaining -= batchSize;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // A constant hash never contradicts the content-based Equals, whose result changes as
            // contents change.
            return 0;
        }

        public static bool Equals(VFile a, VFile b)
        {
            // Two nulls are equal, and null never equals a VFile.
            return (object)a == null ? (object)b == null : a.Equals(b);
        }

        public static bool operator ==(VFile a, VFile b) {
            return Equals(a, b);
        }


        public static bool operator !=(VFile a, VFile b) {
            return !Equals(a, b);
        }

        private int Type()
        {
            return _type;
        }

        public virtual void Dump()
        {
            Util.NotImplemented();
        }

        /// <summary>
        /// Return some info about VFile
        /// </summary>
        public string Status()
        {
            BlkPtr @ref = _first;
            int blocks = 0;
            StringBuilder result = new StringBuilder();
            result.AppendFormat("res={0}, eof={1}, radix={2}, curpos={3}, length={4}", this.res, this.eof, this.radix, this._curpos, this._length);
            result.AppendFormat(", flags={0:x}, type={1}", _flags, _type);
            while (@ref != null)
            {
                ++blocks;
                @ref = @ref._next;
            }
            // E.g. 3 blocks holding 2560 bytes report 83.33%.
            result.AppendFormat(", blocks={0}, used={1:f2}%", blocks, this._length / (blocks * 1024.0) * 100);
            return result.ToString();
        }


        //		Protected virtual methods
        //-------------------------------------------------

        /// <summary>
        /// Return non-0 to abort the change
        /// </summary>
        protected int PreChange(long at, long del, long len)
        {
            // A nonzero result is stored in res and aborts the edit. Callers invoke this after any
            // new blocks are built but before the list is touched.
            return 0;
        }

        protected void PostChange(long at, long del, long len) {
            // The raise goes through ToggleFlag, so bit 8 changes only if TXF_USERFLAGS includes
            // it.
            if ((_flags & TXF_CHECKMODIFY) != 0) InclFlag(TXF_MODIFIED);
        }

        protected void PostChangeFlag(int flag, bool on) { }

        //		Private helpers
        //-------------------------------------------------

        private BlkPtr NewBlkPtr(BlkPtr prev, BlkPtr next, short len)
        {
            var item = new BlkPtr {
                _prev = prev,
                _next = next,
                _len = len

            };
            if (len < 0) HSys.Halt(MN, "NewBlkPtr", "len < 0");
            if (len > BlkSize) HSys.Halt(MN, "NewBlkPtr", "len > BlkSize");
            // Every block gets a full-capacity array whatever len says, so blocks can grow in
            // place up to BlkSize.
            item._data = new byte[BlkSize];
            return item;
        }

        private void DisposeBlkPtr(ref BlkPtr p)
        {
            if (p == null) HSys.Halt(MN, "DisposeBlkPtr", "p == null");
            // Only clears the caller's reference. The garbage collector reclaims the block once
            // nothing links to it.
            p = null;
        }

        private void DisposeBlkPtrList(ref BlkPtr p)
        {
            // Drops the whole detached chain the same way.
            p = null;
        }

        private void Init()
        {
            res = 0;
            eof = false;
            _curpos = 0;
            _length = 0;
            _flags = 0;
            _type = 0;
            // An empty buffer still holds one empty block.
            _first = NewBlkPtr(null, null, 0);
            if (_first == null) HSys.Halt(MN, "Init", "first == null, heap overflow");
            _last = _first;
            _cur._ptr = _first;
            _cur._start = 0;
            _cur._ix = 0;
            radix = 10;
        }

        /// <summary>
        /// Moves rd to pos (0..length) by walking from whichever of rd, the first block or the last
        /// block is nearest.
        /// </summary>
        private static void ShiftBlkRdr(BlkRdr rd, BlkPtr first, BlkPtr last, long length, long pos, bool left)
        {
            if (pos < rd._start)		// we need to move toward the beginning
            {
                if (pos < first._len)
                {
                    rd._ptr = first;
                    rd._start = 0;
                }
                else if (pos < rd._start / 2)
                {
                    // pos is nearer the start than rd, so walk forward from the first block.
                    rd._ptr = first;
                    rd._start = 0;
                    while (rd._start + rd._ptr._len <= pos && rd._ptr._next != null)
                    {
                        rd._start += rd._ptr._len;
                        rd._ptr = rd._ptr._next;
                    }
                }
                else
                {
                    // pos is close behind rd, so walk back from rd.
                    while (pos < rd._start && rd._ptr._prev != null)
                    {
                        rd._ptr = rd._ptr._prev;
                        rd._start -= rd._ptr._len;
                    }
                }
            }
            else if (pos >= rd._start + rd._ptr._len)    // we need to move toward the end
            {
                // pos falls in the last block, including pos == length.
                if (pos >= length - last._len)
                {
                    rd._ptr = last;
                    rd._start = length - rd._ptr._len;
                }
                else if (pos - rd._start < (length - rd._start) / 2)
                {
                    // pos is in the nearer half ahead of rd, so walk forward from rd.
                    while (rd._start + rd._ptr._len <= pos && rd._ptr._next != null)
                    {
                        rd._start += rd._ptr._len;
                        rd._ptr = rd._ptr._next;
                    }
                }
                else
                {
                    // pos is nearer the end, so walk back from the last block.
                    rd._ptr = last;
                    rd._start = length - rd._ptr._len;
                    while (pos < rd._start && rd._ptr._prev != null)
                    {
                        rd._ptr = rd._ptr._prev;
                        rd._start -= rd._ptr._len;
                    }
                }
            }
            // Left mode: a pos exactly at a block's start is expressed as the end of the previous
            // block when that block has room, skipping empty blocks. E.g. a previous block of 600
            // bytes takes rd with _ix 600, so an insert extends that block.
            if (left)
            {
                if (pos == rd._start && rd._ptr._prev != null && rd._ptr._prev._len < BlkSize)
                {
                    do
                    {
                        rd._ptr = rd._ptr._prev;
                        rd._start -= rd._ptr._len;
                    }
                    while (rd._ptr._len == 0 && rd._ptr._prev != null && rd._ptr._prev._len < BlkSize);
                }
            }
            rd._ix = (short)(pos - rd._start);
        }

        private void SetPosC(BlkRdr rd, long pos)
        {
            if (pos < 0) HSys.Halt(MN, "SetPosC", "call error");
            ClipPos(ref pos, _length);
            // Starts from _cur, which is often near pos, and leaves _cur unchanged.
            rd._ptr = _cur._ptr;
            rd._start = _cur._start;
            rd._ix = _cur._ix;
            ShiftBlkRdr(rd, _first, _last, _length, pos, false);
        }

        private void ReadByteC(BlkRdr rd, out byte b)
        {
            // The internal readers halt instead of setting res, so their callers must stay within
            // the buffer.
            if (rd._start + rd._ix >= _length) HSys.Halt(MN, "ReadByteC", "call error");
            while (true)
            {
                if (rd._ix < rd._ptr._len)
                {
                    b = rd._ptr._data[rd._ix];
                    ++rd._ix;
                    return;
                }
                if (rd._ptr._next == null)
                {
                    HSys.Halt(MN, "ReadByteC", "rd.ptr.next == null");
                }
                else
                {
                    rd._start += rd._ptr._len;
                    rd._ix = 0;
                    rd._ptr = rd._ptr._next;
                }
            }
        }

        private void ReadBytesC(BlkRdr rd, byte[] buf, int len)
        {
            int innerlen;

            if (len > _length - (rd._start + rd._ix) || len < 0 || buf == null) HSys.Halt(MN, "ReadBytesC", "call error");
            int bufPos = 0;
            while (len > 0)
            {
                if (rd._ix < rd._ptr._len)
                {
                    innerlen = rd._ptr._len - rd._ix;
                    if (innerlen > len) innerlen = len;
                    Buffer.BlockCopy(rd._ptr._data, rd._ix, buf, bufPos, innerlen);
                    bufPos += innerlen;
                    len -= innerlen;
                    rd._ix += (short)innerlen;
                    continue;
                }
                if (rd._ptr._next == null)
                {
                    HSys.Halt(MN, "ReadBytesC", "rd.ptr.next == null");
                }
                else
                {
                    rd._start += rd._ptr._len;
                    rd._ix = 0;
                    rd._ptr = rd._ptr._next;
                }
            }
        }

        private void AppendC(byte[] buf, int len)
        {
            int innerlen;
            int bufPos = 0;
            if (len <= 0) return;
            // Fills the free space of _last first, then adds new blocks. It moves neither _cur nor
            // _curpos.
            if ((innerlen = BlkSize - _last._len) > 0)
            {
                if (len < innerlen) innerlen = len;
                Buffer.BlockCopy(buf, bufPos, _last._data, _last._len, innerlen);
                bufPos += innerlen;
                _last._len += (short)innerlen;
                len -= innerlen;
                _length += innerlen;
            }
            while (len > 0)
            {
                innerlen = BlkSize;
                if (len < innerlen) innerlen = len;
                BlkPtr p = NewBlkPtr(_last, null, (short)innerlen);
                _last._next = p;
                _last = p;
                Buffer.BlockCopy(buf, bufPos, _last._data, 0, innerlen);
                bufPos += innerlen;
                len -= innerlen;
                _length += innerlen;
            }
        }

        private void InitChange(long at)
        {
            // Left mode prefers the end of a previous block with room. See ShiftBlkRdr.
            ShiftBlkRdr(_cur, _first, _last, _length, at, true);
            _curpos = at;
            eof = false;
        }

        private void CheckEOL(byte[] buf, int len)
        {
            for (int i = 0; i < len; i++)
            {
                byte ch = buf[i];
                if (ch <= CR && (ch == CR || ch == LF))
                {
                    _flags |= TXF_NOTIFYIMM;
                    return;
                }
            }
        }

        private void CheckCurLen()
        {
            // An emptied current block is unlinked unless it is the only one. Moving to the next
            // block keeps _start with _ix 0, the same absolute position. Moving to the previous
            // block puts the cursor at its end.
            if (_cur._ptr._len == 0)
            {
                if (_cur._ix != 0) HSys.Halt(MN, "CheckCurLen", "cur.ix != 0");
                if (_cur._ptr._next != null)
                {
                    BlkPtr p = _cur._ptr;
                    _cur._ptr = p._next;
                    if (p == _first) _first = _cur._ptr;
                    _cur._ptr._prev = p._prev;
                    if (p._prev != null) p._prev._next = _cur._ptr;
                    DisposeBlkPtr(ref p);
                }
                else if (_cur._ptr._prev != null)
                {
                    BlkPtr p = _cur._ptr;
                    _cur._ptr = p._prev;
                    if (p == _last) _last = _cur._ptr;
                    _cur._ptr._next = p._next;
                    if (p._next != null) p._next._prev = _cur._ptr;
                    DisposeBlkPtr(ref p);
                    _cur._start -= _cur._ptr._len;
                    _cur._ix = _cur._ptr._len;
                }
            }
            else if (_cur._ptr._len > BlkSize) HSys.Halt(MN, "CheckCurLen", "cur.ptr.len > BlkSize");
        }

        /// <summary>
        /// Splices an edit at _cur, in this order: the tail of the current block behind the deleted
        /// range is saved onto the chain, deleted blocks are removed or trimmed, the current block
        /// is cut at _ix, the temp1 head is appended, and the chain is linked in. Requires _cur at
        /// the edit position, del clipped to the buffer, and len1 bytes fitting behind _ix.
        /// </summary>
        private void DoChange(long del, byte[] temp1, int len1, BlkPtr p1, BlkPtr p2)
        {
            BlkPtr p;
            int iDel;
            // Bytes behind the deleted range must follow the inserted data. They go onto the end
            // of the chain (p2), or into a new block when p2 lacks room.
            if (del < _cur._ptr._len - _cur._ix)
            {
                iDel = _cur._ptr._len - _cur._ix - (int)del;
                if (p2 != null && iDel + p2._len <= BlkSize)
                {
                    Buffer.BlockCopy(_cur._ptr._data, _cur._ix + (int)del, p2._data, p2._len, iDel);
                    p2._len += (short)iDel;
                    if (p2._len > BlkSize) HSys.Halt(MN, "DoChange", "Append: p2.len > BlkSize");
                }
                else
                {
                    if (p1 == null)
                    {
                        p1 = NewBlkPtr(null, null, (short)iDel);
                        p2 = p1;
                    }
                    else if (p2 != null)
                    {
                        p2._next = NewBlkPtr(p2, null, (short)iDel);
                        p2 = p2._next;
                    }
                    if (p2 == null)
                    {
                        DisposeBlkPtrList(ref p1);
                        res = TXE_HEAPOVERFLOW;
                        return;
                    }
                    Buffer.BlockCopy(_cur._ptr._data, _cur._ix + (int)del, p2._data, 0, iDel);
                }
            }
            if (del > 0)
            {
                long n1 = del;
                // The part inside the current block is dropped by the cut below, and the rest is
                // taken from the following blocks. E.g. _len 800, _ix 700, del 300 gives 100 here
                // and n1 200.
                iDel = _cur._ptr._len - _cur._ix;
                if (n1 < iDel) iDel = (int)n1;
                n1 -= iDel;
                while (_cur._ptr._next != null && n1 >= _cur._ptr._next._len)
                {
                    p = _cur._ptr._next;
                    n1 -= p._len;
                    _cur._ptr._next = p._next;
                    if (p._next != null) p._next._prev = _cur._ptr;
                    if (p == _last) _last = _cur._ptr;
                    DisposeBlkPtr(ref p);
                }
                // The next block is cut partway. Its remainder moves onto p2 if it fits there,
                // otherwise it is shifted to the block's front.
                if (n1 > 0)
                {
                    p = _cur._ptr._next;
                    iDel = (int)n1;
                    if (p == null || iDel >= p._len) HSys.Halt(MN, "DoChange", "cut out: i too big");
                    if (p2 != null && p._len - iDel <= BlkSize - p2._len)
                    {
                        Buffer.BlockCopy(p._data, iDel, p2._data, p2._len, p._len - iDel);
                        p2._len += (short)(p._len - iDel);
                        if (p2._len > BlkSize) HSys.Halt(MN, "DoChange", "cut out: p2.len > BlkSize");
                        _cur._ptr._next = p._next;
                        if (p._next != null) p._next._prev = _cur._ptr;
                        if (p == _last) _last = _cur._ptr;
                        DisposeBlkPtr(ref p);
                    }
                    else
                    {
                        Buffer.BlockCopy(p._data, iDel, p._data, 0, p._len - iDel);
                        p._len -= (short)iDel;
                    }
                }
            }
            // Everything behind _ix has been saved or deleted by now.
            _cur._ptr._len = _cur._ix;
            if (len1 > 0)
            {
                Buffer.BlockCopy(temp1, 0, _cur._ptr._data, _cur._ix, len1);
                _cur._ptr._len += (short)len1;
            }
            if (p1 != null)
            {
                p = _cur._ptr._next;
                _cur._ptr._next = p1;
                p1._prev = _cur._ptr;
                p2._next = p;
                if (p != null)
                {
                    p._prev = p2;
                    // Merges the chain's last block with the following one when both fit in one
                    // block, which limits short blocks.
                    if (p2._len + p._len <= BlkSize)
                    {
                        Buffer.BlockCopy(p._data, 0, p2._data, p2._len, p._len);
                        p2._len += p._len;
                        p2._next = p._next;
                        if (p._next != null) p._next._prev = p2;
                        if (p == _last) _last = p2;
                        DisposeBlkPtr(ref p);
                    }
                }
                else _last = p2;
            }
            CheckCurLen();
        }

        public byte[] ToArray()
        {
            // we have to bow out for now if this is larger than Int32.MaxValue
            if (_length >= int.MaxValue) {
                // An empty buffer yields an empty array.
                return null;
            }

            // prepare a holder for bytes and a buffer for reading
            byte[] rtnBuffer = new byte[_length];
            // A private cursor leaves the current position unchanged.
            BlkRdr localReader = new BlkRdr();
            
            // jump to the beginning of the VFile and read all of the bytes
            SetPosC(localReader, 0);
            ReadBytesC(localReader, rtnBuffer, (int)_length);

            return rtnBuffer;
        }
    }
}
