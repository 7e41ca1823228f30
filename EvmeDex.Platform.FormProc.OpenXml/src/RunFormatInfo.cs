/*
 * Tracks nested forced character formatting for runs. Each property has a depth counter in
 * SDotCmdCharProps, and the font zoom has its own. Begin and End calls return true only on the
 * outermost transitions (0 to 1 and 1 to 0), so a caller can emit a formatting change only when
 * the effective state flips. A bitmask and a zoom flag separately record which properties have
 * been touched until they are cleared.
 */
namespace EvmeDex.Platform.FormProc.OpenXml
{
    class RunFormatInfo
    {
        SDotCmdCharProps m_props;
        /// <summary>
        /// Bits are set by both BeginCharProp and EndCharProp and removed only by ClearCharProp, so
        /// a bit means the property was touched, not that it is currently on.
        /// </summary>
        CharProp m_propSetFlags;
        /// <summary>
        /// Set by BeginFontZoom and by an EndFontZoom that has a matching Begin, and reset only by
        /// ClearZoomSet.
        /// </summary>
        bool m_isZoomSet;

        internal RunFormatInfo()
        {
            m_props = new SDotCmdCharProps();
            m_props.Clear();
            m_propSetFlags = 0;
            m_isZoomSet = false;
        }

        /// <summary>
        /// Copies the counters and the flags, so nesting state carries over into this instance.
        /// </summary>
        internal void Duplicate(RunFormatInfo info)
        {
            m_props.Assign(info.m_props);
            m_isZoomSet = info.m_isZoomSet;
            m_propSetFlags = info.m_propSetFlags;
        }

        /// <summary>
        /// For bold, the first call returns true (depth 0 to 1) and a nested second call returns
        /// false (1 to 2). A value with no case here, such as two flags OR-ed together, still sets
        /// its bits but changes no counter and returns false.
        /// </summary>
        internal bool BeginCharProp(CharProp prop)
        {
            m_propSetFlags |= prop;

            switch (prop)
            {
                case CharProp.CP_CAPS:
                    return (m_props._forcedCapsDepth++ == 0);
                case CharProp.CP_BOLD:
                    return (m_props._forcedBoldDepth++ == 0);
                case CharProp.CP_HIDDEN:
                    return (m_props._forcedHiddenDepth++ == 0);
                case CharProp.CP_ITALICS:
                    return (m_props._forcedItalicsDepth++ == 0);
                case CharProp.CP_SMALL_CAPS:
                    return (m_props._forcedSmallCapsDepth++ == 0);
                case CharProp.CP_UNDERLINE:
                    return (m_props._forcedUnderlineDepth++ == 0);
                case CharProp.CP_STRIKE:
                    return (m_props._forcedStrikeDepth++ == 0);
                case CharProp.CP_LCAPS:
                    return (m_props._forcedLeadingCapsDepth++ == 0);
                case CharProp.CP_TCAPS:
                    return (m_props._forcedTitleCapsDepth++ == 0);
            }

            return false;
        }

        internal bool IsForcedCharPropOn(CharProp prop)
        {
            // Reports off whenever the property's bit has been cleared, even if its depth counter
            // is still positive.
            if ((m_propSetFlags & prop) == 0)
                    return false;

            switch (prop)
            {
                case CharProp.CP_CAPS:
                    return (m_props._forcedCapsDepth > 0);
                case CharProp.CP_BOLD:
                    return (m_props._forcedBoldDepth > 0);
                case CharProp.CP_HIDDEN:
                    return (m_props._forcedHiddenDepth > 0);
                case CharProp.CP_ITALICS:
                    return (m_props._forcedItalicsDepth > 0);
                case CharProp.CP_SMALL_CAPS:
                    return (m_props._forcedSmallCapsDepth > 0);
                case CharProp.CP_UNDERLINE:
                    return (m_props._forcedUnderlineDepth > 0);
                case CharProp.CP_STRIKE:
                    return (m_props._forcedStrikeDepth > 0);
                case CharProp.CP_LCAPS:
                    return (m_props._forcedLeadingCapsDepth > 0);
                case CharProp.CP_TCAPS:
                    return (m_props._forcedTitleCapsDepth > 0);
            }

            return false;
        }

        /// <summary>
        /// Must be paired with an earlier BeginCharProp for the same property, because there is no
        /// floor at zero as in EndFontZoom. With depth 2, the first call returns false (2 to 1) and
        /// the second returns true (1 to 0).
        /// </summary>
        internal bool EndCharProp(CharProp prop)
        {
            m_propSetFlags |= prop;

            switch (prop)
            {
                case CharProp.CP_CAPS:
                    return (--m_props._forcedCapsDepth == 0);
                case CharProp.CP_BOLD:
                    return (--m_props._forcedBoldDepth == 0);
                case CharProp.CP_HIDDEN:
                    return (--m_props._forcedHiddenDepth == 0);
                case CharProp.CP_ITALICS:
                    return (--m_props._forcedItalicsDepth == 0);
                case CharProp.CP_SMALL_CAPS:
                    return (--m_props._forcedSmallCapsDepth == 0);
                case CharProp.CP_UNDERLINE:
                    return (--m_props._forcedUnderlineDepth == 0);
                case CharProp.CP_STRIKE:
                    return (--m_props._forcedStrikeDepth == 0);
                case CharProp.CP_LCAPS:
                    return (--m_props._forcedLeadingCapsDepth == 0);
                case CharProp.CP_TCAPS:
                    return (--m_props._forcedTitleCapsDepth == 0);
            }

            return false;
        }

        internal void ClearCharProp(CharProp prop)
        {
            m_propSetFlags &= ~prop;
        }

        internal bool IsCharPropSet(CharProp prop)
        {
            // Requires every bit in prop, so a combined mask is true only when all of its
            // properties are marked.
            return ((m_propSetFlags & prop) == prop);
        }

        /// <summary>
        /// Only the outermost call stores the percent. Begin(150) followed by Begin(200) keeps 150,
        /// and the second call returns false.
        /// </summary>
        internal bool BeginFontZoom(int percent)
        {
            m_isZoomSet = true;
            if (m_props._forcedZoomDepth++ == 0)
            {
                m_props._forcedZoom = percent;
                return true;
            }
            return false;
        }

        internal bool EndFontZoom()
        {
            // With no open zoom, this returns false and leaves the zoom flag and depth untouched.
            if (m_props._forcedZoomDepth <= 0)
                return false;
            m_isZoomSet = true;
            return (--m_props._forcedZoomDepth == 0);
        }

        internal bool IsFontZoomed()
        {
            // BeginFontZoom(0) counts as begun for the depth but not as zoomed.
            return (m_props._forcedZoomDepth > 0) && (m_props._forcedZoom != 0);
        }

        internal int GetFontZoom()
        {
            // After the last EndFontZoom, the stored percent remains but is hidden, and 0 is
            // returned.
            if (m_props._forcedZoomDepth <= 0)
                return 0;
            return m_props._forcedZoom;
        }

        internal bool IsZoomSet()
        {
            return m_isZoomSet;
        }

        internal void ClearZoomSet()
        {
            m_isZoomSet = false;
        }
    }
}
