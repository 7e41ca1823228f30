using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;
using System;

namespace EvmeDex.Platform.Parser
{
	/// <summary>
	/// This class is a common base for a number of document component items in the parsing system.
	/// Most importantly, the constructor takes as a parameter the full file path to a template or component library,
	/// which can then be read easily and in an extensible manner. CParseItem may also be inherited
	/// by secondary, runtime items that are related to a normal parsing item.
	/// </summary>
	public abstract class CParseItem : IEquatable<CParseItem>
	{
		/// <summary>
		/// The maximum repeat count.
		/// </summary>
		public static int MaxRepeatCountLimit = Int32.MaxValue;

		/// <summary>
		/// The maximum recursion depth.
		/// </summary>
		public static int MaxRecursionDepthLimit = Int32.MaxValue;

		/// <summary>
		/// The full path to the item (Text template, clause, calc library, list library, or graphic template) to be parsed.
		/// </summary>
		private readonly string _itemFilePath;

		/// <summary>
		/// A TemplateContextFactory that is available to parse operations allowed to access and parse component files.
		/// </summary>
		protected readonly TemplateContextFactory _templateContextFactory;

		/// <summary>
		/// The item flags passed to the Initialize() method.
		/// </summary>
		private readonly uint _parseItemFlags;

		/// <summary>
		/// An indication of whether compLibsLoaded has been done.
		/// </summary>
		private bool _compLibsLoaded;

		/// <summary>
		/// The maximum repeat count, before consideration of limits.
		/// </summary>
		private int _maxRepeatCount;

		/// <summary>
		/// The maximum recursion depth, before consideration of limits.
		/// </summary>
		private int _maxRecursionDepth;

		/// <summary>
		/// A reference to the ITemplateContext containing details specific to the template file,
		/// loaded by the infrastructure at runtime for injection into the runtime context.
		/// </summary>
		protected ITemplateContext _templateContext;

		/// <summary>
		/// A reference to the IComponentContext containing details about the component collection,
		/// loaded by the infrastructure at runtime for injection into the runtime context.
		/// </summary>
		protected readonly IComponentContext _componentContext;

		/// <summary>
		/// A reference to the PartiallyTranslatedTemplate used to translate the template.
		/// </summary>
		protected readonly PartiallyTranslatedTemplate _partiallyTranslatedTemplate;

		/// <summary>
		/// Details with regard to the last error encountered during parsing operations.
		/// </summary>
		protected string _lastError;

		/// <summary>
		/// Create a ParseItem instance. This is the primary initialization constructor.
		/// This constructor will eventually create a TemplateContext in the Initialize() method.
		/// </summary>
		/// <param name="itemFilePath">Full path to the item file to be parsed.</param>
		/// <param name="templateContextFactory">A TemplateContextFactory that can be invoked to create a TemplateContext on demand.</param>
		/// <param name="itemFlags">Flags indicating options and indicating the caller context in which this item will be used.</param>
		public CParseItem(string itemFilePath, TemplateContextFactory templateContextFactory, uint itemFlags)
		{
			// Only the factory is kept. The template context stays null until Initialize invokes
			// the factory, so members that read ComponentContext need a successful Initialize
			// first.
			_templateContextFactory = templateContextFactory;
			_templateContext = null;
			_componentContext = null;
			_partiallyTranslatedTemplate = null;

			_itemFilePath = itemFilePath;
			_parseItemFlags = itemFlags;
			_compLibsLoaded = false;
			_maxRepeatCount = 0;
			_maxRecursionDepth = 0;
		}

