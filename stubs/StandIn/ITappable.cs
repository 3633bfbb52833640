// Stand-in host API (not Unity's): what the host's `tap` command clicks (Button, Toggle).
namespace StandIn
{
    public interface ITappable
    {
        /// <summary>A click by the player: does what a pointer click does on the control.</summary>
        void Tap();
    }
}
