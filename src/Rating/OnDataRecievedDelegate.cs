/*
 * Receives the leaderboard rows a getRating reply carries.
 */
namespace Rating
{
    public delegate void OnDataRecievedDelegate(GetRatingInfo[] data);
}
