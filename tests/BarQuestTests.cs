/*
 * Checks the bar's daily kill quests, opened through the second footer button. The first open
 * creates five quests for monsters 101 to 105 and shows a notice. A second open on the same
 * Japan-time date shows the saved list without the notice. A row whose kill count has reached its
 * need pays gold and love once, and after that it only shows as done.
 */
using System;
using System.Linq;
using Xunit;

namespace GameTests
{
    /// <summary>The bar's daily kill quests.</summary>
    public class BarQuestTests : GameTest
    {
        [Fact]
        public void DailyQuestsComeOncePerDayAndPayWhenEnoughAreKilled()
        {
            MakeSave(1);
            OpenSave();
            Game.nowData.isVisitedBar = true;
            GoTo("BarScene");

            Click("footerBtn2");
            Assert.Contains("本日の討伐依頼を確認しました。", Screen());
            CloseTop();
            // The header date is UTC plus nine hours, formatted as month and day, so the test
            // computes the same JST date the game shows.
            Assert.Contains(DateTime.UtcNow.AddHours(9).ToString("【討伐依頼(M月d日)】"), Screen());
            Assert.Equal(new[] { 101, 102, 103, 104, 105 }, Game.nowData.killQuestList.Select(q => q.monsterId).OrderBy(id => id));
            CloseTop();

            // Row k of the list shows killQuestList[k-1], so this quest is the one behind cellBtn
            // 2.
            KillQuestModel quest = Game.nowData.killQuestList[1];
            // Setting the count directly makes the quest complete without fighting a battle.
            quest.killCount = quest.needCount;
            int money = Game.nowData.money;
            Click("footerBtn2"); // the same JST date: the list as it was
            Assert.DoesNotContain("本日の討伐依頼を確認しました。", Screen());
            Assert.Contains(quest.needCount + "/" + quest.needCount + "体", Screen());

            Click("cellBtn", 1); // not enough kills yet
            Assert.Contains("を討伐してください。", Screen());
            CloseTop();

            Click("cellBtn", 2);
            Assert.Contains("報酬詳細", Screen());
            Assert.Contains("討伐依頼を達成しました！\\n\\n" + quest.rewardGold + "Gを受け取りました。", Screen());
            Assert.Equal(money + quest.rewardGold, Game.nowData.money);
            // The partner's love starts at 0 on a new save, so after this quest it equals the
            // reward exactly.
            Assert.Equal(quest.rewardLove, Game.loadPartner().love);
            CloseTop();

            // A second press on a finished row opens no reward dialog, and the money stays where
            // the first payout left it.
            Click("cellBtn", 2); // the row is done
            string screen = Screen();
            Assert.Contains("detail2: 達成済", screen);
            Assert.DoesNotContain("報酬詳細", screen);
            Assert.Equal(money + quest.rewardGold, Game.nowData.money);
            Assert.Equal(KillQuestModel.QuestStatus.ACCOMPLISHED, (KillQuestModel.QuestStatus)quest.status);
        }
    }
}
