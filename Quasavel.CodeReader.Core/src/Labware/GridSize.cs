/*
 * Rack tube grid dimensions and layout, written as XML attributes when serialized.
 */
using System.Xml.Serialization;

namespace Quasavel.CodeReader.Core.Labware
{
    public struct GridSize
    {
        [XmlAttribute]
        public int Rows { get; set; }

        [XmlAttribute]
        public int Cols { get; set; }

        [XmlAttribute]
        public int Positions { get; set; }

        [XmlAttribute]
        public RackTubesLayout Layout { get; set; }

        public GridSize(int rows, int cols)
            : this()
        {
            Rows = rows;
            Cols = cols;
            // Derived once here, e.g. 8 rows by 12 cols gives 96; later edits to Rows or Cols
            // leave Positions unchanged.
            Positions = rows*cols;
            Layout = RackTubesLayout.Grid;
        }
    }
}
