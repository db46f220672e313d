using System;
using System.Xml.Serialization;

namespace Quasavel.SiLAServiceProvider.Plugin
{
    /// <summary>
    /// Used by <see cref="ISiLACommandDescription"/> to describe parameters
    /// </summary>
    public sealed class ParameterDescription
    {
        /// <summary>
        /// The name of the parameter
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// A minimum value for a parameter
        /// <remarks>Only used for SiLA commands</remarks>
        /// </summary>
        [XmlAttribute("minValue")]
        public int MinValue
        {
            // Reading this before a value is set throws InvalidOperationException, so callers
            // should check ShouldSerializeMinValue first, as XmlSerializer does.
            get { return minValue.Value; }
            set { minValue = value; }
        }
        // Workaround to only output minValue when set (see ShouldSerialize...() below).
        private int? minValue;

        /// <summary>
        /// XmlSerializer finds this method only by its exact name, ShouldSerialize plus the
        /// property name. Renaming either one makes it write minValue every time, and an unset
        /// value then throws.
        /// </summary>
        public bool ShouldSerializeMinValue()
        {
            return minValue.HasValue;
        }

        /// <summary>
        /// A maximum value for a parameter
        /// <remarks>Only used for SiLA commands</remarks>
        /// </summary>
        [XmlAttribute("maxValue")]
        public int MaxValue
        {
            // Like MinValue, reading this while unset throws.
            get { return maxValue.Value; }
            set { maxValue = value; }
        }
        // Workaround to only output maxValue when set (see ShouldSerialize...() below).
        private int? maxValue;

        public bool ShouldSerializeMaxValue()
        {
            return maxValue.HasValue;
        }

        /// <summary>
        /// With no name given, this attribute is written as "Type", capitalised unlike the others.
        /// </summary>
        [XmlAttribute]
        public string Type { get; set; }


        /// <summary>
        /// A short description of the parameter
        /// </summary>
        [XmlText]
        public string Description { get; set; }

        public ParameterDescription()
        {
            // Needed for deserialization
        }

        /// <summary>
        /// Create a parameter description
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="description">Short description</param>
        public ParameterDescription(string name, string description)
        {
            this.Name = name;
            this.Description = description;
        }
    }
}
