// Stand-in host API (not Unity's): what the host's `tap` command clicks (Button, Toggle) and what its `set` command moves (Slider, Dropdown).
namespace StandIn
{
    public interface ITappable
    {
        /// <summary>A click by the player: does what a pointer click does on the control.</summary>
        void Tap();
    }

    public interface ISettable
    {
        /// <summary>The player drags a slider to this value or picks the dropdown option at this index.</summary>
        void Set(float value);
    }
}
