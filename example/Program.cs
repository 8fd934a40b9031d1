// Does the host's part: builds a small world with the game stand-ins, loads the plugin as the loader
// does, then opens the achievement screen and prints what it shows.
using System;
using System.Collections.Generic;
using AchievementPeek;
using TMPro;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Runs the screen once: the list first, then each achievement's details in list order,
	/// printing each row's text and color so that any tint or italic the plugin adds shows up.
	/// </summary>
	public static void Main()
	{
		InventoryGui inventory = BuildWorld();
		// Adding the component constructs it, which opens its config file under BepInEx/config.
		// The stub's AddComponent also runs its Awake, so whatever the plugin sets up there is
		// ready before the screen is used.
		new GameObject("BepInEx_Manager").AddComponent<AchievementPeekPlugin>();
		AchievementsGui panel = inventory.m_achievementsPanel;
		// Rebuilds panel.m_achievementsList, so the loop below reads the rows this call made.
		inventory.UpdateAchievementsList();
		Console.WriteLine("Achievements:");
		foreach (GameObject row in panel.m_achievementsList)
		{
			TMP_Text name = row.transform.Find("name").GetComponent<TMP_Text>();
			Console.WriteLine($"  {name.text}  {name.color}");
		}
		foreach (AchievementList list in Achievements.m_instance.m_achievementLists)
			foreach (Achievement achievement in list.m_achievements)
			{
				panel.OnOpenAchievementDetails(achievement, true);
				Console.WriteLine($"Details of {achievement.m_id}:");
				foreach (AchievementDetailUnlockCondition row in DetailRows(panel))
					Console.WriteLine($"  {row.StatName.text} | {row.Progress.text} | {row.StatName.color}"
						+ (row.StatName.fontStyle.HasFlag(FontStyles.Italic) ? " | italic" : ""));
				// OnOpenAchievementDetails returns at once while the details are open, so closing
				// them here lets the next achievement build its own rows; without this, every
				// achievement after the first would print the first one's rows.
				panel.m_achievementDetails.SetActive(false);
			}
	}

	/// <summary>
	/// The detail rows in the order they stand.
	/// </summary>
	public static List<AchievementDetailUnlockCondition> DetailRows(AchievementsGui panel)
	{
		var rows = new List<AchievementDetailUnlockCondition>();
		// Child order is the order in which rows were parented under the list root, unless
		// something moved them with SetSiblingIndex.
		for (int i = 0; i < panel.m_achievementDetailsListRoot.childCount; i++)
			rows.Add(panel.m_achievementDetailsListRoot.GetChild(i).GetComponent<AchievementDetailUnlockCondition>());
		return rows;
	}

	/// <summary>
	/// Two bosses, Eikthyr defeated by the world's key and the Elder not; a Greyling whose drop the
	/// player knows, a Neck killed once, a fish whose item is known and a known recipe; the screen
	/// with its details closed.
	/// </summary>
	public static InventoryGui BuildWorld()
	{
		// The shared name is the token itself: item("$item_resin") gives m_shared.m_name
		// "$item_resin", the same string the player's known-material set holds.
		GameObject item(string name)
		{
			var prefab = new GameObject(name, typeof(ItemDrop));
			prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name = name;
			return prefab;
		}
		// A null defeatKey gives the creature no defeat global key, as for the Greyling and the
		// Neck.
		GameObject creature(string name, string defeatKey, string drop)
		{
			var prefab = new GameObject(name, typeof(Character), typeof(CharacterDrop));
			prefab.GetComponent<Character>().m_name = name;
			prefab.GetComponent<Character>().m_defeatSetGlobalKey = defeatKey;
			prefab.GetComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop { m_prefab = item(drop) });
			return prefab;
		}
		// One prefab carries both ItemDrop and Fish, so the item name and the animal name belong
		// to the same object.
		var fish = item("$item_fish1");
		fish.AddComponent<Fish>().m_name = "$animal_fish1";
		ZNetScene.instance = new ZNetScene();
		ZNetScene.instance.m_prefabs.AddRange(new[]
		{
			creature("$enemy_eikthyr", "defeated_eikthyr", "$item_trophy_deer"),
			creature("$enemy_gdking", "defeated_gdking", "$item_trophy_elder"),
			creature("$enemy_greyling", null, "$item_resin"),
			creature("$enemy_neck", null, "$item_necktail"),
			fish,
		});
		// Only Eikthyr's key is set, so the Elder is not defeated by world key; no Bonemass prefab
		// is registered at all.
		ZoneSystem.instance = new ZoneSystem { m_globalKeys = { "defeated_eikthyr" } };
		Player.m_localPlayer = new Player { m_knownMaterial = { "$item_resin", "$item_fish1" }, m_knownRecipes = { "$item_club" } };
		Game.instance = new Game();
		Game.instance.m_playerProfile.m_playerStats.Add(new PlayerProfile.PlayerStats { m_enemyStats = { new Dictionary<string, float> { { "$enemy_neck", 1 } } } });
		// Keys have no leading "$" because Localize strips it; an unlisted token such as
		// "$enemy_gdking" comes back as "[enemy_gdking]".
		Localization.instance = new Localization { m_translations =
		{
			{ "enemy_greyling", "Greyling" }, { "enemy_neck", "Neck" }, { "animal_fish1", "Perch" }, { "item_club", "Club" },
			{ "stat_Jumps", "Jumps made" }, { "ach_first", "First steps" }, { "ach_hunter", "Hunter" },
			{ "ach_angler", "Angler" }, { "ach_boss2elder", "The Elder's end" }, { "ach_boss3bonemass", "Bonemass's end" },
			{ "ach_swim", "Deep waters" },
		} };

		Achievement achievement(string id, bool secret, bool unlocked, params (string, float, float)[] conditions)
		{
			// The name token is "$ach_" plus the lowercased id, so "Boss2Elder" becomes
			// "$ach_boss2elder", which localizes to "The Elder's end".
			var made = new Achievement { m_id = id, m_name = "$ach_" + id.ToLowerInvariant(), m_isSecret = secret, m_unlocked = unlocked };
			foreach ((string key, float amount, float required) in conditions)
				made.m_conditions.Add(new Achievement.Condition { m_statKey = key, m_amount = amount, m_requiredAmount = required });
			return made;
		}
		// Each tuple is (stat key, amount, required). A row counts as met when amount reaches
		// required, so Deaths 3 of 1 and the Neck 1 of 1 are met and the other four are not.
		Achievement hunter = achievement("Hunter", false, false, ("Deaths", 3, 1), ("$enemy_greyling", 0, 1),
			("$enemy_neck", 1, 1), ("Jumps", 1234.9f, 5000), ("$enemy_gdking", 0, 1), ("EnemyKills", 40, 100));
		Achievement angler = achievement("Angler", false, false, ("$animal_fish1", 0, 1), ("$item_club", 0, 1));
		angler.m_otherAchievementTriggers.Add(hunter);
		Achievements.m_instance = new Achievements { m_achievementLists =
		{
			new AchievementList { m_achievements = { achievement("First", false, true, ("PlayerSpawn", 1, 1)), hunter, angler } },
			new AchievementList { m_achievements =
			{
				achievement("Boss2Elder", true, false, ("BossKillSolo", 1, 1), ("$enemy_gdking", 0, 1)),
				achievement("Boss3Bonemass", true, false, ("$enemy_bonemass", 0, 1)),
				achievement("Swim", true, false, ("FishCaughtTier4", 0, 1)),
			} },
		} };

		// The prefab stays inactive; CreateStatRow copies it under the list root and activates
		// only the copy.
		var rowPrefab = new GameObject("row", typeof(AchievementDetailUnlockCondition));
		rowPrefab.SetActive(false);
		var row = rowPrefab.GetComponent<AchievementDetailUnlockCondition>();
		foreach (string part in new[] { "StatName", "Progress" })
		{
			var text = new GameObject(part, typeof(TMP_Text));
			text.transform.SetParent(rowPrefab.transform);
			text.GetComponent<TMP_Text>().color = new Color(1f, 1f, 1f);
			// Sets the row's public field named after the child to that child's text; Instantiate
			// later points the copy's fields at the copied children.
			typeof(AchievementDetailUnlockCondition).GetField(part).SetValue(row, text.GetComponent<TMP_Text>());
		}
		var details = new GameObject("details");
		// The details start closed so that the first OnOpenAchievementDetails call builds rows
		// instead of returning early.
		details.SetActive(false);
		return new InventoryGui { m_achievementsPanel = new AchievementsGui
		{
			m_achievementDetails = details,
			m_achievementDetailsElementPrefab = row,
			m_achievementDetailsListRoot = new GameObject("list", typeof(RectTransform)).GetComponent<RectTransform>(),
		} };
	}
}
