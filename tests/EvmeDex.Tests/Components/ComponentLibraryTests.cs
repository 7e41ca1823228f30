/*
 * Builds ComponentCollection objects in memory, writes them to XML with Save and reads them back
 * through ComponentXmlSerializer.DeserializeComponentCollection to check what survives the round
 * trip: variable settings, image widths, locking, an older save version with its preferences and
 * metadata. Input the loader cannot accept must throw ComponentXmlSerializationException. The last
 * two tests check DeepCopy: a copied database must own its Resource, and copies of columns and
 * dialog items must still match their originals in a hash set.
 */
using System.IO;
using System.Text;
using EvmeDex.Platform.Components;
using Xunit;

namespace EvmeDex.Tests.Components
{
	public class ComponentLibraryTests
	{
		/// <summary>
		/// Each round-trip test writes through this helper and reads the text back through a
		/// StringReader, so the XML never touches disk.
		/// </summary>
		private static string Save(ComponentCollection collection)
		{
			var xml = new StringBuilder();
			ComponentXmlSerializer.SerializeComponentCollection(xml, collection);
			return xml.ToString();
		}

		[Fact]
		public void ComponentLibrary_SavedAndLoaded_KeepsItsVariables()
		{
			var collection = new ComponentCollection();
			// The asserts below show that the two numbers come back as FieldHeight 3 and MaxLength
			// 40.
			collection.AddComponent(new TextVariable("Client Name", 3, 40));
			collection.AddComponent(new NumberVariable("Fee", 2));
			collection.AddComponent(new DateVariable("Start Date"));
			collection.AddComponent(new TrueFalseVariable("Signed"));

			ComponentCollection loaded = ComponentXmlSerializer.DeserializeComponentCollection(new StringReader(Save(collection)));

			var text = (TextVariable)loaded.FindComponent("Client Name", CompType.textVarType);
			Assert.Equal(3, text.FieldHeight);
			Assert.Equal(40, text.MaxLength);
			Assert.Equal(2, ((NumberVariable)loaded.FindComponent("Fee", CompType.numberVarType)).DecimalPlaces);
			Assert.NotNull(loaded.FindComponent("Start Date", CompType.dateVarType));
			Assert.NotNull(loaded.FindComponent("Signed", CompType.trueFalseVarType));
			// Loading fills the collection, yet the result must not count as modified.
			Assert.False(loaded.IsModified);
		}

		[Fact]
		public void ImageVariable_SavedAndLoaded_KeepsItsWidthOnTheDialog()
		{
			var collection = new ComponentCollection();
			collection.AddComponent(new ImageVariable("Logo") { FieldWidth = FieldWidth.Exact, FieldWidthValue = 30 });
			// The -1 width is not compared after loading; only the Calculated kind is.
			collection.AddComponent(new ImageVariable("Photo") { FieldWidth = FieldWidth.Calculated, FieldWidthValue = -1 });

			ComponentCollection loaded = ComponentXmlSerializer.DeserializeComponentCollection(new StringReader(Save(collection)));

			var logo = (ImageVariable)loaded.FindComponent("Logo", CompType.imageVarType);
			Assert.Equal(FieldWidth.Exact, logo.FieldWidth);
			Assert.Equal(30, logo.FieldWidthValue);
			Assert.Equal(FieldWidth.Calculated, ((ImageVariable)loaded.FindComponent("Photo", CompType.imageVarType)).FieldWidth);
		}

