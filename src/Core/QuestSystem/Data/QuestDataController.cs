using System;
using System.Collections.Generic;
using Core.QuestSystem.Configuration;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.QuestSystem.Data
{
	/// <summary>
	/// The quests and their givers, read from the shipped config in Resources/Quests.
	/// </summary>
	public class QuestDataController
	{
		const string CONFIG_PATH = "Quests/QuestConfig";
		const string GIVERS_PATH = "Quests/QuestGivers";

		public event Action OnConfigsLoaded;

		public IList<QuestConfig> Configuration { get; private set; }
		public IList<QuestGiverConfig> QuestGivers { get; private set; }

		public QuestDataController()
		{
			LoadConfigs();
		}

		/// <summary>
		/// Reads both configs again and tells the quest system to take them.
		/// </summary>
		public void LoadConfigs()
		{
			Configuration = JsonConvert.DeserializeObject<List<QuestConfig>>(Resources.Load<TextAsset>(CONFIG_PATH).text);
			QuestGivers = JsonConvert.DeserializeObject<List<QuestGiverConfig>>(Resources.Load<TextAsset>(GIVERS_PATH).text);

			if (OnConfigsLoaded != null)
				OnConfigsLoaded();
		}
	}
}
