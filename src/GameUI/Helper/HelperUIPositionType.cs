namespace GameUI.Helper
{
	/// <summary>
	/// Where the helper's message box stands on the screen; the helper has one box per value, in this order.
	/// </summary>
	public enum HelperUIPositionType
	{
		Top,
		Center,
		Bottom
	}
}
