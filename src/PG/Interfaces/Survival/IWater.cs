namespace PG.Interfaces.Survival
{
    /// <summary>Marks a creature that needs water (PlayerStats).</summary>
    public interface IWater
    {
    }
}