		/// <summary>
		/// Create a ParseItem instance. This is a transitional initialization constructor that allows
		/// an existing TemplateContext/ComponentCollection/PartiallyTranslatedTemplate to be injected into a ParseItem
		/// without having to wait for a subsequent Initialize call for injection.
		/// </summary>
		/// <param name="itemFilePath">Full path to the item file to be parsed.</param>
		/// <param name="templateContext">A previously initialized TemplateContext</param>
		/// <param name="templateContextFactory">A TemplateContextFactory that can be invoked to create a TemplateContext on demand.</param>
		/// <param name="itemFlags">Flags indicating options and indicating the caller context in which this item will be used.</param>
		public CParseItem(string itemFilePath, ITemplateContext templateContext, TemplateContextFactory templateContextFactory, uint itemFlags)
		{
			// The injected context is usable at once, but _compLibsLoaded stays false. A later
			// Initialize with a non-null factory therefore invokes the factory again and replaces
			// this context, or nulls it if the factory throws.
			_templateContextFactory = templateContextFactory;
			_templateContext = templateContext;
			_componentContext = null;
			_partiallyTranslatedTemplate = null;

			_itemFilePath = itemFilePath;
			_parseItemFlags = itemFlags;
			
			_compLibsLoaded = false;

			_maxRepeatCount = 0;
			_maxRecursionDepth = 0;
		}

		/// <summary>
		/// Create a ParseItem instance. This is a transitional assembly constructor that allows
		/// an existing ComponentCollection/PartiallyTranslatedTemplate to be injected into a ParseItem
		/// without having to wait for a subsequent Initialize call for injection.
		/// </summary>
		/// <param name="itemFilePath">Full path to the item file to be parsed.</param>
		/// <param name="componentContext">A previously initialized ComponentContext</param>
		/// <param name="itemFlags">Flags indicating options and indicating the caller context in which this item will be used.</param>
		public CParseItem(string itemFilePath, IComponentContext componentContext, uint itemFlags)
		{
			// With no factory, GetTemplateContextFactory throws and Initialize loads nothing. With
			// no template context, ComponentContext returns the injected one and
			// TemplateProperties cannot be read.
			_templateContextFactory = null;
			_templateContext = null;
			_componentContext = componentContext;
			_partiallyTranslatedTemplate = null;

			_itemFilePath = itemFilePath;
			_parseItemFlags = itemFlags;
			
			// Since a ComponentContext has been provided by the caller, there is no need to attempt to initialize one.
			_compLibsLoaded = false;

			_maxRepeatCount = 0;
			_maxRecursionDepth = 0;
		}

		/// <summary>
		/// Create a ParseItem instance. This is an optimized initialization constructor that allows
		/// an existing TemplateContext/PartiallyTranslatedTemplate to be injected into a ParseItem
		/// with the assumption that an intermediate translation step is not going to occur.
		/// </summary>
		/// <param name="itemFilePath">Full path to the item file to be parsed.</param>
		/// <param name="partiallyTranslatedTemplate">A previously initialized PartiallyTranslatedTemplate</param>
		/// <param name="itemFlags">Flags indicating options and indicating the caller context in which this item will be used.</param>
		public CParseItem(string itemFilePath, PartiallyTranslatedTemplate partiallyTranslatedTemplate, uint itemFlags)
		{
			// partiallyTranslatedTemplate must be non-null, since its TemplateContext is read
			// here. ComponentContext then resolves through that template context.
			_templateContextFactory = null;
			_templateContext = partiallyTranslatedTemplate.TemplateContext;
			_componentContext = null;
			_partiallyTranslatedTemplate = partiallyTranslatedTemplate;

			_itemFilePath = itemFilePath;
			_parseItemFlags = itemFlags;
			
			// Since a TemplateContext has been provided by the caller, there is no need to attempt to initialize one.
			_compLibsLoaded = false;

			_maxRepeatCount = 0;
			_maxRecursionDepth = 0;
		}

		/// <summary>
		/// Retrieve the full path to the item (Text template, clause, calc library, list library, or graphic template).
		/// </summary>
		public virtual string ItemFilePath
		{
			get
			{
				return _itemFilePath;
			}
		}

		/// <summary>
		/// Returns the TemplateContextFactory that was passed to the CParseItem constructor.
		/// </summary>
		public TemplateContextFactory GetTemplateContextFactory()
		{
			// This should never return null;
			// if the caller is trying to do something that uses the TemplateContextFactory, the constructor that was called was too restrictive.
			if (_templateContextFactory == null)
				throw new InvalidOperationException("The parser operation being attempted is not allowed to access a component context factory.");
			return _templateContextFactory;
		}

