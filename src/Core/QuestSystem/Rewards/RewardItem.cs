/*
 * Base reward with a type label and a boxed value that Json.NET serializes despite its protected
 * access; subclasses override info, sprite and ApplyReward and set IsRewardApplied afterwards.
 */
using Newtonsoft.Json;

namespace Core.QuestSystem.Rewards
{
    public class RewardItem
    {
        public string RewardType;

        [JsonProperty]
        protected object _value { get; set; }
        public bool IsRewardApplied { get; protected set; }

        public RewardItem()
        {
        }

        public virtual string GetInfo()
        {
            return "dummy info";
        }

        public virtual object GetValue()
        {
            return _value;
        }

        public virtual string GetSprite()
        {
            return string.Empty;
        }

        public virtual void ApplyReward()
        {
        }
    }
}
