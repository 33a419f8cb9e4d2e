/*
 * Checks the summon scene: the first-time tutorial, summoning with books, the timed healing of
 * injured members, using another member's heal skill on the partner, changing the partner and the
 * move menu. Most tests make a save with the given member ids, set injuries, HP or items through
 * Game, then open the scene with GoTo. The tutorial test instead starts from the title and lets
 * the first summon create the partner. Summon picks a book by its row and waits out the animation,
 * and the asserts read the result text, the member list and the book counts.
 */
using System.Linq;
using Xunit;

namespace GameTests
{
    /// <summary>SummonScene (tutorial, summon, healing, heal skills, partner change, move menu).</summary>
    public class SummonSceneTests : GameTest
    {
        /// <summary>Summons with the book in the given row of the book list, then waits out the animation.</summary>
        private static void Summon(int bookRow)
        {
            Click("footerBtn3");
            Click("summonItemBtn");
            Click("cellBtn", bookRow);
            Click("summonBtn");
            // The summon animation takes a few seconds before the result text appears.
            Wait(6);
        }

        [Fact]
        public void TutorialLocksFooterUntilTheFirstSummonSetsThePartner()
        {
            Click("startBtn");
            Click("cellBtn");
            string s = Screen();
            Assert.StartsWith("== scene: SummonScene", s);
            Assert.Contains("messageText: あの、もしかして、教会から派遣された召喚師の方ですか…？", s);
            // During the tutorial the header has no menu button.
            Assert.DoesNotContain("menuBtn", s);

            // While the guide talks even the summon button is locked.
            Click("footerBtn3");
            // While the guide is still talking, the summon footer opens no dialog.
            Assert.DoesNotContain("ModalPanel", Screen());
            for (int i = 0; i < 5; i++) Click("characterBtn");
            Assert.Contains("messageText: 3種類の召喚書を用意しておきましたので、お好きなもので召喚してみてください！", Screen());
            Click("characterBtn");

            // After the lines only summoning works.
            foreach (string other in new[] { "footerBtn1", "footerBtn2", "footerBtn4", "footerBtn5" }) Click(other);
            Assert.DoesNotContain("ModalPanel", Screen());

            Summon(1);
            s = Screen();
            Assert.Contains("の召喚に\\n成功しました！", s);
            CharacterModel partner = Game.loadPartner();
            // Book row 1 summons a type 1 member, and that member becomes the partner.
            Assert.Equal(1, partner.getTable().type);
            Assert.Contains("header/demiName: " + partner.demiName, s);
            Assert.Contains("header/menuBtn", s);
            Click("closeBtn");
            Assert.Contains("messageText: す、すごいです召喚師さん！", Screen());
        }

        [Fact]
        public void SummonWithABookAddsANewMemberAndUsesTheBookUp()
        {
            MakeSave(1);
            GoTo("SummonScene");

            Summon(2);

            Assert.Contains("summonResultText: " + Game.nowData.memberList()[1].demiName + "の召喚に\\n成功しました！", Screen());
            Assert.Equal(2, Game.nowData.memberDict.Count);
            Assert.Equal(2, Game.nowData.memberList()[1].getTable().type);
            // Summoning with book 2 uses up the one copy the save holds and adds a member without
            // changing the partner.
            Assert.Equal(0, Game.loadItem(2).haveCount);
            Assert.Equal(1, Game.nowData.partnerId);
        }

        [Fact]
        public void ResummonWithTheRareBookLevelsUpAndRaisesLoveAndKeepsTheBook()
        {
            // With all nine members held, any summon hits a member already held.
            MakeSave(1, 2, 3, 4, 5, 6, 7, 8, 9);
            Game.addItem(20, 1);
            GoTo("SummonScene");

            Summon(4);

            CharacterModel again = Assert.Single(Game.nowData.memberList(), m => m.level == 2);
            Assert.Equal(10, again.love);
            Assert.Contains("summonResultText: " + again.demiName + "が召喚されて\\nレベルアップしました！\\n親愛度が10上昇しました。", Screen());
            Assert.Equal(9, Game.nowData.memberDict.Count);
            // A repeat summon raises the member's level to 2 and love by 10, adds no member, and
            // does not spend rare book 20.
            Assert.Equal(1, Game.loadItem(20).haveCount);
        }

        [Fact]
        public void HealingStartsCountsDownCancelsAndEnds()
        {
            MakeSave(1, 4);
            CharacterModel member = Game.loadMember(4);
            member.setInjury(true);
            member.addHp(-50);
            GoTo("SummonScene");

            Click("footerBtn1");
            Assert.Contains("フィーネ  (Lv 1)", Screen());
            Click("cellBtn");
            // Healing takes two minutes, shown as 00:02:00.
            Assert.Contains("フィーネを\\n治療のために封印しますか？\\n\\n所要時間  00:02:00", Screen());
            Click("singleBtn");
            Assert.True(member.isRestTrip);
            // Only the minute and the first digit of the seconds are checked, so the exact second
            // the dialog drew does not matter.
            Assert.Contains("治療中 @00:01:5", Screen());
            Wait(20);
            // After 20 s the countdown is in the 1:3x range.
            Assert.Contains("治療中 @00:01:3", Screen());

            Click("cellBtn");
            Assert.Contains("フィーネの\\n治療封印を解除しますか？", Screen());
            Assert.Contains("singleBtnText: 封印解除", Screen());
            Click("singleBtn");
            // Releasing the seal cancels the healing and the member is shown as injured again.
            Assert.Null(member.tripEndTime);
            Assert.Contains("負傷中", Screen());

            Click("cellBtn");
            Click("singleBtn");
            // Restarting and waiting the full 120 s finishes the healing; clicking the cell then
            // frees her with full HP and 5 to 10 more love.
            Wait(120);
            Assert.Contains("治療完了！", Screen());
            Click("cellBtn");
            Assert.Contains("フィーネの治療が終わり、\\n封印を解きました。\\n\\n親愛度が", Screen());
            Assert.False(member.injury);
            Assert.Equal(member.maxHp, member.hp);
            Assert.InRange(member.love, 5, 10);
            Assert.Null(member.tripEndTime);
        }