		/// <summary>
		/// Fetch the initialized ITemplateContext that holds data that persists at runtime.
		/// </summary>
		public ITemplateContext TemplateContext
		{
			get
			{
				return _templateContext;
			}
		}

		/// <summary>
		/// Fetch the initialized IComponentContext that holds data that persists at runtime.
		/// The ComponentContext was created either within TemplateContext loaded from the template's associated .cfg file,
		/// or by loading the template.
		/// </summary>
		public IComponentContext ComponentContext
		{
			get
			{
				// A template context takes precedence, and the injected component context is used
				// only when no template context is set. When both are null this returns null, and
				// every member that dereferences ComponentContext throws NullReferenceException.
				if (_templateContext == null)
					return _componentContext;
				return _templateContext.ComponentContext;
			}
		}

		/// <summary>
		/// Retrieve the Translated template (which will have either already existed or
		/// will have been generated from the item being parsed). In the case of graphic templates,
		/// this will always be null.
		/// </summary>
		/// <remarks>
		/// The returned object is generated by the component parser and remains the property of the parser
		/// and not the caller of the function.
		/// </remarks>
		public PartiallyTranslatedTemplate PartiallyTranslatedTemplate
		{
			get
			{
				return _partiallyTranslatedTemplate;
			}
		}

		/// <summary>
		/// Should we use formatted components? Returns true when the file version of the
		/// effective component library is below 12.
		/// </summary>
		public bool UseFormatComponents()
		{
			// File versions 11 and below use formatted components; 12 and above do not.
			return GetEffectiveCompLib().FileVersion < 12;
		}

		/// <summary>
		/// Retrieve the item flags that were passed into the parser at initialization time.
		/// </summary>
		public uint GetParseItemFlags()
		{
			return _parseItemFlags;
		}

