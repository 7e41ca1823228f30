using System;
using System.Collections.Generic;
using System.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc.OpenXml
{
	public partial class DocxFormProc : DocxBaseFormProc, INotesBroker, IDisposable
	{
		private void GetStylesToMerge(WordprocessingDocument src, out Dictionary<string, StyleMerge> stylesToMerge, out Dictionary<string, StyleMerge> stylesWithEffectsToMerge)
		{
			stylesToMerge = null;
			stylesWithEffectsToMerge = null;
			StyleDefinitionsPart srcStylePart = Doc.MainDocumentPart.StyleDefinitionsPart;

			// Map of style ids that have to be renamed when merged into this Document
      Dictionary<string, string> styleIdMap = new Dictionary<string, string>();
			if (null != srcStylePart && null != src.MainDocumentPart.StyleDefinitionsPart)
			{
				Styles dstStyles = srcStylePart.Styles;
				Styles srcStyles = src.MainDocumentPart.StyleDefinitionsPart.Styles;
				stylesToMerge = new Dictionary<string, StyleMerge>(srcStyles.Count());

				// First shallow run to see which styles need to be merged
				for (OpenXmlElement e = srcStyles.FirstChild; e != null; e = e.NextSibling())
				{
					if (e is Style)
					{
						var s = (Style)e;
						string sStyleId = s.StyleId;
						// A source style is copied only when the destination has no style with the
						// same name and type; a match already there is reused as it is. Ids
						// already queued for renaming are skipped.
						if (null == GetStyleFromDst(s.StyleName.Val, s.Type) && !styleIdMap.ContainsKey(sStyleId))
						{
							// This reserves the returned id in m_styleIdDict, so no later call in
							// the same merge can hand out the same id.
							string sNewId = GetUniqueDstStyleId(sStyleId);
							var sm = new StyleMerge(sNewId,
								e.CloneNode(true) as Style);
							stylesToMerge.Add(s.StyleId, sm);
							// Only ids that actually change go into styleIdMap, and only those
							// entries drive the reference remapping below.
							if (sStyleId != sNewId)
								styleIdMap.Add(sStyleId, sNewId);
						}
					}
				}
				// Second run through to update styles where they might reference new Ids that need to be changed
				foreach (KeyValuePair<string, StyleMerge> kvp in stylesToMerge)
				{
					var s = kvp.Value.Style;
					var linkedStyleVal = s.LinkedStyle;
					// A linked style is kept only if its partner is also being copied. Otherwise
					// the link is dropped, so the merged style never points at an id that is not
					// being copied with it.
					if (null != linkedStyleVal && !stylesToMerge.ContainsKey(linkedStyleVal.Val))
						s.LinkedStyle = null;
				}
			}
			if (stylesToMerge == null)
				stylesToMerge = new Dictionary<string, StyleMerge>();

			StylesWithEffectsPart dstStylesWithEffectsPart = this.Doc.MainDocumentPart.StylesWithEffectsPart;
			StylesWithEffectsPart srcStylesWithEffectsPart = src.MainDocumentPart.StylesWithEffectsPart;
			if (null != dstStylesWithEffectsPart && null != srcStylesWithEffectsPart)
			{
				Styles dstStyles = dstStylesWithEffectsPart.Styles;
				Styles srcStyles = srcStylesWithEffectsPart.Styles;
				stylesWithEffectsToMerge = new Dictionary<string, StyleMerge>(srcStyles.Count());

				// First shallow run to see which styles need to be merged
				for (OpenXmlElement e = srcStyles.FirstChild; e != null; e = e.NextSibling())
				{
					if (e is Style)
					{
						var s = (Style)e;
						string sStyleId = s.StyleId;
						// Ids already taken from the plain styles part are skipped, so each source
						// style id is merged and renamed only once across both parts.
						if (null == GetStyleFromDst(s.StyleName.Val, s.Type) && !styleIdMap.ContainsKey(sStyleId) && !stylesToMerge.ContainsKey(sStyleId))
						{
							string sNewId = GetUniqueDstStyleId(sStyleId);
							var sm = new StyleMerge(sNewId,
								e.CloneNode(true) as Style);
							stylesWithEffectsToMerge.Add(s.StyleId, sm);
							if (sStyleId != sNewId)
								styleIdMap.Add(sStyleId, sNewId);
						}
					}
				}
				// Second run through to update styles where they might reference new Ids that need to be changed
				foreach (KeyValuePair<string, StyleMerge> kvp in stylesToMerge)
				{
					var s = kvp.Value.Style;
					var linkedStyleVal = s.LinkedStyle;
					if (null != linkedStyleVal && !stylesToMerge.ContainsKey(linkedStyleVal.Val))
						s.LinkedStyle = null;
				}
				// Make sure we use the same style id for the style with and without effects
				foreach (KeyValuePair<string, StyleMerge> kvp in stylesToMerge)
				{
					StyleMerge s;
					if (stylesWithEffectsToMerge.TryGetValue(kvp.Key, out s))
						s.NewId = kvp.Value.NewId;
				}
			}
			if (stylesWithEffectsToMerge == null)
				stylesWithEffectsToMerge = new Dictionary<string, StyleMerge>();

			// Remap style references
			foreach (KeyValuePair<string, string> kvp in styleIdMap)
			{
				string sOldId = kvp.Key;
				string sNewId = kvp.Value;
				UpdateStyleRefsInDoc(sNewId, sOldId, src);
				UpdateStyleRefsInStyles(sNewId, sOldId, stylesToMerge);
				UpdateStyleRefsInStyles(sNewId, sOldId, stylesWithEffectsToMerge);
				UpdateStyleRefsInNumbering(sNewId, sOldId);
			}

			// Set new Ids on all the styles to merge into this document
			foreach (KeyValuePair<string, StyleMerge> kvp in stylesToMerge)
				kvp.Value.Style.StyleId = kvp.Value.NewId;
			foreach (KeyValuePair<string, StyleMerge> kvp in stylesWithEffectsToMerge)
				kvp.Value.Style.StyleId = kvp.Value.NewId;
		}

    /// <summary>
    /// This runs the same two passes as the first block of GetStylesToMerge for one styles
    /// collection. The caller owns both dictionaries, and this method adds to them.
    /// </summary>
    private void MergeStyles(Dictionary<string, StyleMerge> stylesToMerge, Styles srcStyles, Dictionary<string, string> styleIdMap)
    {
      // First shallow run to see which styles need to be merged
      for (OpenXmlElement e = srcStyles.FirstChild; e != null; e = e.NextSibling())
      {
        if (e is Style)
        {
          var s = (Style)e;
          string sStyleId = s.StyleId;
          if (null == GetStyleFromDst(s.StyleName.Val, s.Type) && !styleIdMap.ContainsKey(sStyleId))
          {
            string sNewId = GetUniqueDstStyleId(sStyleId);
            var sm = new StyleMerge(sNewId,
              e.CloneNode(true) as Style);
            stylesToMerge.Add(s.StyleId, sm);
            if (sStyleId != sNewId)
              styleIdMap.Add(sStyleId, sNewId);
          }
        }
      }
      // Second run through to update styles where they might reference new Ids that need to be changed
      foreach (KeyValuePair<string, StyleMerge> kvp in stylesToMerge)
      {
        var s = kvp.Value.Style;
        var linkedStyleVal = s.LinkedStyle;
        if (null != linkedStyleVal && !stylesToMerge.ContainsKey(linkedStyleVal.Val))
          s.LinkedStyle = null;
      }
    }

		/// <summary>
		/// Matching is by display name and style type, not by id. Two styles with the same name but
		/// different types count as distinct.
		/// </summary>
		private Style GetStyleFromDst(string styleName, StyleValues type)
		{
			var dstStyles = Doc.MainDocumentPart.StyleDefinitionsPart.Styles;
			for (OpenXmlElement e = dstStyles.FirstChild; e != null; e = e.NextSibling())
			{
				if (e.GetType() == typeof(Style))
				{
					Style s = e as Style;
					if (s.StyleName.Val.Value == styleName && s.Type.Value == type)
						return s;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns suggestedId when it is free, or else the first free id of the form
		/// suggestedId_N. The result is always recorded as used.
		/// </summary>
		private string GetUniqueDstStyleId(string suggestedId)
		{
			// If styleIdDict doesn't exist yet, create it and add style Ids from 
      // this doc to the dictionary
      if (m_styleIdDict == null)
      {
        m_styleIdDict = new Dictionary<string, object>();

        if (null != Doc.MainDocumentPart.StyleDefinitionsPart)
          AddStylesToStylesDict(Doc.MainDocumentPart.StyleDefinitionsPart.Styles);
        if (null != Doc.MainDocumentPart.StylesWithEffectsPart && null != Doc.MainDocumentPart.StylesWithEffectsPart.Styles)
          AddStylesToStylesDict(Doc.MainDocumentPart.StylesWithEffectsPart.Styles);
      }

			// Start with the suggested Id
			var sNewStyleId = suggestedId;

			// If the suggested Id is already used, try another Id until we find one that
			// is unique.
			int i = 1;
			// The suffix is always added to the original suggestion, never to a previous attempt.
			// With "Heading1" and "Heading1_1" taken, the result is "Heading1_2".
			while (m_styleIdDict.ContainsKey(sNewStyleId))
			{
				// Add the number to the suggested Id as an unused suggestion, 
				// and increment the number to try if that one is used
				sNewStyleId = suggestedId + "_" + i.ToString();
				++i;
			}

			// Add new unique style Id to the dictionary and return it
			m_styleIdDict.Add(sNewStyleId, null);
			return sNewStyleId;
		}

		/// <summary>
		/// Ids that appear in both the plain and the with-effects parts are recorded once.
		/// </summary>
		private void AddStylesToStylesDict(Styles styles)
		{
			if (null == styles)
				return;

			for (OpenXmlElement e = styles.FirstChild; e != null; e = e.NextSibling())
			{
				if (e.GetType() == typeof(Style))
				{
					var s = e as Style;
					var sStyleId = s.StyleId.Value;
					if (!m_styleIdDict.ContainsKey(sStyleId))
						m_styleIdDict.Add(sStyleId, null);
				}
			}
		}

		/// <summary>
		/// Only linkedStyle, basedOn and next are rewritten. Any other style reference inside a
		/// style keeps its old id.
		/// </summary>
		private void UpdateStyleRefsInStyles(string sNewId, string sOldId, Dictionary<string, StyleMerge> stylesToMerge)
		{
			// Update style references in styles that are being merged into this doc
			foreach (KeyValuePair<string, StyleMerge> kvp in stylesToMerge)
			{
				// Style being merged
				Style s = kvp.Value.Style;
				// Update linkedStyle
        if (null != s.LinkedStyle && s.LinkedStyle.Val == sOldId)
          s.LinkedStyle.Val = sNewId;
				// Update basedOn
        if (null != s.BasedOn && s.BasedOn.Val == sOldId)
          s.BasedOn.Val = sNewId;
				// Update nextParagraphStyle
        if (null != s.NextParagraphStyle && s.NextParagraphStyle.Val == sOldId)
          s.NextParagraphStyle.Val = sNewId;
			}
		}

    /// <summary>
    /// This walks every leaf of the source body depth-first. Only paragraph, run and table style
    /// references are rewritten.
    /// </summary>
    private void UpdateStyleRefsInDoc(string sNewId, string sOldId, WordprocessingDocument src)
    {
      OpenXmlElement node;
      // Update style references in document
      if (FindFirstLeaf(src.MainDocumentPart.Document, out node))
      {
        do
        {
          Type elemType = node.GetType();
          if (elemType == typeof(ParagraphStyleId))
          {
            ParagraphStyleId paraStyleId = node as ParagraphStyleId;
            if (paraStyleId.Val == sOldId)
              paraStyleId.Val = sNewId;
          }
          else if (elemType == typeof(RunStyle))
          {
            RunStyle runStyle = node as RunStyle;
            if (runStyle.Val == sOldId)
              runStyle.Val = sNewId;
          }
          else if (elemType == typeof(TableStyle))
          {
            TableStyle tableStyle = node as TableStyle;
            if (tableStyle.Val == sOldId)
              tableStyle.Val = sNewId;
          }
        } while (FindDepthFirstNextNode(ref node));
      }
    }

    // According to spec, numbering styles have a "well-known" style id that does not change.
    // This means the user cannot use the style name to find the style. To work around this,
    // we're changing the style "internalId" instead and update all references.
    private void UpdateStyleRefsInNumbering(string sNewId, string sOldId)
    {
      // A document without a numbering part has no numbering style links to update.
      var numPart = Doc.MainDocumentPart.NumberingDefinitionsPart;
      if (null == numPart)
        return;

      var n = numPart.Numbering.FirstChild;
      while (null != n)
      {
        if (n.GetType() == typeof(AbstractNum))
        {
          var abs = n as AbstractNum;
          // Both styleLink and numStyleLink on each abstract numbering definition may name the
          // renamed style, so both are checked.
          var styleLink = abs.StyleLink;
          var numStyleLink = abs.NumberingStyleLink;
          if (null != styleLink && styleLink.Val == sOldId)
            styleLink.Val = sNewId;
          if (null != numStyleLink && numStyleLink.Val == sOldId)
            numStyleLink.Val = sNewId;
        }
        n = n.NextSibling();
      }
    }

    public void Purge(WordprocessingDocument doc)
    {
    }

		// Structure to hold a bookmark's Name and Id
		private class BkmkInfo
		{
			private string m_name;
			private string m_id;

			public BkmkInfo()
			{
				Clear();
			}

			public void Clear()
			{
				m_id = "";
				m_name = "";
			}

			public bool IsClear()
			{
				return (m_id == "" && m_name == "");
			}

			public string Name
			{
				get { return m_name; }
				set { m_name = value; }
			}

			public string Id
			{
				get { return m_id; }
				set { m_id = value; }
			}
		}

		// Structure to hold a FontPart and supporting info
		private class FontRelInfo
		{
			private string m_id;
			private FontPart m_part;
			private List<FontRelationshipType> m_rels;

			public FontRelInfo(string id, FontPart part)
			{
				m_id = id;
				m_part = part;
				m_rels = new List<FontRelationshipType>();
			}

			public string Id
			{
				get { return m_id; }
				set { m_id = value; }
			}

			public FontPart Part { get { return m_part; } }

			public List<FontRelationshipType> Rels { get { return m_rels; } }

			public void AddRel(FontRelationshipType rel) { m_rels.Add(rel); }
		}

		/// <summary>
		/// Holds an old and a new numeric id for a numbering item being merged. OldId stays 0
		/// unless it is set.
		/// </summary>
		private class BaseMergeInfo
		{
			protected Int32 m_nOldId;
			protected Int32 m_nNewId;

			internal Int32 NewId
			{
				get { return m_nNewId; }
				set { m_nNewId = value; }
			}
			internal Int32 OldId
			{
				get { return m_nOldId; }
				set { m_nOldId = value; }
			}

			public BaseMergeInfo(){}
		}

		private class AbstractNumMergeInfo : BaseMergeInfo
		{
			private AbstractNum m_abstractNum;

			/// <summary>
			/// The new id starts as the source abstractNumId. It is 0 when no definition is given.
			/// </summary>
			internal AbstractNumMergeInfo(AbstractNum abstractNum)
			{
        m_abstractNum = abstractNum;
        if (null != m_abstractNum)
          m_nNewId = abstractNum.AbstractNumberId.Value;
        else m_nNewId = 0;
			}

			internal AbstractNum AbstractNum
			{
				get { return m_abstractNum; }
			}
		}

		private class NumMergeInfo : BaseMergeInfo
		{
			private NumberingInstance m_num;

			/// <summary>
			/// The new id starts as the source numId. It is 0 when no instance is given.
			/// </summary>
			internal NumMergeInfo(NumberingInstance num)
			{
        m_num = num;
        if (null != m_num)
          m_nNewId = num.NumberID.Value;
        else m_nNewId = 0;
			}

			internal NumberingInstance NumberingInstance
			{
				get { return m_num; }
			}
		}

		/// <summary>
		/// Unlike the other merge infos, the ids here are left at 0 by the constructor.
		/// </summary>
		private class BulletMergeInfo : BaseMergeInfo
		{
			private NumberingPictureBullet m_bullet;

			internal BulletMergeInfo(NumberingPictureBullet bullet)
			{
				m_bullet = bullet;
			}

			internal NumberingPictureBullet NumberingPictureBullet
			{
				get { return m_bullet; }
			}
		}

		// Keeping track of all headers and footers that are *actually* in the doc
    internal class HdrFtrInfo
    {
      private HeaderFooterReferenceType[] hdrFtrRefs;
      public TitlePage titlePage;

      public HdrFtrInfo()
      {
        // This holds six slots: three header types times three footer types. An empty slot means
        // that reference is not in the document.
        hdrFtrRefs = new HeaderFooterReferenceType[(int)HdrFtrIndexes.Count];
        titlePage = null;
      }

      public void SetHeaderFooterRef<T>(T hdrFtrRef, HeaderFooterValues type) where T : HeaderFooterReferenceType
      {
        hdrFtrRefs[(int)GetHdrFtrIndex<T>(type)] = hdrFtrRef;
      }

      public T GetHeaderFooterRef<T>(HeaderFooterValues type) where T : HeaderFooterReferenceType
      {
        return (T)hdrFtrRefs[(int)GetHdrFtrIndex<T>(type)];
      }

      private HdrFtrIndexes GetHdrFtrIndex<T>(HeaderFooterValues type) where T : HeaderFooterReferenceType
      {
        // Count serves as a "not found" marker here. It is never returned.
        HdrFtrIndexes index = HdrFtrIndexes.Count;
        if (typeof(T) == typeof(HeaderReference))
        {
          if (type == HeaderFooterValues.Default)
            index = HdrFtrIndexes.Start;
          else if (type == HeaderFooterValues.Even)
            index = HdrFtrIndexes.EvenHdr;
          else if (type == HeaderFooterValues.First)
            index = HdrFtrIndexes.FirstHdr;
        }
        else if (typeof(T) == typeof(FooterReference))
        {
          if (type == HeaderFooterValues.Default)
            index = HdrFtrIndexes.StartFtr;
          else if (type == HeaderFooterValues.Even)
            index = HdrFtrIndexes.EvenFtr;
          else if (type == HeaderFooterValues.First)
            index = HdrFtrIndexes.FirstFtr;
        }

        // A type other than HeaderReference or FooterReference, or an unlisted HeaderFooterValues,
        // throws. It never writes outside the array.
        if (index == HdrFtrIndexes.Count)
          throw new ArgumentException("Unexpected type.", "T");

        return index;
      }
    }

		/// <summary>
		/// These are old-to-new id maps for each kind of item renumbered during a merge. Each
		/// starts empty.
		/// </summary>
		private class MergeMaps
		{
			internal Dictionary<Int32, NumMergeInfo> NumMap { get; set; } = new Dictionary<Int32, NumMergeInfo>();
			internal Dictionary<String, String> CommentMap { get; set; } = new Dictionary<String, String>();
			internal Dictionary<Int64, Int64> FootnoteMap { get; set; } = new Dictionary<Int64, Int64>();
			internal Dictionary<Int64, Int64> EndnoteMap { get; set; } = new Dictionary<Int64, Int64>();
			internal Dictionary<string, string> BookmarkMap { get; set; } = new Dictionary<string, string>();
			internal Dictionary<string, string> DocPartIDMap { get; set; } = new Dictionary<string, string>();
		}		

		/// <summary>
		/// Pairs a cloned source style with the id it will have in the destination. NewId can be
		/// overwritten to line up the plain and with-effects copies.
		/// </summary>
		private class StyleMerge
		{
			private string m_sNewId;
			private Style m_style;

			internal StyleMerge(string sNewId, Style style)
			{
				m_sNewId = sNewId;
				m_style = style;
			}

			internal string NewId
			{
				get { return m_sNewId; }
				set { m_sNewId = value; }
			}

			internal Style Style
			{
				get { return m_style; }
			}
		}

		/// <summary>
		/// Holds drawing ids (cNvPr and docPr) mapped to the elements that carry them.
		/// </summary>
		private struct DocIDInfo
		{
			public Dictionary<UInt32, OpenXmlElement> cNvPrIDs;
			public Dictionary<UInt32, OpenXmlElement> docPrIDs;
		}

    /// <summary>
    /// Specifies the type of file.
    /// </summary>
    public enum FileType
    {
      /// <summary>
      /// WordprocessingML
      /// </summary>
      WordprocessingML,
      /// <summary>
      /// Rich Text Format
      /// </summary>
      Rtf,
      /// <summary>
      /// Microsoft Word Document format
      /// </summary>
      Doc,
      /// <summary>
      /// Microsoft text format
      /// </summary>
      Txt,
      /// <summary>
      /// Unable to identify type from file content
      /// </summary>
      Unknown
    }
	}
}
