/*
 * Plays races through the host and checks the race rules from positions, component fields and
 * printed lines. StartRace launches fresh, seeds Unity's Random with 7 so random choices repeat,
 * picks mode and racer, gets the level loaded and by default waits past the countdown. Place, Hold
 * and GiveItem then set up a case by moving a racer along x, freezing its body or handing the
 * player an item, and a wait lets the game react.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class RaceTests : Play
{
    // Main, a mode, a racer and a level, as a user picks them; the race starts 4.2 s after the load.
    void StartRace(string racer = "Goku", string level = "Level1", bool tournament = false, bool go = true)
    {
        Launch();
        Random.InitState(7);
        Do(tournament ? "click Tournament" : "click Race", "click CharacterSelection/Window/" + racer);
        // Other levels are loaded directly, since a fresh start leaves every level after the first
        // locked; in tournament mode Level1 loads on its own after the pick.
        if (level != "Level1") Scenes.instance.LoadScene(level);
        else if (!tournament) Do("click SelectLevel/Window/Level1");
        Do("wait 1.5");
        Assert.Equal(level, SceneManager.GetActiveScene().name);
        if (go) Do("wait 4.3");
    }

    static Transform Racer(string name)
    {
        return Find(name).transform;
    }

    static void Place(string name, float x)
    {
        Racer(name).position = new Vector3(x, 0, Racer(name).position.z);
    }

    static void GiveItem(string item)
    {
        // currentItem is private and setting it does not show the control, so UseItem is switched
        // on by hand.
        typeof(AI_Control).GetField("currentItem", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Get<AI_Control>("Goku"), item);
        Find("Canvas/Controls/UseItem").SetActive(true);
    }

    [Fact]
    public void CountdownThenRacersRunAndTheCameraAndRankFollowThePlayer()
    {
        StartRace(go: false);
        Assert.Equal("Player", Find("Goku").tag);
        Assert.Equal("Opponent", Find("Vegeta").tag);
        Assert.Equal(0, Racer("Goku").position.x);
        Assert.Equal(3, Racer("Vegeta").position.x);
        Do("wait 4.3");
        foreach (var count in new[] { "3", "2", "1", "Go" }) AssertPrinted("[show] Canvas/Counter/" + count);
        Assert.False(Get<GameManager>("GameManager").gamePaused);
        float bg = Find("LevelBG").transform.position.x;
        Do("wait 1");
        // One second after Go the player is past x 4, the camera has followed past 2, and the
        // background has moved the other way.
        Assert.True(Racer("Goku").position.x > 4);
        Assert.True(Camera.main.transform.position.x > 2);
        Assert.True(Find("LevelBG").transform.position.x < bg);
        Assert.Equal("Position4", Get<UnityEngine.UI.Image>("Canvas/Position").sprite.name);

        // A rival more than 10 units behind the racer ahead catches up.
        Place("Vegeta", Racer("MrSatan").position.x - 12);
        Do("wait 1.1");
        Assert.True(Get<AI_Control>("Vegeta").moveSpeed > 300);
        // and runs at its own speed again once it leads
        Place("Vegeta", Racer("Picollo").position.x + 20);
        Do("wait 1.1");
        Assert.Equal(300, Get<AI_Control>("Vegeta").moveSpeed);
    }

    [Fact]
    public void JumpClearsTheGapButNotFromTheAir()
    {
        StartRace();
        Do("tap Canvas/Controls/Jump");
        // The first tap lifts the player above 0.5 at once; the second, in mid air, adds no upward
        // speed.
        Assert.True(Racer("Goku").position.y > 0.5f);
        Do("tap Canvas/Controls/Jump");
        Assert.True(Get<Rigidbody2D>("Goku").velocity.y < 3);
        Do("wait 1");
        // From 16.5 a jump lands past 23 at ground height without dying, while standing at 17, as
        // the next test shows, falls in.
        Place("Goku", 16.5f);
        Do("key UpArrow", "wait 2");
        Assert.True(Racer("Goku").position.x > 23);
        Assert.True(Racer("Goku").position.y > -0.1f);
        Assert.False(Get<AI_Control>("Goku").isDead);
    }

    [Fact]
    public void FallingIntoTheDeathZoneEndsTheRaceAndRetryReloads()
    {
        StartRace();
        Place("Goku", 17);
        Do("wait 4");
        // The fall ends the race: dead animation, controls hidden, an interstitial, the GameOver
        // panel with the racer's picture, and a score of 0.
        Assert.True(Get<AI_Control>("Goku").isDead);
        AssertPrinted("[anim] Canvas/PlayerIsDead/0: Show");
        AssertPrinted("[hide] Canvas/Controls");
        AssertPrinted("[ad] interstitial");
        AssertPrinted("[anim] Main Camera/GameOver: GoUp_Show");
        Assert.True(Find("Main Camera/GameOver/Window/Char_Goku").activeSelf);
        Assert.Equal(0, GameManager.scores["Level1_Goku"]);
        // The rivals are stopped too: muted, their AI_Control disabled and their bodies frozen.
        Assert.True(Get<AudioSource>("Vegeta").mute);
        Assert.False(Get<AI_Control>("Vegeta").enabled);
        Assert.Equal(RigidbodyConstraints2D.FreezeAll, Get<Rigidbody2D>("Vegeta").constraints);
        lines.Clear();
        Do("click Main Camera/GameOver/Window/Retry", "wait 0.5");
        AssertPrinted("[scene] Level1");
    }

    [Fact]
    public void FullPowerBarFiresABlastThatKnocksARivalDown()
    {
        StartRace();
        Assert.False(Find("Canvas/Power/Max").activeSelf);
        Do("key LeftShift");
        // With the bar not yet full, Shift starts nothing.
        Assert.False(Printed("[anim] Goku: PowerCharging"));
        Do("wait 1");
        Assert.True(Find("Canvas/Power/Max").activeSelf);
        Assert.Equal(200, Get<RectTransform>("Canvas/Power/Level").sizeDelta.x);
        // Shift with the full bar empties it and plays the charge animation; the blast is out
        // within a second, hits Picollo, and is gone 1.5 s later.
        Do("key LeftShift");
        Hold("Goku", true);
        Assert.False(Find("Canvas/Power/Max").activeSelf);
        AssertPrinted("[anim] Goku: PowerCharging");
        Do("wait 1");
        Assert.True(Find("Goku/Power").activeSelf);
        AssertPrinted("[anim] Picollo: GotHit");
        Do("wait 1.5");
        Assert.False(Find("Goku/Power").activeSelf);

        // Rivals that do not lead fire on their own.
        Do("wait 8");
        Assert.Contains(lines, l => l.EndsWith(": PowerShooting") && !l.Contains("Goku"));
    }

    [Fact]
    public void ItemStoneGivesAnItemThatTheUseItemControlUses()
    {
        StartRace();
        Place("Goku", 9.6f);
        Do("key UpArrow", "wait 0.3");
        // Jumping into the stone from 9.6 keeps the stone active, shows its used version and fills
        // the item slot.
        Assert.True(Find("Level/ItemStone (1)").activeSelf);
        Assert.True(Find("Level/ItemStone_Used").activeSelf);
        Assert.StartsWith("Item_", Get<UnityEngine.UI.Image>("Canvas/Item").sprite.name);
        Assert.True(Find("Canvas/Controls/UseItem").activeSelf);
        Do("tap Canvas/Controls/UseItem");
        Assert.False(Find("Canvas/Controls/UseItem").activeSelf);
        Assert.Equal("ItemSlot", Get<UnityEngine.UI.Image>("Canvas/Item").sprite.name);
    }

    [Fact]
    public void EachItemHasItsEffect()
    {
        StartRace();
        var goku = Get<AI_Control>("Goku");
        Place("Goku", 14);
        Place("Vegeta", 11);
        // A spike dropped by the player 3 units ahead of Vegeta hits it within 0.5 s and is then
        // removed.
        GiveItem("Spike");
        lines.Clear();
        Do("tap Canvas/Controls/UseItem");
        Assert.NotNull(Find("Spike(Clone)"));
        Do("wait 0.5");
        AssertPrinted("[anim] Vegeta: GotHit");
        Assert.Null(Find("Spike(Clone)"));

        Place("Goku", 3);
        Place("MrSatan", 12);
        // With the rivals frozen, the cloud shows, and after 1.2 s pos reads 0 and the cloud is
        // gone.
        foreach (var rival in new[] { "Picollo", "MrSatan", "Vegeta" }) Hold(rival, true);
        GiveItem("Cloud");
        Do("wait 0.1", "tap Canvas/Controls/UseItem");
        Assert.True(Find("Goku/Cloud").activeSelf);
        Do("wait 1.2");
        Assert.Equal(0, goku.pos);
        Assert.False(Find("Goku/Cloud").activeSelf);

        Hold("Goku", true);
        GiveItem("SpeedUp");
        // SpeedUp raises the speed from 300 to 400 for less than 4 s; SuperJump raises the jump
        // from 500 to 600 for less than 12 s.
        Do("tap Canvas/Controls/UseItem");
        Assert.Equal(400, goku.moveSpeed);
        Do("wait 4");
        Assert.Equal(300, goku.moveSpeed);
        GiveItem("SuperJump");
        Do("tap Canvas/Controls/UseItem");
        Assert.Equal(600, goku.jumpSpeed);
        Do("wait 12");
        Assert.Equal(500, goku.jumpSpeed);

        // Held still, with a rival's blast on it: the shield keeps it running for 7 s.
        Place("Vegeta", Racer("Goku").position.x - 2);
        Find("Vegeta/Power").SetActive(true);
        GiveItem("Protector");
        lines.Clear();
        Do("tap Canvas/Controls/UseItem", "wait 1");
        Assert.True(Find("Goku/Protector").activeSelf);
        Assert.False(Printed("[anim] Goku: GotHit"));
        Do("wait 6.5");
        // 7.5 s after use the shield is off and the blast hits.
        Assert.False(Find("Goku/Protector").activeSelf);
        AssertPrinted("[anim] Goku: GotHit");
    }

    static void Hold(string name, bool hold)
    {
        // Releasing sets FreezeRotation rather than nothing, so the body moves again but still
        // cannot turn.
        Get<Rigidbody2D>(name).constraints = hold ? RigidbodyConstraints2D.FreezeAll : RigidbodyConstraints2D.FreezeRotation;
    }

    [Fact]
    public void FinishingFirstSavesTheBallAndTheLeaderboardLeadsBackToMain()
    {
        StartRace();
        Place("Goku", 47);
        // Within 0.8 s of being placed near the finish the player has won: the ball flag is set
        // and written to the backup file.
        Do("wait 0.8");
        Assert.Equal(1, SPlayerPrefs.GetInt("Level1_gotDB"));
        Assert.Contains("Level1_gotDB", File.ReadAllText(Backup.GetFile()));
        Assert.True(Get<UnityEngine.UI.Image>("Canvas/Balls/Ball1").enabled);
        AssertPrinted("[sound] Goku: Goku_Win");
        Do("wait 2.2");
        AssertPrinted("[anim] Main Camera/LeaderBoard: GoUp_Show");
        Assert.Equal("Char_Goku", Get<SpriteRenderer>("Main Camera/LeaderBoard/Window/1").sprite.name);
        // The winner scores 10; a click from the leaderboard returns to Main, where level 2 is now
        // open.
        Assert.Equal(10, GameManager.scores["Level1_Goku"]);
        Do("key Mouse0", "wait 0.5");
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        Assert.True(Get<BoxCollider2D>("SelectLevel/Window/Level2").enabled);
    }

    [Fact]
    public void TournamentSumsTheScoresAndGoesOnToTheNextLevel()
    {
        StartRace(tournament: true);
        Place("Goku", 47);
        Do("wait 3", "key Mouse0");
        AssertPrinted("[anim] Main Camera/Result: GoUp_Show");
        // Tournament scores add up across levels: 10 after Level1, 20 after Level2.
        Assert.Equal("10", Get<TextMesh>("Main Camera/Result/Window/1/Score").text);
        Do("key Mouse0", "wait 5.5");
        Assert.Equal("Level2", SceneManager.GetActiveScene().name);
        Place("Goku", 47);
        Do("wait 3", "key Mouse0");
        Assert.Equal("Name_Goku", Get<SpriteRenderer>("Main Camera/Result/Window/1/txt").sprite.name);
        Assert.Equal("20", Get<TextMesh>("Main Camera/Result/Window/1/Score").text);

        // Level6 is loaded directly; winning it sets Level7_gotDB, and two clicks lead back to
        // Main.
        Scenes.instance.LoadScene("Level6");
        Do("wait 4.5");
        Place("Goku", 47);
        Do("wait 3");
        Assert.Equal(1, SPlayerPrefs.GetInt("Level7_gotDB"));
        Do("key Mouse0", "key Mouse0", "wait 0.5");
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void EscapePausesAndResumeGoesOn()
    {
        StartRace();
        lines.Clear();
        Do("key Escape");
        AssertPrinted("[ad] interstitial");
        Assert.True(Find("Canvas/Pause").activeSelf);
        // Pausing sets the time scale to 0, so a second of waiting leaves the player where it was.
        Assert.Equal(0, Time.timeScale);
        float x = Racer("Goku").position.x;
        Do("wait 1");
        Assert.Equal(x, Racer("Goku").position.x);
        Do("tap Canvas/Pause/Resume", "wait 0.5");
        Assert.False(Find("Canvas/Pause").activeSelf);
        Assert.True(Racer("Goku").position.x > x);
    }

    [Fact]
    public void CastleLevelFadesThePlayerOutAndIn()
    {
        StartRace(level: "Level6", go: false);
        var sprite = Get<SpriteRenderer>("Goku");
        // On Level6 the player starts half faded, fades out within 1.5 s and back in 3 s later;
        // the rivals stay opaque.
        Assert.InRange(sprite.color.a, 0.4f, 0.6f);
        Do("wait 1.5");
        Assert.True(sprite.color.a < 0.05f);
        Do("wait 3");
        Assert.True(sprite.color.a > 0.95f);
        Assert.Equal(1, Get<SpriteRenderer>("Vegeta").color.a);
    }

    [Fact]
    public void CameraAspectIsFixedAndTheOriginalPrinted()
    {
        StartRace(go: false);
        // The start prints the aspect 1.6, and the camera's aspect is then 1.7066.
        AssertPrinted("1.6");
        Assert.Equal(1.7066f, Camera.main.aspect);
    }
}
