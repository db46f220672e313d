/*
 * Exception carrying a version string; its message comes from the public static FormatMessage,
 * which can also be called on its own.
 */
using System;

namespace Quasavel.CodeReader.Core
{
    public class IncompatibleEasyCodeIIException : Exception
    {
        public IncompatibleEasyCodeIIException(String easyCodeVersion)
            : base(FormatMessage(easyCodeVersion))
        {
            EasyCodeVersion = easyCodeVersion;
        }

        public String EasyCodeVersion { get; set; }

        public static String FormatMessage(String easyCodeVersion)
        {
            return string.Format("Incompatible version '{0}' of EasyCodeII detected.", easyCodeVersion);
        }

    }
}
