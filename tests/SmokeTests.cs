using Xunit;

namespace GameTests
{
    public class SmokeTests : GameTest
    {
        [Fact]
        public void TitleShowsStartButton()
        {
            Assert.Contains("StartScene/startBtn", Screen());
        }
    }
}
