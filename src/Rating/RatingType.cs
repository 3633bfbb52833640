namespace Rating
{
    /// <summary>
    /// The server's score types, counted from 1 (the test screen uses dropdown index + 1).
    /// </summary>
    public enum RatingType
    {
        VIP = 1,
        SURVIVAL,
        HUNTERS,
        RESOURCE
    }
}
