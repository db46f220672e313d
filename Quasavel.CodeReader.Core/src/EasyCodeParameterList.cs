/*
 * Reads and writes the tube position direction inside an EasyCode parameter list, which is an
 * array of "name=value" strings, and parses single entries into bool, int, string or
 * PositionDirection values. FindTubesPositionDirection and SetTubesPositionDirection locate the
 * entry by its name prefix. The first reads the entry through ParsePositionDirection, and the
 * second writes the text from MapPositionDirectionToParameterValue, so a written value always
 * parses again. Every Parse method either stores a value and returns true, or logs an error and
 * throws EasyCodeInvalidDataException; none of them returns false.
 */
using System;
using Quasavel.CodeReader.Data;
using NLog;
using System.ComponentModel;

namespace Quasavel.CodeReader.Core
{
    ///////////////////////////////////////////////////////////////////////// 
    /// <summary>
    /// Exception class for EasyCode invalid data exception
    /// </summary>
    class EasyCodeInvalidDataException : Exception
    {
        public EasyCodeInvalidDataException(String message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// This class provides the complete EasyCode parameter list
    /// </summary>
    class EasyCodeParameterList
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        // Predefined EasyCode parameter constants
        protected const String ParameterName_TubesPositionDirection = "[Tubes].Labware.PositionDirection";

        /// <summary>
        /// Each defined member maps to its own name, which is exactly the suffix that
        /// ParsePositionDirection accepts, so values written by Create or Set read back unchanged
        /// through Find. A value outside the three members, such as a cast integer, reaches the
        /// default branch and throws InvalidEnumArgumentException.
        /// </summary>
        internal static string MapPositionDirectionToParameterValue(PositionDirection positionDirection)
        {
            switch (positionDirection)
            {
                case PositionDirection.Unchanged:
                    return "Unchanged";
                case PositionDirection.LeftToRight:
                    return "LeftToRight";
                case PositionDirection.RightToLeft:
                    return "RightToLeft";
#pragma warning disable 162
                default:
                    throw new InvalidEnumArgumentException(string.Format("Failed to map PositionDirection value '{0}'.", positionDirection));
#pragma warning restore 162
            }
        }

        internal static string CreateParameter_TubesPositionDirection(PositionDirection positionDirection)
        {
            // Example: LeftToRight yields "[Tubes].Labware.PositionDirection=LeftToRight".
            return ParameterName_TubesPositionDirection + "=" + MapPositionDirectionToParameterValue(positionDirection);
        }

        /// <summary>
        /// Returns Unchanged when no entry starts with the parameter name. Otherwise only the first
        /// matching entry is parsed and later duplicates are ignored. An entry with the name but an
        /// unknown value throws EasyCodeInvalidDataException instead of falling back to Unchanged.
        /// </summary>
        internal static PositionDirection FindTubesPositionDirection(String[] arrayBarcodeReadingParameter)
        {
            PositionDirection value = PositionDirection.Unchanged;
            for (int i = 0; i < arrayBarcodeReadingParameter.Length; i++)
            {
                String parameter = arrayBarcodeReadingParameter[i];
                // Matching is by prefix, so any entry that begins with the name counts, whatever
                // follows it.
                if (parameter.StartsWith(ParameterName_TubesPositionDirection))
                {
                    ParsePositionDirection(parameter, ref value);
                    break;
                }
            }
            return value;
        }

        /// <summary>
        /// The array is passed by ref because it may be replaced. An existing entry is overwritten
        /// in place in the caller's array, while a missing entry forces a new array one element
        /// longer with the entry appended last. Example: {"A=1"} with RightToLeft becomes {"A=1",
        /// "[Tubes].Labware.PositionDirection=RightToLeft"}, and a null list becomes a one-element
        /// array.
        /// </summary>
        internal static void SetTubesPositionDirection(ref String[] parameterList, PositionDirection newPositionDirection)
        {
            bool found = false;
            // Mapped before the list is touched, so an undefined enum value throws without
            // changing the list.
            String newPositionDirectionValue = MapPositionDirectionToParameterValue(newPositionDirection);
            if (parameterList != null)
            {
                for (int i = 0; i < parameterList.Length; i++)
                {
                    String parameter = parameterList[i];
                    if (parameter.StartsWith(ParameterName_TubesPositionDirection))
                    {
                        parameterList[i] = ParameterName_TubesPositionDirection + "=" + newPositionDirectionValue;
                        found = true;
                        // Only the first match is rewritten; later entries with the same prefix
                        // keep their old text.
                        break;
                    }
                }
            }
            if (!found)
            {
                if (parameterList != null)
                {
                    String[] newParameterList = new String[parameterList.Length + 1];
                    parameterList.CopyTo(newParameterList, 0);
                    parameterList = newParameterList;
                }
                else
                {
                    parameterList = new String[1];
                }
                parameterList[parameterList.Length - 1] = ParameterName_TubesPositionDirection + "=" + newPositionDirectionValue;
            }
        }


        // Utilities
        internal static bool ParseBool(String parameter, ref bool value)
        {
            // Only the end of the string is compared, and case matters: "=true" and "=yes" give
            // true, "=false" and "=no" give false, so "Flag=True" is rejected. The name before "="
            // is not checked.
            if (parameter.EndsWith("=true"))
                value = true;
            else if (parameter.EndsWith("=false"))
                value = false;
            else if (parameter.EndsWith("=yes"))
                value = true;
            else if (parameter.EndsWith("=no"))
                value = false;
            else
            {
                // The ref target is set to false before throwing, so a caller that catches the
                // exception sees false rather than its previous value.
                value = false;
                var message = String.Format("Failed to convert parameter '{0}' to bool.", parameter);
                Log.Error(message);
                throw new EasyCodeInvalidDataException(message);
            }
            return true;
        }
        internal static bool ParseInt(String parameter, ref int value)
        {
            // The last "=" splits name and value, so "X=Y=12" yields 12. The rest must parse
            // completely as an int, so "X=12 mm", an empty value or a number beyond the int range
            // throws.
            int equalSignPos = parameter.LastIndexOf('=');
            if (equalSignPos == -1)
            {
                value = 0;
                var message = String.Format("Failed to convert parameter '{0}' to int.", parameter);
                Log.Error(message);
                throw new EasyCodeInvalidDataException(message);
            }
            else
            {
                if (!int.TryParse(parameter.Substring(equalSignPos + 1), out value))
                {
                    value = 0;
                    var message = String.Format("Failed to convert parameter '{0}' to int.", parameter);
                    Log.Error(message);
                    throw new EasyCodeInvalidDataException(message);
                }
            }
            return true;
        }
        internal static bool ParseString(String parameter, ref String value)
        {
            // Unlike ParseInt, this splits at the first "=", so the value keeps any further "=".
            // For example, "Mask=A=B" yields "A=B", and "Name=" yields an empty string without
            // error.
            int equalSignPos = parameter.IndexOf('=');
            if (equalSignPos == -1)
            {
                value = String.Empty;
                var message = String.Format("Failed to convert parameter '{0}' to string.", parameter);
                Log.Error(message);
                throw new EasyCodeInvalidDataException(message);
            }
            else
                value = parameter.Substring(equalSignPos + 1);
            return true;
        }

        /// <summary>
        /// Recognises only the three texts that MapPositionDirectionToParameterValue writes,
        /// matched with case at the end of the string. On any other text the target is reset to
        /// Unchanged and the method throws.
        /// </summary>
        internal static bool ParsePositionDirection(String parameter, ref int value)
        {
            if (parameter.EndsWith("=Unchanged"))
                value = (int)PositionDirection.Unchanged;
            else if (parameter.EndsWith("=LeftToRight"))
                value = (int)PositionDirection.LeftToRight;
            else if (parameter.EndsWith("=RightToLeft"))
                value = (int)PositionDirection.RightToLeft;
            else
            {
                value = (int)PositionDirection.Unchanged;
                var message = String.Format("Failed to convert parameter '{0}' to PositonDirection.", parameter);
                Log.Error(message);
                throw new EasyCodeInvalidDataException(message);
            }
            return true;
        }

        /// <summary>
        /// Parses into an int and casts back, so the enum argument is assigned only when parsing
        /// succeeds.
        /// </summary>
        internal static bool ParsePositionDirection(String parameter, ref Data.PositionDirection positionDirection)
        {
            int value = 0;
            bool returnValue = ParsePositionDirection(parameter, ref value);
            positionDirection = (PositionDirection)value;
            return returnValue;
        }
    }
}
