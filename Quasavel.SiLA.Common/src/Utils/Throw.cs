/*
 * Guard helpers that throw for bad arguments; IfNullEmptyOrWhitespace runs the null check first,
 * so null gives ArgumentNullException and an empty or whitespace-only string gives
 * ArgumentException with an empty message.
 */
using System;
using System.Linq;

namespace Quasavel.SiLA.Common.Utils
{
    internal static class Throw
    {
        public static void IfNullEmptyOrWhitespace(string argument, string argumentName)
        {
            IfNull(argument, argumentName);
            if (argument == string.Empty || argument.All(char.IsWhiteSpace))
            {
                throw new ArgumentException("", argumentName);
            }
        }

        public static void IfNull(object argument, string argumentName)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }
    }
}
