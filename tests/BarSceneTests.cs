/*
 * Drives the bar on a fresh slot-1 save, entered from the office through the move menu. It covers
 * the first-visit talk, which must be clicked through before the footer menus open, and meal
 * orders with their cost and their effect on the partner. It also checks that dungeon hints follow
 * the first boss not yet killed, and that the three catalogues name only what has been met.
 * Balloon reads the standing character's speech, and CountOf counts the placeholder titles in the
 * printed screen.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace GameTests
{
    /// <summary>BarScene: first-visit talk, meals, dungeon hints, catalogues.</summary>
    public class BarSceneTests : GameTest
    {
        /// <summary>Opens slot 1 with the given members (first = partner) and walks from the office to the bar.</summary>
        private static void EnterBar(bool visited, params int[] members)
        {
            // MakeSave makes charaIds[0] the partner, so an empty member list falls back to
            // character 1.
            MakeSave(members.Length > 0 ? members : new[] { 1 });
            OpenSave();
            // This is set on the loaded game before walking in, so it decides whether the bar
            // opens with the first-visit talk.
            Game.nowData.isVisitedBar = visited;
            Click("footerBtn5");
            Click("barBtn");
            Wait(1);
        }

        private static string Balloon()
        {
            // Texts are keyed by object path. FirstOrDefault gives null when no balloon is on
            // screen, which is how the end of the talk is detected.
            return Host.Texts().Where(t => t.Key.EndsWith("standCharacter/messageText")).Select(t => t.Value).FirstOrDefault();
        }

        private static int CountOf(string screen, string text)
        {
            // The text is escaped so it matches literally, and Matches counts the occurrences that
            // do not overlap.
            return Regex.Matches(screen, Regex.Escape(text)).Count;
        }

        [Fact]
        public void FirstVisitTalkLocksButtonsUntilReadToTheEnd()
        {
            EnterBar(false);
            Assert.Equal("いらっしゃい。\n食事？それとも宿泊かしら？", Balloon());
            // While the talk is running, the meal button does not open its menu.
            Click("footerBtn1");
            Assert.DoesNotContain("【食事メニュー】", Screen());
            // Three clicks reach the last line. The visit is recorded only when the fourth click
            // closes the talk.
            for (int i = 0; i < 3; i++) Click("characterBtn");
            Assert.Equal("あなたの行くダンジョンの情報も集めておくから、食事がてら顔出すようにしてね。", Balloon());
            Assert.False(Game.nowData.isVisitedBar);

            Click("characterBtn");
            Assert.Null(Balloon());
            Assert.True(Game.nowData.isVisitedBar);
            Click("footerBtn1");
            Assert.Contains("【食事メニュー】", Screen());
        }

        /// <summary>
        /// Each row gives the menu cell, its price, whether HP and MP are refilled, and the love
        /// that results. For example, cell 2 costs 200G, so money goes from 1000 to 800, HP goes
        /// from 10 to maxHp, MP stays at 5, and love goes from 0 to 3.
        /// </summary>
        [Theory]
        [InlineData(1, 100, false, false, 2, "ライ麦パンを\nお腹いっぱい食べました。")]
        [InlineData(2, 200, true, false, 3, "ピザを\nお腹いっぱい食べました。")]
        [InlineData(3, 250, false, true, 4, "ホットワインを\nいっぱい飲みました。")]
        [InlineData(4, 350, true, true, 5, "肉料理を\nお腹いっぱい食べました。")]
        public void MealForAHungryPartner(int cell, int price, bool hpFull, bool mpFull, int love, string message)
        {
            EnterBar(true);
            CharacterModel demi = Game.loadPartner();
            // A tiredness of 200 makes the partner hungry, which is the state in which a meal
            // gives love. The meal lowers tiredness by 100.
            demi.tired = 200;
            demi.hp = 10;
            demi.mp = 5;
            Click("footerBtn1");
            Click("cellBtn", cell);
            Assert.Contains("singleBtnText: 注文する [" + price + "G]", Screen());
            Click("singleBtn");

            // Stat lines appear only for the values that changed. The screen prints newlines
            // inside a text as a literal backslash-n, hence the Replace.
            string expected = message + (hpFull ? "\nHP:10 => " + demi.maxHp : "") + (mpFull ? "\nMP:5 => " + demi.maxMp : "") + "\n親愛:0 => " + love;
            Assert.Contains(expected.Replace("\n", "\\n"), Screen());
            Assert.Contains("所持金 " + (1000 - price) + "G", Screen());
            Assert.Equal(1000 - price, Game.nowData.money);
            Assert.Equal(100, demi.tired);
            Assert.Equal(hpFull ? demi.maxHp : 10, demi.hp);
            Assert.Equal(mpFull ? demi.maxMp : 5, demi.mp);
            Assert.Equal(love, demi.love);
        }

        [Fact]
        public void MealGivesNoLoveBeforeHunger()
        {
            EnterBar(true);
            CharacterModel demi = Game.loadPartner();
            // 199 is one below the hungry threshold, so the meal still costs 100G and lowers
            // tiredness to 99 but gives no love. The message then ends right after its first line.
            demi.tired = 199;
            Click("footerBtn1");
            Click("cellBtn", 1);
            Click("singleBtn");
            Assert.Contains("MessageDialogView(Clone)/messageText: ライ麦パンを\\nお腹いっぱい食べました。\n", Screen());
            Assert.Equal(0, demi.love);
            Assert.Equal(99, demi.tired);
            Assert.Equal(900, Game.nowData.money);
        }

        [Fact]
        public void MealNeedsTheMoneyAndThePartnerAtHome()
        {
            EnterBar(true);
            // 1000 minus 651 leaves 349G, enough for the 100, 200 and 250G dishes but one short of
            // the 350G meat.
            Game.addMoney(-651); // 349G: short of the meat only
            Click("footerBtn1");
            Click("cellBtn", 4);
            Assert.Contains("お金が足りません。", Screen());
            Assert.DoesNotContain("注文する", Screen());
            Assert.Equal(349, Game.nowData.money);
            // The first close shuts the error dialog and the second shuts the meal menu.
            CloseTop();
            CloseTop();

            CharacterModel demi = Game.loadPartner();
            // A trip ending one hour from now makes the partner away, so the bar refuses to open
            // the meal menu.
            demi.trip(DateTime.UtcNow.AddHours(1));
            Click("footerBtn1");
            Assert.Contains(demi.demiName + "は\\n現在遠征中です。", Screen());
            Assert.DoesNotContain("【食事メニュー】", Screen());
        }

        [Fact]
        public void HintsFollowTheFirstLivingBoss()
        {
            EnterBar(true);
            Click("footerBtn3");
            // With no boss killed, the hint is about the first forest's boss (201). It has two
            // balloons, and a click after the last one closes them.
            Assert.StartsWith("始まりの森の奥には森の主トレント", Balloon());
            Click("characterBtn");
            Assert.StartsWith("森オオカミやマタンゴも出る", Balloon());
            Click("characterBtn");

            // Killing 201 moves the hints to the next dungeon's boss.
            Game.setKilledMonster(201);
            Click("footerBtn3");
            Assert.StartsWith("静寂の洞窟の奥にはジャイアントスパイダー", Balloon());
            Click("characterBtn");
            Click("characterBtn");

            // Once every boss from 201 through 218 is dead, the hints give way to the closing
            // talk.
            for (int boss = 202; boss <= 218; boss++) Game.setKilledMonster(boss);
            Click("footerBtn3");
            Assert.Equal("あなたがあの魔導書を回収してからは、新しい魔物の報告は特に無くなったわね。", Balloon());
            Click("characterBtn");
            Assert.Equal("とはいえ、暴れてる魔物は残ってるものね。\nまだまだよろしく頼むわよ♪", Balloon());
        }

        [Fact]
        public void CataloguesNameOnlyWhatWasMet()
        {
            // Members 1 and 4 are owned, and monster 101 is recorded as killed below.
            EnterBar(true, 1, 4);
            Game.setKilledMonster(101);
            Click("footerBtn4");
            Assert.Contains("【図鑑選択】", Screen());

            Click("demiCollectBtn");
            string s = Screen();
            Assert.Contains("【モン娘図鑑】", s);
            Assert.Contains("title: リリィ", s);
            Assert.Contains("title: フィーネ", s);
            Assert.DoesNotContain("title: セラ", s);
            // Owned characters are named and the unowned セラ is not; eight rows stay as ？？？.
            Assert.Equal(8, CountOf(s, "title: ？？？"));
            CloseTop();

            Click("enemyCollectBtn");
            s = Screen();
            Assert.Contains("【モンスター図鑑】", s);
            Assert.Contains("title: スライム", s);
            // Only the killed スライム is named; 57 monster rows stay unknown.
            Assert.Equal(57, CountOf(s, "title: ？？？"));
            CloseTop();

            Click("itemCollectBtn");
            s = Screen();
            Assert.Contains("【アイテム図鑑】", s);
            // The summon book that the new save holds is named, while ポーション, which it does not
            // hold, stays hidden.
            Assert.Contains("title: 聖霊の召喚書", s);
            Assert.DoesNotContain("title: ポーション", s);
            Assert.Equal(24, CountOf(s, "title: ？？？"));
        }
    }
}
