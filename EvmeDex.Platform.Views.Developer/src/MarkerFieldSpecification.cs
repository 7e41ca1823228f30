/*
 * Holds the decision state for a format marker block. MarkerFieldType is the decision property
 * that picks the marker kind, and three writable value properties carry the extra data that only
 * font size and web link begin markers use. ApplyUpperPropertiesToDecisionTree reads an existing
 * marker field's type and sets the matching choice.
 */
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.FieldEditor;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer
{
  public class MarkerFieldSpecification : FieldSpecificationBase<FormatMarkerFieldType>
  {
    #region Constructors
    public MarkerFieldSpecification( IFieldSpecification parent )
        : base( parent, null )
    {
      // Starts at None, so no marker kind is chosen until a choice is set.
      MarkerFieldType = new FieldProperty<FormatMarkerFieldType>( FormatMarkerFieldType.None, this, parent, "MarkerFieldType" );
      DecisionProperty = MarkerFieldType;

      // Defaults are Increase, 0 percent and an empty link; each property is typed to the
      // begin-marker field class it belongs to.
      this.FontSizeChangeDirection = new WritableFieldProperty<FontSizeBeginMarkerField, Parser.Fields.FontSizeChangeDirection>(
                Parser.Fields.FontSizeChangeDirection.Increase, parent, "FontSizeChangeDirection", this );
      this.FontSizePercentChange = new WritableFieldProperty<FontSizeBeginMarkerField, int>( 0, parent, "FontSizePercentChange", this );
      this.WebLink = new WritableFieldProperty<WebLinkBeginMarkerField, string>( string.Empty, parent, "Link", this );

      this.AddValueProperty( this.FontSizeChangeDirection );
      this.AddValueProperty( this.FontSizePercentChange );
      this.AddValueProperty( this.WebLink );
    }
    #endregion Constructors

    #region IFieldSpecification implementation

    #region IFieldProperty properties
    public FieldProperty<FormatMarkerFieldType> MarkerFieldType { get; }
    public WritableFieldProperty<FontSizeBeginMarkerField, Parser.Fields.FontSizeChangeDirection> FontSizeChangeDirection { get; }
    public WritableFieldProperty<FontSizeBeginMarkerField, int> FontSizePercentChange { get; }
    public WritableFieldProperty<WebLinkBeginMarkerField, string> WebLink { get; }
    #endregion IFieldProperty properties

    #endregion IFieldSpecification implementation

    #region OtherPublicMethods
    public void ApplyUpperPropertiesToDecisionTree( MarkerField field )
    {
      FieldType markerType = field.FieldType;

      // Only the seven begin types listed map to a choice; any other type, such as
      // BeginListPunctuation, falls to default and leaves Choice as it was.
      switch( markerType )
      {
        case FieldType.BoldBegin:
          this.MarkerFieldType.Choice = FormatMarkerFieldType.Bold;
          break;

        case FieldType.AllCapsBegin:
          this.MarkerFieldType.Choice = FormatMarkerFieldType.AllCaps;
          break;

        case FieldType.SmallCapsBegin:
          this.MarkerFieldType.Choice = FormatMarkerFieldType.SmallCaps;
          break;

        case FieldType.StrikeBegin:
          this.MarkerFieldType.Choice = FormatMarkerFieldType.Strikethrough;
          break;

        case FieldType.ItalicsBegin:
          this.MarkerFieldType.Choice = FormatMarkerFieldType.Italic;
          break;

        case FieldType.UnderlineBegin:
          this.MarkerFieldType.Choice = FormatMarkerFieldType.Underline;
          break;

        case FieldType.WebLinkBegin:
          this.MarkerFieldType.Choice = FormatMarkerFieldType.WebLink;
          break;

        default:
          break;
      }
    }
    #endregion OtherPublicMethods
  }
}
