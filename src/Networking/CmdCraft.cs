using System;
using System.Collections.Generic;
using Craft;
using GameItems;
using UnityEngine;

namespace Networking
{
    /// <summary>
    /// A craft request to the multiplayer server (plain JSON): "craft" starts one (id, count, seconds per item,
    /// and per ingredient what the recipe needs and what the player has), "lastCraft" asks for the craft still
    /// running, "getItemData" takes the finished item, "breakCraft" cancels it. The reply with the same cmd
    /// goes to the callback.
    /// </summary>
    public class CmdCraft : CommandProcessor
    {
        [Serializable]
        public class Ingredient
        {
            public int id;
            public int need;
            public int have;
        }

        [Serializable]
        public class Reply
        {
            public int id;                      // the item (0: no craft running)
            public int count;
            public int time;                    // craft: seconds of the whole craft; lastCraft: seconds per item
            public float currentTime;           // lastCraft: seconds already crafted
            public bool isSuccess;
            public List<ItemData> changedItems; // craft: the spent items with the player's counts left
            public List<ItemDataInfo> items;    // breakCraft: the items given back
        }

        public string deviceId;
        public int id;
        public int count;
        public float time;
        public List<Ingredient> items = new List<Ingredient>();

        private readonly Action<Reply> _callback;

        public CmdCraft(string commandName, Action<Reply> callback) : base(commandName)
        {
            _callback = callback;
            deviceId = NetworkController.DeviceIdentifier;
        }

        public override void ProcessCommand(string message)
        {
            _callback(JsonUtility.FromJson<Reply>(message));
        }
    }
}
