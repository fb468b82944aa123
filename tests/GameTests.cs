/*
 * Tests that drive the game end to end through a Host built on a per-test saved-preferences JSON
 * file, issuing text commands such as click, tap, land, fall, swipe and wait and reading the log
 * each command returns. Start and StartGame set up a run; Play, Drop and EndGame send command
 * sequences; Shown, TextOf, Interactable, Get and Find-based helpers inspect the live scene. Field
 * reads private instance fields by reflection so tests can check crane speed and tween scale.
 * Tests also read static state (PlayerPrefs, Time.timeScale, Scenes.ChildBlock,
 * UMController.Instance), which is why parallel test runs are disabled.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the game through the example's host, as a player would, from a clean start.
public class GameTests : IDisposable
{
    /// <summary>
    /// A fresh GUID per test instance gives each test its own preferences file, so saved coins and
    /// counters from one test never reach another.
    /// </summary>
    private readonly string prefsFile = Path.Combine(Path.GetTempPath(), "blockhousecity-" + Guid.NewGuid().ToString("N") + ".json");
    /// <summary>
    /// Replaced on every Start, so a second Start within a test plays on a new host that reads
    /// whatever the previous one saved to the same file.
    /// </summary>
    private Host host;

    public void Dispose()
    {
        // File.Delete does not throw when the file is absent, so a test that never called Start
        // still disposes cleanly.
        File.Delete(prefsFile);
    }

    // Starts the game (again) with these saved ints on a first start, and waits past the splash to the menu.
    private string Start(string savedInts = "")
    {
        // The file is written only when absent, so savedInts take effect on the first Start only;
        // a later Start in the same test keeps the progress the game saved. savedInts is a JSON
        // fragment placed inside the Ints object, for example "\"KEY_COINS\":250".
        if (!File.Exists(prefsFile)) File.WriteAllText(prefsFile, "{\"Ints\":{" + savedInts + "}}");
        host = new Host(prefsFile);
        return Play("wait 5");
    }

    private string StartGame(string savedInts = "")
    {
        // Presses play as guest, then closes the options panel, which the tests expect to bring
        // the crane in with the first block hanging.
        return Start(savedInts) + Play("click btnPlayGuest", "wait 1", "click btnCloseGroupCenter", "wait 2");
    }

    private string Play(params string[] commands)
    {
        // string.Concat enumerates the projection in order, so commands run one after another and
        // their logs are joined in the same order.
        return string.Concat(commands.Select(host.Run));
    }

    private string Drop(string zone)
    {
        // Releases the hanging block, lands it in the named zone, and waits long enough for
        // scoring and the next block to appear.
        return Play("tap", "land " + zone, "wait 4");
    }

    private string EndGame()
    {
        // Lands on Point1 and then makes the block fall; the click on btnSkip declines the revive
        // offer so the game reaches its end screen.
        return Play("tap", "land Point1", "fall", "wait 2", "click btnSkip", "wait 4");
    }

    private string Screen()
    {
        return Play("show");
    }

    private bool Shown(string name)
    {
        // Returns false when Find finds nothing; TextOf, Interactable and Get instead throw in
        // that case because they dereference the result.
        return host.Find(name) != null;
    }

    private string TextOf(string name)
    {
        return host.Find(name).GetComponent<Text>().text;
    }

    private bool Interactable(string name)
    {
        return host.Find(name).GetComponent<Selectable>().interactable;
    }

    private T Get<T>(string name) where T : Component
    {
        return host.Find(name).GetComponent<T>();
    }

    private static T Field<T>(object target, string name)
    {
        // Looks only at non-public instance fields declared on the runtime type; an unknown name
        // yields a null FieldInfo and the call throws.
        return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    private static BlockItem[] Tower()
    {
        var tower = Scenes.ChildBlock;
        // Children without a BlockItem are skipped, and the rest keep their child order, so
        // Tower()[1] is the second block placed under the tower root.
        return Enumerable.Range(0, tower.childCount).Select(i => tower.GetChild(i).GetComponent<BlockItem>()).Where(b => b != null).ToArray();
    }

    private BlockItem Hanging(string spawn)
    {
        var tfSpawn = host.Find(spawn).transform;
        // Null unless the spawn point holds exactly one child, so an empty or still-filling spawn
        // reads as nothing hanging.
        return tfSpawn.childCount == 1 ? tfSpawn.GetChild(0).GetComponent<BlockItem>() : null;
    }

    private void WaitUntil(Func<bool> condition, float seconds = 6)
    {
        // Polls in steps of 0.1 game seconds; the condition is checked before the timeout assert,
        // so it may still succeed on the last step. With the default 6 seconds, roughly 60 polls
        // run before failing.
        for (float waited = 0; !condition(); waited += 0.1f)
        {
            Assert.True(waited < seconds, "timed out");
            Play("wait 0.1");
        }
    }

    [Fact]
    public void J1_Start_ShowsTheMenuWithSavedCoinsAndSignsIn()
    {
        // Saved coins of 250 must show on the menu, with sound and music on by default and the
        // splash's loading group gone after the five-second wait.
        var output = Start("\"KEY_COINS\":250");

        var screen = Screen();
        Assert.Contains("text txtCurrentCoin: 250", screen);
        Assert.Contains("toggle toggleSound: on", screen);
        Assert.Contains("toggle toggleMusic: on", screen);
        Assert.Contains("button btnPlayGuest", screen);
        Assert.DoesNotContain("btnPlayFB", screen);
        Assert.False(Shown("canvasGroupLoading"));
        Assert.Contains("sound: music_bg", output);
        Assert.Contains("Game services: signed in as player", output);
        Assert.Contains("Ad: banner shown", output);
    }

    [Fact]
    public void J2_HouseStyle_LockedStyleIsBoughtForGoodWithEnoughCoinsOnly()
    {
        Start("\"KEY_COINS\":800");
        // Swiping left from the default style shows a locked one costing 500, and the play button
        // is hidden while a locked style is selected.
        Play("swipe left", "wait 1");
        var locked = Screen();
        Assert.Contains("button btnLock", locked);
        Assert.Contains("text txtPrice: 500", locked);
        Assert.DoesNotContain("btnPlayGuest", locked);

        Play("click btnLock", "wait 1");
        // Buying with 800 coins leaves 300 and unlocks the play button at once.
        Assert.Equal("300", TextOf("txtCurrentCoin"));
        Assert.Contains("button btnPlayGuest", Screen());

        // Restarting on the same file proves the purchase was saved: the first style to the left
        // is no longer locked.
        Start();
        Play("swipe left", "wait 1");
        Assert.DoesNotContain("btnLock", Screen());
        Play("swipe left", "wait 1", "click btnLock", "wait 1");
        // The next style costs 1000, more than the 300 left, so the click changes nothing and the
        // coins stay at 300.
        Assert.Equal("300", TextOf("txtCurrentCoin"));
        Assert.Contains("text txtPrice: 1000", Screen());

        // Back on the default style, the options panel opens; swiping onto the still-locked style
        // there hides the close button, so a game cannot start on it.
        Play("swipe right", "wait 1", "click btnPlayGuest", "wait 1", "swipe left", "wait 1");
        var lockedOption = Screen();
        Assert.Contains("button btnLock", lockedOption);
        Assert.DoesNotContain("btnCloseGroupCenter", lockedOption);
        Play("swipe right", "wait 1");
        Assert.DoesNotContain("btnLock", Screen());
        Play("click btnCloseGroupCenter", "wait 2");
        // Sprite names confirm the game starts with the first style's base and first big block.
        Assert.Equal("base_1", Get<SpriteRenderer>("tfBaseBlock").sprite.name);
        Assert.Equal("block_1_0", Hanging("tfSpawnBigBlock").ImageDisplay.sprite.name);
    }

    [Fact]
    public void J3_Play_OptionsThenTheCraneDropsInWithTheFirstBlock()
    {
        Start();
        Play("click btnPlayGuest", "wait 1");
        var options = Screen();
        Assert.Contains("button btnDouble", options);
        Assert.Contains("button btnSoon", options);
        Assert.Contains("button btnCloseGroupCenter", options);
        Assert.DoesNotContain("btnPlayGuest", options);

        Play("click btnCloseGroupCenter", "wait 2");
        // After the two-second wait the crane holder must have settled at local height zero.
        Assert.Equal(0, host.Find("tfMoving").transform.localPosition.y);
        Assert.Equal(HouseLevelBlock.BigBlock, Hanging("tfSpawnBigBlock").HouseLevelBlock);
        Assert.Contains("button objectRayCast", Screen());
        Assert.True(Shown("guide"));
    }

    [Fact]
    public void J4_Build_DropsScoreTheirZoneAndTheTowerGoesRoofThenSmall()
    {
        StartGame();

        Drop("Point10");
        // Expected scores per zone: Point10 adds 2 coins and 0.10 to the bar, Point5 adds 5 coins
        // and 0.25 (bar 0.35), and Point1 adds 1 coin each.
        Assert.Equal("2", TextOf("txtCurrentCoin"));
        Assert.Equal("1", TextOf("txtCurrentBlockQuantity"));
        Assert.Contains("point bar: 0.10", Screen());

        Drop("Point5");
        Assert.Equal("7", TextOf("txtCurrentCoin"));
        Assert.Contains("point bar: 0.35", Screen());

        Drop("Point1");
        // After three drops the next big-tower piece is a roof; once the roof lands, small blocks
        // spawn from the other spawn point.
        Assert.Equal(HouseLevelBlock.RoofBlock, Hanging("tfSpawnBigBlock").HouseLevelBlock);
        Drop("Point1");
        Assert.Equal("9", TextOf("txtCurrentCoin"));
        Assert.Equal("4", TextOf("txtCurrentBlockQuantity"));
        Assert.Equal(HouseLevelBlock.SmallBlock, Hanging("tfSpawnSmallBlock").HouseLevelBlock);
        Assert.Equal(4, Tower().Length);
    }

    [Fact]
    public void J5_Level_FullBarClampsDropsBonusBlocksAndSpeedsTheCraneUp()
    {
        StartGame();
        var crane = Get<CraneManager>("CraneManager");
        // Crane speed is captured before any drop so the check after the level-up can compare
        // against it.
        float movement = Field<float>(crane, "movement");
        Drop("Point10");
        Drop("Point10");

        // The third Point10 drop fills the bar: the firm sound plays, coins reach 22 and the firm
        // container shows while bonus blocks are added to the tower.
        var output = Drop("Point10");
        Assert.Contains("sound: effect_firm", output);
        Assert.Equal("22", TextOf("txtCurrentCoin"));
        Assert.True(Shown("tfFirmContainer0"));
        WaitUntil(() => Tower().Count(b => b.IsBonusBlock) == GameConfigs.QUANTITY_BONUS_TOWER);

        // Landing the bonus blocks leaves five blocks, resets the bar to zero, removes the firm
        // container and lowers the movement field.
        Play("land", "wait 3");
        Assert.Equal("5", TextOf("txtCurrentBlockQuantity"));
        Assert.Contains("point bar: 0.00", Screen());
        Assert.False(Shown("tfFirmContainer0"));
        Assert.NotNull(Hanging("tfSpawnSmallBlock"));
        Assert.True(Field<float>(crane, "movement") < movement);
    }

    [Fact]
    public void J6_Streak_FourScoringDropsOrAPerfectOneSlowTheCraneAndShowABadge()
    {
        StartGame();
        var crane = Get<CraneManager>("CraneManager");
        Drop("Point1");
        Drop("Point1");
        Drop("Point1");

        // The fourth Point1 drop in a row earns the slow badge and sets the move tween to 0.9; a
        // Point10 landing afterwards shows the perfect badge and keeps 0.9.
        Play("tap", "land Point1");
        WaitUntil(() => Shown("imgArchiveSlow"));
        Assert.False(Shown("imgArchivePerfect"));
        Assert.Equal(0.9f, Field<Tween>(crane, "tweenMoveBlock").timeScale, 3);

        Play("wait 3", "tap", "land Point10");
        WaitUntil(() => Shown("imgArchivePerfect"));
        Assert.Equal(0.9f, Field<Tween>(crane, "tweenMoveBlock").timeScale, 3);
    }

    [Fact]
    public void J7_PowerUps_EachBoughtOnceAGameForItsPrice()
    {
        StartGame("\"KEY_COINS\":2100");
        var crane = Get<CraneManager>("CraneManager");
        Drop("Point1");
        Play("tap", "land Point10");
        // The second drop's coins are added after a delay, so the test waits for them before
        // buying power-ups.
        WaitUntil(() => TextOf("txtCurrentCoin") != "2102");

        Play("click btnAim", "wait 1");
        // Expected prices in this run: wing 400, firm 600 and slow 900, read from the coin drops
        // that follow each purchase.
        Assert.Equal("1912", TextOf("txtCurrentCoin"));
        Assert.True(Shown("tfAim"));

        Play("click btnWing", "wait 0.3");
        // Wings on the hanging block are enabled while it is held and disabled once it has landed.
        Assert.True(Tower()[1].Wings.All(w => w.enabled));
        Play("wait 1", "land", "wait 1");
        Assert.Equal("1512", TextOf("txtCurrentCoin"));
        Assert.DoesNotContain(Tower()[1].Wings, w => w.enabled);

        Play("click btnFirm", "wait 1");
        Assert.Equal("912", TextOf("txtCurrentCoin"));
        Assert.True(Shown("tfFirmContainer0"));

        Play("click btnSlow", "wait 1");
        Assert.Equal("12", TextOf("txtCurrentCoin"));
        Assert.Equal(0.7f, Field<float>(crane, "timeScaleTweenMoving"));
        // After one purchase of each, every power-up button is non-interactable for the rest of
        // the game.
        Assert.DoesNotContain(new[] { "btnAim", "btnWing", "btnFirm", "btnSlow" }, Interactable);
    }

    [Fact]
    public void Slow_BoughtBeforeTheCraneSwingsAgain_SlowsItsNextSwing()
    {
        StartGame("\"KEY_COINS\":900");
        // Slow is bought right after the tap, while the crane is not swinging, and still sets the
        // move tween to 0.7; 900 coins buy it exactly, leaving 0.
        Play("tap", "wait 0.3", "click btnSlow", "wait 1");
        Assert.Equal("0", TextOf("txtCurrentCoin"));
        Assert.Equal(0.7f, Field<Tween>(Get<CraneManager>("CraneManager"), "tweenMoveBlock").timeScale);
    }

    [Fact]
    public void J8_Options_DoubleDoublesTheCoinsAndSoonStartsOnPickedBonusBlocks()
    {
        Start("\"KEY_COINS\":700");
        Play("click btnPlayGuest", "wait 1", "click btnDouble", "wait 1");
        // Double costs 200 (700 to 500) and hides its button; Soon costs 500 (500 to 0).
        Assert.Equal("500", TextOf("txtCurrentCoin"));
        Assert.False(Shown("btnDouble"));

        Play("click btnSoon", "wait 1");
        Assert.Equal("0", TextOf("txtCurrentCoin"));
        var first = TextOf("txtHeight");
        Play("wait 0.3");
        // The height text changes on its own until btnPickHeight stops it; the picked number then
        // becomes both the bonus tower size and the block count.
        Assert.NotEqual(first, TextOf("txtHeight"));
        Play("click btnPickHeight");
        int height = int.Parse(TextOf("txtHeight"));

        WaitUntil(() => Tower().Length == height);
        Play("land", "wait 4");
        Assert.False(Shown("PickHeightItem"));
        Assert.Equal(height.ToString(), TextOf("txtCurrentBlockQuantity"));
        // Which spawn point holds the next block depends on whether the picked height goes past
        // the first tower's size.
        Assert.NotNull(Hanging(height > GameConfigs.QUANTITY_FIRST_TOWER ? "tfSpawnSmallBlock" : "tfSpawnBigBlock"));

        Drop("Point10");
        // With Double bought, a Point10 drop gives 4 coins instead of 2.
        Assert.Equal("4", TextOf("txtCurrentCoin"));
    }

    [Fact]
    public void Options_WithTooFewCoins_AreRefused()
    {
        Start("\"KEY_COINS\":150");
        Play("click btnPlayGuest", "wait 1", "click btnDouble", "click btnSoon", "wait 1");
        // At 150 coins, neither Double nor Soon is bought, so coins, the Double button and the
        // height picker are unchanged.
        Assert.Equal("150", TextOf("txtCurrentCoin"));
        Assert.True(Shown("btnDouble"));
        Assert.False(Shown("PickHeightItem"));
    }

    [Fact]
    public void J9_LoseAndRevive_VideoRewindsTheDropThenASecondFallEndsTheGame()
    {
        StartGame();
        Drop("Point10");

        var output = Play("tap", "land Point5", "fall", "wait 2");
        Assert.Contains("sound: effect_collapse", output);
        // With no coins, only the video revive is offered.
        Assert.True(Interactable("btnWatchVideo"));
        Assert.False(Interactable("btn1000Coins"));

        Play("click btnWatchVideo", "wait 4");
        Assert.False(Shown("btnSkip"));
        Assert.NotNull(Hanging("tfSpawnBigBlock"));
        // The revive removes the fallen block, leaving the single earlier block and a new big
        // block hanging.
        Assert.Single(Tower());
        Drop("Point5");
        Assert.Equal("2", TextOf("txtCurrentBlockQuantity"));

        Play("tap", "land Point5", "fall", "wait 5");
        // A second fall in the same game ends it without showing the revive offer again.
        Assert.False(Shown("btnSkip"));
        Assert.True(Shown("txtCurrentScore"));
    }

    [Fact]
    public void Fall_WithNeitherReviveOffer_EndsTheGameAtOnce()
    {
        StartGame();
        Drop("Point5");
        // Marking the rewarded video unloaded, with too few coins for the coin revive, leaves no
        // offer, so the fall goes straight to the score.
        UMController.Instance.IsRewardVideoLoaded = false;
        Play("tap", "land Point5", "fall", "wait 3");
        Assert.False(Shown("btnSkip"));
        Assert.True(Shown("txtCurrentScore"));
    }

    [Fact]
    public void Revive_WithCoins_TakesThemAndGivesBackThePowerUpsAsTheyWere()
    {
        StartGame("\"KEY_COINS\":1300");
        Drop("Point1");
        Play("click btnAim", "tap", "land Point1", "fall", "wait 2");
        Assert.True(Interactable("btn1000Coins"));

        Play("click btn1000Coins", "wait 4");
        // The coin revive costs 1000 and restores the power-ups as they were: Aim stays used while
        // Wing can still be bought.
        Assert.Equal("102", TextOf("txtCurrentCoin"));
        Assert.NotNull(Hanging("tfSpawnBigBlock"));
        Assert.False(Interactable("btnAim"));
        Assert.True(Interactable("btnWing"));

        Play("click btnWing", "wait 1");
        // Coins staying at 102 after clicking btnWing shows the wing purchase is refused when the
        // price is not covered.
        Assert.Equal("102", TextOf("txtCurrentCoin"));
    }

    [Fact]
    public void J10_GameOver_ShowsTheScoreAndNewRecordThenSharesWatchesAndPlaysAgain()
    {
        StartGame();
        Drop("Point10");
        Drop("Point5");
        EndGame();
        // Score counts landed blocks (2); best stays 0 because no earlier record was saved, and
        // the new-record image shows.
        Assert.Equal("2", TextOf("txtCurrentScore"));
        Assert.Equal("0", TextOf("txtBestScore"));
        Assert.True(Shown("imageNewRecord"));

        var shared = Play("click btnShare", "wait 3");
        Assert.Contains("Share: Block Tower X", shared);
        // Coins are the game's 7 (2 plus 5) plus the one-time sharing reward; the share button
        // then turns off.
        Assert.Equal((7 + GameConfigs.COIN_SHARING).ToString(), TextOf("txtCurrentCoin"));
        Assert.False(Interactable("btnShare"));

        Play("click btnWatchVideo", "wait 4");
        // Watching the video on the end screen adds 300 coins.
        Assert.Equal((307 + GameConfigs.COIN_SHARING).ToString(), TextOf("txtCurrentCoin"));

        Play("click btnPlay", "wait 1");
        Assert.True(Shown("btnDouble"));
        Play("click btnCloseGroupCenter", "wait 2");
        // Playing again goes through the options panel and starts with an empty tower.
        Assert.Empty(Tower());
        Assert.NotNull(Hanging("tfSpawnBigBlock"));
    }

    [Fact]
    public void Share_GivesCoinsOnlyTheFirstTimeEver()
    {
        StartGame("\"KEY_SHARING\":1");
        EndGame();
        // With KEY_SHARING already saved as 1, the sharing reward is hidden and sharing adds
        // nothing.
        Assert.False(Shown("gameObjectCoinSharing"));
        var coins = TextOf("txtCurrentCoin");
        Play("click btnShare", "wait 3");
        Assert.Equal(coins, TextOf("txtCurrentCoin"));
    }

    [Fact]
    public void J11_Pause_StopsTimeThenResumesRestartsOrGoesToTheMenu()
    {
        StartGame();
        Drop("Point5");
        Play("click btnPause", "wait 1");
        Assert.Equal(0, Time.timeScale);
        // Time stops while paused, and music can be toggled without the crane moving.
        Assert.Equal(Vector3.one, host.Find("buttonResume").transform.localScale);
        Assert.Contains("toggle toggleMusic: on", Screen());
        var crane = host.Find("tfMoving").transform.localPosition;
        Play("click toggleMusic", "wait 1");
        Assert.Equal(crane, host.Find("tfMoving").transform.localPosition);

        Play("click buttonResume", "wait 1");
        Assert.Equal(1, Time.timeScale);
        Assert.False(Shown("buttonResume"));

        // Pausing again shortly after resuming must still stop time and show the pause menu.
        Play("click btnPause", "wait 1", "click buttonResume", "wait 0.3", "click btnPause", "wait 1");
        Assert.Equal(0, Time.timeScale);
        Assert.True(Shown("buttonResume"));

        // Restart is clicked twice but counts as a single game over.
        Play("click buttonRestart", "wait 0.1", "click buttonRestart", "wait 2");
        Assert.Equal(1, PlayerPrefs.GetInt("GAMEOVER_COUNT"));
        Assert.True(Shown("btnDouble"));
        Assert.Empty(Tower());

        Play("click btnCloseGroupCenter", "wait 2");
        Drop("Point5");
        Play("click btnPause", "wait 1", "click buttonMenu", "wait 3");
        var menu = Screen();
        Assert.Contains("button btnPlayGuest", menu);
        // The music toggle turned off while paused is still off on the menu, and going to the menu
        // clears the tower.
        Assert.Contains("toggle toggleMusic: off", menu);
        Assert.Empty(Tower());
    }

    [Fact]
    public void J12_Sound_TogglesMuteTheEffectsAndTheMusic()
    {
        Start();
        var muted = Play("click toggleSound", "click btnPlayGuest", "wait 1", "click btnCloseGroupCenter", "wait 2", "tap", "land Point5", "wait 3");
        // With sound toggled off on the menu, no effect sound is logged during play.
        Assert.DoesNotContain("sound: effect_", muted);

        Play("click btnPause", "wait 1", "click toggleSound", "click buttonResume", "wait 1");
        Assert.Contains("sound: effect_drop", Drop("Point5"));

        // Music turned off logs nothing, and turning it back on restarts the background music.
        Assert.DoesNotContain("music_bg", Play("click btnPause", "wait 1", "click toggleMusic"));
        Assert.Contains("sound: music_bg", Play("click toggleMusic"));
    }

    [Fact]
    public void J13_Records_AreSavedAndANewBestPlaysTheFireworksOnce()
    {
        StartGame("\"KEY_COINS\":5");
        Drop("Point10");
        Drop("Point10");
        EndGame();

        StartGame();
        // Coins persist across games: 5 at start plus the first game's drops gives 17.
        Assert.Equal("17", TextOf("txtCurrentCoin"));
        Drop("Point1");
        Assert.True(Shown("tfBestRecord"));
        Drop("Point1");
        // The previous best is 2, so the third block is the first to pass it: the cheer sound
        // plays and score 3 is submitted, while the fourth block does not cheer again.
        var best = Drop("Point1");
        Assert.Contains("sound: effect_cheer", best);
        Assert.Contains("Leaderboard leaderboard_high_score: score 3 submitted", best);
        Assert.DoesNotContain("effect_cheer", Drop("Point1"));
        Assert.Equal(4, PlayerPrefs.GetInt(GameConfigs.KEY_BEST_SCORE));
    }

    [Fact]
    public void J14_Ads_BannerInPlayVideoForCoinsAndEveryFourthStartOrEnd()
    {
        // Saved counters of 3 make this the fourth start, which shows an interstitial.
        Assert.Contains("Ad: interstitial shown", Start("\"GAMEAWAKE_COUNT\":3,\"GAMEOVER_COUNT\":3"));

        var video = Play("click btnAddCoin", "wait 3");
        Assert.Contains("Ad: rewarded video shown", video);
        Assert.Equal("300", TextOf("txtCurrentCoin"));

        var banner = Field<GoogleMobileAdBanner>(UMController.Instance, "banner1");
        Play("click btnPlayGuest", "wait 1");
        // The banner is hidden on the options panel and shown once play begins.
        Assert.False(banner.IsOnScreen);
        Play("click btnCloseGroupCenter", "wait 2");
        Assert.True(banner.IsOnScreen);

        Assert.Contains("Ad: rewarded video shown", EndGame());
        // With GAMEOVER_COUNT at 3, this end shows an ad and resets the counter to 0, while the
        // 300 coins are unchanged.
        Assert.Equal(0, PlayerPrefs.GetInt("GAMEOVER_COUNT"));
        Assert.Equal("300", TextOf("txtCurrentCoin"));
    }

    [Fact]
    public void J15_GameServices_SignInAndTheLeaderboardShowsTheBest()
    {
        var output = StartGame();
        // The sign-in log appears while the game starts; after a game ends, the leaderboard button
        // works and shows the signed-in player.
        Assert.Contains("Connected! 1", output);
        Drop("Point5");
        EndGame();
        Assert.True(Interactable("btnLeaderBoard"));
        Assert.Contains("Leaderboard leaderboard_high_score shown: player 1", Play("click btnLeaderBoard"));
        Assert.Contains("https://play.google.com/store/apps/details?id=com.example.towerblockx", Play("click btnShare"));
    }
}
