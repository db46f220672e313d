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
        BottomRight = 2
    }
}
