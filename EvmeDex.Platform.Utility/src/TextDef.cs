/*
 * Holds text-related constants (result codes, file formats, levels, mode flags, notification kinds
 * and text types) and three static helpers that read them or work alongside them. The clipping
 * helpers change the caller's variables in place through ref parameters, so a position and length
 * can be trimmed to a text's length before use. The message helper turns any result code into a
 * short English phrase. Nothing is stored between calls, so the helpers can run in any order.
 */
namespace EvmeDex.Platform.Utility
{
	public class TextDef : HSys
	{
		/// <summary>
		/// These equal long.MaxValue and long.MinValue, the two ends of the long range.
		/// </summary>
		public const long TX_MAXLEN   =  9223372036854775807;
		public const long TX_SAMELEN  = -9223372036854775808;

		//  ////////////////////////////////////////////////////////##
		//  TextDef: text results
		//  ////////////////////////////////////////////////////////##
		public const int TXE_DONE        =  0;                    //  done
		/// <summary>
		/// Result codes count up from TXE_DONE in steps of one; GetTextResMsg switches on these
		/// names, so each code must stay distinct or that switch no longer compiles.
		/// </summary>
		public const int TXE_NOTDONE     = (TXE_DONE +  1);       //  not done
		public const int TXE_CALLERROR   = (TXE_DONE +  2);       //  call error
		public const int TXE_CONTEXTERROR= (TXE_DONE +  3);   //  context error
		public const int TXE_READONLY    = (TXE_DONE +  4);       //  read-only
		public const int TXE_HEAPOVERFLOW= (TXE_DONE +  5);    //  not enough memory
		public const int TXE_ALREADYEXISTS=(TXE_DONE+ 6);    //  already exists
		public const int TXE_ALREADYOPEN =(TXE_DONE + 7);        //  already open
		public const int TXE_ILLEGALDRIVE= (TXE_DONE +  8);           //  illegal drive
		public const int TXE_ILLEGALPATH = (TXE_DONE +  9);       //  illegal path
		public const int TXE_ILLEGALNAME = (TXE_DONE + 10);      //  illegal name
		public const int TXE_ILLEGALFILE = (TXE_DONE + 11);          //  illegal file
		public const int TXE_UNKNOWNDRIVE= (TXE_DONE + 12);     //  unknown drive
		public const int TXE_UNKNOWNPATH =(TXE_DONE + 13);      //  unknown path
		public const int TXE_NOTFOUND    = (TXE_DONE + 14);         //  not found
		public const int TXE_DISKFULL    = (TXE_DONE + 15);         //  disk full
		public const int TXE_TOOLONG     = (TXE_DONE + 16);          //  too long
		public const int TXE_NOPERMISSION= (TXE_DONE + 17);     //  no permission
		public const int TXE_NOTSUPPORTED= (TXE_DONE + 18);     //  not supported
		public const int TXE_NOTIMPLEMENTED= (TXE_DONE + 19); //  not implemented
		public const int TXE_TOOMANYFILES= (TXE_DONE + 20);     //  too many files
		public const int TXE_DEVICEOFF   = (TXE_DONE + 21);        //  device off
		public const int TXE_DISKPARITYERROR=(TXE_DONE+22);    //  disk parity error
		public const int TXE_HARDWAREERROR=(TXE_DONE + 23);     //  hardware error
		public const int TXE_NETWORKERROR=(TXE_DONE + 24);        //  network error
		/// <summary>
		/// File format codes are plain enumeration values, not bit flags.
		/// </summary>
		public const int TXFF_ASCII         = 0;                    //  ASCII text file
		public const int TXFF_FTEXT         = 1;                    //  FTEXT format
		public const int TXFF_RTF           = 2;                    //  RTF format
		/// <summary>
		/// Levels rise from character to document, so a larger number means a wider scope.
		/// </summary>
		public const int TXL_NOLEVEL        = 0;                    //  no level
		public const int TXL_CHAR           = 1;                    //  character level
		public const int TXL_PARA           = 2;                    //  paragraph level
		public const int TXL_SEC            = 3;                    //  section level
		public const int TXL_DOC            = 4;                    //  document level
		/// <summary>
		/// Mode flags are single bits, so several can be combined with bitwise OR and tested with
		/// AND.
		/// </summary>
		public const int TXF_INSERT         = 0x0001;               //  insert mode
		public const int TXF_READONLY       = 0x0002;               //  read-only
		public const int TXF_UNDOREDO       = 0x0004;               //  undo/redo on
		public const int TXF_MODIFIED       = 0x0008;               //  modified
		public const int TXF_FORMATTED      = 0x0010;               //  formatted text
		public const int TXF_CHECKMODIFY    = 0x0020;               //  check modify
		public const int TXF_CHECKFORMAT    = 0x0040;               //  check format
		public const int TXF_NOTIFY         = 0x0080;               //  do notify
		public const int TXF_NOTIFYEOL      = 0x0100;               //  do notify at eol
		public const int TXF_NOTIFYING      = 0x0200;               //  notifying
		public const int TXF_NOTIFYIMM      = 0x0400;   //  immediate notification
		/// <summary>
		/// 0x01ff covers every bit from TXF_INSERT through TXF_NOTIFYEOL and leaves out
		/// TXF_NOTIFYING (0x0200) and TXF_NOTIFYIMM (0x0400).
		/// </summary>
		public const int TXF_USERFLAGS      = 0x01ff;               //  user settable flags
		/// <summary>
		/// 0x001f is INSERT | READONLY | UNDOREDO | MODIFIED | FORMATTED.
		/// </summary>
		public const int TXF_NOTIFIEDFLAGS  = 0x001f; //  notified property flags
		/// <summary>
		/// 0x0018 is MODIFIED | FORMATTED only.
		/// </summary>
		public const int TXF_SAVEDFLAGS     = 0x0018;       //  saved property flags
		/// <summary>
		/// Notification kinds are sequential codes, not bits: TXN_SELECTION (3) equals
		/// TXN_CHANGEFLAG | TXN_CARET, so they must not be OR-ed together.
		/// </summary>
		public const int TXN_CHANGE         = 0x0000;    //  change notification
		public const int TXN_CHANGEFLAG     = 0x0001;      //  change flag notification
		public const int TXN_CARET          = 0x0002;           //  caret notification
		public const int TXN_SELECTION      = 0x0003;       //  selection notification
		public const int TXN_DESTROY        = 0x0004;         //  destroy notification
		public const int TXT_VFILE          = 0x0000;             //  text 'VDR file'
		public const int TXT_ATEXT          = 0x0001;             //  text 'atext'
		public const int TXT_FTEXT          = 0x0002;             //  text 'ftext'

