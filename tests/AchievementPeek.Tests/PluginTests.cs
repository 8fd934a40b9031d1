/*
 * Checks the plugin against the example's world by turning the achievement list and detail rows
 * into text and comparing them with fixed expectations: with the plugin loaded, after it is
 * destroyed, and under each setting. Each test gets a fresh world and plugin from the field
 * initializers and destroys the plugin in Dispose. The game singletons and the plugin's static
 * config entries are shared by every test. Two helpers are also called directly: which bosses
 * count as defeated and which stat keys count as discovered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prirotra.Shared;
using TMPro;
using UnityEngine;
using Xunit;

// The patches and the game's singletons are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AchievementPeek.Tests
{
	// Each test builds the example's world, starts the plugin as the loader does, and destroys it at
	// its end, which removes the patches.
	public class PluginTests : IDisposable
	{
		/// <summary>
		/// The game's own list, where secrets that are not yet unlocked show "???".
		/// </summary>
		private static readonly string[] VanillaList = { "First steps", "Hunter", "Angler", "???", "???", "???" };
		private static readonly string[] PeekList =
			{ "First steps", "Hunter", "Angler", "The Elder's end (tinted)", "???", "Deep waters (tinted)" };
		private static readonly string[] VanillaHunter =
			{ "Deaths | 3 / 1", "??? | ???", "Neck | 1 / 1", "??? | ???", "??? | ???", "??? | ???" };
		/// <summary>
		/// With the plugin, discovered but unmet conditions come first and met ones follow. Jumps
		/// at 1234.9 shows as "1,234", and the one undiscovered condition, the Elder, becomes a
		/// closing count row with empty progress.
		/// </summary>
		private static readonly string[] PeekHunter =
		{
			"Greyling | 0 / 1", "Jumps made | 1,234 / 5,000", "Enemy kills | 40 / 100", "Deaths | 3 / 1", "Neck | 1 / 1",
			"Only Odin knows what else is hidden here (1) | ",
		};

		private readonly InventoryGui _inventory = Program.BuildWorld();
		private readonly AchievementPeekPlugin _plugin = new GameObject("manager").AddComponent<AchievementPeekPlugin>();

		private AchievementsGui Panel => _inventory.m_achievementsPanel;

		public void Dispose() => UnityEngine.Object.Destroy(_plugin);

		private static Achievement Find(string id) =>
			Achievements.m_instance.m_achievementLists.SelectMany(list => list.m_achievements).First(achievement => achievement.m_id == id);

		private string[] List()
		{
			_inventory.UpdateAchievementsList();
			return Panel.m_achievementsList.Select(row => row.transform.Find("name").GetComponent<TMP_Text>())
				.Select(name => name.text + (name.color.Equals(default(Color)) ? "" : " (tinted)")).ToArray();
		}

		private List<string> Details(string id, bool clickable = true)
		{
			// Closed first because OnOpenAchievementDetails returns at once while the details are
			// open, which would leave the previous rows in place.
			Panel.m_achievementDetails.SetActive(false);
			Panel.OnOpenAchievementDetails(Find(id), clickable);
			return Program.DetailRows(Panel).Select(row => row.StatName.text + " | " + row.Progress.text).ToList();
		}

		[Fact]
		public void LoadedPluginChangesTheScreenUntilDestroyed()
		{
			Assert.Equal(PeekList, List());
			Assert.Equal(PeekHunter, Details("Hunter"));
			UnityEngine.Object.Destroy(_plugin);
			Assert.Equal(VanillaList, List());
			Assert.Equal(VanillaHunter, Details("Hunter"));
		}

		[Fact]
		public void RequiredBossAndEnabledKeepTheGameScreen()
		{
			// The Elder is not yet defeated in this world, so requiring it keeps the game's
			// screens until its key is added.
			AchievementPeekPlugin.RequiredBoss.Value = Boss.Elder;
			Assert.Equal(VanillaList, List());
			Assert.Equal(VanillaHunter, Details("Hunter"));
			ZoneSystem.instance.m_globalKeys.Add("defeated_gdking");
			Assert.Equal("Bonemass's end (tinted)", List()[4]);
			Assert.Equal(PeekHunter, Details("Hunter"));
			AchievementPeekPlugin.Enabled.Value = false;
			Assert.Equal(VanillaList, List());
			Assert.Equal(VanillaHunter, Details("Hunter"));
		}

		[Fact]
		public void SecretModesDecideWhichSecretsTheListShows()
		{
			Assert.Equal(PeekList, List());
			// Clearing Eikthyr's key hides the Elder's achievement again.
			ZoneSystem.instance.m_globalKeys.Clear();
			Assert.Equal("???", List()[3]);
			AchievementPeekPlugin.SecretAchievements.Value = SecretMode.Hidden;
			Assert.Equal(VanillaList, List());
			AchievementPeekPlugin.SecretAchievements.Value = SecretMode.All;
			Assert.Equal(new[] { "The Elder's end (tinted)", "Bonemass's end (tinted)", "Deep waters (tinted)" }, List().Skip(3));
			Assert.All(new[] { "Boss2Elder", "Boss3Bonemass", "Swim" }, id => Assert.True(Find(id).m_isSecret));
		}

		[Fact]
		public void RevealedSecretShowsItsConditions()
		{
			// BossKillSolo has no translation and shows its raw key; the undiscovered Elder
			// condition folds into the count row.
			Assert.Equal(new[] { "BossKillSolo | 1 / 1", "Only Odin knows what else is hidden here (1) | " }, Details("Boss2Elder"));
			Assert.True(Find("Boss2Elder").m_isSecret);
			// "Four star fish caught" is not among the world's translations, so that name comes
			// from the plugin.
			Assert.Equal(new[] { "Four star fish caught | 0 / 1" }, Details("Swim"));
			Assert.Empty(Details("Boss3Bonemass"));
		}

		[Fact]
		public void MissingRowsAndMissingFirstShapeTheDetails()
		{
			Assert.Equal(PeekHunter, Details("Hunter"));
			List<AchievementDetailUnlockCondition> rows = Program.DetailRows(Panel);
			// Unmet but discovered rows get gray progress; the count row gets an italic name.
			Assert.Equal(Color.gray, rows[0].Progress.color);
			Assert.Equal(FontStyles.Italic, rows[5].StatName.fontStyle & FontStyles.Italic);
			AchievementPeekPlugin.MissingRows.Value = RowMode.Off;
			Assert.Equal(VanillaHunter, Details("Hunter"));
			AchievementPeekPlugin.MissingRows.Value = RowMode.All;
			AchievementPeekPlugin.MissingFirst.Value = false;
			Assert.Equal(new[]
			{
				"Deaths | 3 / 1", "Greyling | 0 / 1", "Neck | 1 / 1", "Jumps made | 1,234 / 5,000", "$enemy_gdking | 0 / 1",
				"Enemy kills | 40 / 100",
			}, Details("Hunter"));
		}

		[Fact]
		public void NeededAchievementsGetRowsWhenOpenedClickable()
		{
			// The third row is Hunter, taken from Angler's other achievement triggers, at 0 / 1
			// while Hunter is locked.
			Assert.Equal(new[] { "Perch | 0 / 1", "Club | 0 / 1", "Hunter | 0 / 1" }, Details("Angler"));
			Find("Hunter").m_unlocked = true;
			Assert.Equal("Hunter | 1 / 1", Details("Angler")[2]);
			Assert.Equal(Color.green, Program.DetailRows(Panel)[2].StatName.color);
			Panel.OnOpenAchievementDetails(Find("Angler"), true);
			Assert.Equal(3, Program.DetailRows(Panel).Count);
			// Opened as not clickable, Angler leaves out the trigger row.
			Assert.Equal(2, Details("Angler", false).Count);
		}

		[Fact]
		public void BossIsDefeatedByKillWorldKeyOrUniqueKey()
		{
			// Boss.None needs no defeat. The Elder counts once the player holds its key as a
			// unique key, and Bonemass once its kill stat is set.
			Assert.True(BossProgress.IsDefeated(Boss.None));
			Assert.True(BossProgress.IsDefeated(Boss.Eikthyr));
			Assert.False(BossProgress.IsDefeated(Boss.Elder));
			Player.m_localPlayer.m_uniques.Add("defeated_gdking");
			Assert.True(BossProgress.IsDefeated(Boss.Elder));
			Assert.False(BossProgress.IsDefeated(Boss.Bonemass));
			Game.instance.m_playerProfile.m_playerStats[0].m_enemyStats[0]["$enemy_bonemass"] = 1;
			Assert.True(BossProgress.IsDefeated(Boss.Bonemass));
		}

		[Fact]
		public void ConditionIsDiscoveredWhenSomethingIsKnown()
		{
			// In this world the Neck has a kill, resin (the Greyling's drop) and the fish item are
			// known materials, and the club is a known recipe; necktail and the Elder have none of
			// these.
			Assert.All(new[] { "Jumps", "$enemy_neck", "$enemy_greyling", "$animal_fish1", "$item_club", "$item_resin" },
				key => Assert.True(Discovery.IsDiscovered(key)));
			Assert.False(Discovery.IsDiscovered("$enemy_gdking"));
			Assert.False(Discovery.IsDiscovered("$item_necktail"));
			// With no local player, even the club recipe counts as undiscovered.
			Player.m_localPlayer = null;
			Assert.False(Discovery.IsDiscovered("$item_club"));
		}

		[Fact]
		public void FinalizerHidesSecretsAgainWhenTheGameThrows()
		{
			// A null list makes the game's UpdateAchievementsList throw; afterwards Boss2Elder
			// must still be marked secret.
			Panel.m_achievementsList = null;
			Assert.Throws<NullReferenceException>(() => _inventory.UpdateAchievementsList());
			Assert.True(Find("Boss2Elder").m_isSecret);
		}
	}
}
