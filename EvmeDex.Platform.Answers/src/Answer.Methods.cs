using System;

namespace EvmeDex.Platform.Answers
{
    public partial class Answer
    {
        public AnswerKey Key { get; }

        /// <summary>
        /// This changes the shared key in place rather than replacing it, so anything holding the
        /// same AnswerKey sees the new name and type.
        /// </summary>
        public void SetNameAndType(string szAnsName, ValType type)
        {
            Key.SetName(szAnsName, false);
            Key.SetValueType(type);
        }

        public string Name
        {
            get { return Key.Name; }
        }

        public ValType ValueType
        {
            get { return Key.ValueType; }
        }
        #region Accessor functions
        // Returns type of value of current answer; Unanswered if there is no value
        public ValType GetValueTypeFromValue(RepeatPtrStack indexInfo)
        {
            // With repeated index info this call turns _value into a RepeatValue, so even reading
            // the type can change the stored value.
            RepeatValue pRepeatVal = GetRepeatValue(ValType.Unanswered, indexInfo);
            Value pVal;
            if (pRepeatVal != null)
                pVal = pRepeatVal.GetValue(indexInfo);
            else if (_value == null || (_value != null && _value.Type() == ValType.Unanswered))
            {
                // Answer._value is null or can be replaced with a new type
                pRepeatVal = GetRepeatValue(ValType.Unanswered, indexInfo);
                if (pRepeatVal != null)
                    pVal = pRepeatVal.GetValue(indexInfo);
                else
                    pVal = _value;
            }
            else
                pVal = _value;
            if (pVal == null)
                return ValType.Unanswered;

            return pVal.Type();
        }

        // Return the value for current answer, or null if there is none
        public Value GetValue()
        {
            return _value;
        }

        /// <summary>
        /// Unlike GetValue, this never returns null: a missing value is replaced in place with an
        /// UnansweredValue, which the caller then receives.
        /// </summary>
        public Value GetValuePtr(RepeatPtrStack indexInfo)
        {
            RepeatValue pRepeatVal = GetRepeatValue(ValType.Unanswered, indexInfo);
            if (pRepeatVal != null)
                return pRepeatVal.GetValue(indexInfo);

            if (pRepeatVal == null)
            {
                if (_value == null || _value.Type() == ValType.Unanswered)
                {
                    //  answer._value is NULL or ANS_UNANSWERED so can be replaced with a new type
                    pRepeatVal = GetRepeatValue(ValType.Unanswered, indexInfo);

                    if (pRepeatVal != null)
                    {
                        return pRepeatVal.GetValue(indexInfo);
                    }
                }
            }

            if (_value == null)
            {
                _value = new UnansweredValue();
            }
            return _value;
        }

        /// <summary>
        /// The caller always gets a copy, so edits to the result do not reach the stored value;
        /// with no value it gets a new UnansweredValue.
        /// </summary>
        public Value GetValueCopy(RepeatPtrStack indexInfo)
        {
            Value pValToReturn;
            RepeatValue pRepeatVal = GetRepeatValue(ValType.Unanswered, indexInfo);
            if (pRepeatVal != null)
                pValToReturn = pRepeatVal.GetValue(indexInfo);
            else
                pValToReturn = _value;

            if (pValToReturn != null)
                return pValToReturn.ValueCopy();

            if (pValToReturn == null)
            {
                if (_value == null || _value.Type() == ValType.Unanswered)
                {
                    //  answer._value is NULL or ANS_UNANSWERED so can be replaced with a new type
                    pRepeatVal = GetRepeatValue(ValType.Unanswered, indexInfo);
                    if (pRepeatVal != null)
                        pValToReturn = pRepeatVal.GetValue(indexInfo);
                    else
                        pValToReturn = _value;
                    if (pValToReturn != null)
                        return pValToReturn.ValueCopy();
                }
            }

            if (pValToReturn == null)
                return new UnansweredValue();

            return pValToReturn.ValueCopy();
        }
        #endregion

        #region Setter functions
        public void SetUnanswered(RepeatPtrStack indexInfo)
        {
            //  We pass indexInfo, so this is only delegated to RepeatValue if necessary
            Value pNewVal = new UnansweredValue();
            SetValue(pNewVal, indexInfo);
        }

