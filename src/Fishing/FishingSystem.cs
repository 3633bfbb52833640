using System;
using GALMEZA.Patterns;

namespace Fishing
{
    /// <summary>
    /// The fishing: tells the helper when a fish waits for the player's tap and when the tap came.
    /// </summary>
    public class FishingSystem : Singleton<FishingSystem>
    {
        public static event Action OnTutorialWaitTap;
        public static event Action OnTutorialCompleteTap;

        public bool IsFishTutorualActive { get; private set; } = true;
    }
}