		/// <summary>
		/// Prepare parse item resources for use and load TemplateContext.
		/// Return false if an error is encountered.
		/// </summary>
		public virtual bool Initialize()
		{
			// Once an error is recorded, every later call fails here without retrying the factory.
			if (IsErrorSet())
				return false;

			if (!_compLibsLoaded)
			{
				// If this template has a factory through which components can be loaded,
				// attempt to invoke the factory and access a TemplateContext.
				if (_templateContextFactory != null)
				{
					string itemFilePath = _itemFilePath;
					bool loadSuccess = true;

					try
					{
						// The two trailing arguments are always null here. Any exception from the
						// factory is caught and turned into the last error instead of propagating.
						_templateContext = _templateContextFactory.Invoke(itemFilePath, null, null);
					}
					catch (Exception ex)
					{
						// This also discards a context injected through the constructor, so
						// ComponentContext falls back to the injected component context or to
						// null.
						_templateContext = null;
						SetError(string.Format("Reading component file of template '{0}' failed: {1}", itemFilePath, ex.Message));
						loadSuccess = false;
					}

					if (loadSuccess)
					{
						// Set only on success, so a successful factory call happens at most once
						// per item. Without a factory the flag stays false and the method still
						// returns true.
						_compLibsLoaded = true;
					}
					else
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Retrieves the name of the template that will be passed to the component parser method.
		/// Default implementation returns ItemFilePath, but derived classes may have a different
		/// approach to determining the name of the item.
		/// </summary>
		public virtual string GetName()
		{
			return ItemFilePath;
		}
		
		/// <summary>
		/// Determines whether this <see cref="CParseItem"/> specified
		/// is equal to the current <see cref="CParseItem"/>.
		/// </summary>
		/// <param name="obj">The <see cref="System.Object"/> to compare with the current <see cref="CParseItem"/>.</param>
		public override bool Equals(object obj)
		{
			return Equals(obj as CParseItem);
		}

		/// <summary>
		/// Determines whether this <see cref="CParseItem"/> specified
		/// is equal to the current <see cref="CParseItem"/>.
		/// </summary>
		/// <param name="other"></param>
		public bool Equals(CParseItem other)
		{
			if (Object.ReferenceEquals(other, null))
				return false;

			if (Object.ReferenceEquals(this, other))
				return true;

			// Items of different runtime types never compare equal, and the type test runs first.
			// PrimaryCmpFilePath and PointedToCmpFilePath dereference ComponentContext, so both
			// items need a component context before they can be compared. Empty paths arrive as
			// null from these properties.
			return GetType() == other.GetType()
				&& Util.EqualFilePath(ItemFilePath, other.ItemFilePath)
				&& Util.EqualFilePath(ConfigFilePath, other.ConfigFilePath)
				&& Util.EqualFilePath(PrimaryCmpFilePath, other.PrimaryCmpFilePath)
				&& Util.EqualFilePath(PointedToCmpFilePath, other.PointedToCmpFilePath);
		}

		/// <summary>
		///
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Only the lowered item path feeds the hash, so items that differ only in config or
			// component paths share a hash while staying unequal. The item path must be non-null
			// to be hashed.
			return _itemFilePath.ToLower().GetHashCode();
		}

		/// <summary>
		/// Determines whether two <see cref="ParseItem"/> are considered equal.
		/// </summary>
		/// <param name="a">A <see cref="ParseItem"/> to compare.</param>
		/// <param name="b">A <see cref="ParseItem"/> to compare.</param>
		public static bool Equals(CParseItem a, CParseItem b)
		{
			// Two nulls are equal. Otherwise the left side decides, so a null left with a non-null
			// right compares unequal.
			if (!Object.ReferenceEquals(a, null))
				return a.Equals(b);

			return Object.ReferenceEquals(b, null);
		}

		/// <summary>
		/// Determines whether two <see cref="ParseItem"/> are considered equal.
		/// </summary>
		/// <param name="a">A <see cref="ParseItem"/> to compare.</param>
		/// <param name="b">A <see cref="ParseItem"/> to compare.</param>
		public static bool operator == (CParseItem a, CParseItem b)
		{
			return Equals(a, b);
		}

		/// <summary>
		/// Determines whether two <see cref="ParseItem"/> are inequal.
		/// </summary>
		/// <param name="a">A <see cref="ParseItem"/> to compare.</param>
		/// <param name="b">A <see cref="ParseItem"/> to compare.</param>
		public static bool operator != (CParseItem a, CParseItem b)
		{
			return !Equals(a, b);
		}

		/// <summary>
		/// Retrieve the config file path that was pointed to by the config file path in the .cfg file.
		/// </summary>
		public string ConfigFilePath
		{
			get
			{
				// Empty values are returned as null, so callers need test only for null.
				var result = _templateContext?.ConfigFilePath;
				if (String.IsNullOrEmpty(result))
					return null;
				return result;
			}
		}

		/// <summary>
		/// For a text template, return the full path to the primary component file (if any) specified in the template file with a %%LIBFILE directive.
		/// For a graphic template, return the full path to the primary data file (if any) specified in the template by a XPath expression in the template.
		/// </summary>
		public string PrimaryCmpFilePath
		{
			get
			{
				// An empty path is returned as null, never as an empty string. Throws
				// NullReferenceException when no component context is available.
				var result = ComponentContext.PrimaryFilePath;
				if (string.IsNullOrEmpty(result))
					return null;
				return result;
			}
		}

		/// <summary>
		/// For a text template referring to the "question library" via the %%LIBFILE directive, return the full path
		/// to the file associated with the UI provider indicated in the text template. If the text template doesn't enlist the
		/// services of a UI provider, return "".
		/// </summary>
		public string PointedToCmpFilePath
		{
			get
			{
				// Same rule as PrimaryCmpFilePath: no linked file gives null rather than an empty
				// string.
				var result = ComponentContext.PointedToFilePath;
				if (string.IsNullOrEmpty(result))
					return null;

				return result;
			}
		}

		/// <summary>
		/// Gets the calc library component collection, which is the same as the list library component collection when
		/// NewListLibraryFormat is true and different when NewListLibraryFormat is false.
		/// </summary>
		public ComponentCollection GetEffectiveCompLib()
		{
			// We don't want to use .cfg information for determining library version/redesign.
			// If a connector/template wants to use a new style library, it should simply link to an external library.
			return ComponentContext.GetEffectiveCollection();
		}

		/// <summary>
		/// Get the security flags.
		/// </summary>
		public SecurityOption SecurityFlags
		{
			get
			{
				// This and the later collection accessors cast ComponentContext to
				// IComponentCollection. A context that does not implement it throws
				// InvalidCastException, and a null one throws NullReferenceException on the member
				// access.
				return ((IComponentCollection)ComponentContext).SecurityFlags;
			}
		}

		/// <summary>
		/// Return the expiration date, or null if not defined.
		/// </summary>
		public System.DateTime? ExpirationDate
		{
			get
			{
				return ((IComponentCollection)ComponentContext).ExpirationDate;
			}
		}

		/// <summary>
		/// Return the number of days to warn via a message box before an expiration date.
		/// 0 = don't warn (default).
		/// </summary>
		public int WarningDays
		{
			get
			{
				return ((IComponentCollection)ComponentContext).WarningDays;
			}
		}

		/// <summary>
		/// Return the number of days past expiration date that a component file is usable.
		/// 0 = usable forever, past expiration date (default).
		/// </summary>
		public int ExtensionDays
		{
			get
			{
				return ((IComponentCollection)ComponentContext).ExtensionDays;
			}
		}

		/// <summary>
		/// Get full path to effective component file (primary or fallback).
		/// </summary>
		public string EffectiveCmpFilePath
		{
			get
			{
				return ComponentContext.FilePath;
			}
		}

		/// <summary>
		/// Get the component with a given name and component mask (the most common search method).
		/// This maps directly to the same function of the same name in the ComponentCollection class.
		/// </summary>
		public Component GetComponent(string compName, CompMask compMask)
		{
			return ((IComponentCollection)ComponentContext).FindComponent(compName, compMask);
		}

		/// <summary>
		/// Get the component with a given name and type (searches for first match in all three library chunks).
		/// This maps directly to the same function of the same name in the ComponentCollection class.
		/// </summary>
		/// <param name="compName">Component's name.</param>
		/// <param name="compType">Component's type.</param>
		public Component GetComponent(string compName, CompType compType)
		{
			return ((IComponentCollection)ComponentContext).FindComponent(compName, compType);
		}

		/// <summary>
		/// Get the component with a target name and target type (searches across
		/// the three library chunks for target components of an interview item or Doc Char).
		/// This maps directly to the same function of the same name in the ComponentCollection class (which
		/// is why it returns a Component, not a Dialog, as one might think).
		/// </summary>
		/// <param name="compName">Target name.</param>
		/// <param name="compType">Target type.</param>
		public Component GetComponent(string compName, DialogItemType type)
		{
			return ((IComponentCollection)ComponentContext).FindComponent(compName, type);
		}

		/// <summary>
		/// Get the dialog with a target name and target type (searches across
		/// the three library chunks for dialogs that can be the target of a
		/// link from another component (not a Doc Char though).
		/// This maps directly to the same function of the same name in the ComponentCollection class.
		/// </summary>
		public Dialog GetLinkedDialog(Component comp)
		{
			return ((IComponentCollection)ComponentContext).FindLinkedDialog(comp);
		}

		/// <summary>
		/// Get the data base component that is linked to the specified variable.
		/// If the variable is not linked to a data base, then null is returned.
		/// </summary>
		/// <returns>The data base that is linked to the spcified variable or null if the variable is not linked to a data base.</returns>
		/// <remarks>We could eliminate this function and just call GetComponent, but this makes the code a little clearer.</remarks>
		public DataBase GetDataBase(Component variable)
		{
			return ((IComponentCollection)ComponentContext).FindLinkedDataBase(variable);
		}

		/// <summary>
		/// Return a reference to the TemplateProperties structure of the item being parsed.
		/// </summary>
		public TemplateProperties TemplateProperties
		{
			get
			{
				// Unlike the accessors above, this reads _templateContext directly. It throws when
				// the item was built from a component context alone, or before Initialize has
				// loaded a template context.
				return _templateContext.TemplateProperties;
			}
		}

		/// <summary>
		/// Return a reference to the Preferences structure of the item being parsed.
		/// </summary>
		public Preferences Preferences
		{
			get
			{
				return ((IComponentCollection)ComponentContext).Preferences;
			}
		}

		/// <summary>
		/// Determines if ParseItem is of a graphic template.
		/// </summary>
		public bool IsFormTemplateItem()
		{
			return (ParseItemType == ParseItemType.GraphicTmplItem);
		}

		/// <summary>
		/// Determines if ParseItem is of a text template.
		/// </summary>
		public bool IsTextTemplateItem()
		{
			// LibraryItem counts as a text template item alongside first templates and clauses.
			return (ParseItemType == ParseItemType.FirstTmplItem || ParseItemType == ParseItemType.ClauseItem || ParseItemType == ParseItemType.LibraryItem);
		}

		/// <summary>
		/// Determines if ParseItem is of any template type.
		/// </summary>
		public bool IsTemplateItem()
		{
			return (IsFormTemplateItem() || IsTextTemplateItem());
		}

		/// <summary>
		/// Determines if ParseItem is of any component type.
		/// </summary>
		public bool IsComponentItem()
		{
			// This range test relies on declaration order in ParseItemType. Every component item
			// type must lie between FirstCompLibItem and LastCompLibItem, and no other
			// type may fall inside that range.
			return ((ParseItemType >= ParseItemType.FirstCompLibItem) && (ParseItemType <= ParseItemType.LastCompLibItem));
		}

		/// <summary>
		/// Retrieve the raw (unlimited) preference for maximum repeat count.
		/// </summary>
		public int MaxRepeatCountPref
		{
			// Zero marks the value as not yet read. A positive preference is cached for the item's
			// lifetime, so later preference changes are not seen. A preference of zero or less is
			// read again on every access.
			get
			{
				// Get template's maximum repeat count preference.
				if (_maxRepeatCount <= 0)
					_maxRepeatCount = Preferences.MaximumRepeatCount;
				return _maxRepeatCount;
			}
		}

		/// <summary>
		/// Maximum repeat count.
		/// </summary>
		public int MaxRepeatCount
		{
			get
			{
				// The static limit is shared by every item in the process and defaults to
				// Int32.MaxValue, which leaves the preference uncapped. Example: a preference of
				// 500 with a limit of 100 gives 100.
				return Math.Min(MaxRepeatCountPref, MaxRepeatCountLimit);
			}
		}

		/// <summary>
		/// Maximum recursion depth.
		/// </summary>
		public int MaxRecursionDepth
		{
			// Same caching as MaxRepeatCountPref, reading MaximumStackDepth, then capped by the
			// shared static MaxRecursionDepthLimit. A depth of 40 with the default limit stays 40.
			get
			{
				// Get template's maximum recursion depth.
				if (_maxRecursionDepth <= 0)
					_maxRecursionDepth = Preferences.MaximumStackDepth;
				return Math.Min(_maxRecursionDepth, MaxRecursionDepthLimit);
			}
		}

		/// <summary>
		/// Test whether last error has been set.
		/// </summary>
		/// <returns>True if an error has been encountered.</returns>
		public bool IsErrorSet()
		{
			// An empty message counts as no error.
			return !String.IsNullOrEmpty(_lastError);
		}

		/// <summary>
		/// Get last error.
		/// </summary>
		/// <returns>The error.</returns>
		public string GetLastError()
		{
			return _lastError;
		}
		
		/// <summary>
		/// Sets the parse item's last error.
		/// </summary>
		/// <param name="errorMsg">Message describing the error.</param>
		protected void SetError(string errorMsg)
		{
			// Passing null or an empty string clears the error state, which lets Initialize run
			// again.
			_lastError = errorMsg;
		}
		
		/// <summary>
		/// Defines the type for this instance.
		/// </summary>
		public abstract ParseItemType ParseItemType { get; }
	}
}
