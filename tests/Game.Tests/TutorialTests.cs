using Xunit;

namespace Game.Tests
{
    public class TutorialTests
    {
        [Fact]
        public void TutorialPlaysThroughAndTheGameSavesAfterIt()
        {
            using (TestGame game = TestGame.AfterTutorial())
            {
                Assert.False(TutorialManager.tutorialRunning);
                Assert.True(System.IO.File.Exists(System.IO.Path.Combine(game.DataPath, "gameState.dat")));
            }
        }
    }
}
