namespace PlateUserControlMVVM
{
	/// <summary>
	/// One entry of a well's content list (<see cref="WellModel.LiquidList"/>), shown by the well's
	/// tooltip. Nothing in this control reads a member of it.
	/// </summary>
	public class WellContent
	{
	}
}
