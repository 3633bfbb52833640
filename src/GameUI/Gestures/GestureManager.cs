namespace GameUI.Gestures
{
	/// <summary>
	/// The gestures the helper's hand shows the player (HelperMessageData.Gesture); the hand's animator plays the state of that name.
	/// </summary>
	public class GestureManager
	{
		public enum GestureType
		{
			Tap,
			SwipeUp,
			SwipeDown,
			SwipeLeft,
			SwipeRight
		}
	}
}