        [Fact]
        public void AnotherMembersHealSkillCuresThePartnerAndSpendsABook()
        {
            MakeSave(1, 4);
            // The partner's max HP is 90, so she drops to 10 and is 80 short.
            Game.loadPartner().addHp(-80);
            GoTo("SummonScene");

            Click("footerBtn2");
            Assert.Contains("title: ハイヒール  (Lv 1)", Screen());
            Click("cellBtn");
            Assert.Contains("フィーネ\\nの力を召喚しますか？\\n\\n精霊の召喚書(残り1枚)", Screen());
            Click("singleBtn");
            Wait(1);

            // ハイヒール 60 + mag 22, cut to the 80 missing.
            Assert.Contains("HPが\\n80回復しました。", Screen());
            Assert.Equal(Game.loadPartner().maxHp, Game.loadPartner().hp);
            // The skill costs one of item 2, the single copy the save holds.
            Assert.Equal(0, Game.loadItem(2).haveCount);
        }

        [Fact]
        public void AnotherMembersHealSkillIsRefusedAtFullHpOrWithoutABook()
        {
            MakeSave(1, 4);
            GoTo("SummonScene");

            Click("footerBtn2");
            Click("cellBtn");
            Assert.Contains("回復の必要がありません。", Screen());
            // At full HP the skill is refused and the book is kept.
            Assert.Equal(1, Game.loadItem(2).haveCount);
            Click("closeBtn", 2);

            Game.addItem(2, -1);
            Game.loadPartner().addHp(-10);
            Click("cellBtn");
            Assert.Contains("召喚書を持っていません。", Screen());
            // Without a book the skill is refused, so the partner stays at 90 - 10 = 80.
            Assert.Equal(80, Game.loadPartner().hp);
        }

        [Fact]
        public void PartnerChangeMakesTheChosenMemberThePartner()
        {
            MakeSave(1, 4);
            GoTo("SummonScene");

            Click("footerBtn4");
            Assert.Contains("titleText: 【パートナー交代】", Screen());
            Assert.Contains("title: フィーネ  (Lv 1)", Screen());
            // Only one cellBtn is drawn, for member 4.
            Assert.Single(Host.Buttons(), b => b.name == "cellBtn"); // the partner is not listed
            Click("cellBtn");

            Assert.Equal(4, Game.nowData.partnerId);
            Assert.Contains("header/demiName: フィーネ", Screen());
        }

        [Theory]
        [InlineData("footerBtn1", "治療が必要な娘がいません。")]
        [InlineData("footerBtn2", "召喚できる娘がいません。")]
        [InlineData("footerBtn4", "交代できる娘がいません。")]
        public void MemberListsWithNobodyToChooseSaySo(string footer, string message)
        {
            MakeSave(1);
            GoTo("SummonScene");

            Click(footer);

            // With only the partner held, each list says there is nobody to choose.
            Assert.Contains("messageText: " + message, Screen());
        }

        [Fact]
        public void MoveMenuGoesToEachVillageSceneAndThroughTheDungeonList()
        {
            MakeSave(1);
            // Both places are marked as visited, so the moves land in the scenes without the
            // shop's first-visit talk getting in the way.
            Game.nowData.isVisitedShop = true;
            Game.nowData.isVisitedBar = true;
            // Beating the first dungeon's boss unlocks the second dungeon but not the third.
            Game.setKilledMonster(201);
            GoTo("SummonScene");

            foreach (string[] step in new[] {
                new[] { "officeBtn", "OfficeScene" }, new[] { "shopBtn", "ShopScene" },
                new[] { "barBtn", "BarScene" }, new[] { "summonSceneBtn", "SummonScene" } })
            {
                Click("footerBtn5");
                Click(step[0]);
                // Each move lands in its target scene, and the loop ends back in SummonScene.
                Assert.StartsWith("== scene: " + step[1], Screen());
            }

            Click("footerBtn5");
            Click("dungeonBtn");
            string s = Screen();
            Assert.Contains("title: 始まりの森", s);
            Assert.Contains("title: 静寂の洞窟", s);
            Assert.DoesNotContain("ささやきの湿原", s);
            Click("cellBtn", 2);
            Assert.Contains("静寂の洞窟\\nに向かいますか？", Screen());
            Click("singleBtn");

            Assert.StartsWith("== scene: DungeonScene", Screen());
            // Choosing the second row starts the dungeon with id 2.
            Assert.Equal(2, Game.nowData.dungeon.dungeonId);
        }
    }
}
