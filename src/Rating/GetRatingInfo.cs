using System;

namespace Rating
{
    /// <summary>
    /// One leaderboard row of a getRating reply.
    /// </summary>
    [Serializable]
    public class GetRatingInfo
    {
        public int scoreType;
        public string userName;
        public int score;
    }
}
