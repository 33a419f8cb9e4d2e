/*
 * Runs Program.Run on scripted input with this test's prefs file and checks the transcript. The
 * transcript should start with the title screen, its music and the numbered startBtn, and include
 * the slot list and a click by number. An unknown command should be reported rather than ending
 * the run, quit should return 0, and the time server should be this machine.
 */
using System.IO;
using Xunit;

namespace GameTests
{
    /// <summary>The start: the console host reads commands, runs the game and prints the screen.</summary>
    public class ConsoleHostTests : GameTest
    {
        [Fact]
        public void HostRunsCommandsAndPrintsTheScreen()
        {
            var output = new StringWriter();
            var input = new StringReader("click startBtn\nclick #1\nwait 1\nfly away\nquit\n");
            Assert.Equal(0, Program.Run(new[] { prefsFile }, input, output));
            string printed = output.ToString();
            Assert.StartsWith("== scene: StartScene\naudio bgm: sound/pocketSound/title\n#1 StartScene/startBtn", printed.Replace("\r", ""));
            Assert.Contains("detail2: セーブデータ1", printed);
            Assert.Contains("== scene: SummonScene", printed);
            Assert.Contains("unknown command: fly", printed);
            Assert.Equal("127.0.0.1", GameManager.Instance.ntpServerName);
        }
    }
}
