namespace Comics.Data
{
    /// <summary>
    /// Where a slide's speech bubble stands; ComicsUIView types into the text container of the same position.
    /// </summary>
    public enum ComicsElementPositionType
    {
        Top,
        Bottom
    }
}
