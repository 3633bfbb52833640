using System;

namespace Rating
{
    /// <summary>
    /// The reply to getRatingAll.
    /// </summary>
    [Serializable]
    public class GetRatingAllView
    {
    }
}
