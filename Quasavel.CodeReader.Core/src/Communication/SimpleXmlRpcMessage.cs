using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Quasavel.CodeReader.Core.Utils;

namespace Quasavel.CodeReader.Core.Communication
{
  /// <summary>
  /// Base class for all simple xmlrpc commands and responses.
  /// </summary>
  public abstract class SimpleXmlRpcMessage
  {
    /// <summary>
    /// The root element name of a command.
    /// </summary>
    public const string XmlElementNameCommandRoot = "IDReaderCommand";

    /// <summary>
    /// The root element name of a response.
    /// </summary>
    public const string XmlElementNameResponseRoot = "IDReaderResponse";

    /// <summary>
    /// The element name that holds the command name.
    /// </summary>
    public const string XmlElementNameCommandName = "CommandName";

    /// <summary>
    /// The element name that holds the error code of a response.
    /// </summary>
    public const string XmlElementNameErrorCode = "CommandError";

    /// <summary>
    /// The element name that holds the error message of a response.
    /// </summary>
    public const string XmlElementNameErrorMessage = "CommandErrorText";

    /// <summary>
    /// The prefix of the numbered data element names (Data1, Data2, ...).
    /// </summary>
    public const string XmlElementNameData = "Data";

    /// <summary>
    /// The cached element tree of this message.
    /// </summary>
    private XElement _element;

    /// <summary>
    /// Primary constructor for class.
    /// </summary>
    /// <param name="commandName"></param>
    /// <param name="data"></param>
    protected SimpleXmlRpcMessage(string commandName, List<string> data)
    {
      // Data may be null. No data elements are then written, and ParamToString reports error 804.
      CommandName = commandName;
      Data = data;
    }

    /// <summary>
    /// Builds the top level XElement tree for the outgoing message.
    /// </summary>
    /// <returns></returns>
    protected abstract XElement BuildElementTree();

    /// <summary>
    /// The command name.
    /// </summary>
    public string CommandName { get; private set; }

    /// <summary>
    /// The data values of the message.
    /// </summary>
    public List<string> Data { get; private set; }

    /// <summary>
    /// Replaces carriage returns and line feeds with spaces.
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public static string ReplaceNewLines(string text)
    {
      // Null passes through, and XElement treats null content as an empty element.
      if (text == null)
      {
        return null;
      }
      // New strings are built only when a line break exists. Each CR and each LF becomes one
      // space, so "a\r\nb" becomes "a  b".
      if (text.IndexOfAny(LineChars) != -1)
      {
        text = text.Replace('\r', ' ').Replace('\n', ' ');
      }
      return text;
    }

    /// <summary>
    /// Writes the message to the given writer without formatting.
    /// </summary>
    /// <param name="writer"></param>
    public virtual void WriteTo(StreamWriter writer)
    {
      // DisableFormatting writes no indentation or line breaks between elements.
      Element.Save(writer, SaveOptions.DisableFormatting);
    }

    /// <summary>
    /// Returns the unformatted XML string of the message.
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      return Element.ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>
    /// Returns the XML string of the message.
    /// </summary>
    /// <param name="disableFormatting"></param>
    /// <returns></returns>
    public string ToXmlString(bool disableFormatting)
    {
      return Element.ToString(disableFormatting ? SaveOptions.DisableFormatting : SaveOptions.None);
    }

    /// <summary>
    /// The element tree of the message, built on first use.
    /// </summary>
    protected XElement Element
    {
      get
      {
        // The tree is built once and cached. Changes to the Data list after first use are not
        // reflected in it.
        if (_element == null)
        {
          _element = BuildElementTree();
        }
        return _element;
      }
    }

    /// <summary>
    /// Collects the values of the consecutively numbered data elements.
    /// </summary>
    /// <param name="doc"></param>
    /// <returns></returns>
    protected static List<string> ParseData(XElement doc)
    {
      // Matches Data1, Data2, ... in document order at any depth below the root. A gap or an
      // out-of-order element stops further matches. For example, Data2 before Data1 yields only
      // the Data1 value.
      var data = new List<string>();
      int number = 1;
      string name = XmlElementNameData + number;
      foreach (XElement element in doc.Descendants())
      {
        if (element.Name == name)
        {
          data.Add(element.Value);
          number++;
          name = XmlElementNameData + number;
        }
      }
      return data;
    }

    /// <summary>
    /// Creates the numbered data elements for the given values.
    /// </summary>
    /// <param name="dataArray"></param>
    /// <returns></returns>
    protected static XElement[] CreateDataElementArray(List<string> dataArray)
    {
      // Returns null for null input, which XElement ignores as content. For example, ["a", "b"]
      // gives <Data1>a</Data1><Data2>b</Data2>.
      XElement[] elements = null;
      if (dataArray != null)
      {
        elements = new XElement[dataArray.Count];
        for (int i = 0; i < elements.Length; i++)
        {
          string value = dataArray[i];
          value = ReplaceNewLines(value);
          elements[i] = new XElement(XmlElementNameData + (i + 1), value);
        }
      }
      return elements;
    }

    /// <summary>
    /// Returns the data value at the given index.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public string ParamToString(int index)
    {
      // The index is zero-based while element names are one-based, so index 0 reads Data1. A
      // missing or short list gives error 804.
      if ((Data == null) || (Data.Count < index + 1))
      {
        throw new SimpleXmlRpcException(804, SimpleXmlRpcStrings.Error_UnexpectedNumberOfData);
      }
      return Data[index];
    }

    /// <summary>
    /// Returns the data value at the given index as an integer.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public int ParamToInt(int index)
    {
      string value = ParamToString(index);
      try
      {
        // The invariant culture makes "1234" parse the same on every locale. Any failure,
        // including overflow, becomes error 805 naming the element, for example Data2 for index 1.
        return int.Parse(value, CultureInfo.InvariantCulture);
      }
      catch (Exception ex) // broad exception handling in lieu of documentation
      {
        throw new SimpleXmlRpcException(805,
          new ArgumentException(SimpleXmlRpcStrings.Error_UnexpectedDataValue, XmlElementNameData + (index + 1), ex));
      }
    }

    /// <summary>
    /// Returns the data value at the given index as a boolean.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public bool ParamToBool(int index)
    {
      string value = ParamToString(index);
      try
      {
        // Accepts "True" or "false" in any case with surrounding whitespace, but not "1" or "0".
        return bool.Parse(value);
      }
      catch (Exception ex) // broad exception handling in lieu of documentation
      {
        throw new SimpleXmlRpcException(805,
          new ArgumentException(SimpleXmlRpcStrings.Error_UnexpectedDataValue, XmlElementNameData + (index + 1), ex));
      }
    }

    /// <summary>
    /// The line break characters.
    /// </summary>
    private static readonly char[] LineChars = { '\r', '\n' };
  }
}
