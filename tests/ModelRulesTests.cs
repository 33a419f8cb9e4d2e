/*
 * Tests the model layer through GameManager, with little or no scene driving. It covers a save
 * that reloads in a fresh engine on the same prefs file, experience and levels, and condition from
 * tiredness and injury. It also covers HP, MP and love clamped to their bounds with the applied
 * change returned, item use and equipping, the three shop lists from ItemTable, and which
 * characters each summon book can call.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace GameTests
{
    /// <summary>The model rules the scenes rest on: saving, levels, condition, clamping, items, shop lists, summoning.</summary>
    public class ModelRulesTests : GameTest
    {
        [Fact]
        public void ASavedGameLoadsBackAfterARestart()
        {
            MakeSave(1, 4);
            Game.addMoney(234);
            Game.addItem(30, 1);
            Game.loadItem(30).equip(4);
            Game.setKilledMonster(201);
            Game.loadPartner().addExp(20);
            Game.setDungeonData(new DungeonDataModel(2));
            Game.nowData.dungeon.encountMonster(new List<MonsterModel> { new MonsterModel(202) });

            // The engine is reset on the same prefs file, so the asserts that follow see only data
            // that was saved.
            Host.Reset(prefsFile);
            Host.LoadSceneNow("StartScene");
            GameDataModel data = Game.loadGameData(1);

            // The starting 1000G plus the 234G added gives 1234.
            Assert.Equal(1234, data.money);
            Assert.Equal(new[] { 1, 4 }, data.memberList().Select(m => m.id));
            Assert.Equal(2, Game.loadPartner().level);
            Assert.Equal(4, Game.loadItem(30).equippedDemiId);
            Assert.True(Game.existKilledMonster(201));
            Assert.Equal(2, Game.loadDungeonData().dungeonId);
            Assert.Equal(202, Game.loadDungeonData().monsterList.Single().id);
        }

        [Fact]
        public void NextLevelExpGivesOneLevelUpToTheCap()
        {
            MakeSave(1);
            CharacterModel chara = Game.loadPartner();
            int maxHp = chara.maxHp;

            // nextLevelExp is what the next level still needs, so giving exactly that raises one
            // level, and the level-up refills HP.
            chara.addExp(chara.nextLevelExp);
            Assert.Equal(2, chara.level);
            Assert.True(chara.maxHp > maxHp);
            Assert.Equal(chara.maxHp, chara.hp);

            // Experience beyond the cap stops at MAX_LEVEL, where nothing more is needed.
            chara.addExp(10000000);
            Assert.Equal(Common.MAX_LEVEL, chara.level);
            Assert.Equal(0, chara.nextLevelExp);
        }

        [Fact]
        public void ConditionFollowsTirednessAndInjury()
        {
            MakeSave(1);
            CharacterModel chara = Game.loadPartner();
            var seen = new List<CharacterModel.CONDITION_TYPE>();
            // Tiredness values of 0, 100, 200 and 300 give GOOD, NORMAL, HUNGRY and VERY_HUNGRY in
            // that order.
            for (int i = 0; i < 4; i++)
            {
                seen.Add(chara.getConditionType());
                chara.addTired(100); // one trip
            }
            Assert.Equal(new[] { CharacterModel.CONDITION_TYPE.GOOD, CharacterModel.CONDITION_TYPE.NORMAL,
                CharacterModel.CONDITION_TYPE.HUNGRY, CharacterModel.CONDITION_TYPE.VERY_HUNGRY }, seen.ToArray());

            // Tiredness stops at 0.
            chara.addTired(-1000); // meals
            Assert.Equal(0, chara.tired);
            chara.setInjury(true);
            // Injury overrides the condition given by tiredness.
            Assert.Equal(CharacterModel.CONDITION_TYPE.INJURY, chara.getConditionType());
        }

        [Fact]
        public void HpMpAndLoveClampAndReturnWhatChanged()
        {
            MakeSave(1); // リリィ: HP 90, MP 40
            CharacterModel chara = Game.loadPartner();

            // From HP 90, subtracting 100 stops at 0 and returns -90, and adding 500 stops at 90
            // and returns 90. MP is full at 40, so adding 10 returns 0, and subtracting 99 returns
            // -40.
            Assert.Equal(-90, chara.addHp(-100));
            Assert.Equal(90, chara.addHp(500));
            Assert.Equal(0, chara.addMp(10));
            Assert.Equal(-40, chara.addMp(-99));
            // Love starts at 0, so adding 1000 returns MAX_LOVE. Once at the cap, adding 1 returns
            // 0.
            Assert.Equal(CharacterModel.MAX_LOVE, chara.addLove(1000));
            Assert.Equal(0, chara.addLove(1));
            // Reading the slot again shows the MP change was saved.
            Assert.Equal(0, Game.loadGameData(1).memberDict[1].mp); // saved
        }

        [Fact]
        public void ItemsAreUsedOnlyWhenTheyHelpAndAMemberWearsOne()
        {
            MakeSave(1, 4);
            Game.addItem(4, 2);
            ItemModel potion = Game.loadItem(4);
            // At full HP the potion refuses with a message and is not used up.
            Assert.Equal("回復の必要がありません。", potion.use());
            Assert.Equal(2, potion.haveCount);
            Game.loadPartner().addHp(-60);
            // HP goes from 30 to 80, and one potion is spent.
            Assert.Equal("HPが\n50回復しました。", potion.use());
            Assert.Equal(1, potion.haveCount);

            Game.addItem(30, 1);
            Game.addItem(32, 1);
            ItemModel sword = Game.loadItem(30), shield = Game.loadItem(32);
            sword.equip(1);
            // A member wears one item at a time, so equipping the shield takes the sword off and
            // sets its holder to -1.
            shield.equip(1); // the sword comes off
            Assert.Equal(-1, sword.equippedDemiId);
            Assert.Same(shield, Game.loadMember(1).getEquippedItem());
            shield.equip(4); // moves to フィーネ
            Assert.Null(Game.loadMember(1).getEquippedItem());
            Assert.Same(shield, Game.loadMember(4).getEquippedItem());
        }

        [Fact]
        public void ShopListsSplitItemsByHowTheyAreBought()
        {
            // The normal shop lists ids 1 to 11, the trade shop 30 to 40, and the in-app shop 50
            // to 52.
            Assert.Equal(Enumerable.Range(1, 11), ItemTable.getNormalShopItemList().Select(i => i.id));
            Assert.Equal(Enumerable.Range(30, 11), ItemTable.getTradeShopItemList().Select(i => i.id));
            Assert.Equal(new[] { 50, 51, 52 }, ItemTable.getIABShopItemList().Select(i => i.id));
        }

        [Fact]
        public void SummonBooksCallTheirTypeAndTheRareBookAny()
        {
            var expected = new Dictionary<int, IEnumerable<int>> {
                { 1, new[] { 1, 2, 3 } }, { 2, new[] { 4, 5, 6 } }, { 3, new[] { 7, 8, 9 } }, { 19, Enumerable.Range(1, 9) } };
            foreach (KeyValuePair<int, IEnumerable<int>> book in expected)
            {
                // From 100 draws, the distinct ids in sorted order must equal the book's list, so
                // every character of that type appears and no other. Book 19 draws from all nine.
                IEnumerable<int> drawn = Enumerable.Range(0, 100).Select(i => SQLiteManager.Instance.getSummonCharacter(book.Key).id);
                Assert.Equal(book.Value, drawn.Distinct().OrderBy(id => id));
            }
        }
    }
}
