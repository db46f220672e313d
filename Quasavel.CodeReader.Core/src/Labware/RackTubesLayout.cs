/*
 * Names rack tube layouts as fixed integers; an unset value defaults to Grid.
 */
namespace Quasavel.CodeReader.Core.Labware
{
	public enum RackTubesLayout
	{
		Grid = 0,
		HoneyComb = 1
	}

}
