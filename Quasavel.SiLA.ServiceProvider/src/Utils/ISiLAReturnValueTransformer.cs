using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceProvider.Utils
{
	/// <summary>
	///   Transforms SiLA API <see cref="SiLAReturnValue" /> objects to arbitrary .NET object types.<br />
	///   This primarily handles conversion of:
	///   <list type="bullet">
	///     <item>(packed) <see cref="SiLASingleResult" />s </item>
	///     <item>arrays containing packed <see cref="SiLASingleResult" />s</item>
	///     <item>(packed) <see cref="Sample" />s</item>
	///   </list>
	///   <br />
	///   For packed SiLA objects, the packer objects are unwrapped and their contents converted into the corresponding
	///   object type (i.e. <see cref="string" />, <see cref="int" />, ...).
	///   Sample objects are directly converted to SiLA sample objects (i.e. <see cref="Plate" />)
	/// </summary>
	interface ISiLAReturnValueTransformer
	{
		/// <summary>
		/// The return type is object, so callers have to cast the result to the type they expect
		/// from the command.
		/// </summary>
		object Transform(SiLAReturnValue returnValue);
	}
}
