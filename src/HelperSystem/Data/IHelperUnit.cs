namespace HelperSystem.Data
{
	/// <summary>
	/// One unit of the helper's config, known by the message it shows.
	/// </summary>
	public interface IHelperUnit
	{
		HelperMessageType GetHelperMessageID();
	}
}
