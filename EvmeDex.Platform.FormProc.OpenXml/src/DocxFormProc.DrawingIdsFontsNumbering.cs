using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Drawing;
using WP=DocumentFormat.OpenXml.Drawing.Wordprocessing;
using ChartDrawing=DocumentFormat.OpenXml.Drawing.ChartDrawing;
using VML=DocumentFormat.OpenXml.Vml;
using Office=DocumentFormat.OpenXml.Vml.Office;
using PIC=DocumentFormat.OpenXml.Drawing.Pictures;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc.OpenXml
{
	public partial class DocxFormProc : DocxBaseFormProc, INotesBroker, IDisposable
	{
		/// <summary>
		/// Registers every drawing id from the child document into this document's id sets,
		/// renumbering clashes in the child's elements before they are merged.
		/// </summary>
		void LoadChildDrawingElementIds(DocxFormProc childFormProc,
			Dictionary<uint, OpenXmlElement> srcCNcPrIDs, List<ConnectionType> drawingIdNodeRefs)
		{
			DocIDInfo dstInfo = new DocIDInfo();
			dstInfo.cNvPrIDs = m_cNvPrIds;
			dstInfo.docPrIDs = m_docPrIds;
			// When the child has already collected its ids, those cached elements are reused and
			// only connector references still need a tree walk; otherwise every part is scanned.
			if (childFormProc.m_cNvPrIds != null)
			{
				foreach (KeyValuePair<uint, OpenXmlElement> entry in childFormProc.m_cNvPrIds)
				{
					AddUniqueNodeId(entry.Value, dstInfo, srcCNcPrIDs, drawingIdNodeRefs);
				}
				foreach (KeyValuePair<uint, OpenXmlElement> entry in childFormProc.m_docPrIds)
				{
					AddUniqueNodeId(entry.Value, dstInfo, srcCNcPrIDs, drawingIdNodeRefs);
				}
				LoadDrawIdRefs(childFormProc.Doc.MainDocumentPart, dstInfo, srcCNcPrIDs, drawingIdNodeRefs);
			}
			else // Load all cNvPr and all docPr values
			{
				LoadDrawingElementIds(childFormProc.Doc.MainDocumentPart, dstInfo, srcCNcPrIDs, drawingIdNodeRefs);
			}
		}

		// This is very similar to LoadDrawingElementIds but only looks for ConnectionType elements to track references between shapes
		void LoadDrawIdRefs(OpenXmlPart part, DocIDInfo dstInfo, Dictionary<uint, OpenXmlElement> srcCNcPrIDs,
			List<ConnectionType> drawingIdNodeRefs)
		{
			// Only these part types have their XML scanned, but child parts are always recursed so
			// drawings in nested parts are reached.
			if (part is MainDocumentPart || part is HeaderPart || part is FooterPart || part is FootnotesPart || part is EndnotesPart)
				LoadDrawIdRefs(part.RootElement, dstInfo, srcCNcPrIDs, drawingIdNodeRefs);
			foreach (IdPartPair child in part.Parts)
				LoadDrawIdRefs(child.OpenXmlPart, dstInfo, srcCNcPrIDs, drawingIdNodeRefs);
		}

		void LoadDrawIdRefs(OpenXmlElement srcRoot, DocIDInfo dstInfo, Dictionary<uint, OpenXmlElement> srcCNcPrIDs,
			List<ConnectionType> drawingIdNodeRefs)
		{
			foreach (ConnectionType connection in srcRoot.Descendants<ConnectionType>())
				AddUniqueNodeId(connection, dstInfo, srcCNcPrIDs, drawingIdNodeRefs);
		}

		void LoadDrawingElementIds(OpenXmlPart part, DocIDInfo dstInfo, Dictionary<uint, OpenXmlElement> srcCNcPrIDs,
			List<ConnectionType> drawingIdNodeRefs)
		{
			if (part is MainDocumentPart || part is HeaderPart || part is FooterPart || part is FootnotesPart || part is EndnotesPart)
				LoadDrawingElementIds(part.RootElement, dstInfo, srcCNcPrIDs, drawingIdNodeRefs);
			foreach (IdPartPair child in part.Parts)
				LoadDrawingElementIds(child.OpenXmlPart, dstInfo, srcCNcPrIDs, drawingIdNodeRefs);
		}

		/// <summary>
		/// Returns true only when the id clashed and was replaced, so callers write back to the
		/// element only on change; the final id is always registered in dstIds and, if given,
		/// srcIds.
		/// </summary>
		bool AddUniqueNodeId(ref uint id, OpenXmlElement node,
			Dictionary<uint, OpenXmlElement> srcIds, Dictionary<uint, OpenXmlElement> dstIds)
		{
			bool retVal = false;
			if (dstIds.ContainsKey(id))
			{
				do
				{
					// Retries until a free random id is found; dstIds.Add would throw on a
					// duplicate.
					id = IdGenerator.NewUintId();
				} while (dstIds.ContainsKey(id));
				retVal = true;
			}
			dstIds.Add(id, node);
			if (srcIds != null)
				srcIds.Add(id, node);
			return retVal;
		}

		void AddUniqueNodeId(OpenXmlElement node, DocIDInfo dstInfo, Dictionary<uint, OpenXmlElement> srcCNcPrIDs, List<ConnectionType> drawingIdNodeRefs)
		{
			if (node is NonVisualDrawingProperties)
			{
				uint id = (uint)((NonVisualDrawingProperties)node).Id;
				if (AddUniqueNodeId(ref id, node, srcCNcPrIDs, dstInfo.cNvPrIDs))
					((NonVisualDrawingProperties)node).Id = id;
			}
			else if (node is PIC.NonVisualDrawingProperties)
			{
				uint id = (uint)((PIC.NonVisualDrawingProperties)node).Id;
				if (AddUniqueNodeId(ref id, node, srcCNcPrIDs, dstInfo.cNvPrIDs))
					((PIC.NonVisualDrawingProperties)node).Id = id;
			}
			else if (node is WP.DocProperties)
			{
				uint id = (uint)((WP.DocProperties)node).Id;
				// docPr ids are kept in their own set and are not recorded in srcCNcPrIDs, so
				// connector references never resolve against them.
				if (AddUniqueNodeId(ref id, node, null, dstInfo.docPrIDs))
					((WP.DocProperties)node).Id = id;
			}
			else if (node is ChartDrawing.NonVisualDrawingProperties)
			{
				uint id = (uint)((ChartDrawing.NonVisualDrawingProperties)node).Id;
				if (AddUniqueNodeId(ref id, node, srcCNcPrIDs, dstInfo.cNvPrIDs))
					((ChartDrawing.NonVisualDrawingProperties)node).Id = id;
			}
			else if (node is ConnectionType && drawingIdNodeRefs != null)
				drawingIdNodeRefs.Add((ConnectionType)node);
		}

		void LoadDrawingElementIds(OpenXmlElement srcRoot, DocIDInfo dstInfo, Dictionary<uint, OpenXmlElement> srcCNcPrIDs, List<ConnectionType> drawingIdNodeRefs)
		{
			var descendants = srcRoot.Descendants();

			foreach (OpenXmlElement node in descendants)
				AddUniqueNodeId(node, dstInfo, srcCNcPrIDs, drawingIdNodeRefs);
		}
		
		void MergeFontTables(FontTablePart src)
		{
			//List of fonts that will be merged into destination mainDocPart FontTablePart
			Dictionary<string, Font> fontsToMerge = new Dictionary<string,Font>(src.GetPartsOfType<FontPart>().Count());
			//Compare the source font table 
			//and the destination font table, 
			//and create a list of the fonts that will be 
			//merged into the destination fonttable.
			OpenXmlElement srcChild = src.Fonts.FirstChild;
			while (srcChild != null)
			{
				Font srcFont = srcChild as Font;
				// Fonts are matched by name only; a name already in the destination, or repeated
				// in the source, is skipped so no duplicate entries are appended.
				if (!DocContainsFont(srcFont) && !fontsToMerge.ContainsKey(srcFont.Name.ToString()))
				{
					// The font is deep-cloned so the relationship ids can be rewritten without
					// touching the source document.
					Font clonedFont = srcChild.CloneNode(true) as Font;
					fontsToMerge.Add(srcFont.Name.ToString(), clonedFont);
				}
				srcChild = srcChild.NextSibling();
			}
			
			//Iterate through the fonts that will be merged
			//and load a data structure that will contain all the
			//font descendents (that is, font relationship types)
			//we will need to process these relationship types
			//and any potential conflicts they may have with the existing
			//destination FontTablePart.
			Dictionary<string, FontRelInfo> relIdToFontPartDictionary = new Dictionary<string, FontRelInfo>();
			foreach (KeyValuePair<string, Font> kvp in fontsToMerge)
			{
				srcChild = kvp.Value.FirstChild;
				while (srcChild != null)
				{
					if (typeof(FontRelationshipType).IsInstanceOfType(srcChild))
					{
						//do a bit of class manipulation and get the 
						//relid out of the src c:font.
						FontRelationshipType srcRel = srcChild as FontRelationshipType;
						string srcRelId = srcRel.Id;
						FontRelInfo fontRelInfo;
						if (!relIdToFontPartDictionary.ContainsKey(srcRelId))
						{
							//If we don't already know about this relid
							//then we'll get the corresponding FontPart
							//from the src to use in adding the new part to the dest
							FontPart fontPart = src.GetPartById(srcRelId) as FontPart;
							fontRelInfo = new FontRelInfo(srcRelId, fontPart);
							relIdToFontPartDictionary.Add(srcRelId, fontRelInfo);
						}
						else
						{
							fontRelInfo = relIdToFontPartDictionary[srcRelId];
						}
						//We add the fontrels because it's easier to treat all of the relationship refs
						//in the font obj as a unit, and it's not inefficient for our purposes to do so.
						//So for each font in the foreach loop over fontsToMerge we will update the [FontRelInfo].Rels
						//vector with all of the FontRelationshipType refs: c:font w:name="Arial Narrow" >	
						//<c:panose1 w:val="020B0506020202030204" />
						//<c:charset w:val="00" />
						//<c:family w:val="Swiss" />
						//<c:pitch w:val="variable" />
						//<c:embedRegular r:id="rId27" />embedRegular, embedBold, embedItalic, embedBoldItalic
						//<c:embedBold r:id="rId28" />
						//<c:sig w:usb0="00000287" w:usb1="00000000" w:usb2="00000000" w:usb3="00000000" w:csb0="0000009F" w:csb1="00000000" w:val="E0006AFF" />
						//</c:font>
						fontRelInfo.Rels.Add(srcRel);
					}
					srcChild = srcChild.NextSibling();
				}
			}
			
			//Iterate through our FontRelInfo dictionary and 
			//if the destination font table already contains a match,
			//update all of the font rels it contains, and update the FontRelInfo.Id
			//Otherwise, keep the ref ids the same as the original font part.
			foreach (KeyValuePair<string, FontRelInfo> kvp in relIdToFontPartDictionary)
			{
				string origRelId = kvp.Key;
				// Only a relationship id already used in the destination gets a fresh id;
				// otherwise the source id is reused as-is, and every font element sharing that id
				// is rewritten together through Rels.
				if (DocContainsFontId(origRelId))
				{
					FontRelInfo relFontInfo = kvp.Value;
					//update the id
					relFontInfo.Id = CreateNewFontPartId();
					for (int i = 0; i < relFontInfo.Rels.Count<FontRelationshipType>(); i++)
					{
						//update each font rel in the c:font elem
						relFontInfo.Rels[i].Id = relFontInfo.Id;
					}
				}
				//Now that we've possibly updated the FontRelInfo.Id (so that it doesn't clobber an 
				//existing id when added to the doc), add it to the dest fonttablepart.
				FontRelInfo dstRelFontInfo = kvp.Value;
				// Each source font part is added once per relationship id, even when several fonts
				// or embed variants reference it.
				AddFontPartToDoc(dstRelFontInfo.Part, dstRelFontInfo.Id);
			}
			
			
			//Now add all the font refs to the dest fonttablepart
			DocumentFormat.OpenXml.Wordprocessing.Fonts dstFonts = Doc.MainDocumentPart.FontTablePart.Fonts;
			foreach (KeyValuePair<string, Font> kvp in fontsToMerge)
			{
				//Append each Font to the dest fontTablePart
				dstFonts.AppendChild(kvp.Value);
			}
			
			//Have the file object save this part copy when
			//doing a save operation.
			m_file.AddPartToSave(Doc.MainDocumentPart.FontTablePart);
		}
		
		bool DocContainsFontId(string id)
		{
			// The id set is built lazily once from the destination font table; AddFontPartToDoc
			// relies on it already existing, so DocContainsFontId must run before any add.
			if (m_fontIdDict == null)
			{
				var fontTablePart = Doc.MainDocumentPart.FontTablePart;
				m_fontIdDict = new Dictionary<string, object>(fontTablePart.GetPartsOfType<FontPart>().Count());
				foreach (FontPart part in fontTablePart.GetPartsOfType<FontPart>())
				{
					m_fontIdDict.Add(fontTablePart.GetIdOfPart(part), null); // Just using a dictionary for fast lookup, don't need associated values
				}
			}
			return m_fontIdDict.ContainsKey(id);
		}
		
		void AddFontPartToDoc(FontPart part, string id)
		{
			Doc.MainDocumentPart.FontTablePart.AddPart(part, id);
			// Keeps the cached id set in step with the parts added, so later collision checks see
			// ids assigned during this merge.
			m_fontIdDict.Add(id, null); // Just using a dictionary for fast lookup, don't need associated values
		}
		
		bool DocContainsFont(Font font)
		{
			OpenXmlElement child = Doc.MainDocumentPart.FontTablePart.Fonts.FirstChild;
			while (child != null)
			{
				if ( (child as Font).Name.ToString() == font.Name.ToString() )
				{
					return true;
				}
				child = child.NextSibling();
			}
			return false;
		}
		
		string CreateNewFontPartId()
		{
			// Zero marks the counter as unseeded; the first call scans existing font part ids so
			// new ids start above the highest numeric "rIdN", e.g. existing rId3 and rId7 give
			// rId8 first.
			if (m_nNextFontPartId == 0)
			{
				m_nNextFontPartId = 1; // Inching up from zero.
				var fontTablePart = Doc.MainDocumentPart.FontTablePart;
				foreach (FontPart part in fontTablePart.GetPartsOfType<FontPart>())
				{
					string sId = fontTablePart.GetIdOfPart(part);
					int nId;
					// Ids not of the form "rId" followed by digits are ignored when seeding, so
					// they never raise the counter.
					if (ExtractRelId(sId, out nId) && m_nNextFontPartId <= nId)
						m_nNextFontPartId = nId + 1;
				}
			}

			// The counter advances after formatting, so successive calls yield "rId5", "rId6" and
			// so on without rescanning the font table.
			return "rId" + Convert.ToString(m_nNextFontPartId++);
		}

		private bool ExtractRelId(string sId, out int nId)
		{
			nId = 0;
			// Only a case-sensitive "rId" prefix is accepted; an id shorter than three characters
			// fails this compare and returns false.
			if (string.Compare("rId", 0, sId, 0, 3) == 0)
			{
				string sSecondPart = sId.Substring(3, sId.Length - 3);
				for (int i = 0; i < sSecondPart.Length; i++)
				{
					if (!Char.IsDigit(sSecondPart[i]))
						return false;
				}
				// A prefix with no digits leaves an empty string here, and a very long digit run
				// overflows Int32; both throw rather than return false.
				nId = Convert.ToInt32(sSecondPart);
				return true;
			}
			return false;
		}

		void MergeNumbering(DocxFormProc srcProc,
			Dictionary<string, StyleMerge> stylesToMerge, Dictionary<string, StyleMerge> stylesWithEffectsToMerge, MergeMaps mergeMaps)
		{
			NumberingDefinitionsPart srcNumberingPart = srcProc.Doc.MainDocumentPart.NumberingDefinitionsPart;
			if (srcNumberingPart == null)
				return;
			// A numbering part with no root element is treated the same as no numbering part at
			// all.
			if (srcNumberingPart is { Numbering: null })
				return;
			NumberingDefinitionsPart dstNumberingPart = Doc.MainDocumentPart.NumberingDefinitionsPart;
			if (dstNumberingPart == null)
			{
				string srcId = srcProc.Doc.MainDocumentPart.GetIdOfPart(srcNumberingPart);
				string dstId = CreateNewChildPartRelId(Doc.MainDocumentPart, srcId);
				dstNumberingPart = Doc.MainDocumentPart.AddNewPart<NumberingDefinitionsPart>(dstId);
				// A shallow clone copies only the root and its attributes; abstract and instance
				// definitions are added separately from the dictionaries.
				dstNumberingPart.Numbering = srcNumberingPart.Numbering.CloneNode(false) as Numbering;
			}

			Dictionary<int, AbstractNumMergeInfo> absNums = new Dictionary<int,AbstractNumMergeInfo>();
			foreach (KeyValuePair<int, AbstractNum> kvp in srcProc.m_abstractNumIdDict)
			{
				AbstractNum srcAbsNum = kvp.Value;
				AbstractNum dstAbsNum;
				int iNewId;
				//First check for name or nsid match
				if (srcAbsNum.AbstractNumDefinitionName != null && m_abstractNumNameDict.TryGetValue(srcAbsNum.AbstractNumDefinitionName.Val.Value, out iNewId)
					|| m_abstractNumNsidDict.TryGetValue(srcAbsNum.Nsid.Val.Value, out iNewId))
				{
					dstAbsNum = null;
				}
				else // it's a new abstract num
				{
					dstAbsNum = srcAbsNum.CloneNode(true) as AbstractNum;
					iNewId = GetNewAbstractNumId(srcAbsNum.AbstractNumberId.Value);
					dstAbsNum.AbstractNumberId.Value = iNewId;

					string sName = srcAbsNum.AbstractNumDefinitionName != null ? srcAbsNum.AbstractNumDefinitionName.Val.Value : null;
					// Empty names are not registered, so they never collide with each other in the
					// name lookup.
					if (sName != null && sName != "")
						m_abstractNumNameDict.Add(sName, iNewId);
					
					m_abstractNumNsidDict.Add(srcAbsNum.Nsid.Val.Value, iNewId);

					m_abstractNumIdDict.Add(iNewId, dstAbsNum);
				}
				AbstractNumMergeInfo mergeInfo = new AbstractNumMergeInfo(dstAbsNum);
				mergeInfo.NewId = iNewId;
				mergeInfo.OldId = srcAbsNum.AbstractNumberId.Value;
				// Keyed by the source id so numbering instances can be redirected from their
				// original abstract id.
				absNums.Add(srcAbsNum.AbstractNumberId.Value, mergeInfo);
			}

			Dictionary<int, NumMergeInfo> nums = new Dictionary<int,NumMergeInfo>();
			mergeMaps.NumMap = nums;
			foreach (KeyValuePair<int, NumberingInstance> kvp in srcProc.m_numIdDict)
			{
				NumberingInstance srcNumInst = kvp.Value;
				NumberingInstance dstNumInst = srcNumInst.CloneNode(true) as NumberingInstance;
				NumMergeInfo mergeInfo = new NumMergeInfo(dstNumInst);
				// Every numbering instance is copied, even when its abstract definition was
				// reused.
				int iNewId = GetNewNumId(srcNumInst.NumberID.Value);
				mergeInfo.NewId = iNewId;
				mergeInfo.OldId = srcNumInst.NumberID.Value;
				mergeInfo.NumberingInstance.NumberID.Value = mergeInfo.NewId;
				nums.Add(srcNumInst.NumberID.Value, mergeInfo);

				m_numIdDict.Add(mergeInfo.NewId, mergeInfo.NumberingInstance);
			}

			Dictionary<int, BulletMergeInfo> bullets = new Dictionary<int,BulletMergeInfo>();
			foreach (KeyValuePair<int, NumberingPictureBullet> kvp in srcProc.m_bulletIdDict)
			{
				NumberingPictureBullet srcBullet = kvp.Value;
				NumberingPictureBullet dstBullet = srcBullet.CloneNode(true) as NumberingPictureBullet;
				BulletMergeInfo mergeInfo = new BulletMergeInfo(dstBullet);
				int iNewId = GetNewBulletId(srcBullet.NumberingPictureBulletId.Value);
				mergeInfo.NewId = iNewId;
				mergeInfo.OldId = srcBullet.NumberingPictureBulletId.Value;
				mergeInfo.NumberingPictureBullet.NumberingPictureBulletId.Value = mergeInfo.NewId;
				// Keyed by the old id because levels still hold source picture bullet ids at this
				// point.
				bullets.Add(mergeInfo.OldId, mergeInfo);

				m_bulletIdDict.Add(mergeInfo.NewId, mergeInfo.NumberingPictureBullet);
			}
			
			//Now that we know all the new bullet rel IDs, and have built up a dictionary to hold them,
			//Iterate over the src DocNumberingPartParts to get their respective (new) rel ids, and add
			//any additional parts in the ID to dst numbering part.
			Dictionary<string, string> newIdDict = new Dictionary<string, string>();
			foreach (IdPartPair idPart in srcNumberingPart.Parts)
			{
				// An exact type check, so only plain image parts are copied; new relationship ids
				// are recorded for rewriting bullet image references.
				if (idPart.OpenXmlPart.GetType() == typeof(ImagePart))
				{
					ImagePart imgPart = idPart.OpenXmlPart as ImagePart;
					string oldId = idPart.RelationshipId;
					string newId = CreateNewNumberingPartRelId(dstNumberingPart, oldId);
					ImagePart newImgPart = dstNumberingPart.AddImagePart(imgPart.ContentType, newId);
					newImgPart.FeedData(imgPart.GetStream());
					newIdDict.Add(oldId, newId);
				}
			}
			
			//We need to update all the rel ids for picture bullets that were merged, referenced by a bullet list elem
			foreach (KeyValuePair<int, BulletMergeInfo> kvp in bullets)
			{
				BulletMergeInfo pictureBullMergeInfo = kvp.Value; //the dict is keyed by oldId, redundant
				OpenXmlElement firstLeaf;
				if (FindFirstLeaf(pictureBullMergeInfo.NumberingPictureBullet, out firstLeaf))
				{
					do
					{
						if (firstLeaf.GetType() == typeof(VML.ImageData))
						{
							VML.ImageData imgData = firstLeaf as VML.ImageData;
							string oldImgPartRef = imgData.RelationshipId.Value;
							string newImgPartRef = String.Empty;
							// References to images not copied above keep their original
							// relationship id.
							if (newIdDict.TryGetValue(oldImgPartRef, out newImgPartRef))
								imgData.RelationshipId.Value = newImgPartRef;
						}
					} while (FindDepthFirstNextNode(ref firstLeaf));
				}
			}
			
			//Update all the num def instance elements that reference an abstract def we've merged into the dest doc atm
			foreach (KeyValuePair<int, NumMergeInfo> kvp in nums)
			{
				NumberingInstance numDefInst = kvp.Value.NumberingInstance;
				AbstractNumMergeInfo absInfo;
				if (absNums.TryGetValue(numDefInst.AbstractNumId.Val.Value, out absInfo))
				{
					numDefInst.AbstractNumId.Val.Value = absInfo.NewId;	
				}
			}
			
			//Update all the the bullet list ids
			foreach (KeyValuePair<int, AbstractNumMergeInfo> kvp in absNums)
			{
				AbstractNum def = kvp.Value.AbstractNum;
				// Reused abstract definitions are skipped, so their levels keep the destination's
				// own bullet ids.
				if (def != null)
				{
					OpenXmlElement child = def.FirstChild;
					while (child != null)
					{
						if (child.GetType() == typeof(Level))
						{
							Level lvl = child as Level;
							BulletMergeInfo pictureBullMergeInfo;
							if (lvl.LevelPictureBulletId != null && bullets.TryGetValue(lvl.LevelPictureBulletId.Val.Value, out pictureBullMergeInfo))
							{
								lvl.LevelPictureBulletId.Val.Value = pictureBullMergeInfo.NewId;
							}
						}
						child = child.NextSibling();
					}
				}
			}
			
			//Now update styles referencing NumIDs to use actual values, because we will clobber the old (src) NumIDs with offsets.
			if (stylesToMerge != null)
			{
				UpdateNumIdsInStyles(stylesToMerge, nums);
			}
			if (stylesWithEffectsToMerge != null)
			{
				UpdateNumIdsInStyles(stylesWithEffectsToMerge, nums);
			}
		}

		private void UpdateNumIdsInStyles(Dictionary<string, StyleMerge> stylesToMerge, Dictionary<int, NumMergeInfo> numDict)
		{
			foreach (KeyValuePair<string, StyleMerge> kvp in stylesToMerge)
			{
				StyleMerge styleMerge = kvp.Value;
				if (styleMerge != null)
				{
					Style style = styleMerge.Style;
					OpenXmlElement firstLeaf;
					if (style != null && FindFirstLeaf(style, out firstLeaf))
					{
						do
						{
							if (firstLeaf.GetType() == typeof(NumberingId))
							{
								NumberingId numId = firstLeaf as NumberingId;
								int style_numId = numId.Val.Value;
								NumMergeInfo numInfo;
								// Ids left unchanged are skipped; only references whose instance
								// was renumbered are rewritten.
								if (numDict.TryGetValue(style_numId, out numInfo) && numInfo.NewId != numInfo.OldId)
								{
									//Update the num val in the style to use actual value
									numId.Val.Value = numInfo.NewId;
								}
							}
						} while (FindDepthFirstNextNode(ref firstLeaf));
					}
				}
			}
		}

		/// <summary>
		/// Rewrites numbering ids in the source body to the destination ids; only the main document
		/// is walked, so headers, footers and notes keep their values.
		/// </summary>
		void UpdateNumIdRefs(Dictionary<int, NumMergeInfo> numDict, WordprocessingDocument src)
		{
			OpenXmlElement firstLeaf;
			if (FindFirstLeaf(src.MainDocumentPart.Document, out firstLeaf))
			{
				do
				{
					if (firstLeaf.GetType() == typeof(NumberingId))
					{
						NumberingId numId = firstLeaf as NumberingId;
						int src_div_numId = numId.Val.Value;
						NumMergeInfo nmi;
						if (numDict.TryGetValue(src_div_numId, out nmi) && nmi.NewId != nmi.OldId)
						{
							//Update the num val in the document and divs to use the new Id
							numId.Val.Value = nmi.NewId;
						}
					}
				} while (FindDepthFirstNextNode(ref firstLeaf));
			}
		}

		string CreateNewNumberingPartRelId(NumberingDefinitionsPart dstNumberingPart, string sSuggestedId)
		{
			return CreateNewChildPartRelId(dstNumberingPart, sSuggestedId);
		}
	}
}
