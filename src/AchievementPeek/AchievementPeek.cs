/*
 * Changes the game's achievement screen once the plugin is enabled and the configured boss is
 * defeated. While the list or the detail view is built, it clears the secret flag on chosen locked
 * secret achievements and tints their names in the list. In the detail view it replaces
 * unmet-condition rows with named progress rows, or counts them into a single placeholder row.
 * Awake binds the config entries and then applies every Harmony patch in the assembly; each patch
 * reads those static entries and the Active gate whenever it runs. Discovery builds its lookup
 * tables from the current ZNetScene's prefabs on first use and rebuilds them when that scene
 * instance changes. DetailRows keeps per-view static state that is reset only when the details
 * panel opens from an inactive state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Prirotra.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AchievementPeek
{
	/// <summary>
	/// Hidden falls through to the default case of IsRevealed, so no secret is unhidden in that
	/// mode.
	/// </summary>
	internal enum SecretMode { Hidden, Progressive, All }

	/// <summary>
	/// Off makes CreateStatRow hand every row back to the original method.
	/// </summary>
	internal enum RowMode { Off, Discovered, All }

	internal static class PluginInfo
	{
		public const string Version = "1.0.0";
	}

	[BepInPlugin(ModGuid, ModName, PluginInfo.Version)]
	public class AchievementPeekPlugin : BaseUnityPlugin
	{
		public const string ModGuid = "com.prirotra.achievementpeek";
		public const string ModName = "AchievementPeek";
		public const string ModVersion = PluginInfo.Version;

		/// <summary>
		/// These statics are shared by all patches; Active dereferences Enabled and RequiredBoss,
		/// so they must be bound before any patched method runs.
		/// </summary>
		internal static ManualLogSource Log;
		internal static ConfigEntry<bool> Enabled;
		internal static ConfigEntry<Boss> RequiredBoss;
		internal static ConfigEntry<SecretMode> SecretAchievements;
		internal static ConfigEntry<RowMode> MissingRows;
		internal static ConfigEntry<bool> MissingFirst;

		private Harmony _harmony;

		private void Awake()
		{
			Log = Logger;
			Enabled = Config.Bind("1 - General", "Enabled", true, "Master switch.");
			RequiredBoss = Config.Bind("2 - Spoilers", "RequiredBoss", Boss.None,
				"The mod stays off (the achievement screen looks like vanilla) until you have defeated this boss.");
			MissingRows = Config.Bind("2 - Spoilers", "MissingRows", RowMode.Discovered,
				"What the details of an achievement show for conditions you haven't met yet. "
				+ "Off = vanilla '???'. Discovered = only things you have come across (known items, recipes "
				+ "and pieces, creatures you killed or whose drops you picked up); the rest is counted in an "
				+ "'Only Odin knows' row. All = everything.");
			SecretAchievements = Config.Bind("2 - Spoilers", "SecretAchievements", SecretMode.Progressive,
				"Hidden = vanilla. Progressive = a boss achievement shows once you defeated the boss before it, "
				+ "Ashlands secrets after the Queen; the other secrets show right away. All = every secret shows.");
			MissingFirst = Config.Bind("3 - Display", "MissingFirst", true,
				"List the conditions you haven't met yet above the ones you have.");
			// Patching comes after every Bind call so that no patch can read an unbound, null
			// entry.
			_harmony = new Harmony(ModGuid);
			_harmony.PatchAll(typeof(AchievementPeekPlugin).Assembly);
		}

		private void OnDestroy()
		{
			// _harmony stays null if Awake never reached its creation, so the call is
			// null-conditional.
			_harmony?.UnpatchSelf();
		}

		/// <summary>
		/// Boss.None counts as defeated, so with the default RequiredBoss the mod is on whenever
		/// Enabled is true.
		/// </summary>
		internal static bool Active => Enabled.Value && BossProgress.IsDefeated(RequiredBoss.Value);
	}

	// A condition counts as discovered when something is known about it: a creature you killed or
	// whose drops you know, a fish whose item you know, or a known recipe or material. Plain player
	// stats are always discovered.
	internal static class Discovery
	{
		private static Dictionary<string, HashSet<string>> s_creatureDrops;
		private static Dictionary<string, string> s_fishItems;
		private static ZNetScene s_scene;

		internal static bool IsStat(string key)
		{
			// A key counts as a stat when it parses as a PlayerStatType member; those conditions
			// are treated as discovered without further checks.
			return Enum.TryParse(key, out PlayerStatType _);
		}

		/// <summary>
		/// Checks run in a fixed order: stat, local player present, creature, fish item, recipe,
		/// material. A key found in the creature table returns from that branch, so recipe and
		/// material checks never apply to creature names.
		/// </summary>
		internal static bool IsDiscovered(string key)
		{
			if (IsStat(key)) return true;
			Player player = Player.m_localPlayer;
			if (player == null) return false;
			Build();
			// Example: a creature key whose set holds two drop names is discovered if the creature
			// was killed or if either drop is a known material; otherwise it returns false at
			// once.
			if (s_creatureDrops.TryGetValue(key, out HashSet<string> drops))
			{
				// a creature you have killed is known
				if (BossProgress.HasKilled(key)) return true;
				foreach (string drop in drops)
					if (player.IsMaterialKnown(drop)) return true;
				return false;
			}
			if (s_fishItems.TryGetValue(key, out string item) && player.IsMaterialKnown(item)) return true;
			if (player.IsRecipeKnown(key)) return true;
			return player.IsMaterialKnown(key);
		}

		private static void Build()
		{
			// The tables are cached per ZNetScene instance. With no scene, empty tables are stored
			// with s_scene null, so later calls return early until a scene exists and differs from
			// the cached null.
			if (s_creatureDrops != null && s_scene == ZNetScene.instance) return;
			s_creatureDrops = new Dictionary<string, HashSet<string>>();
			s_fishItems = new Dictionary<string, string>();
			s_scene = ZNetScene.instance;
			if (s_scene == null) return;
			foreach (GameObject prefab in s_scene.m_prefabs)
			{
				if (prefab == null) continue;
				Character character = prefab.GetComponent<Character>();
				if (character != null)
				{
					// Prefabs sharing one m_name merge their drops into the same set.
					if (!s_creatureDrops.TryGetValue(character.m_name, out HashSet<string> drops))
						s_creatureDrops[character.m_name] = drops = new HashSet<string>();
					CharacterDrop characterDrop = prefab.GetComponent<CharacterDrop>();
					if (characterDrop != null)
						foreach (CharacterDrop.Drop drop in characterDrop.m_drops)
						{
							// Drop entries without a prefab, or whose prefab has no ItemDrop, add
							// nothing.
							ItemDrop item = drop.m_prefab != null ? drop.m_prefab.GetComponent<ItemDrop>() : null;
							if (item != null) drops.Add(item.m_itemData.m_shared.m_name);
						}
				}
				Fish fish = prefab.GetComponent<Fish>();
				ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();
				// Only prefabs carrying both Fish and ItemDrop map a fish name to an item name; a
				// later prefab with the same fish name overwrites an earlier one.
				if (fish != null && itemDrop != null) s_fishItems[fish.m_name] = itemDrop.m_itemData.m_shared.m_name;
			}
		}
	}

	// Which secrets show: in Progressive a boss achievement once the boss before it is defeated, the
	// listed Ashlands ones after the Queen, the rest right away. Secrets are unhidden only while the
	// list or the details are built, and tinted in the list.
	[HarmonyPatch]
	internal static class SecretAchievements
	{
		/// <summary>
		/// Maps an achievement id to the boss whose defeat reveals it in Progressive mode; ids
		/// missing here reveal immediately.
		/// </summary>
		private static readonly Dictionary<string, Boss> RevealAfter = new Dictionary<string, Boss>
		{
			{ "Boss2Elder", Boss.Eikthyr },
			{ "Boss3Bonemass", Boss.Elder },
			{ "Boss4Moder", Boss.Bonemass },
			{ "Boss5Yagluth", Boss.Moder },
			{ "Boss6Queen", Boss.Yagluth },
			{ "Boss7Fader", Boss.Queen },
			{ "Boss8FrozenKing", Boss.Fader },
			{ "DeathByObliterator", Boss.Queen },
			{ "BuildDyrnwyn", Boss.Queen },
		};

		private static readonly Color SecretTint = new Color(0.78f, 0.7f, 0.95f);

		private static bool IsRevealed(Achievement achievement)
		{
			switch (AchievementPeekPlugin.SecretAchievements.Value)
			{
				case SecretMode.Progressive:
					// Example: "Boss3Bonemass" shows once Elder counts as defeated, while a secret
					// id absent from RevealAfter returns true at once.
					return !RevealAfter.TryGetValue(achievement.m_id, out Boss boss) || BossProgress.IsDefeated(boss);
				case SecretMode.All: return true;
				default: return false;
			}
		}

		private static bool ShouldUnhide(Achievement achievement)
		{
			// Only locked secrets are considered, so restoring the flag later touches nothing that
			// was not secret before.
			return achievement != null && achievement.m_isSecret && !achievement.m_unlocked && IsRevealed(achievement);
		}

		[HarmonyPrefix, HarmonyPatch(typeof(InventoryGui), "UpdateAchievementsList")]
		private static void BeforeList(out List<Achievement> __state)
		{
			// The state list is created before the Active check, so the postfix and finalizer
			// always receive a non-null list, empty when nothing was unhidden.
			__state = new List<Achievement>();
			if (!AchievementPeekPlugin.Active || Achievements.m_instance == null) return;
			foreach (AchievementList achievementList in Achievements.m_instance.m_achievementLists)
				foreach (Achievement achievement in achievementList.m_achievements)
					if (ShouldUnhide(achievement))
					{
						// The flag is changed on the shared Achievement object itself; the
						// finalizer sets it back.
						achievement.m_isSecret = false;
						__state.Add(achievement);
					}
		}

		[HarmonyPostfix, HarmonyPatch(typeof(InventoryGui), "UpdateAchievementsList")]
		private static void TintSecrets(List<Achievement> __state, AchievementsGui ___m_achievementsPanel)
		{
			// Nothing to tint when nothing was unhidden in the prefix.
			if (__state.Count == 0) return;
			var names = new HashSet<string>();
			// List entries are matched by the text of their "name" child against localized
			// achievement names, so any entry showing the same text is tinted.
			foreach (Achievement achievement in __state) names.Add(Localization.instance.Localize(achievement.m_name));
			foreach (GameObject go in ___m_achievementsPanel.m_achievementsList)
			{
				TMP_Text nameText = go.transform.Find("name")?.GetComponent<TMP_Text>();
				if (nameText != null && names.Contains(nameText.text)) nameText.color = SecretTint;
			}
		}

		[HarmonyFinalizer, HarmonyPatch(typeof(InventoryGui), "UpdateAchievementsList")]
		private static void AfterList(List<Achievement> __state)
		{
			// A finalizer runs even when the original method or the postfix throws, so the flags
			// are always restored after the list is built.
			Rehide(__state);
		}

		[HarmonyPrefix, HarmonyPatch(typeof(AchievementsGui), "OnOpenAchievementDetails")]
		private static void BeforeDetails(Achievement achievement, out List<Achievement> __state)
		{
			__state = new List<Achievement>();
			// Unlike the list prefix, only the achievement being opened is unhidden.
			if (AchievementPeekPlugin.Active && ShouldUnhide(achievement))
			{
				achievement.m_isSecret = false;
				__state.Add(achievement);
			}
		}

		// in finally so an exception cannot leave a plugin change on the Achievement asset
		[HarmonyFinalizer, HarmonyPatch(typeof(AchievementsGui), "OnOpenAchievementDetails")]
		private static void AfterDetails(List<Achievement> __state)
		{
			Rehide(__state);
		}

		private static void Rehide(List<Achievement> unhidden)
		{
			// Guards against a null state list.
			if (unhidden == null) return;
			// Every achievement in the list had m_isSecret true before the prefix cleared it, so
			// setting true restores its prior value.
			foreach (Achievement achievement in unhidden) achievement.m_isSecret = true;
		}
	}

	// The detail rows under each achievement. Vanilla shows "???" for an unmet stat condition; with
	// Discovered this shows the ones you have come across and counts the rest in an "Only Odin knows"
	// row, with All every missing one is shown. The other achievements it needs get rows too.
	[HarmonyPatch(typeof(AchievementsGui))]
	internal static class DetailRows
	{
		private static Transform s_odinRow;
		/// <summary>
		/// s_hidden counts conditions folded into the Odin row; s_missing counts unmet rows moved
		/// to the top, and it is the next insertion index.
		/// </summary>
		private static int s_hidden, s_missing;

		[HarmonyPrefix, HarmonyPatch("OnOpenAchievementDetails")]
		private static void BeforeOpen(AchievementsGui __instance, out bool __state)
		{
			// __state records whether the details panel was already showing; the counters and
			// placeholder are reset only on a fresh open.
			__state = __instance.m_achievementDetails.activeSelf;
			if (!__state)
			{
				s_odinRow = null;
				s_hidden = 0;
				s_missing = 0;
			}
		}

		// a row for each other achievement this one needs
		[HarmonyPostfix, HarmonyPatch("OnOpenAchievementDetails")]
		private static void AfterOpen(Achievement achievement, bool clickable, bool __state,
			AchievementDetailUnlockCondition ___m_achievementDetailsElementPrefab, RectTransform ___m_achievementDetailsListRoot)
		{
			// Rows for required achievements are added only on a fresh, clickable open while the
			// mod is active.
			if (__state || !clickable || !AchievementPeekPlugin.Active) return;
			foreach (Achievement other in achievement.m_otherAchievementTriggers)
			{
				if (other == null) continue;
				AddRow(___m_achievementDetailsElementPrefab, ___m_achievementDetailsListRoot,
					Localization.instance.Localize(other.m_name), other.m_unlocked ? 1f : 0f, 1f);
			}
		}

		[HarmonyPrefix, HarmonyPatch("CreateStatRow")]
		private static bool CreateStatRow(string statKey, float currentAmount, float totalAmount,
			AchievementDetailUnlockCondition ___m_achievementDetailsElementPrefab, RectTransform ___m_achievementDetailsListRoot)
		{
			RowMode mode = AchievementPeekPlugin.MissingRows.Value;
			// Met conditions, Off mode and an inactive mod all keep the original row.
			if (currentAmount >= totalAmount || mode == RowMode.Off || !AchievementPeekPlugin.Active) return true;
			if (mode == RowMode.Discovered && !Discovery.IsDiscovered(statKey))
			{
				s_hidden++;
				UpdateOdinRow(___m_achievementDetailsElementPrefab, ___m_achievementDetailsListRoot);
				return false;
			}
			AddRow(___m_achievementDetailsElementPrefab, ___m_achievementDetailsListRoot, RowName(statKey), currentAmount, totalAmount);
			return false;
		}

		// keeps the Odin row below every row added after it
		[HarmonyPostfix, HarmonyPatch("CreateStatRow")]
		private static void KeepOdinRowLast()
		{
			if (s_odinRow != null) s_odinRow.SetAsLastSibling();
		}

		private static void AddRow(AchievementDetailUnlockCondition prefab, RectTransform root, string name, float current, float total)
		{
			// A row counts as done when current reaches total, which decides both its colour and
			// whether it is moved up.
			bool done = current >= total;
			AchievementDetailUnlockCondition row = NewRow(prefab, root, done ? Color.green : Color.gray);
			row.StatName.text = name;
			row.Progress.text = Format(current) + " / " + Format(total);
			// With MissingFirst, unmet rows are inserted at s_missing and the counter advances, so
			// they stay in arrival order at the top: the first goes to index 0, the next to 1.
			if (!done && AchievementPeekPlugin.MissingFirst.Value) row.transform.SetSiblingIndex(s_missing++);
			KeepOdinRowLast();
		}

		private static void UpdateOdinRow(AchievementDetailUnlockCondition prefab, RectTransform root)
		{
			// The placeholder is created once per fresh open; later hidden conditions only rewrite
			// its text, so after three the text ends in "(3)".
			if (s_odinRow == null)
			{
				AchievementDetailUnlockCondition row = NewRow(prefab, root, Color.gray);
				// Adds italic while keeping any style the prefab already has.
				row.StatName.fontStyle |= FontStyles.Italic;
				row.Progress.text = "";
				s_odinRow = row.transform;
			}
			s_odinRow.GetComponent<AchievementDetailUnlockCondition>().StatName.text =
				$"Only Odin knows what else is hidden here ({s_hidden})";
			s_odinRow.SetAsLastSibling();
		}

		private static AchievementDetailUnlockCondition NewRow(AchievementDetailUnlockCondition prefab, RectTransform root, Color color)
		{
			AchievementDetailUnlockCondition row = UnityEngine.Object.Instantiate(prefab, root);
			// Each new row is activated explicitly, whatever the prefab's own active state.
			row.gameObject.SetActive(true);
			row.StatName.color = color;
			row.Progress.color = color;
			return row;
		}

		/// <summary>
		/// Fixed English names for these stat keys, checked before any localization lookup.
		/// </summary>
		private static readonly Dictionary<string, string> StatNames = new()
		{
			{ "BossKillMultiplayer", "Bosses killed together with a friend" },
			{ "BossKillSolo", "Bosses killed alone" },
			{ "BuildClusterArchitecture", "Architecture pieces in one building" },
			{ "BuildClusterBuilding", "Buildings in one village" },
			{ "BuildClusterDecor", "Decorations in one building" },
			{ "BuildClusterFloor", "Floors in one building" },
			{ "BuildClusterFurniture", "Furniture in one building" },
			{ "BuildClusterLighting", "Lights in one building" },
			{ "BuildClusterRoof", "Roof pieces in one building" },
			{ "BuildClusterStorage", "Storage in one building" },
			{ "BuildClusterWall", "Walls in one building" },
			{ "DeathByAshlandsLava", "Death by lava" },
			{ "Deaths", "Deaths" },
			{ "FishCaughtTier4", "Four star fish caught" },
			{ "LeviathanSink", "Leviathans awakened" },
			{ "PlayerSpawn", "Times spawned" },
		};

		private static string RowName(string statKey)
		{
			// Non-stat keys use their localized text or, failing that, the raw key.
			if (!Discovery.IsStat(statKey)) return Localized(statKey) ?? statKey;
			if (StatNames.TryGetValue(statKey, out string named)) return named;
			string localized = Localized("$stat_" + statKey);
			if (localized != null) return localized;
			// fall back to the key split into words
			string spaced = Regex.Replace(statKey, "(?<=[a-z])(?=[A-Z])", " ");
			return spaced.Substring(0, 1) + spaced.Substring(1).ToLowerInvariant();
		}

		private static string Localized(string key)
		{
			string text = Localization.instance.Localize(key);
			// Empty text, unchanged text and text starting with "[" all count as no translation,
			// so callers fall back to their next option.
			return string.IsNullOrEmpty(text) || text == key || text.StartsWith("[", StringComparison.Ordinal) ? null : text;
		}

		private static string Format(float amount)
		{
			// The value is floored and then grouped with invariant separators, so 1234.7 becomes
			// "1,234".
			return Mathf.Floor(amount).ToString("N0", CultureInfo.InvariantCulture);
		}
	}
}
