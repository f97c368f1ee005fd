/*
 * Drives the main menu through the host and checks, from scene objects and printed lines, which
 * levels are open, what picking a racer does in race and tournament mode, and what Back and
 * Tutorial show. Each test starts with a fresh Launch, so saved progress is empty unless a key is
 * set and the host is restarted with fresh: false.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests : Play
{
    [Fact]
    public void FirstLaunchShowsTheNoteAndLocksEveryLevelAfterTheFirst()
    {
        Launch();
        AssertPrinted("[anim] Note: GoUp_Show");
        Assert.True(Get<BoxCollider2D>("SelectLevel/Window/Level1").enabled);
        // Only level 1 starts open; levels 2 to 6 have their collider off and their Locked child
        // showing.
        for (int i = 2; i <= 6; i++)
        {
            Assert.False(Get<BoxCollider2D>("SelectLevel/Window/Level" + i).enabled);
            Assert.True(Find("SelectLevel/Window/Level" + i + "/Locked").activeSelf);
        }
        Do("click SelectLevel/Window/Level2");
        AssertPrinted("nothing to press at SelectLevel/Window/Level2");

        // Clearing the lines lets the check below see only what the return to Main prints: the
        // note appears on the first launch alone, not on coming back.
        lines.Clear();
        Do("click Race", "click CharacterSelection/Window/Goku", "click SelectLevel/Window/Level1", "wait 2", "key Escape", "tap Canvas/Pause/GoToMain", "wait 1");
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        Assert.False(Printed("[anim] Note: GoUp_Show"));
    }

    [Fact]
    public void WonBallOpensTheNextLevelAndShowsAtFullColour()
    {
        Launch();
        // The won ball is stored with backup, and the non-fresh start keeps the backup file for
        // the menu to read.
        SPlayerPrefs.SetInt("Level1_gotDB", 1, true);
        Launch(fresh: false);
        Assert.True(Get<BoxCollider2D>("SelectLevel/Window/Level2").enabled);
        Assert.False(Find("SelectLevel/Window/Level2/Locked").activeSelf);
        // A won level's ball is opaque; an open but unwon level's ball shows at 0.4 alpha.
        Assert.Equal(1, Get<SpriteRenderer>("SelectLevel/Window/Level1/Ball").color.a);
        Assert.Equal(0.4f, Get<SpriteRenderer>("SelectLevel/Window/Level2/Ball").color.a);
        Assert.False(Get<BoxCollider2D>("SelectLevel/Window/Level3").enabled);
    }

    [Fact]
    public void TournamentRacerLoadsLevel1OnceTheVoiceHasEnded()
    {
        Launch();
        Do("click Tournament", "click CharacterSelection/Window/Picollo");
        Assert.True(GameManager.isTournament);
        Assert.Equal(1, GameManager.selectedChar);
        Assert.Equal("Picollo_Selected", Get<SpriteRenderer>("CharacterSelection/Window/Picollo").sprite.name);
        Assert.Equal("Goku_Grey", Get<SpriteRenderer>("CharacterSelection/Window/Goku").sprite.name);
        AssertPrinted("[sound] Main Camera: Picollo_Start");
        Assert.True(Get<BoxCollider2D>("CharacterSelection/Window/PlayPreventer").enabled);
        Assert.True(Find("Loading/Line").transform.localScale.x > 0);
        // Half a second later the bar waits at 0.9 while still in Main; Level1 becomes active only
        // a second after that.
        Do("wait 0.5");
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        Assert.Equal(0.9f, Find("Loading/Line").transform.localScale.x);
        Do("wait 1");
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void RaceOpensTheLevelListAndBackReturnsToTheRacers()
    {
        Launch();
        // Race mode shows the level list instead of loading a level.
        Do("click Race", "click CharacterSelection/Window/Vegeta");
        Assert.False(GameManager.isTournament);
        AssertPrinted("[anim] SelectLevel: GoUp_Show");
        lines.Clear();
        Do("click SelectLevel/Window/Back");
        AssertPrinted("[anim] CharacterSelection: GoUp_Show");
        AssertPrinted("[anim] SelectLevel: GoUp_Hide");
        Do("click CharacterSelection/Window/Vegeta", "click SelectLevel/Window/Level1", "wait 1.5");
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void BackFromTheRacersClearsTheTournamentAndTutorialShows()
    {
        Launch();
        Do("click Tournament", "click CharacterSelection/Window/Back");
        Assert.False(GameManager.isTournament);
        AssertPrinted("[anim] CharacterSelection: GoUp_Hide");
        Do("click ShowTutorial");
        AssertPrinted("[anim] Tutorial: GoUp_Show");
    }
}
