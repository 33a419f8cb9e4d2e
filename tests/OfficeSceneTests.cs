/*
 * Drives the office scene through its footer buttons and checks the partner's status text, the
 * equipping of trip items, expeditions, item use, the partner's own heal skill and her talk
 * balloon. Each test builds a save with MakeSave, may change items or the partner through Game,
 * and only then opens it with OpenSave, so the scene starts from that state. It then clicks
 * buttons by name and asserts on the Screen() dump or on the stored models. Partner reloads the
 * model on every read, so values checked after a click are the saved ones.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace GameTests
{
    /// <summary>OfficeScene (status, equipment, expedition, items, heal skill, talk).</summary>
    public class OfficeSceneTests : GameTest
    {
        private static CharacterModel Partner { get { return Game.loadPartner(); } }

        /// <summary>
        /// True while a confirm dialog with a single action button is open; a refused click opens
        /// no such dialog.
        /// </summary>
        private static bool HasConfirm() { return Screen().Contains("ConfirmDialogView(Clone)/singleBtn"); }

        /// <summary>The expedition countdown on screen, in seconds.</summary>
        private static int RemainSeconds()
        {
            // Countdown shown as hh:mm:ss, e.g. 01:02:03 gives 3600 + 120 + 3 = 3723; the
            // assertion fails the test if no countdown is on screen.
            Match m = Regex.Match(Screen(), @"帰還まで  (\d\d):(\d\d):(\d\d)");
            Assert.True(m.Success);
            return int.Parse(m.Groups[1].Value) * 3600 + int.Parse(m.Groups[2].Value) * 60 + int.Parse(m.Groups[3].Value);
        }

        private static void StartExpedition()
        {
            // Opens the dungeon list, picks the first cleared dungeon and confirms; the wait lets
            // the result dialog appear.
            Click("footerBtn3");
            Click("cellBtn");
            Click("singleBtn");
            Wait(1);
        }

        [Fact]
        public void StatusShowsThePartnersStatusText()
        {
            MakeSave(1);
            Game.addItem(30, 1);
            Game.loadItem(30).equip(1);
            OpenSave();

            Click("footerBtn1");

            Assert.Contains("titleText: 【ステータス】", Screen());
            // The partner has +10 from the equipped item 30 on top of the base 14 in that stat.
            Assert.Contains("statusDialog/status: リリィ\\n1\\n90 / 90\\n40 / 40\\n14(+10)\\n12\\n20\\n14\\nヒール\\n鉄の剣\\n聖霊\\n<color=#0BF>聖属性</color>\\n絶好調\\n普通\\nあと20", Screen());
        }

        [Fact]
        public void EquipAndUnequipATripItem()
        {
            MakeSave(1);
            Game.addItem(38, 1);
            OpenSave();

            Click("footerBtn2");
            Click("cellBtn");
            Assert.Contains("聖霊の羽\\nを装備しますか？", Screen());
            Click("singleBtn");
            Wait(1);
            Assert.Contains("聖霊の羽\\nを装備しました。", Screen());
            // equippedDemiId holds the wearer's member id, and -1 after unequipping.
            Assert.Equal(1, Game.loadItem(38).equippedDemiId);
            Click("closeBtn");

            Click("footerBtn2");
            Assert.Contains("detail2: E:リリィ", Screen());
            Click("cellBtn");
            Assert.Contains("聖霊の羽\\nを外しますか？", Screen());
            Click("singleBtn");
            Wait(1);
            Assert.Contains("装備を外しました。", Screen());
            Assert.Equal(-1, Game.loadItem(38).equippedDemiId);
        }

        /// <summary>
        /// Partner 1 may confirm only row 1, partner 4 only row 2 and partner 7 only row 3; every
        /// other row opens no confirm dialog.
        /// </summary>
        [Theory]
        [InlineData(1, 1)]
        [InlineData(4, 2)]
        [InlineData(7, 3)]
        public void EachPartnerTypeMayWearOnlyItsOwnTripItem(int partnerId, int allowedRow)
        {
            MakeSave(partnerId);
            foreach (int id in new[] { 38, 39, 40 }) Game.addItem(id, 1);
            OpenSave();
            Click("footerBtn2");

            for (int row = 1; row <= 3; row++)
            {
                Click("cellBtn", row);
                Assert.Equal(row == allowedRow, HasConfirm());
                // Closes the confirm dialog through the second closeBtn so the list stays open for
                // the next row.
                if (HasConfirm()) Click("closeBtn", 2);
            }
        }

        [Fact]
        public void ExpeditionStartsCountsDownCancelsAndPaysOut()
        {
            MakeSave(1);
            // Marks the first dungeon's boss as beaten; without it no dungeon can be chosen, as
            // ExpeditionNeedsAClearedDungeon shows.
            Game.setKilledMonster(201);
            OpenSave();

            StartExpedition();
            Assert.Equal(1, Partner.tripDungeonId);
            Assert.False(Partner.isRestTrip);
            // A trip without a trip item lasts 1200 s; the range allows for the time the clicks
            // take.
            Assert.InRange((Partner.tripEndTime.Value - DateTime.UtcNow).TotalSeconds, 1150, 1250);
            Assert.Contains("[状態 : 遠征中]", Screen());

            Click("footerBtn3");
            int before = RemainSeconds();
            Wait(5);
            // Five seconds of waiting take about five off the countdown, with one second of slack
            // either way.
            Assert.InRange(before - RemainSeconds(), 4, 6);
            Assert.Contains("singleBtnText: 探索中止", Screen());
            Click("singleBtn");
            Wait(1);
            Assert.Contains("リリィ\\nの遠征を中止させました。", Screen());
            Assert.Null(Partner.tripEndTime);
            // Cancelling ends the trip but still leaves the partner at tired 100.
            Assert.Equal(100, Partner.tired);
            Click("closeBtn");
            Wait(1);

            // The result once the time is up, with the countdown open (test setup: a trip 3 s from now).
            StartExpedition();
            // Moves the stored end time close so the trip finishes during the test.
            Partner.tripEndTime = DateTime.UtcNow.AddSeconds(3);
            Click("footerBtn3");
            Wait(3);
            Assert.Equal(0, RemainSeconds());
            // Seeding Unity's random generator before the result is drawn makes the payout
            // reproducible, so the exact experience, ore and gold amounts can be asserted.
            UnityEngine.Random.InitState(4);
            Click("closeBtn");

            Assert.Contains("リリィが戻りました。\\n\\n経験値を600入手しました。\\n稀鉱石を3個持ち帰りました。\\n1000Gを取得しました。", Screen());
            Assert.Null(Partner.tripEndTime);
            Assert.True(Partner.level > 1);
            // The save starts with 1000G, so the 1000G payout gives 2000.
            Assert.Equal(2000, Game.nowData.money);
            Assert.Equal(3, Game.loadItem(48).haveCount);
            // The cancelled trip left tired at 100 and the finished one adds 100 more, giving 200.
            Assert.Equal(200, Partner.tired);
        }

        [Fact]
        public void ExpeditionNeedsAClearedDungeon()
        {
            MakeSave(1);
            OpenSave();

            Click("footerBtn3");

            Assert.Contains("攻略済みのダンジョンが\\nありません。", Screen());
            Assert.Null(Partner.tripEndTime);
        }

        [Fact]
        public void AWornTripItemHalvesTheExpeditionTime()
        {
            MakeSave(1);
            Game.setKilledMonster(201);
            Game.addItem(38, 1);
            Game.loadItem(38).equip(1);
            OpenSave();

            Click("footerBtn3");

            // Wearing item 38 turns the 1200 s trip into 600 s, shown as 00:10:00.
            Assert.Contains("所要時間 00:10:00", Screen());
        }

        [Fact]
        public void UsingAnItemCountsOnlyWhenItTakesEffect()
        {
            MakeSave(1);
            Game.addItem(4, 2);
            // The partner's max HP is 90, so this leaves 40 and the 50-point potion fills her back
            // to 90 exactly.
            Partner.addHp(-50);
            OpenSave();

            Click("footerBtn4");
            Click("cellBtn", 4);
            Assert.Contains("ポーション\\nを使用しますか？", Screen());
            Click("singleBtn");
            Wait(1);
            Assert.Contains("HPが\\n50回復しました。", Screen());
            Assert.Equal(90, Partner.hp);
            Assert.Equal(1, Game.loadItem(4).haveCount);
            Click("closeBtn");

            Click("footerBtn4");
            Click("cellBtn", 4);
            Click("singleBtn");
            Wait(1);
            Assert.Contains("回復の必要がありません。", Screen());
            // At full HP the potion is refused and the count stays at 1.
            Assert.Equal(1, Game.loadItem(4).haveCount);
        }

        [Fact]
        public void PartnerHealSkillCuresAndSpendsMp()
        {
            MakeSave(1);
            // From 90 to 30; the heal of 50 brings her to 80 and costs 5 of her 40 MP.
            Partner.addHp(-60);
            OpenSave();

            Click("footerBtn1");
            Click("skillBtn");
            Assert.Contains("titleText: 固有スキル【ヒール】", Screen());
            Assert.Contains("(消費MP:5)", Screen());
            Click("singleBtn");
            Wait(1);

            // ヒール 30 + mag 20.
            Assert.Contains("HPが\\n50回復しました。", Screen());
            Assert.Equal(80, Partner.hp);
            Assert.Equal(35, Partner.mp);
        }

        [Fact]
        public void PartnerHealSkillIsRefusedAtFullHpOrShortOfMp()
        {
            MakeSave(1);
            OpenSave();

            Click("footerBtn1");
            Click("skillBtn");
            Click("singleBtn");
            Wait(1);
            Assert.Contains("回復の必要がありません。", Screen());
            // A refused heal spends no MP.
            Assert.Equal(40, Partner.mp);
            Click("closeBtn", 2);

            // 40 - 36 leaves 4 MP, one short of the 5 the skill costs, and the button shows MP不足.
            Partner.addMp(-36);
            Partner.addHp(-60);
            Click("skillBtn");
            Assert.Contains("singleBtnText: MP不足", Screen());
            Click("singleBtn");
            Wait(1);
            // HP stays at 30 and MP at 4 because the short-of-MP press does nothing.
            Assert.Equal(30, Partner.hp);
            Assert.Equal(4, Partner.mp);
        }

        [Fact]
        public void PartnerTalksANewLineEachTimeTheBalloonCloses()
        {
            MakeSave(1);
            OpenSave();
            string[] lines = { "今日も一日頑張りましょう！", "召喚師さん、怪我はないですか？", "天界のお菓子、食べてみたいです…。" };

            Click("characterBtn");
            // The first line is one of the three, so any match passes.
            Assert.Contains(lines, l => Screen().Contains("standCharacter/messageText: " + l));

            // While she talks the footer is locked.
            Click("footerBtn1");
            Assert.DoesNotContain("【ステータス】", Screen());

            // The next click closes the open balloon without a new line; the click after it shows
            // the injured line.
            Partner.setInjury(true);
            Click("characterBtn");
            Assert.DoesNotContain("standCharacter/messageText", Screen());
            Click("characterBtn");
            Assert.Contains("standCharacter/messageText: うぅ…まだ傷が痛みます…。", Screen());
        }
    }
}
