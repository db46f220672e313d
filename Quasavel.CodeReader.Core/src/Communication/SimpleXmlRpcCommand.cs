using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Quasavel.CodeReader.Core.Utils;

namespace Quasavel.CodeReader.Core.Communication
{
  /// <summary>
  /// This class builds and sends a simple xmlrpc command.
  /// </summary>
  public class SimpleXmlRpcCommand : SimpleXmlRpcMessage
  {
    /// <summary>
    /// Primary constructor for class.
    /// </summary>
    /// <param name="commandName"></param>
    public SimpleXmlRpcCommand(string commandName)
      : base(commandName, null)
    { }

    /// <summary>
    /// Constructor for class.
    /// </summary>
    /// <param name="commandName"></param>
    /// <param name="data"></param>
    public SimpleXmlRpcCommand(string commandName, List<string> data)
      : base(commandName, data)
    { }

    /// <summary>
    /// Constructor for class.
    /// </summary>
    /// <param name="commandName"></param>
    /// <param name="data"></param>
    public SimpleXmlRpcCommand(string commandName, params string[] data)
      : base(commandName, new List<string>(data))
    { }

    /// <summary>
    /// Parses a simple XML-RPC command string, and returns an equivalent
    /// XML-RPC command object.
    /// </summary>
    /// <param name="xmlCommandString"></param>
    /// <returns></returns>
    public static SimpleXmlRpcCommand Parse(string xmlCommandString)
    {
      // The root element name is not checked. Only a direct CommandName child is required.
      // Malformed XML gives 801 with the parser exception as inner; a missing name gives 802.
      XElement xmlCommand;
      try
      {
        xmlCommand = XElement.Parse(xmlCommandString);
      }
      catch (Exception ex) // broad exception handling in lieu of documentation
      {
        throw new SimpleXmlRpcException(
          801, SimpleXmlRpcStrings.Error_XmlSyntaxError_InvalidCommand, ex);
      }
      var xmlCommandName = xmlCommand.Element(XmlElementNameCommandName);
      if (xmlCommandName == null)
      {
        throw new SimpleXmlRpcException(
          802, SimpleXmlRpcStrings.Error_CommandNameNotFound);
      }

      return new SimpleXmlRpcCommand(xmlCommandName.Value, ParseData(xmlCommand));
    }

    /// <summary>
    /// Builds the top level XElement tree for the outgoing response.
    /// </summary>
    /// <returns></returns>
    protected override XElement BuildElementTree()
    {
      // Commands have no error elements, only CommandName followed by Data1..n.
      var xmlCommand =
        new XElement(XmlElementNameCommandRoot,
            new XElement(XmlElementNameCommandName, ReplaceNewLines(CommandName)),
            CreateDataElementArray(Data));
      return xmlCommand;
    }
  }
}
