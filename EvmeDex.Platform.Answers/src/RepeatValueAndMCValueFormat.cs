/*
 * Holds a repeated answer as a list of values that can nest, one list level per repeat level,
 * addressed by a RepeatPtrStack with one pointer per level. Expand is the core: SetValue and
 * GetValue(RepeatPtrStack) both go through it to reach the slot a stack points at. On the way it
 * pads lists with Unanswered entries and wraps plain answers into nested RepeatValues, so reads
 * grow the structure too. The first answered value fixes the element type. MCValueFormat keeps a
 * multiple-choice format's choice texts and whether several may be picked.
 */
using System;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Answers
{

	public class RepeatValue : Value, System.Collections.Generic.IEnumerable<Value>
	{
        /// <summary>
        /// This is only the list's starting capacity; it limits nothing.
        /// </summary>
        public const int REPEAT_VAL_DEFAULT_LENGTH = 5;
        /// <summary>
        /// The type of the answers held. It stays Unanswered until SetValue or Add meets the first
        /// answered value, which then fixes it.
        /// </summary>
        private ValType _repeatType;
		private System.Collections.Generic.List<Value> _valueList;

        public RepeatValue()
			: base()
        {
			this._valueList = new System.Collections.Generic.List<Value>(RepeatValue.REPEAT_VAL_DEFAULT_LENGTH);
            this._repeatType = ValType.Unanswered;
        }

        public RepeatValue(RepeatValue other)
			: base(other)
        {
			this._valueList = new System.Collections.Generic.List<Value>(other._valueList.Count);
            this.Duplicate(other);
        }

        /// <summary>
        /// The value is stored as the first entry without a type check; Expand uses this to wrap an
        /// existing answer in a new nested level.
        /// </summary>
        public RepeatValue(ValType valType, Value value = null)
        {
			this._valueList = new System.Collections.Generic.List<Value>(RepeatValue.REPEAT_VAL_DEFAULT_LENGTH);
            this._repeatType = valType;

			if (value != null) {
				this._valueList.Add(value);
			}
		}

        /// <summary>
        /// initVals only sets the capacity; the list starts empty.
        /// </summary>
        public RepeatValue(ValType valType, int initVals)
        {
			this._valueList = new System.Collections.Generic.List<Value>(initVals);
            this._repeatType = valType;
        }

        /// <summary>
        /// Copying stops at the first null entry, or at the first entry whose copy is null, and
        /// keeps what was copied so far; the element type is taken over either way.
        /// </summary>
        void Duplicate(RepeatValue val)
        {
			var success = true;

			for (int i = 0; i < val._valueList.Count && success; i++) {
				var value = val._valueList[i];
				if (value == null) {
					break;
				}
				
                Value copy = value.ValueCopy();
				success = copy != null;
				
				if (success) {
					this._valueList.Add(copy);
                }
            }

            this._repeatType = val._repeatType;
        }

        public override ValType Type()
        {
            return ValType.Repeat;
        }

        public override string TypeName()
        {
			return ValueName(Type());
        }

        public override string Format(ValueFormat pValFmt, EvmeDex.Platform.Language.LangInfo pLangInfo, FORMPROC_SPECIFIC_TYPE fst = FORMPROC_SPECIFIC_TYPE.FST_RTF, string betweenTextValue = null)
        {
            return "repeat format not implemented";
        }

        /// <summary>
        /// Unlike Duplicate, a failed item copy makes the whole copy null. A null entry still ends
        /// copying early, dropping the entries after it.
        /// </summary>
        public override Value ValueCopy()
        {
            RepeatValue rptVal = new RepeatValue(_repeatType);
            if (rptVal != null)
            {
				var success = true;

				for (int i = 0; success && i < _valueList.Count; i++) {
					Value value = _valueList[i];
					if (value == null) {
						break;
					}

					Value copy = value.ValueCopy();
					success = copy != null;

					if (success) {
						rptVal._valueList.Add(copy);
					}
				}

                if (!success)
                {
					rptVal = null;
				}
			}

            return rptVal;
        }

        public void SetRepeatType(ValType rType)
        {
            _repeatType = rType;
        }

        public ValType GetRepeatType()
        {
            return _repeatType;
        }

        /// <summary>
        /// Returns the list the stack points into, with tosIndex set to the slot within it. It
        /// works on a copy of the stack, pushing a level when the stack is empty, but pads and
        /// wraps the real lists. With bExpand false, a missing slot or a plain value in the path
        /// gives null instead, and the padding loop adds nothing.
        /// </summary>
        public RepeatValue Expand(RepeatPtrStack index, IntRef tosIndex = null, bool bExpand = true)
        {
            var pRepVal = this;

			if (index != null)
            {
				RepeatPtrStack rStack = new RepeatPtrStack(index);

                if (rStack.GetTopOfStack() < 0)
                {
					rStack.Push();
				}

				for (int stackLevel = 0; true; stackLevel++)
                {
					int repeatPtr = rStack.GetRepeatPtr(stackLevel);
					if (!bExpand && repeatPtr >= pRepVal._valueList.Count)
                    {
						return null;
					}

					// Pads the list so repeatPtr is a valid index: with repeatPtr 3 and one entry,
					// three Unanswered entries are added, giving four.
					for (int count = repeatPtr - pRepVal._valueList.Count + 1; count > 0; count--)
                    {
						pRepVal._valueList.Add(new UnansweredValue());
					}

					// The list at the top level is the result; only the levels below it are
					// descended.
					if (stackLevel >= rStack.GetTopOfStack()) {
						break;
					}

					var value = pRepVal._valueList[repeatPtr];

					if (value.Type() != ValType.Repeat)
                    {
						if (!bExpand)
                        {
							return null;
						}

						// A plain value is wrapped into a new nested level only if every other
						// entry here is a repeat or unanswered. Otherwise pRepVal stays on this
						// list, and the next level's pointer indexes it.
						var foundAnswered = true;

						for (int i = 0; i < pRepVal._valueList.Count; i++)
                        {
							var valType = pRepVal._valueList[i].Type();
							if ((valType != ValType.Repeat && valType != ValType.Unanswered && i != repeatPtr))
                            {
								foundAnswered = false;
							}
						}

						if (foundAnswered)
                        {
							var newRepVal = new RepeatValue(value.Type(), value);
							pRepVal._valueList[repeatPtr] = newRepVal;
							pRepVal = newRepVal;
						}
					}
					else
                    {
						pRepVal = (RepeatValue)value;
					}
				}
			}

            if (tosIndex != null)
            {
				// The slot is taken from the caller's stack, not the copy, so an empty or null
				// stack gives slot 0. Any nested repeats found there are followed down to their
				// first entry.
				tosIndex.Value = index != null && index.GetTopOfStack() >= 0 ? index.GetTopRepeatPtr() : 0;

				while (pRepVal._valueList.Count != 0 && pRepVal._valueList[tosIndex.Value].Type() == ValType.Repeat)
                {
					pRepVal = (RepeatValue)pRepVal._valueList[tosIndex.Value];
					tosIndex.Value = 0;
                }
            }

            // Keeps slot 0 valid for callers that index the result, for example an empty list with
            // a null stack.
            if (pRepVal._valueList.Count == 0)
            {
				pRepVal._valueList.Add(new UnansweredValue());
			}

			return pRepVal;
        }

		/// <summary>
		/// The type check runs before Expand, so a mismatching value returns false without padding
		/// any list.
		/// </summary>
		public bool SetValue(Value value, RepeatPtrStack index) {
			if (value != null && value.Type() != ValType.Unanswered) {
				if (_repeatType == ValType.Unanswered) {
					_repeatType = value.Type();
				}
				else if (value.Type() != _repeatType) {
					return false;
				}
			}

			var ndx = new IntRef();
			var rptVal = Expand(index, ndx);

			if (value == null) {
				value = new UnansweredValue();
			}

			rptVal._valueList[ndx.Value] = value;
			return true;
		}

		/// <summary>
		/// Goes through Expand, so reading a slot past the end adds Unanswered entries just as
		/// writing does.
		/// </summary>
		public Value GetValue(RepeatPtrStack index) {
			var ndx = new IntRef();
			var rptVal = Expand(index, ndx);
			return rptVal._valueList[ndx.Value];
		}

		/// <summary>
		/// Reads only this level's list, with no padding; an index outside it throws.
		/// </summary>
		public Value GetValue(int entry) {
			return _valueList[entry];
		}

        public void Clear()
        {
            _valueList.Clear();
        }

        public int GetNumValues()
        {
            return _valueList.Count;
        }

        /// <summary>
        /// Walks down the stack's pointers to the list at its top level and counts up to the last
        /// answered entry there. For example, [A, Unanswered, B, Unanswered] gives 3. A missing,
        /// unanswered or too shallow path gives 0, and a plain value at the top level gives 1.
        /// </summary>
        public int GetLevelValueCount(RepeatPtrStack pIndex)
        {
            int nTargetStackLevel;
			if (pIndex == null || pIndex.GetTopOfStack() < 0)
			{
				nTargetStackLevel = 0;
			}
			else
			{
				nTargetStackLevel = pIndex.GetTopOfStack();
			}

            Value pVal = this;
			int nStackLevel;
			for (nStackLevel = 0; nStackLevel < nTargetStackLevel && (pVal != null && pVal.Type() == ValType.Repeat); ++nStackLevel)
			{
				int nRepPtr = pIndex != null ? pIndex.GetRepeatPtr(nStackLevel) : 0;
				RepeatValue rptVal = (RepeatValue)pVal;
				if (nRepPtr >= 0 && nRepPtr < rptVal.GetNumValues())
				{
					pVal = rptVal.GetValue(nRepPtr);
				}
				else
				{
					pVal = null;
				}
			}

			if (pVal == null || pVal.Type() == ValType.Unanswered || nStackLevel < nTargetStackLevel)
			{
				return 0;
			}
			else if (pVal.Type() != ValType.Repeat)
			{
				return 1;
			}

			RepeatValue pRepVal = (RepeatValue)pVal;
			// Scans from the end, so trailing unanswered entries and nested repeats that hold no
			// answers are not counted, while gaps before the last answer are.
			for (int i = pRepVal.GetNumValues(); i > 0; --i)
			{
				var value = pRepVal.GetValue(i - 1);
				if (value.Type() == ValType.Repeat) {
					if (((RepeatValue)value).IsAnswered()) {
						return i;
					}
				} else if (pRepVal.GetValue(i - 1).Type() != ValType.Unanswered)
				{
					return i;
				}
			}

			return 0;
        }

        /// <summary>
        /// True when any entry at any depth is answered; an empty list gives false.
        /// </summary>
        public bool IsAnswered()
        {
            int count = _valueList.Count;
			for (int i = 0; i < count; i++)
            {
				var value = _valueList[i];
				if(value.Type() == ValType.Repeat) {
					if(((RepeatValue)value).IsAnswered()) {
						return true;
					}
				}
				else if(value.Type() != ValType.Unanswered)
				{
					return true;
				}
			}
            return false;
		}

		/// <summary>
		/// The predicate only sees non-repeat entries; nested repeats are searched but never passed
		/// to it.
		/// </summary>
		public bool AnyRecursive(Func<Value, bool> predicate)
		{
			foreach (Value value in _valueList)
			{
				if (value.Type() == ValType.Repeat)
				{
					if (((RepeatValue)value).AnyRecursive(predicate))
					{
						return true;
					}
				}
				else if (predicate(value))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// An index at or past the end is ignored.
		/// </summary>
		public void SetFreedValueToUnanswered(int nNdx)
        {
			if (nNdx < _valueList.Count) {
				_valueList[nNdx] = new UnansweredValue();
			}
		}

		/// <summary>
		/// Returns nLevel plus the deepest nesting below this list. Called with 0 on a list holding
		/// a repeat that itself holds a repeat, it returns 2.
		/// </summary>
		public int GetMaxRepeatDepth(int nLevel)
        {
            int count = _valueList.Count;
            int dMax = nLevel;

            for (int i = 0; i < count; i++)
            {
				var value = _valueList[i];
				if (value.Type() == ValType.Repeat)
                {
					var rptVal = (RepeatValue)value;
					int level = rptVal.GetMaxRepeatDepth(nLevel + 1);
                    if (level > dMax)
                    {
						dMax = level;
					}
                }
            }

            return dMax;
        }

        /// <summary>
        /// Follows the same type rule as SetValue, but a mismatch throws. Null and unanswered
        /// entries are added without fixing the type.
        /// </summary>
        public void Add(Value value)
        {
			if (value != null && value.Type() != ValType.Unanswered)
			{
				if (_repeatType == ValType.Unanswered)
				{
					_repeatType = value.Type();
				}
				else if (value.Type() != _repeatType)
				{
					throw new Exception("Invalid value type added to repeat");
				}
			}

			_valueList.Add(value);
		}

		public System.Collections.Generic.IEnumerator<Value> GetEnumerator()
		{
			return _valueList.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _valueList.GetEnumerator();
		}
	}

    public class MCValueFormat : ValueFormat
    {
		private HDStringTable _choices = new HDStringTable();

		/// <summary>
		/// The parameterless form allows several choices to be picked.
		/// </summary>
		public MCValueFormat() {
			IsMultiSel = true;
		}

		public MCValueFormat(string groupFormat, bool isMultiSel) : base(groupFormat) {
			IsMultiSel = isMultiSel;
		}

		public bool IsMultiSel { get; }

		public override VALUE_FORMAT_TYPE Type()
        {
			return VALUE_FORMAT_TYPE.VALFORMAT_MULTCHOICE;
        }

		public bool AppendChoice(string sChoice) {
			return _choices.AppendString(sChoice);
        }

        public int GetNumChoices()
        {
            return _choices.NumEntries();
        }

        /// <summary>
        /// A negative index throws, while an index past the last choice gives an empty string.
        /// </summary>
        public string GetChoice(int i)
        {
            if (i < 0)
            {
				throw new ArgumentOutOfRangeException(nameof(i));
			}

			var numChoices = _choices.NumEntries();
            if (i >= numChoices)
            {
				return String.Empty;
			}
            return _choices[i];
        }
    }
}
