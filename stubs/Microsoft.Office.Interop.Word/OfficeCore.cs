// Stand-in for office.dll (Microsoft.Office.Core): the enums and document properties the Word add-in uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Core
{
	/// <summary>
	/// Named document properties and custom XML parts are kept in plain lists and found by
	/// case-insensitive name or by GUID id.
	/// </summary>
	public enum MsoCTPDockPosition { msoCTPDockPositionLeft = 0, msoCTPDockPositionTop = 1, msoCTPDockPositionRight = 2, msoCTPDockPositionBottom = 3, msoCTPDockPositionFloating = 4 }

	public enum MsoCTPDockPositionRestrict { msoCTPDockPositionRestrictNone = 0, msoCTPDockPositionRestrictNoChange = 1, msoCTPDockPositionRestrictNoHorizontal = 2, msoCTPDockPositionRestrictNoVertical = 3 }

	public enum MsoShapeType { msoShapeTypeMixed = -2, msoAutoShape = 1, msoGroup = 6, msoPicture = 13, msoTextBox = 17 }

	public enum MsoDocProperties { msoPropertyTypeNumber = 1, msoPropertyTypeBoolean = 2, msoPropertyTypeDate = 3, msoPropertyTypeString = 4, msoPropertyTypeFloat = 5 }

	public enum RibbonControlSize { RibbonControlSizeRegular = 0, RibbonControlSizeLarge = 1 }

	public class DocumentProperty
	{
		public string Name { get; set; }
		public object Value { get; set; }
		public MsoDocProperties Type { get; set; }
		public bool LinkToContent { get; set; }
	}

	/// <summary>A document's named properties; the indexer takes a name or a 1-based index, as in Office.</summary>
	public class DocumentProperties : IEnumerable
	{
		readonly List<DocumentProperty> _properties = new List<DocumentProperty>();

		public int Count => _properties.Count;

		public DocumentProperty this[object index]
		{
			get
			{
				if (index is int i)
					return _properties[i - 1];
				var name = Convert.ToString(index);
				// A missing name throws ArgumentException here, where Office raises a
				// COMException.
				return _properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
					?? throw new ArgumentException("No document property named " + name);
			}
		}

		public DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null)
		{
			if (_properties.Any(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase)))
				throw new ArgumentException("A document property named " + Name + " exists already.");
			var property = new DocumentProperty { Name = Name, LinkToContent = LinkToContent, Type = Type is MsoDocProperties t ? t : MsoDocProperties.msoPropertyTypeString, Value = Value };
			_properties.Add(property);
			return property;
		}

		public IEnumerator GetEnumerator() => _properties.GetEnumerator();
	}
}

namespace Microsoft.Office.Core
{
	public class CustomXMLPart
	{
		internal CustomXMLParts Parts;
		public string Id { get; internal set; }
		public string XML { get; internal set; }
		public void Delete() => Parts.Items.Remove(this);
	}

	/// <summary>The document's custom XML parts, each kept as its XML text under a new GUID id.</summary>
	public class CustomXMLParts : IEnumerable
	{
		/// <summary>
		/// A new collection starts empty, whereas a Word document's collection already holds
		/// built-in parts such as its core properties.
		/// </summary>
		internal readonly List<CustomXMLPart> Items = new List<CustomXMLPart>();

		public int Count => Items.Count;

		public CustomXMLPart Add(string XML = "", object SchemaCollection = null)
		{
			var part = new CustomXMLPart { Parts = this, Id = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}", XML = XML };
			Items.Add(part);
			return part;
		}

		public CustomXMLPart SelectByID(string Id) => Items.FirstOrDefault(p => p.Id == Id);

		public IEnumerator GetEnumerator() => Items.GetEnumerator();
	}
}
