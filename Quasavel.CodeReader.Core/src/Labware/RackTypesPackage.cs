/*
 * XML-serialized set of rack types; the Version attribute holds the file format version, and
 * CurrentVersion, 6, is what RackTypesPackageFile.Save stamps.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Quasavel.CodeReader.Core.Labware
{
    public class RackTypesPackage
    {
        public static readonly int CurrentVersion = 6;

        [XmlAttribute]
        public int Version { get; set; }

        public List<RackType> RackTypeCollection
        {
            get
            {
                return this._rackTypeCollection;
            }
            set
            {
                this._rackTypeCollection = value;
            }
        }

        /// <summary>
        /// Starts as an empty list, though the setter accepts null.
        /// </summary>
        private List<RackType> _rackTypeCollection = new List<RackType>();
    }
}
