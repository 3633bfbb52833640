using UnityEngine;

namespace AI
{
    // The tamed animal's save, as XML under SmartAI.SMART_AI_KEY.
    public class TamedAnimalState
    {
        public AnimalState animalState;
        public float beastHungerLevel;
        public string prefabName;
        public Vector3 leaderPosition;
        public Quaternion leaderRotation;
        public Vector3 leaderScale;
        public bool inLoveState;
    }
}