		[Fact]
		public void LockedComponentLibrary_KeepsItsComponentsInTheEncodedDataSection()
		{
			var collection = new ComponentCollection();
			collection.AddComponent(new TextVariable("Client Name"));
			// With LOCK_FILE set, Save puts the components in an encoded data section, so the
			// plain name must not appear in the XML.
			collection.SecurityFlags = SecurityOption.LOCK_FILE;

			string xml = Save(collection);
			Assert.DoesNotContain("Client Name", xml);

			ComponentCollection loaded = ComponentXmlSerializer.DeserializeComponentCollection(new StringReader(xml));
			Assert.True(loaded.IsLocked);
			Assert.NotNull(loaded.FindComponent("Client Name", CompType.textVarType));

			// A data section that no longer matches its hash is refused.
			string tampered = System.Text.RegularExpressions.Regex.Replace(xml, "hash=\"[^\"]*\"", "hash=\"0000\"");
			// Every hash attribute is overwritten, so the data section no longer matches it and
			// the load must throw.
			Assert.Throws<ComponentXmlSerializationException>(() => ComponentXmlSerializer.DeserializeComponentCollection(new StringReader(tampered)));
		}

		[Fact]
		public void LockedComponentLibrary_SavedForAnOlderVersion_KeepsItsVersionsPreferencesAndMetadata()
		{
			var collection = new ComponentCollection();
			collection.SetPrefString("(ADDITIONAL_TEMPLATES)", "a.docx|b.docx");
			collection.SecurityFlags = SecurityOption.LOCK_FILE;
			collection.SaveAsVersion = SaveAsVersion.EVMEDEX2009;
			string xml = Save(collection).Replace("<hd:data", "<hd:metadata><note /></hd:metadata><hd:data");

			ComponentCollection loaded = ComponentXmlSerializer.DeserializeComponentCollection(new StringReader(xml));
			Assert.Equal(SaveAsVersion.EVMEDEX2009, loaded.SaveAsVersion);
			// A library saved for EVMEDEX2009 reads back with FileVersion 10.
			Assert.Equal(10, loaded.FileVersion);
			Assert.Equal("a.docx|b.docx", loaded.GetPrefString("(ADDITIONAL_TEMPLATES)", null));
			Assert.Contains("<note />", Save(loaded));
		}

		[Fact]
		public void ComponentLibrary_WithAnUnknownComponentType_IsRejected()
		{
			var collection = new ComponentCollection();
			collection.AddComponent(new TextVariable("Client Name"));
			// The components section now opens with an element that is not a known component type.
			string xml = Save(collection).Replace("<hd:components>", "<hd:components><hd:gadget name=\"X\" />");

			Assert.Throws<ComponentXmlSerializationException>(() => ComponentXmlSerializer.DeserializeComponentCollection(new StringReader(xml)));
		}

		[Fact]
		public void ComponentLibrary_NotAComponentFile_IsRejected()
		{
			// The root element is not the one a component library uses, so the load is refused.
			Assert.Throws<ComponentXmlSerializationException>(() => ComponentXmlSerializer.DeserializeComponentCollection(new StringReader("<library/>")));
		}

		[Fact]
		public void EditingTheResourceOfACopiedDatabase_LeavesTheOriginalsResourceAlone()
		{
			var database = new DataBase("Clients");
			database.Resource.Text = "Pick the client.";

			// The copy must hold its own Resource; otherwise the edit below would also change the
			// original's text.
			var copy = (DataBase)database.DeepCopy();
			copy.Resource.Text = "Pick a client record.";

			Assert.Equal("Pick the client.", database.Resource.Text);
			Assert.Equal("Pick a client record.", copy.Resource.Text);
		}

		[Fact]
		public void ReadOnlyColumnOrDialogItemInASet_IsFoundByAnEqualEditableCopy()
		{
			var column = new DataBaseColumn("Client Name");
			var item = new DialogItemInfo("Client Name");

			// The sets hold DeepCopy(true) copies and are searched with the originals, so Equals
			// and GetHashCode must agree between the two.
			Assert.True(new System.Collections.Generic.HashSet<DataBaseColumn> { column.DeepCopy(true) }.Contains(column));
			Assert.True(new System.Collections.Generic.HashSet<DialogItemInfo> { item.DeepCopy(true) }.Contains(item));
		}
	}
}
