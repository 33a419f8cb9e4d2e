using System.Linq;
using Xunit;

namespace GameTests
{
    /// <summary>The in-game menu (Header menuBtn -> MenuDialog).</summary>
    public class MenuTests : GameTest
    {
        /// <summary>Closes the dialog opened last (the last close button on screen).</summary>
        [Fact]
        public void MenuOpensHelpAndSettingsAndGoesBackToTitle()
        {
            MakeSave(1);
            OpenSave();

            Click("menuBtn");
            Click("helpBtn");
            Assert.Contains("titleText: ヘルプ", Screen());
            CloseTop();
            Assert.DoesNotContain("ヘルプ", Screen());

            // The help dialog released the menu's lock when it closed, so the next entry opens.
            Click("settingBtn");
            Assert.Contains("titleText: ゲーム設定", Screen());
            CloseTop();

            Click("titleBtn");
            Assert.Contains("messageText: タイトル画面に戻りますか？", Screen());
            Click("singleBtn");
            Wait(1);
            Assert.StartsWith("== scene: StartScene", Screen());
            Assert.Empty(Game.modalDialogList);

            // The title works again: the save opens the office.
            OpenSave();
            Assert.StartsWith("== scene: OfficeScene", Screen());
        }
    }
}
