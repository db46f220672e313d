using Quasavel.CodeReader.Data.Utils;

namespace Quasavel.CodeReader.Core.Utils
{
    public static class CloneHelper
    {
        /// <summary>
        /// Copies an object through its XML serialization, so members marked XmlIgnore are not
        /// copied and event subscribers are not carried over.
        /// </summary>
        public static T DeepClone<T>(T source)
        {
            return XmlSerializerHelper.DeserializeFromXmlString<T>(XmlSerializerHelper.SerializeToXmlString(source));
        }
    }
}
