using System;
using System.Collections.Generic;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core.Assembler
{
    //	Contains current data for ALL repeats.  Can fit 4 (nLevelsOfRpt) in variables, but an array would be more flexible
    //	and could use dynamic allocation if we wanted to have an unlimited number of levels deep.

    // Also note that using static data for repeats along with recursion does not work (this is why the code was
    //	put in place to deal with "repeats in titles" recursion)
    internal class REPEAT_DATA_STRUCT
    {
        internal Dialog _repeatVarList = null;
        internal bool _repeatTempList = false;
        internal int _repeatInd = 0;
        internal int _repeatCnt = 0;
        internal int _rptCntUnfiltered = 0;
        internal bool _repeatInTable = false;
        internal bool _repeatInTableCell = false;
        internal bool _savedEval = false;
        internal int[] _repeatMap = null;
        internal GroupFormatParts _repeatPart = new GroupFormatParts();
    }

    //////////////////////////////////////////////////////////////////////
    //	Handles all repeat variables using a stack, this is to allow for multiple levels of repeats
    internal class RepeatDataStack
    {
        // CLASS DATA ---------------------------------------------------------------
        private int _topOfStack;
        /// <summary>
        /// The slots are allocated once and reused. Push and Pop reset a slot in place, so a
        /// reference obtained from GetLevelData is overwritten by later pushes. _topOfStack is -1
        /// when the stack is empty.
        /// </summary>
        private readonly REPEAT_DATA_STRUCT[] _repeatDataVars = new REPEAT_DATA_STRUCT[(int)Parsers.RepeatConstants.MAX_RPT_NEST_LEVEL];

        internal RepeatDataStack()
        {
            for (var level = 0; level < (int)Parsers.RepeatConstants.MAX_RPT_NEST_LEVEL; level++)
            {
                _repeatDataVars[level] = new REPEAT_DATA_STRUCT
                {
                    _repeatVarList = null,
                    _repeatTempList = false,
                    _repeatInd = 0,
                    _repeatCnt = 0,
                    _rptCntUnfiltered = 0,
                    _repeatInTable = false,
                    _repeatInTableCell = false,
                    _savedEval = false,
                    _repeatMap = null
                };
            }
            _topOfStack = -1;
        }

        /// <summary>
        /// The stack holds at most four levels, in slots 0 to 3. A fifth push returns false and
        /// changes nothing.
        /// </summary>
        internal bool Push()
        {
            if (_topOfStack < 3)
            {
                _topOfStack++;
                _repeatDataVars[_topOfStack]._repeatVarList = null;
                _repeatDataVars[_topOfStack]._repeatTempList = false;
                _repeatDataVars[_topOfStack]._repeatInd = 0;
                _repeatDataVars[_topOfStack]._repeatCnt = 0;
                _repeatDataVars[_topOfStack]._rptCntUnfiltered = 0;
                _repeatDataVars[_topOfStack]._repeatInTable = false;
                _repeatDataVars[_topOfStack]._repeatInTableCell = false;
                _repeatDataVars[_topOfStack]._savedEval = false;
                _repeatDataVars[_topOfStack]._repeatMap = null;
                _repeatDataVars[_topOfStack]._repeatPart.PrePart = string.Empty;
                _repeatDataVars[_topOfStack]._repeatPart.Mid1Part = string.Empty;
                _repeatDataVars[_topOfStack]._repeatPart.Mid2Part = string.Empty;
                _repeatDataVars[_topOfStack]._repeatPart.PostPart = string.Empty;

                return true;
            }
            return false;
        }

        /// <summary>
        /// The top slot is cleared before it is dropped, so the next push on that level sees no
        /// stale list, count or map. Returns false on an empty stack.
        /// </summary>
        internal bool Pop()
        {
            if (StackLevelValid())
            {
                var data = GetTopLevelData();
                data._repeatInd = 0;
                data._repeatCnt = data._rptCntUnfiltered = 0;
                data._repeatMap = null;

                if (data._repeatTempList)
                {
                    data._repeatVarList = null;
                    data._repeatTempList = false;
                }

                data._repeatVarList = null;

                data._repeatInTable = false; // default
                data._repeatInTableCell = false;  // default, required at least until we fully support this
                data._savedEval = false;  // default 

                _repeatDataVars[_topOfStack]._repeatPart.PrePart = string.Empty;
                _repeatDataVars[_topOfStack]._repeatPart.Mid1Part = string.Empty;
                _repeatDataVars[_topOfStack]._repeatPart.Mid2Part = string.Empty;
                _repeatDataVars[_topOfStack]._repeatPart.PostPart = string.Empty;

                _topOfStack--;
                return true;
            }
            return false;
        }

        internal int GetTopOfStack()
        {
            return _topOfStack;
        }

        internal bool StackLevelValid()
        {
            return (_topOfStack > -1);
        }

        /// <summary>
        /// There is no range check here, so stackLevel must be a valid slot index.
        /// </summary>
        internal REPEAT_DATA_STRUCT GetLevelData(int stackLevel)
        {
            return _repeatDataVars[stackLevel];
        }

        /// <summary>
        /// This is valid only while StackLevelValid is true. On an empty stack it indexes slot -1
        /// and throws.
        /// </summary>
        internal REPEAT_DATA_STRUCT GetTopLevelData()
        {
            return GetLevelData(GetTopOfStack());
        }

        internal int GetTopRptNdx()
        {
            return GetLevelNdx(_topOfStack);
        }

        /// <summary>
        /// This returns the current iteration, mapped through the repeat map when a map exists and
        /// the index is below the count. For example, a map of {2, 5, 7} with index 1 gives 5.
        /// Without a map, or past the count, the raw index is returned. A level below zero or above
        /// the top gives 0.
        /// </summary>
        internal int GetLevelNdx(int level)
        {
            if (level >= 0 && level <= _topOfStack)
            {
                if (_repeatDataVars[level]._repeatMap != null &&
                    _repeatDataVars[level]._repeatInd < _repeatDataVars[level]._repeatCnt)
                {
                    return _repeatDataVars[level]._repeatMap[_repeatDataVars[level]._repeatInd];
                }
                return _repeatDataVars[level]._repeatInd;
            }
            return 0;
        }

        /// <summary>
        /// This takes a snapshot of the open levels, bottom level first. The list is recorded by
        /// its dialog name, and the group parts are not included.
        /// </summary>
        internal List<RepeatContext> AsRepeatContext()
        {
            var context = new List<RepeatContext>();
            for (var cnt = 0; cnt <= _topOfStack; cnt++)
            {
                var item = new RepeatContext(_repeatDataVars[cnt]._repeatVarList != null
                    ? _repeatDataVars[cnt]._repeatVarList.Name : string.Empty, _repeatDataVars[cnt]._repeatTempList,
                    _repeatDataVars[cnt]._repeatInd, _repeatDataVars[cnt]._repeatCnt,
                    _repeatDataVars[cnt]._rptCntUnfiltered, _repeatDataVars[cnt]._repeatInTable,
                    _repeatDataVars[cnt]._repeatInTableCell, _repeatDataVars[cnt]._savedEval,
                    _repeatDataVars[cnt]._repeatMap);
                context.Add(item);
            }
            return context;
        }

        /// <summary>
        /// This refills slots 0 to Count-1 from a snapshot and sets the top to the last of them. A
        /// null or empty snapshot returns false and leaves the stack as it is. Any exception also
        /// returns false; slots already written keep their new values, and the top does not change.
        /// </summary>
        internal bool Restore(IList<RepeatContext> repeatContext, ComponentCollection componentCollection)
        {
            try
            {
                if (repeatContext != null && repeatContext.Count > 0)
                {
                    for (var cnt = 0; cnt < repeatContext.Count; cnt++)
                    {
                        if (!string.IsNullOrEmpty(repeatContext[cnt].DialogName))
                        {
                            var component = componentCollection.FindComponent(repeatContext[cnt].DialogName);
                            // A name that finds a component of another type leaves the slot's
                            // previous list in place.
                            if (component.CompType == CompType.variableListType)
                            {
                                _repeatDataVars[cnt]._repeatVarList = (Dialog)component;
                            }
                        }
                        _repeatDataVars[cnt]._repeatTempList = repeatContext[cnt].RepeatTempList;
                        _repeatDataVars[cnt]._repeatInd = repeatContext[cnt].RepeatInd;
                        _repeatDataVars[cnt]._repeatCnt = repeatContext[cnt].RepeatCnt;
                        _repeatDataVars[cnt]._rptCntUnfiltered = repeatContext[cnt].RptCntUnfiltered;
                        _repeatDataVars[cnt]._repeatInTable = repeatContext[cnt].RepeatInTable;
                        _repeatDataVars[cnt]._repeatInTableCell = repeatContext[cnt].RepeatInTableCell;
                        _repeatDataVars[cnt]._savedEval = repeatContext[cnt].SavedEval;
                        if (repeatContext[cnt].RepeatMap != null)
                        {
                            // An existing map is reused, so it must be at least as long as the
                            // saved map for CopyTo to succeed.
                            if (_repeatDataVars[cnt]._repeatMap == null)
                            {
                                _repeatDataVars[cnt]._repeatMap = new int[repeatContext[cnt].RepeatMap.Length];
                            }
                            repeatContext[cnt].RepeatMap.CopyTo(_repeatDataVars[cnt]._repeatMap, 0);
                        }
                    }
                    _topOfStack = (repeatContext.Count - 1);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }


    }
}
