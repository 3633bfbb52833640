using System;
using Networking;
using UnityEngine;

namespace Rating
{
    /// <summary>
    /// Asks for the player's place in all ratings: {"cmd":"getRatingAll","accountUid":…,"name":…};
    /// the reply object goes to the callback as a GetRatingAllView.
    /// </summary>
    public class CmdGetRatingAll : CommandProcessor
    {
        public string accountUid;
        public string name;

        private readonly Action<GetRatingAllView> _callback;

        public CmdGetRatingAll(Action<GetRatingAllView> callback) : base("getRatingAll")
        {
            _callback = callback;
        }

        public void Data(string accountUid, string name)
        {
            this.accountUid = accountUid;
            this.name = name;
        }

        public override void ProcessCommand(string message)
        {
            _callback(JsonUtility.FromJson<GetRatingAllView>(message));
        }
    }
}
