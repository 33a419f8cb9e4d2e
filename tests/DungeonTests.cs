/*
 * Enters the first dungeon from the title and exercises its footer menus and the search.
 * EnterDungeon and Search are shared with BattleTests. Search seeds UnityEngine.Random just before
 * confirming, so each seed fixes one outcome. One test heals the partner by skill, by summon and
 * by item, then returns to town; a theory maps seeds and search counts to nothing, an ore, a
 * battle or the boss.
 */
using System.Linq;
using Xunit;

namespace GameTests
{
    /// <summary>The dungeon menus, the return to town and the search.</summary>
    public class DungeonTests : GameTest
    {
        /// <summary>Title -> slot 1 -> office -> move menu -> dungeon list -> 始まりの森 -> 出発する.</summary>
        internal static void EnterDungeon()
        {
            OpenSave();
            Click("footerBtn5");
            Click("dungeonBtn");
            Click("cellBtn");
            Click("singleBtn");
            Wait(1);
        }

        /// <summary>探索 -> 探索する, with the random state that picks the search's branch.</summary>
        internal static void Search(int seed)
        {
            Click("footerBtn3");
            // Seeding after the dialog opens means only the search's own draws follow the seed.
            UnityEngine.Random.InitState(seed);
            Click("singleBtn");
        }

        [Fact]
        public void MenusHealThePartnerAndReturnToTown()
        {
            // Raising maxHp to 500 keeps every heal below the cap: 10 + 50 + 82 + 150 = 292.
            MakeSave(1, 4); // リリィ (ヒール) and フィーネ (ハイヒール)
            Game.loadPartner().maxHp = 500;
            Game.loadPartner().hp = 10;
            Game.addItem(5, 1); // ハイポーション (saves)
            EnterDungeon();

            Click("footerBtn1");
            Assert.Contains("【ステータス】", Screen());
            Click("skillBtn");
            Assert.Contains("固有スキル【ヒール】", Screen());
            Click("singleBtn");
            Assert.Contains("HPが\\n50回復しました。", Screen()); // 30 + mag 20
            // MP falls from 40 to 35, so ヒール costs 5.
            Assert.Equal(35, Game.loadPartner().mp);
            CloseTop();
            CloseTop();

            Click("footerBtn2");
            Assert.Contains("【習得スキル】", Screen());
            Click("cellBtn");
            Click("singleBtn"); // 召喚する: フィーネ's heal, one 精霊の召喚書 spent
            Assert.Contains("HPが\\n82回復しました。", Screen());
            Assert.Equal(0, Game.loadItem(2).haveCount);
            CloseTop();

            Click("footerBtn4");
            Click("cellBtn", 3); // 聖霊の召喚書, 魔族の召喚書, ハイポーション
            Click("singleBtn"); // 使用する
            Assert.Contains("HPが\\n150回復しました。", Screen());
            Assert.Contains("HP 292/500", Screen());
            Assert.Equal(0, Game.loadItem(5).haveCount);
            CloseTop();

            Click("footerBtn5");
            Click("singleBtn"); // 村に戻る
            Wait(1);
            Assert.StartsWith("== scene: OfficeScene", Screen());
            Assert.Null(Game.nowData.dungeon);
            // A trip that ended through the return to town leaves the partner's tiredness at 10.
            Assert.Equal(10, Game.loadPartner().tired);
        }

        /// <summary>
        /// Each row gives the seed, the prior search count, text expected on screen, the monster
        /// ids drawn, and the number of ore (item 48) gained. For example, seed 7 draws three
        /// ゴールドスライム (117).
        /// </summary>
        [Theory]
        [InlineData(14, 0, "探索しましたが\\n何も見つかりませんでした。", "", 0)]
        [InlineData(9, 0, "【アイテム発見！】", "", 1)] // 稀鉱石
        [InlineData(4, 0, "battleScene/enemy1/monsterName: スライム", "101", 0)]
        [InlineData(7, 0, "battleScene/enemy3/monsterName: ゴールドスライム", "117,117,117", 0)]
        [InlineData(2, 20, "battleScene/enemy2/monsterName: 森の主トレント", "201", 0)] // boss, certain after 20 searches
        public void SearchFindsNothingAStoneOrABattle(int seed, int searchCount, string shown, string monsters, int stones)
        {
            MakeSave(1);
            EnterDungeon();
            Game.nowData.dungeon.dungeonSearchCount = searchCount;

            Search(seed);

            Assert.Contains(shown, Screen());
            // The search count rises by one whatever the search finds.
            Assert.Equal(searchCount + 1, Game.nowData.dungeon.dungeonSearchCount);
            Assert.Equal(monsters, string.Join(",", Game.nowData.dungeon.monsterList.Select(m => m.id)));
            Assert.Equal(stones, Count(48));
        }
    }
}
