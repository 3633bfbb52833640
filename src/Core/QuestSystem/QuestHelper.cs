/*
 * Writes quest messages to the Unity console, each prefixed with "[Quest] ".
 */
using UnityEngine;

namespace Core.QuestSystem
{
	public static class QuestHelper
	{
		public static void Log(string format, params object[] args)
		{
			Debug.LogFormat("[Quest] " + format, args);
		}
	}
}
