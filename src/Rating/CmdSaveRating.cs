/*
 * Sends the player's ids and counters, set by Data, as the saveRating request and passes the
 * reply's result flag to the callback.
 */
using System;
using Networking;
using UnityEngine;

namespace Rating
{
    /// <summary>
    /// Uploads the player's counters: {"cmd":"saveRating","deviceId":…,"resource":…,"extra":…}.
    /// The reply {"cmd":"saveRating","result":true} goes to the callback.
    /// </summary>
    public class CmdSaveRating : CommandProcessor
    {
        /// <summary>
        /// JsonUtility writes every public field, so all nine values set in Data go out as keys of
        /// the request.
        /// </summary>
        public string deviceId;
        public string accountUid;
        public string name;
        public string lang;
        public int vip;
        public int survival;
        public int hunters;
        public int resource;
        public int extra;

        private readonly Action<bool> _callback;

        /// <summary>
        /// Only result is read; a reply without that key leaves it false, the bool default.
        /// </summary>
        [Serializable]
        private class Reply
        {
            public bool result;
        }

        public CmdSaveRating(Action<bool> callback) : base("saveRating")
        {
            _callback = callback;
        }

        /// <summary>
        /// Must run before sending; each argument is stored in the field of the same name.
        /// </summary>
        public void Data(string deviceId, string accountUid, string name, string lang, int vip, int survival, int hunters, int resource, int extra)
        {
            this.deviceId = deviceId;
            this.accountUid = accountUid;
            this.name = name;
            this.lang = lang;
            this.vip = vip;
            this.survival = survival;
            this.hunters = hunters;
            this.resource = resource;
            this.extra = extra;
        }

        public override void ProcessCommand(string message)
        {
            _callback(JsonUtility.FromJson<Reply>(message).result);
        }
    }
}
