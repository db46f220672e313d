/*
 * Names labware orientation methods as fixed integers; the default value zero is Disabled.
 */
namespace Quasavel.CodeReader.Core.Labware
{
	public enum LabwareOrientationMethod
	{
		Disabled = 0,
		FixOrientationTopLeft =1,
		FixOrientationBottomRight = 2,
		SideCodeA1TopLeft=3,
		SideCodeA1BottomRight=4,
		BottomCode=5,
		Contour=6,
		AskOperator=100,
		Cancel= 101
	}
}
