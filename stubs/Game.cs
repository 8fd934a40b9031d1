// Stand-in for the game: not the game, only what the plugin reads and patches, each answered from
// what the world (the example or a test) fills in.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class ZNetScene
{
	public static ZNetScene instance;
	public List<GameObject> m_prefabs = new List<GameObject>();
}

public class ZoneSystem
{
	public static ZoneSystem instance;
	public HashSet<string> m_globalKeys = new HashSet<string>();

	public bool GetGlobalKey(string name) => m_globalKeys.Contains(name);
}

public class Game
{
	public static Game instance;
	public PlayerProfile m_playerProfile = new PlayerProfile();

	public PlayerProfile GetPlayerProfile() => m_playerProfile;
}

public class PlayerProfile
{
	public List<PlayerStats> m_playerStats = new List<PlayerStats>();

	public class PlayerStats
	{
		public List<Dictionary<string, float>> m_enemyStats = new List<Dictionary<string, float>>();
	}
}

public class Player
{
	public static Player m_localPlayer;
	public HashSet<string> m_uniques = new HashSet<string>();
	public HashSet<string> m_knownMaterial = new HashSet<string>();
	public HashSet<string> m_knownRecipes = new HashSet<string>();

	public bool HaveUniqueKey(string name) => m_uniques.Contains(name);
	public bool IsMaterialKnown(string sharedName) => m_knownMaterial.Contains(sharedName);
	public bool IsRecipeKnown(string name) => m_knownRecipes.Contains(name);
}

public class Character : MonoBehaviour
{
	public string m_name;
	public string m_defeatSetGlobalKey;
}

public class CharacterDrop : MonoBehaviour
{
	public List<Drop> m_drops = new List<Drop>();

	public class Drop
	{
		public GameObject m_prefab;
	}
}

public class ItemDrop : MonoBehaviour
{
	public ItemData m_itemData = new ItemData();

	public class ItemData
	{
		public SharedData m_shared = new SharedData();

		public class SharedData
		{
			public string m_name;
		}
	}
}

public class Fish : MonoBehaviour
{
	public string m_name;
}

public enum PlayerStatType
{
	Deaths, PlayerSpawn, BossKillSolo, BossKillMultiplayer, LeviathanSink, FishCaughtTier4, DeathByAshlandsLava,
	BuildClusterArchitecture, BuildClusterBuilding, BuildClusterDecor, BuildClusterFloor, BuildClusterFurniture,
	BuildClusterLighting, BuildClusterRoof, BuildClusterStorage, BuildClusterWall, Jumps, EnemyKills,
}

public class Localization
{
	public static Localization instance = new Localization();
	public Dictionary<string, string> m_translations = new Dictionary<string, string>();

	/// <summary>
	/// "$token" gives its translation, or "[token]" where none is known; other text comes back as it is.
	/// </summary>
	public string Localize(string text)
	{
		if (!text.StartsWith("$")) return text;
		string token = text.Substring(1);
		return m_translations.TryGetValue(token, out string translated) ? translated : "[" + token + "]";
	}
}

public class Achievements
{
	public static Achievements m_instance;
	public List<AchievementList> m_achievementLists = new List<AchievementList>();
}

public class AchievementList
{
	public List<Achievement> m_achievements = new List<Achievement>();
}

public class Achievement
{
	public string m_id;
	public string m_name;
	public bool m_isSecret;
	public bool m_unlocked;
	public List<Achievement> m_otherAchievementTriggers = new List<Achievement>();
	public List<Condition> m_conditions = new List<Condition>();

	public class Condition
	{
		public string m_statKey;
		public float m_amount;
		public float m_requiredAmount;
	}
}

public class AchievementDetailUnlockCondition : MonoBehaviour
{
	public TMP_Text StatName;
	public TMP_Text Progress;
}

public class InventoryGui
{
	public AchievementsGui m_achievementsPanel;

	/// <summary>
	/// Fills the list anew: a row an achievement, its child "name" showing the name, or "???" for a
	/// secret not yet unlocked.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void UpdateAchievementsList()
	{
		m_achievementsPanel.m_achievementsList.Clear();
		foreach (AchievementList list in Achievements.m_instance.m_achievementLists)
			foreach (Achievement achievement in list.m_achievements)
			{
				var row = new GameObject(achievement.m_id);
				var name = new GameObject("name", typeof(TMP_Text));
				name.transform.SetParent(row.transform);
				name.GetComponent<TMP_Text>().text = achievement.m_isSecret && !achievement.m_unlocked ? "???" : Localization.instance.Localize(achievement.m_name);
				m_achievementsPanel.m_achievementsList.Add(row);
			}
	}
}

public class AchievementsGui
{
	public List<GameObject> m_achievementsList = new List<GameObject>();
	public GameObject m_achievementDetails;
	public AchievementDetailUnlockCondition m_achievementDetailsElementPrefab;
	public RectTransform m_achievementDetailsListRoot;

	/// <summary>
	/// Opens the details with a row a condition, none for a secret not yet unlocked. With the details
	/// already open this is a refresh and adds no rows.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnOpenAchievementDetails(Achievement achievement, bool clickable)
	{
		if (m_achievementDetails.activeSelf) return;
		m_achievementDetails.SetActive(true);
		while (m_achievementDetailsListRoot.childCount > 0) Object.Destroy(m_achievementDetailsListRoot.GetChild(0).gameObject);
		if (achievement.m_isSecret && !achievement.m_unlocked) return;
		foreach (Achievement.Condition condition in achievement.m_conditions)
			CreateStatRow(condition.m_statKey, condition.m_amount, condition.m_requiredAmount);
	}

	/// <summary>
	/// A met condition shows its name and amounts, an unmet one "???".
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void CreateStatRow(string statKey, float currentAmount, float totalAmount)
	{
		AchievementDetailUnlockCondition row = Object.Instantiate(m_achievementDetailsElementPrefab, m_achievementDetailsListRoot);
		row.gameObject.SetActive(true);
		bool met = currentAmount >= totalAmount;
		row.StatName.text = met ? Localization.instance.Localize(statKey) : "???";
		row.Progress.text = met ? $"{currentAmount} / {totalAmount}" : "???";
	}
}