		/// <summary>
		/// Clamps only from above: with length 10, a pos of 12 becomes 10, while 7 or a negative
		/// pos is left unchanged.
		/// </summary>
		public static void ClipPos(ref long pos, long length) 
		{
			if (pos > length) {
				pos = length;
			}
		}
		
		//  ////////////////////////////////////////////////////////##
		//  TextDef: text ranges
		//  ////////////////////////////////////////////////////////##
		public static void ClipPosLen(ref long pos, ref long len, 
			long length) {
			// Position is clipped first so the length check below measures room from a position
			// that is already inside the text.
			if (pos > length) 
			{
				pos = length;
			}
			// Trims len to what remains after pos; for pos 4, len 20 and length 10, len becomes 6,
			// and if pos was clipped to 10 any positive len becomes 0. A negative len is left as
			// it is.
			if (len > length - pos) 
			{
				len = length - pos;
			}
		}

		//  ////////////////////////////////////////////////////////##
		//  TextDef: text result messages
		//  ////////////////////////////////////////////////////////##
		public static void GetTextResMsg(out string msg, int err)
		{
			// Every branch assigns msg, as the out parameter requires; the texts match the
			// constants' own comments.
			switch (err) 
			{
				case TXE_DONE          :  msg = "done";
					break;
				case TXE_NOTDONE       :  msg = "not done";
					break;
				case TXE_CALLERROR     :  msg = "call error";
					break;
				case TXE_CONTEXTERROR  :  msg = "context error";
					break;
				case TXE_READONLY      :  msg = "read-only";
					break;
				case TXE_HEAPOVERFLOW  :  msg = "not enough memory";
					break;
				case TXE_ALREADYEXISTS :  msg = "already exists";
					break;
				case TXE_ALREADYOPEN   :  msg = "already open";
					break;
				case TXE_ILLEGALDRIVE  :  msg = "illegal drive";
					break;
				case TXE_ILLEGALPATH   :  msg = "illegal path";
					break;
				case TXE_ILLEGALNAME   :  msg = "illegal name";
					break;
				case TXE_ILLEGALFILE   :  msg = "illegal file";
					break;
				case TXE_UNKNOWNDRIVE  :  msg = "unknown drive";
					break;
				case TXE_UNKNOWNPATH   :  msg = "unknown path";
					break;
				case TXE_NOTFOUND      :  msg = "not found";
					break;
				case TXE_DISKFULL      :  msg = "disk full";
					break;
				case TXE_TOOLONG       :  msg = "too long";
					break;
				case TXE_NOPERMISSION  :  msg = "no permission";
					break;
				case TXE_NOTSUPPORTED  :  msg = "not supported";
					break;
				case TXE_NOTIMPLEMENTED:  msg = "not implemented";
					break;
				case TXE_TOOMANYFILES  :  msg = "too many files";
					break;
				case TXE_DEVICEOFF     :  msg = "device off";
					break;
				case TXE_DISKPARITYERROR: msg = "disk parity error";
					break;
				case TXE_HARDWAREERROR :  msg = "hardware error";
					break;
				case TXE_NETWORKERROR  :  msg = "network error";
					break;
				// Any value outside 0 to 24, such as -1 or 25, falls through to this generic text
				// instead of throwing.
				default                :  msg = "unknown error code";
					break;
			}
		}
	}
}
