using System;
using Prism.Mvvm;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Represents a field property that has a suggestion and a choice.  
    /// Notify any interested parties (via the PropertyChanged event)
    /// when either a suggestion or a choice have changed.
    /// </summary>
    /// <typeparam name="ValueT">Type of the contained value.</typeparam>
    public partial class FieldProperty<ValueT> : BindableBase, IFieldProperty<ValueT>
    {
        /// <summary>
        /// Representation of the empty value
        /// </summary>
        protected ValueT _emptyValue;

        #region FieldPropertyGovernor related
        /// <summary>
        /// collaborator providing context for this instance
        /// </summary>
        protected IFieldPropertyGovernor _fieldPropertyGovernor;
        #endregion FieldPropertyGovernor related

        #region IFieldPropertyProvider and IFieldPropertyProviderOverride related
        /// <summary>
        /// The cached suggested value.
        /// </summary>
        private ValueT _suggestion;

        /// <summary>
        /// Used to avoid recursion while the suggestion is being set.
        /// </summary>
        private bool _suggestionChanging;

        private bool _hasSuggestion;
        #endregion

        #region IFieldPropertyConsumer related

        /// <summary>
        /// The cached user chosen value.
        /// </summary>
        private ValueT _choice;

        /// <summary>
        /// Used to avoid recursion while the choice is being set.
        /// </summary>
        private bool _choiceChanging;

        /// <summary>
        /// Store choice active bit for IFieldPropertyConsumer
        /// </summary>
        private bool _hasChoice;
        private bool _hasChoiceChanging;
        #endregion IFieldPropertyConsumer related

        /// <summary>
        /// Prevent calls to SetChoice
        /// </summary>
        public bool IsChoiceLocked { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="emptyValue">Empty value.</param>
        /// <param name="owner"></param>
        /// <param name="fieldPropertyGovernor"></param>
        /// <param name="propertyName"></param>
        public FieldProperty(ValueT emptyValue, IDecisionNode owner, IFieldPropertyGovernor fieldPropertyGovernor, string propertyName)
        {
            // Suggestion, choice and empty value all start equal, and HasSuggestion and HasChoice
            // start false, so a new instance resolves to the empty value.
            _emptyValue = _suggestion = _choice = emptyValue;
            Owner = owner;
            _fieldPropertyGovernor = fieldPropertyGovernor;
            PropertyName = propertyName;
        }

        /// <summary>
        /// Returns true when choice has an entry and is therefore not the empty value
        /// </summary>
        public bool HasNonEmptyChoice
        {
            get
            {
                // Compares against the empty value, not HasChoice, so a choice explicitly set to
                // the empty value counts as empty here. For a reference ValueT, a null Choice
                // throws NullReferenceException.
                return !Choice.Equals(_emptyValue);
            }
        }

        #region IFieldPropertyConsumer properties and methods and related events

        /// <summary>
        /// Broadcasts the suggestion changed event
        /// </summary>
        private event FieldPropertyChangedHandler SuggestionChanged;

        /// <summary>
        /// Broadcasts the HasSuggestion changed event
        /// </summary>
        private event FieldPropertyChangedHandler HasSuggestionChanged;

        /// <summary>
        /// Broadcasts the choice changed event.
        /// </summary>
        private event FieldPropertyChangedHandler ChoiceChanged;

        /// <summary>
        /// Broadcasts an HasChoice changed event.
        /// </summary>
        private event FieldPropertyChangedHandler HasChoiceChanged;

        private event FieldPropertyChangedHandler ResolvedChoiceChanged;

        /// <summary>
        /// Add IFieldPropertyConsumer Suggestion Changed Handler
        /// </summary>
        /// <param name="handler">Handler</param>
        public void AddSuggestionChangedHandler(FieldPropertyChangedHandler handler)
        {
            SuggestionChanged += handler;
        }

        /// <summary>
        /// Add IFieldPropertyConsumer HasSuggestion Changed Handler
        /// </summary>
        /// <param name="handler">Handler</param>
        public void AddHasSuggestionChangedHandler(FieldPropertyChangedHandler handler)
        {
            HasSuggestionChanged += handler;
        }

        /// <summary>
        /// Add IFieldPropertyConsumer Choice Changed Handler
        /// </summary>
        /// <param name="handler"></param>
        public void AddChoiceChangedHandler(FieldPropertyChangedHandler handler)
        {
            ChoiceChanged += handler;
        }

        /// <summary>
        /// Add IFieldPropertyConsumer HasChoice Changed Handler
        /// </summary>
        /// <param name="handler">Handler</param>
        public void AddHasChoiceChangedHandler(FieldPropertyChangedHandler handler)
        {
            HasChoiceChanged += handler;
        }

        public void AddResolvedChoiceChangedHandler(FieldPropertyChangedHandler handler)
        {
            ResolvedChoiceChanged += handler;
        }

        /// <summary>
        /// Remove IFieldPropertyConsumer Suggestion Changed Handler
        /// </summary>
        /// <param name="handler">Handler</param>
        public void RemoveSuggestionChangedHandler(FieldPropertyChangedHandler handler)
        {
            SuggestionChanged -= handler;
        }

        /// <summary>
        /// Remove IFieldPropertyConsumer HasSuggestion Changed Handler
        /// </summary>
        /// <param name="handler">Handler</param>
        public void RemoveHasSuggestionChangedHandler(FieldPropertyChangedHandler handler)
        {
            HasSuggestionChanged -= handler;
        }

        /// <summary>
        /// Remove IFieldPropertyConsumer Choice Changed Handler
        /// </summary>
        /// <param name="handler">Handler</param>
        public void RemoveChoiceChangedHandler(FieldPropertyChangedHandler handler)
        {
            ChoiceChanged -= handler;
        }

        /// <summary>
        /// Remove IFieldPropertyConsumer HasChoice Changed Handler
        /// </summary>
        /// <param name="handler">Handler</param>
        public void RemoveHasChoiceChangedHandler(FieldPropertyChangedHandler handler)
        {
            HasChoiceChanged -= handler;
        }

        public void RemoveResolvedChoiceChangedHandler(FieldPropertyChangedHandler handler)
        {
            ResolvedChoiceChanged -= handler;
        }
        #endregion IFieldPropertyConsumer properties and methods and related events


        /// <summary>
        /// Creates an empty property of the same type for the given owner.
        /// </summary>
        /// <param name="owner">Owner of the new property.</param>
        /// <returns>The new empty property.</returns>
        public virtual IFieldProperty CreateEmptyDuplicate(DecisionNode owner)
        {
            // this creates an object of the same type with the design time writable and answer related properties in their zero states
            // this does not recurse into sub-properties
            return new FieldProperty<ValueT>(_emptyValue, owner, _fieldPropertyGovernor, this.PropertyName);
        }

        /// <summary>
        /// Copy suggestion and choice from a corresponding object to this one.
        /// </summary>
        /// <param name="src"></param>
        public void CopyToSelf(IFieldProperty src)
        {
            // this copies the effective properties of this object from another one
            // this may not be effective when intimately related properties must also be copied.
            IFieldProperty<ValueT> fpOfT = (FieldProperty<ValueT>)src;

            // The cast throws InvalidCastException when src is not a FieldProperty of the same
            // ValueT. Suggestion is copied before choice, so the resolved value is settled by the
            // choice last.
            if (!fpOfT.HasSuggestion)
                ClearSuggestion();
            else
                SetSuggestion(fpOfT.Suggestion, fpOfT.HasSuggestion);

            // A source without a choice clears ours rather than copying its cached value, so
            // HasChoice matches the source afterwards.
            if (!fpOfT.HasChoice)
                ClearChoice();
            else
                Choice = fpOfT.Choice;
        }

        /// <summary>
        /// Actual owner object associated with this IFieldProperty.
        /// </summary>
        public IDecisionNode Owner { get; set; }

        /// <summary>
        /// Friendly name for the associated field property
        /// </summary>
        public string PropertyName { get; private set; }

        /// <summary>
        /// FieldPropertyGovernor provides context for this instance.
        /// </summary>
        public IFieldPropertyGovernor FieldGovernor
        {
            get
            {
                return _fieldPropertyGovernor;
            }
        }

        public void AutoChooseChanged(bool defaultToSuggestion)
        {
            // Only when the resolved value comes from the suggestion does switching auto-choose
            // change it; with a choice present, or no suggestion, bindings need no refresh.
            if (!HasChoice && HasSuggestion)
            {
                   RaisePropertyChanged("ResolvedChoice");
                RaisePropertyChanged("HasResolvedChoice");
            }
        }
        #region Suggestion related
        /// <summary>
        /// Entry to gain access to the suggested value.
        /// </summary>
        public ValueT Suggestion
        {
            get
            {
                return GetSuggestion();
            }
        }

        /// <summary>
        /// Gets a suggested choice.  This method provides the basis for subclasses with other behaviors.
        /// </summary>
        /// <returns>Object of type ValueT.</returns>
        protected virtual ValueT GetSuggestion()
        {
            return _suggestion;
        }

        /// <summary>
        /// Sets a new suggested choice value.
        /// </summary>
        /// <param name="value">Object of type ValueT.</param>
        /// <param name="hasSuggestion">new state of the HasSuggestion property</param>
        private void SetSuggestion(ValueT value, bool hasSuggestion)
        {
            // Re-entry guard: a handler that calls SetSuggestion while notifications are being
            // sent is ignored, so the outer call's value stands and events are not raised
            // recursively.
            if (_suggestionChanging)
                return;

            try
            {
                _suggestionChanging = true;

                // A change is acted on only when this test passes; when the new value equals the
                // cached suggestion, nothing is stored, HasSuggestion keeps its current state and
                // no event is raised.
                if (((_suggestion == null) != (value == null)) || (_suggestion != null && value != null && !_suggestion.Equals(value)))
                {
                    _suggestion = value;

                    // Read before _hasSuggestion is assigned, so the HasSuggestion notifications
                    // fire only on a real false/true transition.
                    bool hasSuggestionAlreadyInThatState = HasSuggestion == hasSuggestion;

                    _hasSuggestion = hasSuggestion;

                    // Suggestion is announced before HasSuggestion, ResolvedChoice and the
                    // consumer events, so listeners reacting to those see the new suggestion
                    // already stored.
                    RaisePropertyChanged("Suggestion");
                    if (!hasSuggestionAlreadyInThatState)
                    {
                        RaisePropertyChanged("HasSuggestion");
                        // alert suggestion consumers
                        if (HasSuggestionChanged != null)
                            HasSuggestionChanged(this, System.EventArgs.Empty);
                    }

                    // The resolved value only follows the suggestion when there is no choice and
                    // auto-choose is on; otherwise it is unchanged and no ResolvedChoice
                    // notification is needed.
                    if (!HasChoice && _fieldPropertyGovernor.AutoChoose)
                    {
                        RaisePropertyChanged("ResolvedChoice");
                        if (ResolvedChoiceChanged != null)
                            ResolvedChoiceChanged(this, System.EventArgs.Empty);
                    }

                    // alert suggestion consumers
                    if (SuggestionChanged != null)
                        SuggestionChanged(this, System.EventArgs.Empty);
                }
            }
            finally
            {
                // Reset in finally so a throwing handler does not leave the guard set and block
                // every later SetSuggestion.
                _suggestionChanging = false;
            }
        }

        /// <summary>
        /// Modifies the suggested content.
        /// </summary>
        /// <param name="val">A suggested content.</param>
        public void SetSuggestion(ValueT val)
        {
            this.SetSuggestion(val, true);
        }

        /// <summary>
        /// Sets the suggestion equal to the empty value and sets the HasSuggestion property equal to false.
        /// </summary>
        public void ClearSuggestion()
        {
            SetSuggestion(_emptyValue, false);
        }

        /// <summary>
        /// Indicates whether SetSuggestion was used to put a suggestion into this object.
        /// </summary>
        public bool HasSuggestion
        {
            get
            {
                return _hasSuggestion;
            }
        }
        #endregion

        #region Choice related

        /// <summary>
        /// Accesses the cached option if field has one.
        /// </summary>
        public ValueT Choice
        {
            get
            {
                return GetChoice();
            }
            set
            {
                SetChoice(value, true);
            }
        }

        /// <summary>
        /// Reads the user chosen value
        /// </summary>
        /// <returns>The user chosen value</returns>
        /// <remarks>This task is handled by a separate protected method to 
        /// accommodate subclass overrides</remarks>
        protected virtual ValueT GetChoice()
        {
            return _choice;
        }

        /// <summary>
        /// Sets the user chosen value.
        /// </summary>
        public void SetChoice(ValueT value, bool makeParentChoices)
        {
            SetChoice(value, makeParentChoices, true);
        }

        /// <summary>
        /// Clear a field of content, so the field is empty.
        /// </summary>
        public void ClearChoice()
        {
            // Passes false for both flags, which is what distinguishes a clear from an ordinary
            // SetChoice call.
            SetChoice(_emptyValue, false, false);
        }

        /// <summary>
        /// Indicates whether a SetChoice was used to put a selection into this object.
        /// </summary>
        public bool HasChoice
        {
            get
            {
                return _hasChoice;
            }

            protected set
            {
                // Re-entry guard: a HasChoiceChanged handler that sets HasChoice again is ignored
                // until this change finishes.
                if (_hasChoiceChanging)
                    return;

                if (_hasChoice != value)
                {
                    try
                    {
                        _hasChoiceChanging = true;

                        // Captured before the assignment so the event below can tell whether the
                        // value actually changed.
                        bool previousHasChoice = HasChoice;

                        _hasChoice = value;

                        RaisePropertyChanged("HasChoice");

                        if (HasChoiceChanged != null && _hasChoice != previousHasChoice)
                            HasChoiceChanged(this, System.EventArgs.Empty);


                    }
                    finally
                    {
                        // Reset in finally so an exception from a handler does not leave HasChoice
                        // permanently frozen.
                        _hasChoiceChanging = false;
                    }
                }
            }
        }

        public ValueT ResolvedChoice
        {
            get
            {
                return GetResolvedChoice();
            }
            set
            {
                // Writing the resolved value stores it as a choice, so from then on it wins over
                // the suggestion regardless of auto-choose.
                Choice = value;
            }
        }

        private ValueT GetResolvedChoice()
        {
            return GetResolvedChoice(_fieldPropertyGovernor.AutoChoose);
        }

        /// <summary>
        /// Returns either the user choice, the suggestion or the empty value depending on configuration and available data.
        /// </summary>
        public ValueT GetResolvedChoice(bool defaultToSuggestion)
        {
            // Order matters: a choice always wins, then the suggestion if allowed, else the empty
            // value. Example: choice "A", suggestion "B" gives "A"; no choice with
            // defaultToSuggestion false gives the empty value even though "B" exists.
            if (HasChoice)
                return Choice;

            if (defaultToSuggestion && HasSuggestion)
                return Suggestion;

            return _emptyValue;
        }

        public bool HasResolvedChoice
        {
            get
            {
                // Does not consult auto-choose, so this can be true while ResolvedChoice returns
                // the empty value because defaulting to the suggestion is off.
                return HasChoice || HasSuggestion;
            }
        }

        #endregion Choice related

        #region Miscelaneous members


        /// <summary>
        /// Reset to the empty value both choice and suggestion
        /// </summary>
        public void ClearAll()
        {
            // The suggestion is cleared first, so while the choice is being cleared there is no
            // suggestion left for the resolved value to fall back to.
            ClearSuggestion();
            ClearChoice();
        }

        /// <summary>
        /// Make the suggestion the choice when a suggestion is present.
        /// </summary>
        public void MakeSuggestionChoice()
        {
            // Without a suggestion, the existing choice is left untouched rather than being
            // overwritten with the empty value.
            if (this.HasSuggestion)
                Choice = Suggestion;
        }

        #endregion Miscelaneous members

        #region Persistance

        /// <summary>
        /// Save to field custom data field content specific to this IFieldProperty
        /// </summary>
        /// <param name="field"></param>
        public virtual void SaveToField(Field field)
        {
        }

        /// <summary>
        /// Save the choice to underlaying field
        /// </summary>
        /// <param name="field"></param>
        public virtual void SaveChoiceToField(Field field)
        {
        }

        /// <summary>
        /// Load from field anything needed for this IFieldProperty
        /// </summary>
        /// <param name="field"></param>
        public virtual void LoadFromField(Field field)
        {
        }

        #endregion Persistance
    }
}
