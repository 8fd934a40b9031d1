using System.Collections.Generic;
using UnityEngine;

namespace Prirotra.Shared
{
	// Bosses that gate spoiler filters. Each one maps to the enemy name token its kill counter
	// and defeat key are stored under.
	internal enum Boss
	{
		/// <summary>
		/// The values double as indexes into EnemyNames, so adding or reordering a member needs the
		/// matching entry there at the same position.
		/// </summary>
		None = 0, Eikthyr = 1, Elder = 2, Bonemass = 3, Moder = 4, Yagluth = 5, Queen = 6, Fader = 7, Kall = 8,
	}

	// Boss-defeat state: kill counters are profile stats; the boss's global key and the player's
	// unique key count as well.
	internal static class BossProgress
	{
		/// <summary>
		/// Index 0 is null for Boss.None, which IsDefeated handles before it ever looks up a name.
		/// </summary>
		private static readonly string[] EnemyNames =
		{
			null,
			"$enemy_eikthyr", "$enemy_gdking", "$enemy_bonemass", "$enemy_dragon", "$enemy_goblinking",
			"$enemy_seekerqueen", "$enemy_fader", "$enemy_frozenking_p3",
		};

		/// <summary>
		/// Maps a creature's m_name token to the global key it sets on defeat.
		/// </summary>
		private static Dictionary<string, string> s_defeatKeys;
		private static ZNetScene s_keysScene;

		internal static string EnemyName(Boss boss)
		{
			return EnemyNames[(int)boss];
		}

		/// <summary>
		/// Boss.None counts as defeated, so the default RequiredBoss leaves the plugin active from
		/// the start.
		/// </summary>
		internal static bool IsDefeated(Boss boss)
		{
			if (boss == Boss.None) return true;
			string name = EnemyName(boss);
			if (HasKilled(name)) return true;
			string key = DefeatKey(name);
			if (string.IsNullOrEmpty(key)) return false;
			// The world's global key covers a boss killed by someone else; the player's unique key
			// covers progress carried between worlds.
			return ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(key)
				|| Player.m_localPlayer != null && Player.m_localPlayer.HaveUniqueKey(key);
		}

		/// <summary>
		/// True when any stats record holds a count above zero for this name; no profile means
		/// false.
		/// </summary>
		internal static bool HasKilled(string enemyName)
		{
			PlayerProfile profile = Game.instance?.GetPlayerProfile();
			if (profile == null) return false;
			foreach (PlayerProfile.PlayerStats stats in profile.m_playerStats)
			{
				if (stats?.m_enemyStats == null) continue;
				foreach (var kills in stats.m_enemyStats)
					if (kills != null && kills.TryGetValue(enemyName, out float n) && n > 0) return true;
			}
			return false;
		}

		// defeat keys read from the creature prefabs, rebuilt when the scene changes
		private static string DefeatKey(string enemyName)
		{
			if (ZNetScene.instance == null) return null;
			// Comparing against the cached scene rebuilds the map after a world reload, when
			// ZNetScene.instance is a new object.
			if (s_defeatKeys == null || s_keysScene != ZNetScene.instance)
			{
				s_defeatKeys = new Dictionary<string, string>();
				s_keysScene = ZNetScene.instance;
				foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
				{
					Character character = prefab != null ? prefab.GetComponent<Character>() : null;
					if (character != null && !string.IsNullOrEmpty(character.m_defeatSetGlobalKey))
						s_defeatKeys[character.m_name] = character.m_defeatSetGlobalKey;
				}
			}
			s_defeatKeys.TryGetValue(enemyName, out string key);
			return key;
		}
	}
}
