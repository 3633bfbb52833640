namespace Core.Models
{
    /// <summary>
    /// Attack kinds of the player's animator (its "AttackGlobalType" integer).
    /// </summary>
    public enum TypeBestiary
    {
        None,
        Spear
    }
}
