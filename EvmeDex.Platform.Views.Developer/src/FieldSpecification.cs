/*
 * Holds the field editor's decision tree: a top-level field-type choice, child specifications for
 * each field family, and a set of writable value properties, and it turns these into a Field and
 * back. Loading goes through WriteFieldToDecisionTree, which sets the top type and the child
 * specs' upper properties, then lets every property load from the field. Saving goes through
 * CreateField, which builds an empty field of the chosen concrete type with CreateEmptyField and
 * then has every property save into it. Whenever a descendant's resolved choice changes outside a
 * load transaction, the Statement property is rebuilt from a temporary field, the spec is marked
 * dirty and WriteablePropertyResolvedChoiceChanged is raised. Callers wrap bulk loads in
 * BeginPropChangeTransaction and EndPropChangeTransaction so that this rebuild does not run
 * part-way through.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using System;
using System.Linq;
using System.Collections.Immutable;


namespace EvmeDex.Platform.Views.Developer {
	public class FieldSpecification : FieldSpecificationBase<TopFieldType>, IFieldSpecification {

		public event EventHandler AvailableTopFieldTypesChanged = delegate { };

		private Common.Interfaces.IFieldEditorComponentContext _componentContext;
		private TopFieldType _availableTopFieldTypes;
		private bool _autoChoose;
		private int _loadNewFieldDepth;

		/// <summary>
		/// Flag mask of the top-level types this editor handles; it is built with bitwise OR, so
		/// membership is tested by masking.
		/// </summary>
		public const TopFieldType SupportedFieldTypes = Common.TopFieldType.Merge | Common.TopFieldType.Repeat | Common.TopFieldType.ConditionalRegion | Common.TopFieldType.SharedContent | Common.TopFieldType.Assemble | Common.TopFieldType.Ask | Common.TopFieldType.FormattingMarker | Common.TopFieldType.Punctuation | Common.TopFieldType.EndMarker | Common.TopFieldType.Language | Common.TopFieldType.ModifyConditionalRegion | Common.TopFieldType.EndRepeat | Common.TopFieldType.OtherInstruction | Common.TopFieldType.BeginListMarker | Common.TopFieldType.Effects;

		/// <summary>
		/// Flag mask of top types that come in begin/end pairs; it includes Span and WebLink, which
		/// are not in SupportedFieldTypes.
		/// </summary>
		public const TopFieldType PairedFieldTypes = Common.TopFieldType.Punctuation | Common.TopFieldType.ConditionalRegion | Common.TopFieldType.Repeat | Common.TopFieldType.Span | Common.TopFieldType.WebLink | Common.TopFieldType.BeginListMarker;

		public IFieldEditorRegistry Registry { get; }

		/// <summary>
		/// The base gets nulls, and DecisionProperty is created here instead, because the property
		/// needs this instance as its owner.
		/// </summary>
		public FieldSpecification(IFieldEditorComponentContext componentContext, IFieldEditorRegistry reg) : base(null, null) {
			_componentContext = componentContext;
			Registry = reg;

			DecisionProperty = new FieldProperty<TopFieldType>(Common.TopFieldType.None, null, this, "FieldType");
			// The stored auto-choose setting is read before DecisionProperty is told about it and
			// before the child specs exist; the children get it later through AutoChooseChanged.
			_autoChoose = reg.ReadAutoChoose();
			IsDirty = false;

			// TopFieldType is the same object as DecisionProperty, so setting either one changes
			// the other.
			TopFieldType = DecisionProperty;
			TopFieldType.AutoChooseChanged(AutoChoose);

			// Starts with every type available; the setter's flag-count checks decide whether the
			// choice gets locked.
			AvailableTopFieldTypes = Common.TopFieldType.All;

			FormatName = new WritableFieldProperty<TextualField, string>("", this, "FormatName", this);

			VariableFieldSpec = new VariableFieldSpecification(this);
			// The same property object is shared with VariableFieldSpec and registered below as
			// one of this spec's value properties, so both specs see one value.
			MergeTextComponentName = VariableFieldSpec.MergeTextComponentName;
			AddChild(Common.TopFieldType.Merge, VariableFieldSpec);

			RepeatFieldSpec = new RepeatFieldSpecification(this);
			AddChild(Common.TopFieldType.Repeat, RepeatFieldSpec);

			IfFieldSpec = new IfFieldSpecification(this, _componentContext, new ComparisonParser(_componentContext));
			AddChild(Common.TopFieldType.ConditionalRegion, IfFieldSpec);

			InsertFieldSpec = new InsertFieldSpecification(VariableFieldSpec, this);
			// The insert spec sits under the merge spec, keyed by insertTemplateType, not at the
			// top level, so it only applies when Merge is chosen with that value type.
			VariableFieldSpec.AddChild(ExpressionValueFieldType.insertTemplateType, InsertFieldSpec);

			AssembleFieldSpec = new AssembleFieldSpecification(this);
			AddChild(Common.TopFieldType.Assemble, AssembleFieldSpec);

			AskFieldSpec = new AskFieldSpecification(this);
			AddChild(Common.TopFieldType.Ask, AskFieldSpec);

			MarkerFieldSpec = new MarkerFieldSpecification(this);
			AddChild(Common.TopFieldType.FormattingMarker, MarkerFieldSpec);
			
			EndMarkerFieldSpec = new EndMarkerFieldSpecification(this);
			AddChild(Common.TopFieldType.EndMarker, EndMarkerFieldSpec);

			PunctuationMarkerFieldSpec = new PunctuationMarkerFieldSpecification(this);
			AddChild(Common.TopFieldType.Punctuation, PunctuationMarkerFieldSpec);

			// Defaults to textVarType, so a Merge choice with no value type resolved falls to the
			// default branch of CreateEmptyField and produces a TextualVariableField.
			MergeValueFieldType = new FieldProperty<ExpressionValueFieldType>(ExpressionValueFieldType.textVarType, this, this, "MergeValueFieldType");

			Language = new WritableFieldProperty<LanguageField, string>("", this, "LanguageCode", this);
			ThousandsSeparator = new WritableFieldProperty<LanguageField, char>(Char.MinValue, this, "ThousandsSeparator", this);
			DecimalSeparator = new WritableFieldProperty<LanguageField, char>(Char.MinValue, this, "DecimalSeparator", this);

			Statement = new WritableFieldProperty<ExpressionField, string>("", this, "Statement", this);

			PreserveEmptyParagraph = new WritableFieldProperty<Field, bool>(false, this, "PreserveEmptyParagraph", this);
			Comment = new WritableFieldProperty<Field, string>(string.Empty, this, "Comment", this);
			UnansweredText = new WritableFieldProperty<TextualField, string>("", this, "UnansweredText", this);
			FontName = new WritableFieldProperty<TextualField, string>("", this, "FontName", this);
			IsNonbreaking = new WritableFieldProperty<TextualField, bool>(false, this, "IsNonbreaking", this);
			FieldWidth = new WritableFieldProperty<TextualField, int>(0, this, "FieldWidth", this);
			Alignment = new WritableFieldProperty<TextualField, TextualField.Align>(TextualField.Align.Left, this, "Alignment", this);
			FillCharacter = new WritableFieldProperty<TextualField, char>(Char.MinValue, this, "FillCharacter", this);
			BeginListMarkerFormat = new WritableFieldProperty<BeginListPunctMarkerField, string>("", this, "Format", this);

			// Registers the writable properties with the base so that ApplyToOwnAndChildProperties
			// visits them when loading, saving or clearing.
			AddValueProperty(Statement);
			AddValueProperty(Language);
			AddValueProperty(ThousandsSeparator);
			AddValueProperty(DecimalSeparator);
			AddValueProperty(PreserveEmptyParagraph);
			AddValueProperty(Comment);
			AddValueProperty(FormatName);
			AddValueProperty(MergeTextComponentName);
			
			AddValueProperty(UnansweredText);
			AddValueProperty(FontName);
			AddValueProperty(IsNonbreaking);
			AddValueProperty(FieldWidth);
			AddValueProperty(Alignment);
			AddValueProperty(FillCharacter);
			AddValueProperty(BeginListMarkerFormat);
		}
		
		public FieldProperty<TopFieldType> TopFieldType { get; }

		public FieldProperty<ExpressionValueFieldType> MergeValueFieldType { get; }
		public WritableFieldProperty<LanguageField, string> Language { get; }
		public WritableFieldProperty<LanguageField, char> ThousandsSeparator { get; }
		public WritableFieldProperty<LanguageField, char> DecimalSeparator { get; }
	
		/// <summary>
		/// Restricts which top types can be chosen; a value with exactly one flag locks the choice
		/// to that type.
		/// </summary>
		public TopFieldType AvailableTopFieldTypes {
			get { return _availableTopFieldTypes; }
			set {
				// Setting the current value again does nothing, and the event is not raised.
				if (value != _availableTopFieldTypes) {
					//If choice is locked before changing to this value disable choice.
					//This allows the KeywordView to stay valid.
					if (FieldSpecUtil.GetFlagCount((long)_availableTopFieldTypes) == 1) {
						TopFieldType.ClearChoice();
					}

					_availableTopFieldTypes = value;

					//If choice is locked after changing to this value enable choice.
					//This ensures the KeywordView stays valid.
					if (FieldSpecUtil.GetFlagCount((long)_availableTopFieldTypes) == 1) {
						// Example: going from All to Ask alone sets the choice to Ask, so the
						// chosen type always agrees with a single available type.
						TopFieldType.Choice = value;
					}

					AvailableTopFieldTypesChanged?.Invoke(this, new EventArgs());
				}
			}
		}

		public bool IsDirty { get; set; }
		public IVariableFieldSpecification VariableFieldSpec { get; }
		public IRepeatFieldSpecification RepeatFieldSpec { get; }
		public IIfFieldSpecification IfFieldSpec { get; }
		public IInsertFieldSpecification InsertFieldSpec { get; }
		public IAssembleFieldSpecification AssembleFieldSpec { get; }
		public IAskFieldSpecification AskFieldSpec { get; }
		public MarkerFieldSpecification MarkerFieldSpec { get; }		
		public IEndMarkerFieldSpecification EndMarkerFieldSpec { get; }

		public bool AutoChoose {
			get { return _autoChoose; }
			set {
				// On a real change the new value is raised as a property change, passed down to
				// every own and child property, and written back to the registry.
				if (value != _autoChoose) {
					_autoChoose = value;
					RaisePropertyChanged("AutoChoose");
					AutoChooseChanged(value);
					Registry.WriteAutoChoose(value);
				}
			}
		}

		private static bool GetAutoChooseFromRegistry() {
			return Util.GetHDRegBool("Field Editor", "Auto-choose", false);
		}

		public WritableFieldProperty<ExpressionField, string> Statement { get; } 
		public IFieldProperty<bool> PreserveEmptyParagraph { get; }
		public IFieldProperty<string> Comment { get; }
		public WritableFieldProperty<TextualField, string> FormatName { get; }
		public WritableFieldProperty<MultipleChoiceField, string> MergeTextComponentName { get; }
		public WritableFieldProperty<TextualField, string> UnansweredText { get; }
		public WritableFieldProperty<TextualField, string> FontName { get; }
		public WritableFieldProperty<TextualField, bool> IsNonbreaking { get; }
		public WritableFieldProperty<TextualField, int> FieldWidth { get; }
		public WritableFieldProperty<TextualField, TextualField.Align> Alignment { get; }
		public WritableFieldProperty<TextualField, char> FillCharacter { get; }
		public WritableFieldProperty<BeginListPunctMarkerField, string> BeginListMarkerFormat { get; }

		public PunctuationMarkerFieldSpecification PunctuationMarkerFieldSpec { get; }

		/// <summary>
		/// Clears the eight advanced properties; FormatName is a shared textual property but is not
		/// among them.
		/// </summary>
		public void ClearAdvancedProperties() {
			PreserveEmptyParagraph.ClearAll();
			Comment.ClearAll();
			UnansweredText.ClearAll();
			FontName.ClearAll();
			IsNonbreaking.ClearAll();
			FieldWidth.ClearAll();
			Alignment.ClearAll();
			FillCharacter.ClearAll();
		}

		/// <summary>
		/// Matches by reference against the same eight properties that ClearAdvancedProperties
		/// clears.
		/// </summary>
		private bool IsAdvancedProperty(IObservedFieldProperty prop) {
			return (prop == PreserveEmptyParagraph) || (prop == Comment) || (prop == UnansweredText) || (prop == FontName) || (prop == IsNonbreaking) || (prop == FieldWidth) || (prop == Alignment) || (prop == FillCharacter);
		}

		/// <summary>
		/// Always sets Comment and PreserveEmptyParagraph; the formatting properties are written
		/// only when the field is a TextualField, and other fields ignore them.
		/// </summary>
		public void WriteSharedPropertiesToField(Field field) { //This method does the translation from property choices to the passed in field
			field.Comment = Comment.ResolvedChoice;
			field.PreserveEmptyParagraph = PreserveEmptyParagraph.ResolvedChoice;
			var tf = field as TextualField;
			if (tf != null) {
				tf.FormatName = FormatName.ResolvedChoice;
				tf.UnansweredText = UnansweredText.ResolvedChoice;
				tf.FontName = FontName.ResolvedChoice;
				tf.IsNonbreaking = IsNonbreaking.ResolvedChoice;
				tf.FieldWidth = FieldWidth.ResolvedChoice;
				tf.Alignment = Alignment.ResolvedChoice;
				tf.FillCharacter = FillCharacter.ResolvedChoice;
			}
		}

		/// <summary>
		/// Setting None first clears any locked type choice through the setter. IsDirty is reset
		/// last so the spec ends clean even if the clearing above fires change handlers that mark
		/// it dirty.
		/// </summary>
		public override void ClearAllFieldProperties() {
			AvailableTopFieldTypes = Common.TopFieldType.None;
			MergeValueFieldType.ClearAll();
			base.ClearAllFieldProperties();
			IsDirty = false;
		}

		public void AutoChooseChanged(bool defaultToSuggestion) {
			ApplyToOwnAndChildProperties(prop => { prop.AutoChooseChanged(defaultToSuggestion); });
		}

		/// <summary>
		/// True while at least one transaction is open; transactions nest through the depth
		/// counter.
		/// </summary>
		public bool LoadingFieldProperties => _loadNewFieldDepth > 0;

		/// <summary>
		/// Each call must be matched by one EndPropChangeTransaction, or change handling stays
		/// suppressed.
		/// </summary>
		public void BeginPropChangeTransaction() {
			_loadNewFieldDepth++;
		}

		public void EndPropChangeTransaction() {
			_loadNewFieldDepth--;
		}

		/// <summary>
		/// Ignores changes while loading. Outside a load, any property change marks the spec dirty
		/// and raises the writeable-property event with IsLoadingNewField false.
		/// </summary>
		public override void OnDescendantResolvedChoiceChanged(object sender, EventArgs args) {
			if (LoadingFieldProperties == true) {
				return;
			}
			var property = sender as IObservedFieldProperty;
			if (property != null) {
				// Statement is skipped because UpdateExpressionProperty itself sets
				// Statement.Choice, which would otherwise trigger another rebuild. Advanced
				// properties are skipped and do not cause a rebuild.
				if ((sender != Statement) && (IsAdvancedProperty(property) == false)) {
					UpdateExpressionProperty(); //Every time a field's choice or lock is broadcast, we need to update the Output property.
				}
				IsDirty = true;
				WriteablePropertyResolvedChoiceChanged?.Invoke(this, new WriteablePropertyResolvedChoiceChangedEventArgs() {
					IsLoadingNewField = false
				});
			}
		}

		public event EventHandler<EventArgs> OnChoiceChanged;

		/// <summary>
		/// Raises OnChoiceChanged before the base handling of the same change.
		/// </summary>
		public override void OnDescendantChoiceChanged(object sender, EventArgs args) {
			OnChoiceChanged?.Invoke(this, new EventArgs());
			base.OnDescendantChoiceChanged(sender, args);
		}

		/// <summary>
		/// Rebuilds the Statement text from the current choices: builds a throwaway field, converts
		/// it to an expression when it is not one already, and takes its statement.
		/// </summary>
		private void UpdateExpressionProperty() {
			string statement = "";
			// The ID only serves to construct a field that is never stored. A null result, when no
			// top type is resolved, leaves the statement empty.
			Field field = CreateFieldFromWriteableChoices("temporaryID");
			if (field != null) {
				ExpressionField expressionField;
				if (field is ExpressionField) {
					expressionField = (ExpressionField)field;
				} else {
					expressionField = ConvertFieldToExpressionField(field);
				}
				statement = expressionField.Statement;
			}
			// Insert-template and insert-image fields always get an empty statement, even though
			// the conversion above produced one.
			if (field is InsertTemplateField || field is InsertFileImageField) {
				statement = "";
			}
			Statement.Choice = statement;
		}

		/// <summary>
		/// Converts a field by writing it to field text and parsing that text back as an
		/// expression, with a fresh plain-text ID for the parsed field.
		/// </summary>
		private ExpressionField ConvertFieldToExpressionField(Field field) {
			var fieldText = FieldWriter.Write(field, true);
			var plainTextFieldIDGenerator = new PlainTextFieldIDGenerator();
			var reader = new FieldReader(_componentContext);

			ExpressionField result;
			reader.TryParseFieldAsExpression(fieldText, plainTextFieldIDGenerator.NewFieldId(), out result);

			return result;
		}

		public event WriteablePropertyResolvedChoiceChangedHandler WriteablePropertyResolvedChoiceChanged;
		
		/// <summary>
		/// Copies src into dst, then marks src as unchanged since this snapshot.
		/// </summary>
		static public void CopySnapshot(IFieldSpecification src, IFieldSpecification dst) {
			dst.CopyToSelf(src);
			src.HaveChoicesChangedSinceSnapshot = false;
		}

		/// <summary>
		/// Uses SaveChoiceToField rather than SaveToField and leaves IsDirty alone, so
		/// UpdateExpressionProperty can preview a field without affecting the dirty state.
		/// </summary>
		Field CreateFieldFromWriteableChoices(string fieldID) {
			var field = CreateEmptyField(fieldID);
			SaveChoicesToField(field);
			return field;
		}

		/// <summary>
		/// The save path: after the properties are written into the field, IsDirty is cleared
		/// through SaveDecisionTreeToField.
		/// </summary>
		public Field CreateField(string fieldID) {
			var field = CreateEmptyField(fieldID);
			SaveDecisionTreeToField(field);
			return field;
		}

		/// <summary>
		/// Picks the concrete Field class from the resolved top type and, for some types, from the
		/// resolved choice of a child spec. Returns null when no top type is resolved.
		/// </summary>
		public Field CreateEmptyField(string fieldID) {
			var fieldType = Common.TopFieldType.None;

			if (!DecisionProperty.HasResolvedChoice) { //If there's nothing to persist don't create a field
				return null;
			} else {
				fieldType = DecisionProperty.ResolvedChoice;

				if (fieldType == Common.TopFieldType.Merge) {
					// Example: Merge with compVarType gives a ComputationField; any value type not
					// listed here, such as the textVarType default, gives a TextualVariableField.
					switch (MergeValueFieldType.ResolvedChoice) {

						case ExpressionValueFieldType.expressionType: {
							return new ExpressionField(fieldID);
						}
						case ExpressionValueFieldType.insertTemplateType: {
							return new InsertTemplateField(fieldID);
						}
						case ExpressionValueFieldType.insertImageType: {
							return new InsertFileImageField(fieldID);
						}
						case ExpressionValueFieldType.compVarType: {
							return new ComputationField(fieldID);
						}
						case ExpressionValueFieldType.multChoiceVarType: {
							return new MultipleChoiceField(fieldID);
						}
						case ExpressionValueFieldType.imageVarType: {
							return new ImageVariableField(fieldID);
						}
						case ExpressionValueFieldType.singleSelectVarType: {
							return new SelectionField(fieldID);
						}
						case ExpressionValueFieldType.multiSelectVarType: {
							return new MultiSelectField(fieldID);
						}
						default: {
							return new TextualVariableField(fieldID);
						}
					}

				} else if (fieldType == Common.TopFieldType.Ask) {
					return new AskField(fieldID);

				} else if (fieldType == Common.TopFieldType.Assemble) {
					return new AssembleField(fieldID);

				} else if (fieldType == Common.TopFieldType.Repeat) {
					return new RepeatField(fieldID);
				} else if (fieldType == Common.TopFieldType.EndRepeat) {
					return new EndRepeatField(fieldID);
				} else if (fieldType == Common.TopFieldType.ConditionalRegion) {
					return new IfExpressionField(fieldID);

				} else if (fieldType == Common.TopFieldType.ModifyConditionalRegion) {
					// Only ElseIf, Else and EndIf are mapped; any other if-type falls through to
					// the ExpressionField at the end.
					var ifFieldType = IfFieldSpec.IfFieldType.ResolvedChoice;

					if (ifFieldType == IfFieldTypes.ElseIf) {
						return new ElseIfExpressionField(fieldID);
					} else if (ifFieldType == IfFieldTypes.Else) {
						return new ElseField(fieldID);
					} else if (ifFieldType == IfFieldTypes.EndIf) {
						return new EndIfField(fieldID);
					}

				} else if (fieldType == Common.TopFieldType.SharedContent) {
					// SharedContent also produces an InsertTemplateField, the same class as Merge
					// with insertTemplateType.
					return new InsertTemplateField(fieldID);

				} else if (fieldType == Common.TopFieldType.Language) {
					return new LanguageField(fieldID);

				} else if (fieldType == Common.TopFieldType.FormattingMarker) {
					// A marker type not listed in this switch falls through to the ExpressionField
					// at the end.
					switch (MarkerFieldSpec.MarkerFieldType.ResolvedChoice) {
						case FormatMarkerFieldType.FontSize:
							return new FontSizeBeginMarkerField(fieldID);
						case FormatMarkerFieldType.WebLink:
							return new WebLinkBeginMarkerField(fieldID);
						case FormatMarkerFieldType.Strikethrough:
							return new MarkerField(fieldID, FieldType.StrikeBegin);
						case FormatMarkerFieldType.Bold:
							return new MarkerField(fieldID, FieldType.BoldBegin);
						case FormatMarkerFieldType.Italic:
							return new MarkerField(fieldID, FieldType.ItalicsBegin);
						case FormatMarkerFieldType.Underline:
							return new MarkerField(fieldID, FieldType.UnderlineBegin);
					}
				} else if (fieldType == Common.TopFieldType.Punctuation) {
					// Without a resolved punctuation type, no marker is created and the method
					// falls through to the ExpressionField at the end.
					if (PunctuationMarkerFieldSpec.PunctuationMarkerFieldType.HasResolvedChoice) {
						return new MarkerField(fieldID, PunctuationMarkerFieldSpec.PunctuationMarkerFieldType.ResolvedChoice);
					}
				} else if (fieldType == Common.TopFieldType.BeginListMarker) {
					return new BeginListPunctMarkerField(fieldID);
				}
			}

			// Fallback for top types with no branch above, such as EndMarker and OtherInstruction,
			// and for the unmatched sub-cases noted above.
			return new ExpressionField(fieldID);
		}


		/// <summary>
		/// Saves every own and child property into the field, then clears IsDirty because the tree
		/// now matches the field.
		/// </summary>
		public void SaveDecisionTreeToField(Field field) { //This method writes out the property choices to the passed in field
			ApplyToOwnAndChildProperties(prop => { prop.SaveToField(field); });
			IsDirty = false;
		}

		void SaveChoicesToField(Field field) { //This method writes out the property choices to the passed in field
			ApplyToOwnAndChildProperties(prop => { prop.SaveChoiceToField(field); });
		}

		/// <summary>
		/// Maps a parsed field type to the top-level editor type. Insert-image and insert-template
		/// fields map to Merge, so SharedContent is never returned here.
		/// </summary>
		public static TopFieldType ToTopFieldType(FieldType fieldType) {
			switch (fieldType) {
				case FieldType.Expression:
				case FieldType.Variable:
				case FieldType.ImageVariable:
					return Common.TopFieldType.Merge;
				case FieldType.IfExpression:
					return Common.TopFieldType.ConditionalRegion;
				case FieldType.ElseIfExpression:
				case FieldType.Else:
				case FieldType.EndIf:
					return Common.TopFieldType.ModifyConditionalRegion;
				case FieldType.Repeat:
					return Common.TopFieldType.Repeat;
				case FieldType.EndRepeat:
					return Common.TopFieldType.EndRepeat;
				case FieldType.InsertFileImage:
				case FieldType.InsertTemplate:
					return Common.TopFieldType.Merge;
				case FieldType.Ask:
					return Common.TopFieldType.Ask;
				case FieldType.Language:
					return Common.TopFieldType.Language;
				case FieldType.AssembleTemplate:
					return Common.TopFieldType.Assemble;
				case FieldType.BeginListPunctuation:
					return Common.TopFieldType.BeginListMarker;
				case FieldType.BoldBegin:
				case FieldType.ItalicsBegin:
				case FieldType.UnderlineBegin:
				case FieldType.FontSizeBegin:
				case FieldType.WebLinkBegin:
				case FieldType.StrikeBegin:
					return Common.TopFieldType.FormattingMarker;
				default:
					// The end-marker map is checked before the punctuation map, so a type found in
					// both is treated as EndMarker; a type found in neither becomes
					// OtherInstruction.
					return EndMarkerFieldVM.EndMarkerFieldTypeDataMap.ContainsKey(fieldType) ? Common.TopFieldType.EndMarker : PunctuationMarkerFieldVM.AllPunctuationMarkerFieldTypeOptions.ContainsKey(fieldType) ? Common.TopFieldType.Punctuation : Common.TopFieldType.OtherInstruction;
			}
		}

		/// <summary>
		/// The full load, with upper properties included.
		/// </summary>
		public void WriteFieldToDecisionTree(Field field) {
			WriteFieldToDecisionTree(field, true);
		}

		/// <summary>
		/// The reverse of WriteSharedPropertiesToField: Comment and PreserveEmptyParagraph are
		/// always read, and the formatting choices are read only from a TextualField.
		/// </summary>
		void WriteSharedPropertiesToDecisionTree(Field field) { //This methods does the translations from field to our property choices
			Comment.Choice = field.Comment;
			PreserveEmptyParagraph.Choice = field.PreserveEmptyParagraph;
			var textualField = field as TextualField;
			if (textualField != null) {
				FormatName.Choice = textualField.FormatName;
				UnansweredText.Choice = textualField.UnansweredText;
				FontName.Choice = textualField.FontName;
				IsNonbreaking.Choice = textualField.IsNonbreaking;
				FieldWidth.Choice = textualField.FieldWidth;
				Alignment.Choice = textualField.Alignment;
				FillCharacter.Choice = textualField.FillCharacter;
			}
		}

		/// <summary>
		/// Expression fields take their own short path. Other fields first set the top type and,
		/// when includeUpperProperties is true, the chosen child spec's upper properties; then
		/// every property loads from the field and the statement is rebuilt.
		/// </summary>
		public void WriteFieldToDecisionTree(Field field, bool includeUpperProperties) { //This method does the translation from passed in field to decision tree choices
			if (field is ExpressionField) {
				WriteExpressionFieldToDecisionTree((ExpressionField)field, includeUpperProperties);
				return;

			} else {
				if (includeUpperProperties) {
					var fieldType = field.FieldType;

					var languageField = field as LanguageField;
					// A language field whose code IsOldLanguageCode accepts gets its top type from
					// the default branch of ToTopFieldType, by way of None, instead of Language.
					// For non-language fields null is passed.
					if (Lang.IsOldLanguageCode(languageField != null ? languageField.LanguageCode : null)) {
						DecisionProperty.Choice = ToTopFieldType(FieldType.None);
					} else {
						DecisionProperty.Choice = ToTopFieldType(fieldType);
					}

					switch (DecisionProperty.Choice) {
						case Common.TopFieldType.Merge:
							if (field is InsertTemplateField) {
								MergeValueFieldType.Choice = ExpressionValueFieldType.insertTemplateType;
								break;
							} else if (field is InsertFileImageField) {
								MergeValueFieldType.Choice = ExpressionValueFieldType.insertImageType;
								break;
							} else {
								// The variable spec reads the field's upper properties and returns
								// a component type, and GetMergeFieldType turns that into the
								// merge value type; this cast assumes every remaining Merge field
								// implements IVariableField.
								var theCompType = VariableFieldSpec.ApplyUpperPropertiesToDecisionTree((IVariableField)field, _componentContext);
								MergeValueFieldType.Choice = VariableFieldSpecification.GetMergeFieldType(theCompType);
								// For expression-typed merges the statement comes from the field
								// itself: a table variable's written text, or a multiple-choice
								// field's variable name.
								if (MergeValueFieldType.Choice == ExpressionValueFieldType.expressionType) {
									if (field is TableVariableField) {
										Statement.Choice = FieldWriter.Write(field, false);
									} else {
										var multipleChoiceField = field as MultipleChoiceField;
										if (multipleChoiceField != null) {
											Statement.Choice = multipleChoiceField.VariableName;
										}
									}
								}

								break;
							}
						case Common.TopFieldType.ConditionalRegion:
						case Common.TopFieldType.ModifyConditionalRegion:
							IfFieldSpec.ApplyUpperPropertiesToDecisionTree(field);
							break;
						case Common.TopFieldType.Repeat:
							RepeatFieldSpec.ApplyUpperPropertiesToDecisionTree(field);
							break;
						case Common.TopFieldType.Punctuation:
							PunctuationMarkerFieldSpec.ApplyUpperPropertiesToDecisionTree(field);
							break;
						case Common.TopFieldType.Ask:
							AskFieldSpec.ApplyUpperPropertiesToDecisionTree(field);
							break;
						case Common.TopFieldType.EndMarker:
							EndMarkerFieldSpec.ApplyUpperPropertiesToDecisionTree(field);
							break;
						case Common.TopFieldType.FormattingMarker:
							// The cast holds because ToTopFieldType gives FormattingMarker only
							// for the begin-marker field types.
							MarkerFieldSpec.ApplyUpperPropertiesToDecisionTree((MarkerField)field);
							break;
						case Common.TopFieldType.OtherInstruction:
							WriteOtherInstructionToDecisionTree(field);
							break;
						case Common.TopFieldType.Assemble:
							AssembleFieldSpec.ApplyUpperPropertiesToDecisionTree(field);
							break;
						default: break;
					}
				}

				// When only lower properties load, Statement is locked for the duration of
				// LoadFromField and its earlier lock state is restored afterwards.
				var previousLock = Statement.IsChoiceLocked;
				if (!includeUpperProperties) {
					Statement.IsChoiceLocked = true;
				}

				ApplyToOwnAndChildProperties(prop => { prop.LoadFromField(field); });

				if (!includeUpperProperties) {
					Statement.IsChoiceLocked = previousLock;
				}
				// Runs even inside a load transaction, so the statement always reflects the loaded
				// field.
				UpdateExpressionProperty();
			}
		}

		/// <summary>
		/// Stores the raw written text of an instruction field as its statement.
		/// </summary>
		void WriteOtherInstructionToDecisionTree(Field field) {
			var t = field.FieldType;
			// Expression and the enum range Variable through EndRepeat have their own handlers, so
			// they are rejected here; this check depends on the order of FieldType values.
			if (t == FieldType.Expression || (t >= FieldType.Variable && t <= FieldType.EndRepeat)) {
				throw new ArgumentOutOfRangeException("field");
			}
			Statement.Choice = FieldWriter.Write(field, false);
		}

		/// <summary>
		/// Takes the statement directly, without the per-property LoadFromField pass that other
		/// fields get; the top type is set to Merge with expressionType only when upper properties
		/// are included.
		/// </summary>
		void WriteExpressionFieldToDecisionTree(ExpressionField field, bool includeUpperProperties) {
			Statement.Choice = field.Statement;
			if (includeUpperProperties) {
				TopFieldType.Choice = Common.TopFieldType.Merge;
				MergeValueFieldType.Choice = ExpressionValueFieldType.expressionType;
			}
			WriteSharedPropertiesToDecisionTree(field);
		}

		/// <summary>
		/// Visits PreserveEmptyParagraph and Comment first, then whatever the base visits, so load,
		/// save, clear and auto-choose changes reach these two as well.
		/// </summary>
		public override void ApplyToOwnAndChildProperties(Action<IFieldProperty> a) {
			a(PreserveEmptyParagraph);
			a(Comment);
			base.ApplyToOwnAndChildProperties(a);
		}
	}
}
