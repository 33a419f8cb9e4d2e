/*
 * Checks the game's outside services: restoring bought products, the rewarded video, buying
 * equipment for real money, local notices for healing and trips, the debug panel and the Back
 * button. The notice tests read UM_NotificationController's scheduled ids through Scheduled and
 * compare them with the notifyId stored on the member or partner. The notice stays scheduled only
 * while a healing or trip is running and its setting is on, and cancelling clears both the
 * schedule and the stored id. Helpers set up the SummonScene healing list with one injured member
 * or start an office expedition, so each test only changes the step it checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>The services: restore and rewarded ad (in-game menu), real-money equipment, local notifications, the debug panel and the Back button.</summary>
    public class ServiceTests : GameTest
    {
        private static List<int> Scheduled { get { return UM_NotificationController.instance.ScheduledIds(); } }

        private static void Restore()
        {
            // Opens the restore confirm from the menu and accepts it.
            Click("restoreBtn");
            Click("singleBtn");
        }

        /// <summary>Slot 1 with partner 1 and member 2 (セラ) injured, in SummonScene.</summary>
        private static void OpenSummonWithInjuredMember()
        {
            MakeSave(1, 2);
            // The injured member is the only entry in the healing list, so its single cellBtn is
            // always hers.
            Game.loadMember(2).setInjury(true);
            OpenSave();
            GoTo("SummonScene");
            Click("footerBtn1");
        }

        /// <summary>The only cell of the healing list: starts or cancels the healing of member 2.</summary>
        private static void PressHealCell()
        {
            Click("cellBtn");
            Click("singleBtn");
        }

        /// <summary>OfficeScene expedition to the first dungeon (its boss already beaten).</summary>
        private static void StartTrip()
        {
            Click("footerBtn3");
            Click("cellBtn");
            Click("singleBtn");
            // Waits for the confirm result, by which time the trip notice has been scheduled.
            Wait(2);
        }

        [Fact]
        public void RestoreConnectsBillingAndRestoresABoughtProductOnce()
        {
            MakeSave(1);
            OpenSave();
            // Destroying the purchase manager makes the restore start from an unconnected store.
            UnityEngine.Object.Destroy(UM_InAppPurchaseManager.instance.gameObject); // billing not connected yet
            Click("menuBtn");
            Restore();
            // Restoring brings the store connection up even when there is nothing to restore.
            Assert.True(UM_InAppPurchaseManager.instance.IsInited);
            Assert.Contains("messageText: 復元する購入済課金アイテムがありません。", Screen());
            UM_InAppPurchaseManager.instance.MarkPurchasedForTest("iab_equip_01");
            CloseTop();
            Restore();
            Assert.Contains("messageText: 購入済の課金アイテムを\\n復元しました。", Screen());
            Assert.Equal(1, Count(50));
            CloseTop();
            Restore();
            Assert.Contains("messageText: 復元する購入済課金アイテムがありません。", Screen());
            // A second restore grants nothing more, so item 50 stays at 1.
            Assert.Equal(1, Count(50));
        }

        [Fact]
        public void MovieRewardsTwoToFiveRareOres()
        {
            MakeSave(1);
            OpenSave();
            Click("menuBtn");
            Click("movieBtn");
            int count = Count(48);
            // The reward amount is random, so the test reads the granted count and checks that the
            // message names the same number.
            Assert.InRange(count, 2, 5);
            Assert.Contains("messageText: 動画視聴の報酬として\\n稀鉱石を" + count + "個入手しました。", Screen());
        }

        [Fact]
        public void RealMoneyEquipmentAsksTheAgeListsTheStoreAndFailsUnpaid()
        {
            MakeSave(1);
            Game.nowData.isVisitedShop = true;
            Game.saveGameData();
            OpenSave();
            GoTo("ShopScene");
            Click("footerBtn3");
            Assert.Contains("あなたは20歳以上ですか？", Screen());
            // The left button is the "no" answer; saying no to the age question asks about
            // parental permission next.
            Click("leftBtn");
            Assert.Contains("許可はもらいましたか？", Screen());
            Click("leftBtn");
            Assert.Contains("messageText: 課金アイテムを購入するときは、親・保護者に許可をもらってから、購入してください。", Screen());
            // Answering no twice only shows the warning, and the age confirmation stays unset.
            Assert.False(Game.nowData.isConfirmIAB);
            CloseTop();
            Click("footerBtn3");
            // Answering yes to the age question opens the store list.
            Click("rightBtn");
            string list = Screen();
            Assert.Contains("title: 勇者の剣", list);
            Assert.Contains("detail2: 価格：¥360", list);
            Assert.Contains("detail2: 価格：¥600", list);
            Click("cellBtn");
            Wait(1);
            // The store never completes payment here, so the purchase fails and item 50 is not
            // added.
            Assert.Contains("messageText: アイテムを購入できませんでした。", Screen());
            Assert.Equal(0, Count(50));
            CloseTop();
            Click("footerBtn3");
            // Once answered yes, the age question is skipped and the list opens directly.
            Assert.DoesNotContain("20歳以上", Screen());
            Assert.Contains("titleText: 装備品購入", Screen());
        }

        [Fact]
        public void HealingNoticePopsUpWhenItComesDue()
        {
            OpenSummonWithInjuredMember();
            PressHealCell();
            // The only scheduled id is the member's stored notifyId.
            Assert.Equal(new[] { Game.loadMember(2).notifyId }, Scheduled);
            Assert.DoesNotContain("popup:", Screen());
            // The healing takes 120 s, after which the notice fires as an in-game popup.
            Wait(120);
            Assert.Contains("popup: 治療完了: セラの治療が完了しました。", Screen());
        }

        [Fact]
        public void HealingNoticeFollowsTheHealingAndItsSetting()
        {
            OpenSummonWithInjuredMember();
            PressHealCell();
            Assert.Single(Scheduled);
            PressHealCell(); // cancel
            Assert.Empty(Scheduled);
            // Cancelling clears the schedule and resets the stored id to 0.
            Assert.Equal(0, Game.loadMember(2).notifyId);
            Game.setRestNotifySetting(false);
            PressHealCell();
            // With the setting off the healing still starts but nothing is scheduled.
            Assert.NotNull(Game.loadMember(2).tripEndTime);
            Assert.Empty(Scheduled);
        }

        [Fact]
        public void TripNoticeFollowsTheTripAndItsSetting()
        {
            MakeSave(1);
            Game.setKilledMonster(201);
            OpenSave();
            StartTrip();
            Assert.Equal(new[] { Game.loadPartner().notifyId }, Scheduled);
            Click("footerBtn3");
            Click("singleBtn"); // 探索中止
            Wait(2);
            // Cancelling the trip removes its notice and resets the partner's id to 0.
            Assert.Empty(Scheduled);
            Assert.Equal(0, Game.loadPartner().notifyId);
            Game.setTripNotifySetting(false);
            CloseTop();
            StartTrip();
            Assert.NotNull(Game.loadPartner().tripEndTime);
            Assert.Empty(Scheduled);
        }

        [Fact]
        public void NoPopupWhileTheTitleIsShown()
        {
            OpenSummonWithInjuredMember();
            PressHealCell();
            GoTo("StartScene");
            Wait(120);
            // The notice came due and left the schedule, yet the title screen shows no popup.
            Assert.Empty(Scheduled); // it came due
            Assert.DoesNotContain("popup:", Screen());
        }

        [Fact]
        public void DebugDialogButtonsGrantToTheLoadedGameOnly()
        {
            string[] grantButtons = { "tradeStoneBtn", "lvUpBtn", "goldBtn", "summonScrollBtn" };
            UnityEngine.Object.Instantiate(Resources.Load("Prefabs/DebugDialog"));
            foreach (string name in grantButtons) Click(name);
            // With no save loaded the grant buttons do nothing and create no game data.
            Assert.Null(Game.nowData);

            MakeSave(1);
            int money = Game.nowData.money;
            foreach (string name in grantButtons) Click(name);
            Assert.Equal(1, Count(48));
            // Each grant button adds once: one stone, one level from 1 to 2, 10000 gold, and one
            // more of items 1 to 3, which the new save holds once each.
            Assert.Equal(2, Game.loadPartner().level);
            Assert.Equal(money + 10000, Game.nowData.money);
            Assert.Equal(new[] { 2, 2, 2 }, new[] { 1, 2, 3 }.Select(Count));
            Click("closeBtn"); // the panel's own (no modal is open)
            Assert.DoesNotContain("DebugDialog", Screen());
        }

        [Fact]
        public void BackButtonOutsideTheFirstSceneReturnsToIt()
        {
            WP8NativePreviewBackButton.Create();
            // In the first scene the Back button is not drawn, so pressing it fails.
            Assert.False(Host.PressGui("Back"));
            MakeSave(1);
            OpenSave();
            Assert.Contains("gui button: Back", Screen());
            Assert.True(Host.PressGui("Back"));
            Wait(1);
            Assert.Contains("== scene: StartScene", Screen());
            // After returning to the first scene the button is gone again.
            Assert.False(Host.PressGui("Back"));
        }
    }
}
