using System;
using System.Collections.Generic;

namespace Quasavel.CodeReader.Core.Labware
{
    /// <summary>
    /// Rack types in memory, looked up by settings string or by id. Each lookup returns the first
    /// match.
    /// </summary>
    public class RackTypeCatalog
    {
        private List<RackType> _rackTypeCollection = new List<RackType>();

        public List<RackType> RackTypeCollection
        {
            get
            {
                return _rackTypeCollection;
            }
            set
            {
                _rackTypeCollection = value;
            }
        }

        /// <summary>
        ///     Finds a <see cref="RackType" /> that would create the given <paramref name="easyCodeCodeSettings" />.
        /// </summary>
        /// <param name="easyCodeCodeSettings">EasyCodeII code settings to search for.</param>
        /// <returns>The found <see cref="RackType" /> or <value>null</value> if no matching <see cref="RackType" /> could be found.</returns>
        public RackType FindWithCodeSettings(String easyCodeCodeSettings)
        {
            // The comparison ignores case. A null search string matches only a rack type whose
            // settings are also null.
            RackType result = _rackTypeCollection.Find(m => String.Compare(easyCodeCodeSettings, m.EasyCodeCodeSettings, true) == 0);
            return result;
        }

        /// <summary>
        ///     Finds a <see cref="RackType" /> that would create the given <paramref name="easyCodeCodeSettings" />.
        /// </summary>
        /// <param name="easyCodeCodeSettings">EasyCodeII code settings to search for.</param>
        /// <param name="throwIfNull">If set to <value>true</value> an exception is thrown if no matching <see cref="RackType" /> is found.</param>
        /// <returns>The found <see cref="RackType" /> or <value>null</value> if no matching <see cref="RackType" /> could be found.</returns>
        public RackType FindWithCodeSettings(String easyCodeCodeSettings, bool throwIfNull)
        {
            // Without throwIfNull this returns null, the same as the overload with one argument.
            RackType rackType = FindWithCodeSettings(easyCodeCodeSettings);
            if (rackType == null)
            {
                if (throwIfNull)
                {
                    throw new RackTypeNotFoundException(
                        string.Format(
                            "No rack rackType found for specified easycode code settings '{0}'",
                            easyCodeCodeSettings));
                }
            }
            return rackType;
        }

        /// <summary>
        ///     Finds a <see cref="RackType" /> with the given <paramref name="easyCodeLabwareIdentificationSettings" />.
        /// </summary>
        /// <param name="easyCodeLabwareIdentificationSettings">EasyCodeII labware identification settings to search for.</param>
        /// <param name="throwIfNull">If set to <value>true</value> an exception is thrown if no matching <see cref="RackType" /> is found.</param>
        /// <returns>The found <see cref="RackType" /> or <value>null</value> if no matching <see cref="RackType" /> could be found.</returns>
        public RackType FindWithLabwareIdentificationSettings(String easyCodeLabwareIdentificationSettings, bool throwIfNull)
        {
            RackType result =
                _rackTypeCollection.Find(m => string.Compare(easyCodeLabwareIdentificationSettings, m.EasyCodeLabwareSettings, true) == 0);
            if (result == null)
            {
                if (throwIfNull)
                {
                    throw new RackTypeNotFoundException(
                        string.Format(
                            "No racktype found for specified easycode labware identification settings '{0}'",
                            easyCodeLabwareIdentificationSettings));
                }
            }
            return result;
        }

        public RackType FindWithRackTypeId(string rackTypeId, bool throwIfNull)
        {
            // Id matching is exact and case-sensitive, unlike the settings lookups.
            RackType result = _rackTypeCollection.Find(r => r.Id == rackTypeId);
            if (result == null)
            {
                if (throwIfNull)
                {
                    throw new RackTypeNotFoundException(string.Format("No racktype found for specified racktype id '{0}'", rackTypeId));
                }
            }
            return result;
        }
    }
}
