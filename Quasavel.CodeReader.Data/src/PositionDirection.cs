using System.Xml.Serialization;

namespace Quasavel.CodeReader.Data
{
    /// <summary>
    /// Corner taken as the origin for position numbering; Undefined (0) is the default for
    /// documents that set no value.
    /// </summary>
    public enum PositionDirection
    {
        Undefined = 0,
        TopLeft = 1,
        BottomRight = 2,

        // The same values under the names the core and the reader's "PositionDirection" parameter
        // use; documents keep the names above.
        [XmlIgnore] None = Undefined,
        [XmlIgnore] Unchanged = Undefined,
        [XmlIgnore] LeftToRight = TopLeft,
        [XmlIgnore] RightToLeft = BottomRight
    }
}
