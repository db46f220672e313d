using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Quasavel.CodeReader.Core.Utils;

namespace Quasavel.CodeReader.Core.Communication
{
  /// <summary>
  /// This class builds and sends a simple xmlrpc response.
  /// </summary>
  public class SimpleXmlRpcResponse : SimpleXmlRpcMessage
  {
    /// <summary>
    /// Primary constructor for class for a successful simple xmlrpc response.
    /// </summary>
    /// <param name="commandName"></param>
    public SimpleXmlRpcResponse(string commandName)
      : base(commandName, null)
    {
      // Success responses always carry error number 0 and the success text.
      ErrorNumber = 0;
      ErrorMessage = SimpleXmlRpcStrings.Error_Success;
    }

    /// <summary>
    /// Alternative constructor for class for a successful simple xmlrpc response
    /// with returned data.
    /// </summary>
    /// <param name="commandName"></param>
    /// <param name="data"></param>
    public SimpleXmlRpcResponse(string commandName, List<string> data)
      : base(commandName, data)
    {
      ErrorNumber = 0;
      ErrorMessage = SimpleXmlRpcStrings.Error_Success;
    }

    /// <summary>
    /// Alternative constructor for class for an exceptional simple xmlrpc response.
    /// </summary>
    /// <param name="commandName"></param>
    /// <param name="errorNumber"></param>
    /// <param name="errorMessage"></param>
    /// <param name="data"></param>
    public SimpleXmlRpcResponse(
      string commandName,
      int errorNumber,
      string errorMessage,
      List<string> data = null)
      : base(commandName, data)
    {
      ErrorMessage = errorMessage;
      ErrorNumber = errorNumber;
    }

    /// <summary>
    /// Alternative constructor for class for an exceptional simple xmlrpc response.
    /// </summary>
    /// <param name="commandName"></param>
    /// <param name="exception"></param>
    public SimpleXmlRpcResponse(
      string commandName,
      SimpleXmlRpcException exception)
      : base(commandName, null)
    {
      // Responses built from an exception carry no data elements.
      ErrorMessage = exception.GetCombinedMessage();
      ErrorNumber = exception.ErrorNumber;
    }

    /// <summary>
    /// The simple xml-rpc error message string.
    /// </summary>
    public string ErrorMessage { get; private set; }

    /// <summary>
    /// The simple xml-rpc error number, using standard SiLA error numbers.
    /// </summary>
    public int ErrorNumber { get; private set; }

    /// <summary>
    /// Builds the top level XElement tree for the outgoing response.
    /// </summary>
    /// <returns></returns>
    protected override XElement BuildElementTree()
    {
      // The order is CommandName, CommandError, CommandErrorText, then Data1..n. The name and
      // error text are flattened to one line each.
      var xmlResponse = // <root>
        new XElement(XmlElementNameResponseRoot, // <IDReaderResponse>
            new XElement(XmlElementNameCommandName, ReplaceNewLines(this.CommandName)), // <CommandName>TestConnection</CommandName>
            new XElement(XmlElementNameErrorCode, ErrorNumber), // <CommandError>0</CommandError>
            new XElement(XmlElementNameErrorMessage, ReplaceNewLines(this.ErrorMessage)), // <CommandErrorText>success</CommandErrorText>
            CreateDataElementArray(Data)); // individual <Data1, Data2, etcD/> 
      return xmlResponse; // </IDReaderResponse>
    }

    /// <summary>
    /// Tries to parse a response string and build an equivalent XML response object if successful.
    /// </summary>
    /// <param name="xmlResponseString"></param>
    /// <param name="response"></param>
    /// <returns></returns>
    public static bool TryParse(string xmlResponseString, out SimpleXmlRpcResponse response)
    {
      // The response stays null whenever false is returned. Only direct children are checked and
      // the root name is not, so any root with these children parses.
      response = null;
      XElement xmlResponse;
      try
      {
        xmlResponse = XElement.Parse(xmlResponseString);
      }
      catch (Exception) // broad exception handling in lieu of documentation
      {
        return false;
      }

      var xmlCommandName = xmlResponse.Element(XmlElementNameCommandName);
      if (xmlCommandName == null)
      {
        return false;
      }

      XElement xmlCommandError = xmlResponse.Element(XmlElementNameErrorCode);
      if (xmlCommandError == null)
      {
        return false;
      }

      var xmlCommandErrorText = xmlResponse.Element(XmlElementNameErrorMessage);
      if (xmlCommandErrorText == null)
      {
        return false;
      }

      int errorCode;
      try
      {
        // Convert.ToInt32 uses the current culture and throws on empty, non-numeric or overflowing
        // text. Any of these yields false.
        errorCode = Convert.ToInt32(xmlCommandError.Value);
      }
      catch (Exception) // broad exception handling in lieu of documentation
      {
        return false;
      }

      // The error text is taken from a direct child. Data values are collected from all
      // descendants.
      response = new SimpleXmlRpcResponse(
        xmlCommandName.Value, errorCode, xmlCommandErrorText.Value, ParseData(xmlResponse));
      return true;
    }

    /// <summary>
    /// Applies the same checks as TryParse but throws. The code is 801 for bad XML, a missing error
    /// element or a non-numeric error code, and 802 for a missing command name.
    /// </summary>
    public static SimpleXmlRpcResponse Parse(string xmlResponseString)
    {
      XElement xmlResponse;
      try
      {
        xmlResponse = XElement.Parse(xmlResponseString);
      }
      catch (Exception ex) // broad exception handling in lieu of documentation
      {
        throw new SimpleXmlRpcException(
          801, SimpleXmlRpcStrings.Error_XmlSyntaxError_InvalidResponse, ex);
      }

      var xmlCommandName = xmlResponse.Element(XmlElementNameCommandName);
      if (xmlCommandName == null)
      {
        throw new SimpleXmlRpcException(
          802, SimpleXmlRpcStrings.Error_CommandNameNotFound);
      }

      XElement xmlCommandError = xmlResponse.Element(XmlElementNameErrorCode);
      if (xmlCommandError == null)
      {
        throw new SimpleXmlRpcException(
          801, SimpleXmlRpcStrings.Error_XmlSyntaxError_InvalidResponse);
      }

      int errorCode;
      try
      {
        errorCode = Convert.ToInt32(xmlCommandError.Value);
      }
      catch (Exception ex) // broad exception handling in lieu of documentation
      {
        throw new SimpleXmlRpcException(
          801, SimpleXmlRpcStrings.Error_XmlSyntaxError_InvalidResponse, ex);
      }

      var xmlCommandErrorText = xmlResponse.Element(XmlElementNameErrorMessage);
      if (xmlCommandErrorText == null)
      {
        throw new SimpleXmlRpcException(
          801, SimpleXmlRpcStrings.Error_XmlSyntaxError_InvalidResponse);
      }

      return new SimpleXmlRpcResponse(
        xmlCommandName.Value, errorCode, xmlCommandErrorText.Value, ParseData(xmlResponse));
    }
  }
}
