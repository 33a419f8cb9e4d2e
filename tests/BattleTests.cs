/*
 * Fights battles started by a seeded dungeon search, advancing the engine frame by frame. Enemies
 * act on their own gauges while the partner attacks the chosen target, and a footer mask blocks
 * attacks during the cooldown. The tests check damage ranges, the rewards, level-up, kill records
 * and quest counts after a win; injury and the return to the office after a loss; a battle resumed
 * from the save after a restart; and a boss kill opening the next dungeon. A further test checks
 * that a particle end callback can replay its effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace GameTests
{
    /// <summary>Battles started by a dungeon search.</summary>
    public class BattleTests : GameTest
    {
        /// <summary>
        /// The enemies live in the dungeon data, so a defeated enemy keeps its slot with hp 0.
        /// </summary>
        private static List<MonsterModel> Enemies { get { return Game.nowData.dungeon.monsterList; } }

        /// <summary>
        /// The footer is looked up on every use because a scene load or restart replaces the
        /// object.
        /// </summary>
        private static BattleFooter Footer { get { return (BattleFooter)UnityEngine.Object.FindObjectOfType(typeof(BattleFooter)); } }

        private static void RunUntil(Func<bool> done, float maxSeconds)
        {
            // This counts 60 frames per game second and stops early once done holds. For example,
            // 5 seconds allows at most 300 frames.
            for (int i = 0; i < maxSeconds * 60 && !done(); i++) Host.Frame();
        }

        /// <summary>The damage number on screen (one Text per digit).</summary>
        private static string DamageShown()
        {
            // The digits are joined in the host's order, so texts "1", "9" and "5" read as 195.
            return string.Concat(Host.Texts().Where(t => t.Key.Contains("PopupText(Clone)/Word")).Select(t => t.Value));
        }

        /// <summary>Presses the action button and runs until the slash effect has hit (0.5 s) and the number is up.</summary>
        private static void Attack()
        {
            // This calls Host.Click rather than Click so that only 0.75 s pass instead of 2, which
            // keeps the enemies' gauges short of acting.
            Host.Click("actionBtn");
            Host.RunSeconds(0.75f);
        }

        [Fact]
        public void AttackTheChosenEnemyWhileEnemiesActThenWin()
        {
            MakeSave(1);
            Game.loadPartner().atk = 100; // one hit kills anything in 始まりの森
            Game.nowData.killQuestList.Add(new KillQuestModel(0, 102));
            Game.saveGameData();
            DungeonTests.EnterDungeon();
            DungeonTests.Search(3); // スライム and ゴブリン
            // Full HP shows that no enemy has acted yet.
            Assert.Equal(90, Game.loadPartner().hp); // gauges still running

            // enemy2 is Enemies[1], the ゴブリン.
            Click("enemy2/touchArea");
            Attack();
            Assert.Equal(0, Enemies[1].hp);
            Assert.Equal(42, Enemies[0].hp);
            // The range is 100 × 2 minus defence 9, plus 0 to 25, which gives 191 to 216.
            Assert.InRange(int.Parse(DamageShown()), 191, 216); // 100*2 - def 9 + 0..25

            Attack(); // cooling down: nothing happens
            Assert.Equal(42, Enemies[0].hp);

            // This waits up to 5 s for the slime's first hit, then 0.1 s more so the header shows
            // the new HP.
            RunUntil(() => Game.loadPartner().hp < 90, 5); // スライム's gauge runs out
            Host.RunSeconds(0.1f);
            // The slime deals 11 × 2 minus defence 12, plus 0 to 2, which is 10 to 12 damage, so
            // HP ends between 78 and 80.
            Assert.InRange(Game.loadPartner().hp, 78, 80); // 11*2 - def 12 + 0..2
            Assert.Contains("HP " + Game.loadPartner().hp + "/90", Screen());

            // The mask hides when the cooldown is over, and only then does the next attack land.
            RunUntil(() => !Footer.btnMask.gameObject.activeSelf, 5);
            Attack();
            Wait(1);
            string result = Screen();
            // The win pays 30 experience and 35G. That takes money from 1000 to 1035 and the
            // partner to level 2.
            Assert.Contains("戦闘に勝利しました！\\n\\n経験値を30入手しました。\\n35Gを入手しました。\\nリリィのレベルが2に上がりました！", result);
            Assert.Contains("header/money: 所持金 1035G", result);
            Assert.Equal(1035, Game.nowData.money);
            Assert.Equal(2, Game.loadPartner().level);
            Assert.True(Game.existKilledMonster(101) && Game.existKilledMonster(102));
            // The quest for monster 102, added before the battle, counts the ゴブリン that was killed.
            Assert.Equal(1, Game.nowData.killQuestList[0].killCount);

            CloseTop();
            Wait(1);
            Assert.Contains("DungeonScene/footerBtn3", Screen());
            Assert.Empty(Game.nowData.dungeon.monsterList);
        }

        [Fact]
        public void AnEffectsEndActionCanChainAFollowUpEffect()
        {
            UnityEngine.GameObject effect = PrefabManager.Instance.GetGameObject(UnityEngine.Resources.Load("KY_effects/QuestandRPGFX/prefab/impact") as UnityEngine.GameObject, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
            ParticleSystemListener listener = effect.GetComponent<ParticleSystemListener>();
            int ended = 0;
            // The first end callback replaces itself and replays the effect, so a count of 2 shows
            // that the new callback ran after the replay.
            listener.onPlayEnd = () => { ended++; listener.onPlayEnd = () => ended++; listener.Play(); };
            listener.Play();
            Wait(2);
            Assert.Equal(2, ended);
        }

        [Fact]
        public void ABattleResumedAfterARestartShowsOnlyTheLivingEnemies()
        {
            MakeSave(1);
            Game.loadPartner().atk = 100;
            Game.saveGameData();
            DungeonTests.EnterDungeon();
            DungeonTests.Search(3); // スライム and ゴブリン
            Click("enemy1/touchArea");
            Attack(); // スライム falls
            // The restart reuses the same prefs file, so the saved battle, with the slime already
            // dead, is loaded again.
            Restart();
            OpenSave();

            string screen = Screen();
            Assert.DoesNotContain("enemy1/", screen);
            Assert.Contains("enemy2/monsterName: ゴブリン", screen);
            BattleScene battle = (BattleScene)UnityEngine.Object.FindObjectOfType(typeof(BattleScene));
            // The target marker moves to the enemy that is still alive.
            Assert.True(battle.enemy2.targetIcon.activeSelf);
            RunUntil(() => !Footer.btnMask.gameObject.activeSelf, 5);
            Attack();
            Wait(1);
            Assert.Contains("戦闘に勝利しました！\\n\\n経験値を30入手しました。\\n35Gを入手しました。", Screen());
        }

        [Fact]
        public void LosingInjuresThePartnerAndReturnsToTheOffice()
        {
            MakeSave(1);
            // With HP at 1 and the game saved, the slime's first hit is enough to down the
            // partner.
            Game.loadPartner().hp = 1;
            Game.saveGameData();
            DungeonTests.EnterDungeon();
            DungeonTests.Search(4); // スライム

            RunUntil(() => Game.loadPartner().hp == 0, 10);
            Wait(1);
            string result = Screen();
            Assert.Contains("リリィは負傷してしまいました…。", result);
            Assert.Contains("[状態 : 負傷]", result);
            CloseTop();
            Wait(1);

            Assert.StartsWith("== scene: OfficeScene", Screen());
            Assert.True(Game.loadPartner().injury);
            // A lost battle clears the saved dungeon, so the game starts back in the office.
            Assert.Null(Game.nowData.dungeon);
        }

        [Fact]
        public void BeatingTheBossOpensTheNextDungeon()
        {
            MakeSave(1);
            Game.loadPartner().atk = 300;
            Game.saveGameData();
            DungeonTests.EnterDungeon();
            // Twenty earlier searches make the boss certain on the next search.
            Game.nowData.dungeon.dungeonSearchCount = 20;
            DungeonTests.Search(2); // 森の主トレント

            Attack();
            Wait(1);
            Assert.Contains("森の主トレントを討伐しました！", Screen());
            CloseTop();
            Wait(1);
            Click("footerBtn5");
            // After the return to town, the move menu's dungeon list shows the second dungeon,
            // with the boss marked as killed.
            Click("singleBtn"); // 村に戻る
            Wait(1);
            Click("footerBtn5");
            Click("dungeonBtn");

            Assert.Contains("title: 静寂の洞窟", Screen());
            Assert.Contains("ボス討伐済", Screen());
        }
    }
}
