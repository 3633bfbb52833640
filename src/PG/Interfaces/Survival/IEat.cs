namespace PG.Interfaces.Survival
{
    /// <summary>Marks a creature that needs food (PlayerStats).</summary>
    public interface IEat
    {
    }
}
