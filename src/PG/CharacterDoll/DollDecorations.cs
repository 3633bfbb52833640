namespace PG.CharacterDoll
{
    /// <summary>Body decorations the inventory doll can show.</summary>
    public enum DollDecorations
    {
        Tattoo
    }
}
