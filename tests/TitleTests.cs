/*
 * Exercises the title scene through the inherited test helpers: each test presses buttons by name,
 * lets frames pass, closes the top panel and asserts on the text that Screen returns, together
 * with the save and settings data that Game holds. Shown and Settings read the live settings
 * dialog so that its whole state can be compared in one assertion. The tests cover the fade-in,
 * the three save slots, deleting a save, changing settings, the credit and law panels, and which
 * values survive Restart.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GameTests
{
    /// <summary>The title screen (StartScene): fade-in, save slots, deleting a save, settings, panels, restart.</summary>
    public class TitleTests : GameTest
    {
        /// <summary>The component of type T on screen (the last one in hierarchy order).</summary>
        private static T Shown<T>() where T : Component
        {
            // Objects that lack a T give null and are skipped, and the last match in hierarchy
            // order wins; with no match at all, Last throws InvalidOperationException, so the test
            // fails here.
            return Host.Hierarchy().Where(Host.OnScreen).Select(g => g.GetComponent<T>()).Last(c => c != null);
        }

        private static string[] Settings()
        {
            SettingDialog d = Shown<SettingDialog>();
            // Booleans format as True or False and the dropdown gives its index, so a fresh dialog
            // reads "sound True", "quality 0", "trip True", "rest True".
            return new[] { "sound " + d.soundSettingToggle.isOn, "quality " + d.displayQualitySettingDropDown.value, "trip " + d.tripNotifySettingToggle.isOn, "rest " + d.restNotifySettingToggle.isOn };
        }

        [Fact]
        public void FadeInEndsWithTitleBgmAndDefaultSettings()
        {
            StartScene title = UnityEngine.Object.FindObjectOfType<StartScene>();
            string screen = Screen();
            Assert.DoesNotContain("lockButton", screen);
            Assert.Contains("#1 StartScene/startBtn", screen);
            Assert.Contains("#2 StartScene/menuBtn", screen);
            // Both buttons must have reached full alpha, which means the fade-in has finished
            // before the assertions run.
            Assert.True(title.startBtn.image.color.a >= 1f && title.menuBtn.image.color.a >= 1f);
            // The newline right after the path keeps this check from matching the " (muted)" form
            // that the settings test expects.
            Assert.Contains("audio bgm: sound/pocketSound/title" + Environment.NewLine, screen);
            // no saved settings yet: the defaults are written (sound on, full quality, both notices on)
            Assert.True(Game.SoundSetting() && Game.TripNotifySetting() && Game.RestNotifySetting());
            Assert.Equal(1080, UnityEngine.Screen.width);
            Assert.True(UM_InAppPurchaseManager.instance.IsInited && UnityEngine.Advertisements.Advertisement.isInitialized);
        }

        /// <summary>
        /// The "dungeon" case runs both setup lines, a saved partner plus dungeon data, and must
        /// land in DungeonScene instead of OfficeScene.
        /// </summary>
        [Theory]
        [InlineData("empty", "SummonScene")]
        [InlineData("partner", "OfficeScene")]
        [InlineData("dungeon", "DungeonScene")]
        public void SaveSlotStartsTheGameWhereItStands(string slot, string scene)
        {
            if (slot != "empty") MakeSave(1);
            if (slot == "dungeon") Game.setDungeonData(new DungeonDataModel(1));
            Click("startBtn");
            string list = Screen();
            // All three slots are listed even when no save exists.
            Assert.Equal(3, Host.Buttons().Count(b => b.name == "cellBtn"));
            Assert.Contains("detail2: セーブデータ3", list);
            // The partner's title shows only for a filled slot, so the expected value is the bool
            // slot != "empty".
            Assert.Equal(slot != "empty", list.Contains("title: リリィ"));
            Click("cellBtn");
            Wait(1);
            string screen = Screen();
            Assert.Contains("== scene: " + scene, screen);
            if (slot == "empty")
            {
                Assert.Equal(0, Game.nowData.partnerId);
                // A new game starts with one each of items 1, 2 and 3.
                Assert.Equal(new[] { 1, 1, 1 }, new[] { 1, 2, 3 }.Select(id => Game.loadItem(id).haveCount));
                Assert.Contains("あの、もしかして、教会から派遣された召喚師の方ですか…？", screen);
            }
            else
            {
                Assert.Equal(1, Game.nowData.partnerId);
                Assert.Contains("リリィ", screen);
            }
            if (slot == "dungeon") Assert.Equal(1, Game.loadDungeonData().dungeonId);
        }

        [Fact]
        public void DeletedSaveBecomesAnEmptySlot()
        {
            MakeSave(1);
            Click("menuBtn");
            Click("deleteDataBtn");
            Assert.Contains("title: リリィ", Screen());
            Button[] cells = Host.Buttons().Where(b => b.name == "cellBtn").ToArray();
            // The only slot holding a save has alpha 0 while the two empty slots stay at 0.2,
            // which marks them as unavailable for deletion.
            Assert.Equal(new[] { 0f, 0.2f, 0.2f }, cells.Select(c => c.colors.normalColor.a));
            // The index picks one of the buttons that share this name; slot 2 is empty, so no
            // confirmation dialog opens.
            Click("cellBtn", 2);
            Assert.DoesNotContain("ConfirmDialogView", Screen());
            Click("cellBtn", 1);
            Assert.Contains("セーブデータ1を削除します。", Screen());
            Click("singleBtn");
            Wait(1);
            Assert.Contains("messageText: セーブデータ1を削除しました。", Screen());
            // The deleted slot now loads with partnerId 0, the same as the new game checked in the
            // theory above.
            Assert.Equal(0, Game.loadGameData(1).partnerId);
            CloseTop();
            CloseTop();
            Click("startBtn");
            Assert.DoesNotContain("リリィ", Screen());
        }

        [Fact]
        public void SettingsDialogAppliesAndKeepsEachSetting()
        {
            Click("menuBtn");
            Click("settingBtn");
            Assert.Equal(new[] { "sound True", "quality 0", "trip True", "rest True" }, Settings());
            Host.Toggle("soundSettingToggle");
            Host.Select("displayQualitySettingDropDown", 2);
            Host.Toggle("tripNotifySettingToggle");
            Host.Toggle("restNotifySettingToggle");
            // Lets a frame pass so the toggles and the dropdown apply before the audio and screen
            // checks.
            Wait(1);
            Assert.Contains("audio bgm: sound/pocketSound/title (muted)", Screen());
            Assert.True(SoundManager.Instance.se.mute);
            // Quality 2 changes the resolution from the default width of 1080 to 648 by 1152.
            Assert.Equal(new[] { 648, 1152 }, new[] { UnityEngine.Screen.width, UnityEngine.Screen.height });
            Assert.False(Game.TripNotifySetting() || Game.RestNotifySetting());
            CloseTop();
            Click("settingBtn");
            // Reopening the dialog shows the stored values, which proves that each change was
            // saved as well as applied.
            Assert.Equal(new[] { "sound False", "quality 2", "trip False", "rest False" }, Settings());
            // Only sound is switched back on; the other three settings stay changed.
            Host.Toggle("soundSettingToggle");
            Wait(1);
            Assert.Contains("audio bgm: sound/pocketSound/title" + Environment.NewLine, Screen());
            Assert.False(SoundManager.Instance.se.mute);
        }

        [Fact]
        public void TitleMenuCreditsAndLawPanelsOpenAndClose()
        {
            Click("menuBtn");
            Assert.Contains("menuDialog/lawBtn", Screen());
            Click("creditBtn");
            Assert.Contains("titleText: ゲームクレジット", Screen());
            CloseTop();
            Assert.DoesNotContain("ゲームクレジット", Screen());
            Click("lawBtn");
            Assert.Contains("titleText: 特定商取引法に基づく表記", Screen());
            CloseTop();
            CloseTop();
            string screen = Screen();
            Assert.DoesNotContain("特定商取引法", screen);
            Assert.DoesNotContain("menuDialog", screen);
            // Only these two buttons remain, in this order, so every panel has closed.
            Assert.Equal(new[] { "startBtn", "menuBtn" }, Host.Buttons().Select(b => b.name));
        }

        [Fact]
        public void SaveSlotsAndSettingsSurviveARestart()
        {
            // Settings are written straight through Game instead of the dialog; rest is left at
            // its default of true.
            MakeSave(1);
            Game.setSoundSetting(false);
            Game.setDisplayQualitySetting(3);
            Game.setTripNotifySetting(false);
            Restart();
            Assert.Contains("audio bgm: sound/pocketSound/title (muted)", Screen());
            // Quality 3 gives a width of 432 after the restart.
            Assert.Equal(432, UnityEngine.Screen.width);
            Click("startBtn");
            Assert.Contains("title: リリィ", Screen());
            CloseTop();
            Click("menuBtn");
            Click("settingBtn");
            Assert.Equal(new[] { "sound False", "quality 3", "trip False", "rest True" }, Settings());
        }
    }
}
