/*
 * Provides the editor node for end-marker fields. A static table maps each end-marker FieldType to
 * a localized display name, a relative image URI, and an alternate name. Its titles are loaded
 * from the field editor resources when the type is first used. A node is built around a field
 * property that supplies its type. Calling Update copies that type into EndMarkerFieldType and
 * notifies bindings. PersistField writes nothing back.
 */
using System;
using System.Collections.Generic;

using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Common;
using Prism.Events;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer
{
	public class EndMarkerFieldVM : FieldEditorNodeVM
	{
		/// <summary>
		/// Static fields initialize in textual order, so this accessor must stay above the title
		/// strings, and the titles must stay above EndMarkerFieldTypeDataMap. Reordering would
		/// throw during type initialization or leave the table's names null.
		/// </summary>
		protected static readonly ResourceAccessor s_resourceAccessor = new ResourceAccessor("FieldEditorLocResources");

		/// <summary>
		/// Each title is looked up once during type initialization and never refreshed, so later
		/// changes to the resources or culture do not reach these strings.
		/// </summary>
		static string s_allCapsEndTitle = s_resourceAccessor.GetLocalizedString
				("OPT_ENDMARKER_End_AllCaps_Title");

		// Format conversion End markers
		static string s_BoldEndTitle = s_resourceAccessor.GetLocalizedString
			("OPT_ENDMARKER_End_BoldTitle");

		static string s_HiddenEndTitle = s_resourceAccessor.GetLocalizedString
					("OPT_ENDMARKER_EndHidden_Title");

		static string s_ItalicsEndTitle = s_resourceAccessor.GetLocalizedString
					("OPT_ENDMARKER_EndItalics_Title");

		static string s_SmallCapsEndTitle = s_resourceAccessor.GetLocalizedString
					("OPT_ENDMARKER_EndSmallCaps_Title");

		static string s_UnderlineEndTitle = s_resourceAccessor.GetLocalizedString
					("OPT_ENDMARKER_EndUnderline_Title");

		static string s_WebLinkEndTitle = s_resourceAccessor.GetLocalizedString
					("OPT_ENDMARKER_EndWebLink_Title");

		static string s_StrikeEndTitle = s_resourceAccessor.GetLocalizedString
					("OPT_ENDMARKER_EndStrike_Title");

		static string s_FontSizeEndTitle = s_resourceAccessor.GetLocalizedString
					("OPT_ENDMARKER_FontSizeEnd_Title");

		static string s_LeadCapsEndTitle = s_resourceAccessor.GetLocalizedString
					("OPT_ENDMARKER_LeadCapsEnd_Title");

		static string s_ListEndTitle = s_resourceAccessor.GetLocalizedString
					("OPT_ENDMARKER_ListEnd_Title");

		/// <summary>
		/// Holds eleven end-marker types, and ItemAltName repeats ItemName in every entry. A
		/// FieldType missing from this table has no entry, so indexing the dictionary with it
		/// throws KeyNotFoundException.
		/// </summary>
		public static readonly Dictionary<FieldType, OptionData> EndMarkerFieldTypeDataMap = new Dictionary<FieldType, OptionData>
		{
				// Format conversion End markers
				{ FieldType.AllCapsEnd, new OptionData { ItemName = s_allCapsEndTitle, ImagePath= new Uri(@"Images\allcapsendmarker.png", UriKind.Relative),  ItemAltName = s_allCapsEndTitle} },
				{ FieldType.BoldEnd, new OptionData { ItemName = s_BoldEndTitle, ImagePath= new Uri(@"Images\boldendmarker.png", UriKind.Relative), ItemAltName = s_BoldEndTitle } },
				{ FieldType.HiddenEnd, new OptionData { ItemName = s_HiddenEndTitle, ImagePath= new Uri(@"Images\hiddenendmarker.png", UriKind.Relative), ItemAltName = s_HiddenEndTitle } },
				{ FieldType.ItalicsEnd, new OptionData { ItemName = s_ItalicsEndTitle, ImagePath= new Uri(@"Images\italicendmarker.png", UriKind.Relative), ItemAltName = s_ItalicsEndTitle } },
				{ FieldType.SmallCapsEnd, new OptionData { ItemName = s_SmallCapsEndTitle, ImagePath= new Uri(@"Images\smallcapsendmarker.png", UriKind.Relative), ItemAltName = s_SmallCapsEndTitle} },
				{ FieldType.UnderlineEnd, new OptionData { ItemName = s_UnderlineEndTitle, ImagePath= new Uri(@"Images\underlineendmarker.png", UriKind.Relative), ItemAltName = s_UnderlineEndTitle }  },
				{ FieldType.WebLinkEnd, new OptionData { ItemName = s_WebLinkEndTitle, ImagePath= new Uri(@"Images\weblinkend.png", UriKind.Relative), ItemAltName = s_WebLinkEndTitle  } },
				{ FieldType.StrikeEnd, new OptionData { ItemName = s_StrikeEndTitle, ImagePath= new Uri(@"Images\strikethroughendmarker.png", UriKind.Relative), ItemAltName = s_StrikeEndTitle  } },
				{ FieldType.FontSizeEnd, new OptionData { ItemName = s_FontSizeEndTitle, ImagePath= new Uri(@"Images\fontsizeendmarker.png", UriKind.Relative), ItemAltName = s_FontSizeEndTitle } },
				{ FieldType.LeadCapsEnd, new OptionData { ItemName = s_LeadCapsEndTitle, ImagePath= new Uri(@"Images\leadingcapsendmarker.png", UriKind.Relative), ItemAltName = s_LeadCapsEndTitle } },
				{ FieldType.EndListPunctuation, new OptionData { ItemName = s_ListEndTitle, ImagePath= new Uri(@"Images\listendmarker.png", UriKind.Relative), ItemAltName = s_ListEndTitle } }

		};

		/// <summary>
		/// The property is required and kept for later reads. EndMarkerFieldType keeps its default
		/// value until the first Update call.
		/// </summary>
		public EndMarkerFieldVM(FieldEditor.DataBinding.IFieldProperty<FieldType> endMarkerFieldType, 
			IEventAggregator eventAggregator)
			: base(eventAggregator)
		{
			if (endMarkerFieldType == null)
				throw new ArgumentNullException(nameof(endMarkerFieldType));

			_endMarkerFieldTypeProperty = endMarkerFieldType;
		}

		FieldEditor.DataBinding.IFieldProperty<FieldType> _endMarkerFieldTypeProperty;

		public IOptionsItem OptionItem { get; }

		public FieldType EndMarkerFieldType { get; private set; }

		public override void Update()
		{
			// Raises change notification even when the choice has not changed, so bindings refresh
			// on every Update.
			EndMarkerFieldType = _endMarkerFieldTypeProperty.Choice;
			RaisePropertyChanged(nameof(EndMarkerFieldType));
		}

		/// <summary>
		/// An end marker has no properties of its own to write back, so there is nothing to persist.
		/// </summary>
		public override void PersistField(Field field)
		{
		}
	}
}
