/*
 * Describes one resource as a type (text, help-file topic, program or URL), a location, and the
 * string fields that type uses. Changes go through SetValue of the UndoableObject base, and Assign
 * copies every field inside one UndoGroup. Copies are made by the copy constructor and DeepCopy.
 * Equality compares field values, with IsAutoResource left out, and the ==, != and static Equals
 * forms follow the instance Equals.
 */
using System;
using System.ComponentModel;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components {
	/// <summary>
	/// ExpandableObjectConverter lets a property grid show a Resource as a node that can be
	/// expanded into its browsable properties.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Resource : UndoableObject<Resource>, IEquatable<Resource> {

		ResourceType _resourceType;
		ResourceLocation _resourceLocation;
		string _text;
		bool _isAutoResource;
		string _fileName;
		string _topic;
		string _customView;
		string _url;
		string _anchorTag;

		/// <summary>
		/// A shared read-only instance with all defaults. Assign copies from it when given null.
		/// </summary>
		public static readonly Resource Empty = new Resource(true);

		/// <summary>
		/// Strings start as empty rather than null, so a default Resource reports IsEmpty and
		/// equals Empty.
		/// </summary>
		public Resource() {
			_resourceType = ResourceType.Text;
			_resourceLocation = ResourceLocation.ResourcePane;
			_text = string.Empty;
			_isAutoResource = false;
			_fileName = string.Empty;
			_topic = string.Empty;
			_customView = string.Empty;
			_url = string.Empty;
			_anchorTag = string.Empty;
		}

		public Resource(bool readOnly) : base(readOnly) {
			_resourceType = ResourceType.Text;
			_resourceLocation = ResourceLocation.ResourcePane;
			_text = string.Empty;
			_isAutoResource = false;
			_fileName = string.Empty;
			_topic = string.Empty;
			_customView = string.Empty;
			_url = string.Empty;
			_anchorTag = string.Empty;
		}

		/// <summary>
		/// text and url are stored as given, including null. A null Text still counts as empty but
		/// is not equal to an empty string under Equals.
		/// </summary>
		public Resource(ResourceType resourceType, ResourceLocation resourceLocation, string text, string url) {
			_resourceType = resourceType;
			_resourceLocation = resourceLocation;
			_text = text;
			_isAutoResource = false;
			_fileName = string.Empty;
			_topic = string.Empty;
			_customView = string.Empty;
			_url = url;
			_anchorTag = string.Empty;
		}

		/// <summary>
		/// Copies every field, including IsAutoResource. Strings are immutable, so sharing them
		/// with other is harmless, and readOnly is passed to the base independently of other's
		/// state.
		/// </summary>
		public Resource(Resource other, bool readOnly = false) : base(other, readOnly) {
			_resourceType = other._resourceType;
			_resourceLocation = other._resourceLocation;
			_text = other._text;
			_isAutoResource = other._isAutoResource;
			_fileName = other._fileName;
			_topic = other._topic;
			_customView = other._customView;
			_url = other._url;
			_anchorTag = other._anchorTag;
		}

		public override Resource DeepCopy(bool readOnly = false) {
			return new Resource(this, readOnly);
		}

		[LocalizedCategory(nameof(Properties.Resources.Display_Category))]
		[LocalizedDisplayName(nameof(Properties.Resources.Resource_ResourceType_DisplayName))]
		[LocalizedDescription(nameof(Properties.Resources.Resource_ResourceType_Description))]
		public ResourceType ResourceType {
			get { return _resourceType; }
			set { SetValue(ref _resourceType, value); }
		}

		/// <summary>
		/// Properties marked Browsable(false) are hidden from property grids, leaving ResourceType,
		/// Text and Url as the editable ones.
		/// </summary>
		[Browsable(false)]
		public ResourceLocation ResourceLocation {
			get { return _resourceLocation; }
			set { SetValue(ref _resourceLocation, value); }
		}

		[LocalizedCategory(nameof(Properties.Resources.Display_Category))]
		[LocalizedDisplayName(nameof(Properties.Resources.Resource_Text_DisplayName))]
		[LocalizedDescription(nameof(Properties.Resources.Resource_Text_Description))]
		public string Text {
			get { return _text; }
			set { SetValue(ref _text, value); }
		}

		[Browsable(false)]
		public bool IsAutoResource {
			get { return _isAutoResource; }
			set { SetValue(ref _isAutoResource, value); }
		}

		[Browsable(false)]
		public string FileName {
			get { return _fileName; }
			set { SetValue(ref _fileName, value); }
		}

		[Browsable(false)]
		public string Topic {
			get { return _topic; }
			set { SetValue(ref _topic, value); }
		}

		[Browsable(false)]
		public string CustomView {
			get { return _customView; }
			set { SetValue(ref _customView, value); }
		}

		[LocalizedCategory(nameof(Properties.Resources.Display_Category))]
		[LocalizedDisplayName(nameof(Properties.Resources.Resource_Url_DisplayName))]
		[LocalizedDescription(nameof(Properties.Resources.Resource_Url_Description))]
		public string Url {
			get { return _url; }
			set { SetValue(ref _url, value); }
		}

		[Browsable(false)]
		public string AnchorTag {
			get { return _anchorTag; }
			set { SetValue(ref _anchorTag, value); }
		}

		/// <summary>
		/// Returns true only when something was copied. Because Equals ignores IsAutoResource, a
		/// source that differs only there leaves this object unchanged and returns false.
		/// </summary>
		public bool Assign(Resource other) {
			if ((object)other == null)
				other = Resource.Empty;
			if (!Equals(other)) {
				// Checked after the equality test, so assigning an equal value to a read-only
				// instance returns false instead of throwing.
				ThrowIfReadOnly();
				// Groups the nine setter calls so they go through UndoableObject as one unit.
				using (UndoGroup()) {
					ResourceType = other.ResourceType;
					ResourceLocation = other.ResourceLocation;
					Text = other.Text;
					IsAutoResource = other.IsAutoResource;
					FileName = other.FileName;
					Topic = other.Topic;
					CustomView = other.CustomView;
					Url = other.Url;
					AnchorTag = other.AnchorTag;
				}
				return true;
			}
			return false;
		}

		public override bool Equals(object obj) {
			return Equals(obj as Resource);
		}

		public bool Equals(Resource other) {
			// The casts to object compare references, so the overloaded operators are not invoked
			// and cannot call back into Equals.
			if ((object)other == null)
				return false;
			if ((object)this == (object)other)
				return true;
			// String == compares values ordinally, so null and "" differ here even though IsEmpty
			// treats both as empty.
			return _resourceType == other._resourceType
				&& _resourceLocation == other._resourceLocation
				&& _text == other._text
				&& _fileName == other._fileName
				&& _topic == other._topic
				&& _customView == other._customView
				&& _url == other._url
				&& _anchorTag == other._anchorTag;
		}

		public override int GetHashCode() {
			// A constant: the fields can change, and a read-only object must hash like an equal mutable one.
			return 0;
		}

		[Browsable(false)]
		public bool IsEmpty {
			// Emptiness depends on the type. A Url resource with Url "" but AnchorTag "#top" is
			// not empty, and its Text is ignored. Types outside the listed cases fall back to
			// checking Text.
			get {
				switch (ResourceType) {
					case ResourceType.Text:
						return string.IsNullOrEmpty(Text);
					case ResourceType.HtmlHelp:
					case ResourceType.WindowsHelp:
					case ResourceType.FolioInfobase:
					case ResourceType.CustomProgram:
						return string.IsNullOrEmpty(FileName) && string.IsNullOrEmpty(Topic);
					case ResourceType.Url:
						return string.IsNullOrEmpty(Url) && string.IsNullOrEmpty(AnchorTag);
					default:
						return string.IsNullOrEmpty(Text);
				}
			}
		}

		public static bool IsNullOrEmpty(Resource resource) {
			return (object)resource == null || resource.IsEmpty;
		}

		/// <summary>
		/// Two nulls are equal, a single null is unequal to anything, and otherwise the instance
		/// Equals decides.
		/// </summary>
		public static bool Equals(Resource a, Resource b) {
			return (object)a != null ? a.Equals(b) : (object)b == null;
		}

		public static bool operator ==(Resource a, Resource b) {
			return Equals(a, b);
		}

		public static bool operator !=(Resource a, Resource b) {
			return !Equals(a, b);
		}
	}
}