        // Replace current answer with the value supplied.
        public void SetValue(Value newValue, RepeatPtrStack indexInfo)
        {
            ValType type = newValue != null ? newValue.Type() : ValType.Unanswered;
            RepeatValue pRepeatVal = GetRepeatValue(type, indexInfo);
            if (pRepeatVal != null)
            {
                // At a repeat level the answer is marked modified only if the values differ and
                // the repeat value reports that it accepted the set.
                if (Value.AreValuesDifferent(pRepeatVal.GetValue(indexInfo), newValue) &&
                    pRepeatVal.SetValue(newValue, indexInfo))
                {
                    SetModified();
                }
            }
            else
            {
                if (Value.AreValuesDifferent(_value, newValue))
                {
                    if (newValue == null)
                        newValue = new UnansweredValue();
                    _value = newValue;
                    SetModified();
                }
            }
        }

        // Clear the current answer value
        public void ClearValue()
        {
            // A null or already unanswered value is left as it is, so clearing it neither adds a
            // change nor marks the answer dirty.
            if (_value != null && _value.Type() != ValType.Unanswered)
            {
                _value = new UnansweredValue();
                SetModified();
            }
        }

        // Replace current answer with specified value
        public void SetRawValue(Value newValue)
        {
            if (newValue == null) throw new ArgumentNullException("newValue");
            _value = newValue;
            var valType = _value.Type();
            if (valType == ValType.MultipleChoice)
            {
                MultipleChoiceValue pMC = (MultipleChoiceValue)newValue;
                // A multiple-choice value with no var name clears the updated flag, so the next
                // UpdateMCValVarNames call applies the name again.
                if (string.IsNullOrEmpty(pMC.GetVarName()))
                    _state &= ~AnswerState.MCValVarNamesUpdated; //indicating that the var names of this MC answer need to be updated
            }
            else if (valType == ValType.Repeat)
            {
                RepeatValue pRptVal = (RepeatValue)newValue;
                if (pRptVal.GetRepeatType() == ValType.MultipleChoice)
                    _state &= ~AnswerState.MCValVarNamesUpdated;

            }
        }
        #endregion

        #region Answer state flags
        // Returns whether the answer is modified
        public bool IsModified
        {
            get { return (_state & AnswerState.AnswerModified) != 0; }
        }

        // Mark an answer as modified, and also as dirty when saveFile is true (the default)
        public void SetModified(bool saveFile = true)
        {
            _state |= AnswerState.AnswerModified;
            if (saveFile)
                _state |= AnswerState.AnswerDirty;
            _state &= ~AnswerState.MCValVarNamesUpdated;
            _changeCount++;
        }

        // Mark this answer as unmodified and clear the dirty bit
        public void ClearModified()
        {
            _state &= ~AnswerState.AnswerModified;
            _state &= ~AnswerState.AnswerDirty;
        }

        // Returns whether the answer is not to be stored on file.
        public bool IsDontSave
        {
            get { return (_state & AnswerState.AnswerDontSave) != 0; }
        }

        // Mark this answer so that it is not to be stored
        public void SetDontSave()
        {
            _state |= AnswerState.AnswerDontSave;
        }

        //Convenience function to clear the dont_save flag
        public void ClearDontSave()
        {
            _state &= ~AnswerState.AnswerDontSave;
        }

        // Returns whether the answer is modified but not stored on file.
        public bool IsDirty
        {
            get { return (_state & AnswerState.AnswerDirty) != 0; }
        }

        // Mark this answer as undirty
        public void ClearDirty()
        {
            _state &= ~AnswerState.AnswerDirty;
        }

        // Returns whether the answer is unanswered when we loaded it
        public bool WasAnsweredOnLoad()
        {
            // This returns true when the UnansweredOnLoad bit is set, meaning the answer was
            // unanswered at load, which is the reverse of what the name says.
            return (_state & AnswerState.UnansweredOnLoad) != 0;
        }

        // Sets whether the answer is unanswered when we loaded it
        public void SetWasAnsweredOnLoad(bool set)
        {
            if (set)
                _state |= AnswerState.UnansweredOnLoad;
            else
                _state &= ~AnswerState.UnansweredOnLoad;
        }

        public bool AreMCValVarNamesUpdated
        {
            get { return (_state & AnswerState.MCValVarNamesUpdated) != 0; }
        }

        // If this is an MC answer, update it's vals to have the correct var name
        public void UpdateMCValVarNames(string varName)
        {
            // The flag is set before the type check, so a non-MC answer is also treated as updated
            // and later calls return at once.
            if (AreMCValVarNamesUpdated)
                return;
            _state |= AnswerState.MCValVarNamesUpdated; // to avoid being called multiple times.
            if (ValueType != ValType.MultipleChoice)
                return;
            IterateValues((string _, ValType __, string ___, Value val) =>
            {
                if (val.Type() == ValType.MultipleChoice)
                    ((MultipleChoiceValue)val).SetVarName(varName);
            });
        }

