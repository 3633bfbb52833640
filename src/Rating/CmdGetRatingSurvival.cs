/*
 * Sends the fields Data sets as the getRating request; ProcessCommand unwraps the reply's ratings
 * array and hands its rows to the callback.
 */
using System;
using Networking;
using UnityEngine;

namespace Rating
{
    /// <summary>
    /// Asks for the leaderboard of one score type: {"cmd":"getRating","type":…,"accountUid":…,"deviceId":…}.
    /// The reply {"cmd":"getRating","ratings":[{"scoreType":…,"userName":…,"score":…},…]} goes to the callback.
    /// </summary>
    public class CmdGetRatingSurvival : CommandProcessor
    {
        public int type;
        public string accountUid;
        public string deviceId;

        private readonly OnDataRecievedDelegate _callback;

        /// <summary>
        /// Only the reply's ratings key is read into this wrapper; JsonUtility skips the reply's
        /// cmd key, which has no field here.
        /// </summary>
        [Serializable]
        private class Reply
        {
            public GetRatingInfo[] ratings;
        }

        public CmdGetRatingSurvival(OnDataRecievedDelegate callback) : base("getRating")
        {
            _callback = callback;
        }

        /// <summary>
        /// Call before sending: type, accountUid and deviceId go out as keys of the request beside
        /// cmd.
        /// </summary>
        public void Data(int type, string accountUid, string deviceId)
        {
            this.type = type;
            this.accountUid = accountUid;
            this.deviceId = deviceId;
        }

        public override void ProcessCommand(string message)
        {
            _callback(JsonUtility.FromJson<Reply>(message).ratings);
        }
    }
}
