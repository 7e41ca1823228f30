/*
 * Holds the state of one template field: its type, an unpaired-repeat flag, an index and comment
 * text. Both constructors start the index at zero. The parameterless one sets the type to
 * FieldTypeCnt and leaves the comment null.
 */
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core.Assembler
{
    public class FieldLevel
    {
        public HDPrettyTplFieldType _fieldType;
        public bool _bUnpairedRpt;
        public int _nNdx;
        public string _cmts;

        public FieldLevel()
        {
            _nNdx = 0;
            _bUnpairedRpt = false;
            _fieldType = HDPrettyTplFieldType.FieldTypeCnt;
        }

        public FieldLevel(HDPrettyTplFieldType fieldType, bool bUnpairedRpt, string szCmts)
        {
            _fieldType = fieldType;
            _bUnpairedRpt = bUnpairedRpt;
            _nNdx = 0;
            _cmts = szCmts;
        }
    }
}