        // specifies whether users can add new answers of this type (this is different from IsUserModifiable,
        // which is set in the answer file and indicates whether or not existing answer of this type may be edited)
        public bool IsUserExtendible { get; set; }

        public int ChangeCount { get { return _changeCount; } }

        // Clears the change counter for this answer
        public void ClearChangeCount()
        {
            _changeCount = 0;
        }


        #endregion

        #region Repeat accessors

        // Returns the number of repeating answers, or 0 if not a repeat answer
        public int GetRepeatAnsCount(RepeatPtrStack indexInfo)
        {
            // Passing Unanswered asks for no repeat type; with repeated index info the call still
            // converts _value into a RepeatValue.
            var repeatValue = GetRepeatValue(ValType.Unanswered, indexInfo);
            if (repeatValue == null)
            {
                // No repeat value, but if we have one non-unanswered value, return 1
                if (_value != null && _value.Type() != ValType.Unanswered)
                    return 1;
                else
                    return 0;
            }
            else if (indexInfo == null)
            {
                // A repeat value with no index info counts as one answer, not as the number of its
                // entries.
                return 1;
            }
            else
            {
                return repeatValue.GetLevelValueCount(indexInfo);
            }
        }

        // Returns the depth of the nested repeat, or 0 if not a repeat answer. (Add 1 to get the stack size
        // needed for a RepeatPtrStack to set this answer with an RPS.)
        public int GetMaxRepeatDepth()
        {
            return _value != null && _value.Type() == ValType.Repeat
                ? ((RepeatValue)_value).GetMaxRepeatDepth(0)
                : 0;
        }

        /// <summary>
        /// Gets the RepeatValue of the answer
        /// </summary>
        /// <param name="valType">For backward compatibility of deprecated GetVarValX methods</param>
        /// <returns>The RepeatValue, or null if value is not a repeat.</returns>
        public RepeatValue GetRepeatValue(ValType valType, RepeatPtrStack indexInfo)
        {
            RepeatValue value = null;
            if (indexInfo != null && indexInfo.IsRepeated())
            {
                MakeRepeated(valType);
                value = (RepeatValue)_value;
            }
            else if (_value != null && _value.Type() == ValType.Repeat)
            {
                value = (RepeatValue)_value;
                // A repeat value with no type yet takes the requested type; a type that is already
                // set is never overwritten here.
                if (valType != ValType.Unanswered && value.GetRepeatType() == ValType.Unanswered)
                {
                    value.SetRepeatType(valType);
                }
            }
            return value;
        }
        #endregion

        // Iterate over the values in the answer (including repeat sub answers) 
        public void IterateValues(IterateAnswerValuesDel iterateAnswersDel)
        {
            if (iterateAnswersDel == null)
                throw new ArgumentNullException("iterateAnswersDel");
            string name = Name;
            var valType = ValueType;
            // A null value is replaced in place so the callback is called once, with an
            // UnansweredValue, rather than never.
            if (_value == null)
                _value = new UnansweredValue();
            RecursivelyIterateValues(name, valType, _value, string.Empty, iterateAnswersDel);
        }

        // Mark this answer as repeated
        public void MakeRepeated(ValType valType)
        {
            if (_value == null || _value.Type() != ValType.Repeat)
            {
                // If _value is not a RepeatValue, install one here, with the old _value as the value for
                // each new RepeatValue level.
                _value = new RepeatValue(valType, _value);
            }
        }

        private static void RecursivelyIterateValues(string name, ValType ansType, Value value, string pathString,
            IterateAnswerValuesDel ap)
        {
            if (value == null)
                return;
            if (value.Type() == ValType.Repeat)
            {
                RepeatValue pRepeatValue = (RepeatValue)value;
                // Paths are 1-based and built by appending one segment per level; for example, the
                // second entry inside the first entry gives ".1.2".
                for (int i = 0; i < pRepeatValue.GetNumValues(); i++)
                {
                    // Recursively iterate children
                    string szIndexes = String.Format(".{0}", i + 1);
                    RecursivelyIterateValues(name, ansType, pRepeatValue.GetValue(i), pathString + szIndexes, ap);
                }
            }
            else
            {
                // Do both for UserSupplied and Calculated answer Values
                ap(name, ansType, pathString, value);
            }
        }
    }
}
