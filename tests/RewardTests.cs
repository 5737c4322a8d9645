/*
 * Drives the game's rewarded videos, interstitials, banners, diamond income and analytics with
 * xUnit facts. Every test boots through TestGame, clicks UI handlers, advances simulated time with
 * Host, and then checks CoreData, PlayerPrefs and the events recorded in FirebaseAnalytics.Logged.
 * The active ad network is cast to StandInAdNetwork so tests can set its skipNextVideo and
 * failLoads flags and read bannerShown. The helpers fix the usual order of steps: Home waits for a
 * ready video, Watch clicks and lets the reward land, Messages reads popup texts, and Param reads
 * one parameter of the latest event with a given name.
 */
using System;
using System.Linq;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Rewarded videos, interstitials and banners, diamonds, analytics, permission callback, rate us, hourly gift.
public class RewardTests
{
    static StandInAdNetwork Adn => (StandInAdNetwork)AdsManager.instance.adn;

    static void Home()
    {
        // Each call starts on a new empty data folder, so no diamonds, purchases or preferences
        // carry over from an earlier test.
        TestGame.Boot();
        // The gift-icon test writes this same preference key to move the time of the last gift.
        Configuration.SetGiftTime("hourlygift_time");
        Host.RunUntil(Adn.isAdVideoAvailable);
    }

    static void Watch(Action click)
    {
        click();
        Host.Run(1.5f);
    }

    static string[] Messages()
    {
        // GetComponentsInChildren skips inactive objects by default, so only popups that are
        // showing under the top bar's canvas are read.
        return TopBar.instance.transform.parent.GetComponentsInChildren<MessagePopup>().Select(m => m.GetComponent<Text>().text).ToArray();
    }

    static Transform Row(string song)
    {
        // Song rows are children named by their file name, for example Brooklyn_Heights.mp3.
        return SongList.instance.transform.Find(song);
    }

    static object Param(string evt, string name)
    {
        // Last and First throw when the event or parameter is missing, which fails the test.
        // Values are compared as boxed objects, so a number logged as text must be expected as
        // text, for example "1" for item_id.
        return FirebaseAnalytics.Logged.Last(e => e.Key == evt).Value.First(p => p.Name == name).Value;
    }

    [Fact]
    public void HomeVideosGiveBallsThemesSongsDiamondsAndUpload()
    {
        Home();
        TopBar.instance.ShowFreeVideo();
        // With every ball and theme still locked, the free video opens ball 1. It becomes OPENED
        // but not selected, the popup closes itself, and the purchase is logged as item_buy with
        // item_id "1".
        Watch(FreeVideo.instance.Watch_Click);
        Assert.Equal(THEME_STATUS.OPENED, CoreData.GetBallStatus(1));
        Assert.True(FreeVideo.instance == null);
        Assert.Equal("1", Param("item_buy", "item_id"));

        BallList balls = BallList.instance;
        balls.selectedBall = 3;
        // A ball video buys the selected ball and equips it: ball 3 becomes CURRENT and the
        // default ball 0 drops back to OPENED.
        Watch(balls.Video_Click);
        Assert.Equal(3, CoreData.GetSelectedBall());
        Assert.Equal(THEME_STATUS.CURRENT, CoreData.GetBallStatus(3));
        Assert.Equal(THEME_STATUS.OPENED, CoreData.GetBallStatus(0));

        ThemeList themes = ThemeList.instance;
        themes.selectedTheme = 2;
        // Theme 2 is bought and equipped, and it is also the selection reported for a song name
        // that is not in the list.
        Watch(themes.Video_Click);
        Assert.Equal(THEME_STATUS.CURRENT, CoreData.GetThemeStatus(2));
        Assert.Equal(2, CoreData.GetSelectedTheme("any.mp3"));

        // Playing a row whose song is of type VIDEO runs a video first. Afterwards the song is
        // OPEN and the row shows its display name, Brooklyn_Heights.mp3 -> Brooklyn Heights.
        Watch(() => SongList.instance.Play(Row("Brooklyn_Heights.mp3")));
        Assert.Equal(SONGTYPE.OPEN, CoreData.GetSongType("Brooklyn_Heights.mp3", "VIDEO"));
        Assert.Equal("Brooklyn Heights", Row("Brooklyn_Heights.mp3").GetComponent<Text>().text);

        // Once all balls and themes are open, the free video reward unlocks the next LOCK song
        // instead, Night_Drive. The unlock count of 2 covers the two song unlocks in this test.
        for (int i = 0; i < CoreData.ballCount; i++) CoreData.SetBallStatus(i, THEME_STATUS.OPENED);
        for (int i = 0; i < CoreData.themeCount; i++) CoreData.SetThemeStatus(i, THEME_STATUS.OPENED);
        TopBar.instance.ShowFreeVideo();
        Watch(FreeVideo.instance.Watch_Click);
        Assert.Equal(SONGTYPE.OPEN, CoreData.GetSongType("Night_Drive.mp3", "LOCK"));
        Assert.Equal(2, CoreData.SongUnlockCount());

        TopBar.instance.ShowShop();
        TopBar.instance.ShowFreeVideo();
        // Both popups are open at once. The shop's video pays 10 diamonds and the free video pays
        // diamondsVideoBonus (20), so the balance goes 0 -> 10 -> 30.
        Watch(Shop.instance.Video_Click);
        Assert.Equal(10, CoreData.instance.GetDiamonds());
        Assert.Equal(20, Configuration.instance.diamondsVideoBonus);
        Watch(FreeVideo.instance.Watch_Click);
        Assert.Equal(30, CoreData.instance.GetDiamonds());

        Watch(SongList.instance.Upload_Click);
        Assert.True(FileSelector.instance != null);
        // Host.Errors collects errors raised during the run, so an empty list means none of the
        // steps above reported one.
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void GameOverVideosUnlockTheSongAndDoubleDiamondsAfterSkippedContinue()
    {
        TestGame.Boot();
        Player.OpenSong("Brooklyn_Heights.mp3");
        Player.Tap();
        GameController game = GameController.controller;
        while (game.game && (game.score < 12 || game.diamond == 0)) Player.Steer(game.score + 1);
        // The round ends with a score of at least 12, above the continue threshold of 10, and with
        // at least one diamond, so the continue popup shows and won is greater than 0.
        Player.LetFall();
        Assert.True(UIController.ui.continueui.activeSelf);
        int won = game.diamond;

        // A skipped continue video gives no revive: a popup mentioning "skipped" appears, game
        // over replaces continue, and the balance holds only the round's diamonds.
        Adn.skipNextVideo = true;
        Watch(UIController.ui.continueui.GetComponent<ContinueUI>().Continue_Click);
        Assert.Contains(Messages(), m => m.Contains("skipped"));
        Assert.False(UIController.ui.continueui.activeSelf);
        Assert.True(UIController.ui.gameover.activeSelf);
        Assert.Equal(won, CoreData.instance.GetDiamonds());

        GameCompletedUI over = UIController.ui.gameover.GetComponent<GameCompletedUI>();
        Watch(over.Unlock_Click);
        Assert.Equal(SONGTYPE.OPEN, CoreData.GetSongType("Brooklyn_Heights.mp3", "VIDEO"));
        // X2 adds the round's diamonds once more, so won = 3 gives a balance of 6. It logs
        // income_type VIDEO_X2.
        Watch(over.X2_Click);
        Assert.Equal(2 * won, CoreData.instance.GetDiamonds());
        Assert.Equal("VIDEO_X2", Param("currency_income", "income_type"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void UnavailableVideoRetriesOnceThenSaysSoAndSkippedVideoGivesNothing()
    {
        Home();
        BallList balls = BallList.instance;
        balls.selectedBall = 2;
        // Both flags are set: the next video is skipped and ad loads fail. The skip alone leaves
        // ball 2 LOCKED.
        Adn.skipNextVideo = Adn.failLoads = true;
        Watch(balls.Video_Click);
        Assert.Contains(Messages(), m => m.Contains("skipped"));
        Assert.Equal(THEME_STATUS.LOCKED, CoreData.GetBallStatus(2));

        balls.Video_Click();
        Host.Run(1f);
        // While loads keep failing, the fader overlay covers the screen during the retry. About 7
        // s after the click it is hidden, and exactly one popup carries the localized unavailable
        // text; the earlier "skipped" popup may still be listed.
        Assert.True(SceneFader.instance.overlay.activeSelf);
        Host.Run(6f);
        Assert.False(SceneFader.instance.overlay.activeSelf);
        string unavailable = LocalizationManager.instance.GetLocalizedValue("REWARD_VIDEO_UNAVAILABLE");
        Assert.Single(Messages(), unavailable);

        Adn.failLoads = false;
        balls.Video_Click();
        // With loads working again, a click loads and plays a video within 4.5 s and equips ball
        // 2.
        Host.Run(4.5f);
        Assert.Equal(THEME_STATUS.CURRENT, CoreData.GetBallStatus(2));
    }

    [Fact]
    public void InterstitialsKeepTheirPaceBannersShowAndAdsPauseHomeMusic()
    {
        Home();
        AdsManager.instance.LoadBanner();
        AdsManager.instance.ShowBanner();
        Assert.True(Adn.bannerShown);
        AdsManager.instance.HideBanner();
        Assert.False(Adn.bannerShown);

        // The first request shows nothing right after boot. After AdsTime, a rewarded video is
        // watched, and the next request is still refused.
        AdsManager.instance.RequestInterstitialVideo();
        Assert.False(TestGame.Logged("fad_impression"));
        Host.Run(RemoteVariables.AdsTime);
        TopBar.instance.ShowShop();
        Watch(Shop.instance.Video_Click);
        AdsManager.instance.RequestInterstitialVideo();
        Assert.False(TestGame.Logged("fad_impression"));
        Host.Run(RemoteVariables.AdsTime);
        // Only after a further AdsTime with no rewarded video does a request show an interstitial.
        // Time.timeScale is 0 and the home music is paused while it shows; both come back after
        // 1.5 s.
        SuperpoweredSDK.instance.LoadMusic(TestGame.Mp3("Brooklyn_Heights.mp3"));
        SuperpoweredSDK.instance.SmoothPlay(0f);
        AdsManager.instance.RequestInterstitialVideo();
        Assert.True(TestGame.Logged("fad_impression"));
        Assert.Equal(0f, Time.timeScale);
        Assert.False(SuperpoweredSDK.instance.IsPlaying());
        Host.Run(1.5f);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(SuperpoweredSDK.instance.IsPlaying());
        AdsManager.instance.RequestInterstitialVideo();
        // A request straight after an impression is refused, so exactly one fad_impression is
        // logged.
        Assert.Single(FirebaseAnalytics.Logged, e => e.Key == "fad_impression");
    }

    [Fact]
    public void NoAdsOrFailedBannerShowsNothing()
    {
        Home();
        // With noads set to 1, neither an interstitial nor a banner appears even after AdsTime,
        // and the banner status reads FAILED.
        PlayerPrefs.SetInt("noads", 1);
        Host.Run(RemoteVariables.AdsTime);
        AdsManager.instance.RequestInterstitialVideo();
        AdsManager.instance.LoadBanner();
        AdsManager.instance.ShowBanner();
        Assert.False(TestGame.Logged("fad_impression"));
        Assert.False(Adn.bannerShown);
        Assert.Equal(AdNetwork.BANNER_STATUS.FAILED, AdsManager.instance.GetBannerStatus());

        PlayerPrefs.SetInt("noads", 0);
        // A failed load keeps the banner hidden and a good load shows it. After that, a failing
        // reload followed by HideBanner still leaves bannerShown true.
        Adn.failLoads = true;
        AdsManager.instance.LoadBanner();
        AdsManager.instance.ShowBanner();
        Assert.False(Adn.bannerShown);
        Adn.failLoads = false;
        AdsManager.instance.LoadBanner();
        AdsManager.instance.ShowBanner();
        Adn.failLoads = true;
        AdsManager.instance.LoadBanner();
        AdsManager.instance.HideBanner();
        Assert.True(Adn.bannerShown);
    }

    [Theory]
    [InlineData(true, "in", true)]
    [InlineData(true, "US", false)]
    [InlineData(false, "IN", false)]
    public void AdNetworkIsChosenByCountryWhenEnabled(bool enabled, string country, bool secondary)
    {
        // The settings action runs after the scene loads but before its first frame, so AdsManager
        // chooses its network from these values. The secondary network is chosen only when it is
        // enabled and the country is IN in any letter case.
        TestGame.Restart(TestGame.Boot(), () =>
        {
            RemoteVariables.EnablePokkt = enabled;
            SuperpoweredSDK.instance.deviceCountry = country;
        });
        AdsManager ads = AdsManager.instance;
        Assert.Same(secondary ? ads.secondaryAdn : ads.mainAdn, ads.adn);
    }

    [Fact]
    public void DiamondsCountToTheNewBalanceAndButtonsOpenTheirPopups()
    {
        Home();
        // With 0 diamonds, a locked song priced at 50 opens the shop, and needMoreText names the
        // missing 50.
        SongList.instance.Play(Row("Night_Drive.mp3"));
        Assert.Equal("You need 50 more diamonds", Shop.instance.needMoreText.text);
        Shop.instance.Close();

        Text shown = TopBar.instance.diamiondText;
        // The label counts from the old balance to the new one over about 1.5 s: at 0.5 s it shows
        // a value strictly between them, and by 1.5 s the final 300. The income is logged as
        // HOURLY_GIFT with value "300".
        TopBar.instance.UpdateDiamond(300, Income_Type.HOURLY_GIFT);
        Host.Run(0.5f);
        Assert.InRange(int.Parse(shown.text), 1, 299);
        Host.Run(1f);
        Assert.Equal("300", shown.text);
        Assert.Equal("HOURLY_GIFT", Param("currency_income", "income_type"));
        Assert.Equal("300", Param("currency_income", "income_value"));

        // With 300 diamonds, the same click buys Night_Drive for 50, and the label counts down to
        // 250.
        SongList.instance.Play(Row("Night_Drive.mp3"));
        Host.Run(0.5f);
        Assert.InRange(int.Parse(shown.text), 251, 299);
        Host.Run(1f);
        Assert.Equal("250", shown.text);
        Assert.Equal(250, CoreData.instance.GetDiamonds());
        Assert.Equal(SONGTYPE.OPEN, CoreData.GetSongType("Night_Drive.mp3", "LOCK"));

        TopBar.instance.ShowShop();
        TopBar.instance.ShowFreeVideo();
        // Each top-bar button opens its popup and logs its own Button_ event.
        TopBar.instance.ShowLeaderBoard();
        Assert.True(Shop.instance != null && FreeVideo.instance != null && BoardManager.instance != null);
        Assert.True(TestGame.Logged("Button_Shop") && TestGame.Logged("Button_FreeVideo"));
    }

    [Fact]
    public void AnalyticsQueueUntilReadyThenReachFirebaseWithSessions()
    {
        string data = TestGame.Boot();
        Host.Pause(true);
        // While the host is paused and isReady is false, the button event is held in queueData
        // instead of reaching Firebase.
        AnalyticHelper.isReady = false;
        TopBar.instance.ShowShop();
        Assert.False(TestGame.Logged("Button_Shop"));
        Assert.Single(AnalyticHelper.queueData);

        TestGame.Restart(data);
        var logged = FirebaseAnalytics.Logged.SkipWhile(e => e.Key != "Button_Shop").ToList();
        // After the restart, the queued event is sent first, followed by two session events: one
        // carrying duration and one carrying start_time, both with country US. The queue is then
        // empty.
        Assert.Equal(new[] { "Button_Shop", "session", "session" }, logged.Take(3).Select(e => e.Key));
        Assert.Equal("SHOP", Param("Button_Shop", "location"));
        Assert.Equal("1", Param("Button_Shop", "session"));
        Assert.Contains(logged[1].Value, p => p.Name == "duration");
        Assert.Contains(logged[2].Value, p => p.Name == "start_time");
        Assert.All(logged.Skip(1).Take(2), e => Assert.Contains(e.Value, p => p.Name == "country" && (string)p.Value == "US"));
        Assert.Empty(AnalyticHelper.queueData);
    }

    [Fact]
    public void LocalSongsAreReportedAsLocalSong()
    {
        TestGame.Boot();
        Item local = new Item { path = TestGame.Mp3("TrapHipHop.mp3"), name = "Mine", type = "OPEN" };
        RemoteFilesData.instance.AddSongLocal(local);
        // A song added from a local file is logged with song_id local_song and only the session
        // and song_id parameters. The same file taken from the remote list is logged by its path,
        // and with song_time when a time is passed (2f reads back as 2.0).
        AnalyticHelper.Song(SONG_STATUS.song_start, local);
        Assert.Equal(new[] { "session", "song_id" }, FirebaseAnalytics.Logged.Last().Value.Select(p => p.Name));
        Assert.Equal("local_song", Param("song_start", "song_id"));
        AnalyticHelper.Song(SONG_STATUS.song_start, RemoteFilesData.instance.songList["TrapHipHop.mp3"], 2f);
        Assert.Equal("TrapHipHop.mp3", Param("song_start", "song_id"));
        Assert.Equal(2.0, Param("song_start", "song_time"));
    }

    [Fact]
    public void PermissionCallbackHandsGrantedAndDeniedToTheirHandlers()
    {
        TestGame.Boot();
        string granted = null, denied = null;
        // The first delegate gets granted permission names and the second gets denied ones; a
        // grant leaves the denied handler untouched.
        AndroidPermissionCallback callback = new AndroidPermissionCallback(p => granted = p, p => denied = p);
        callback.OnPermissionGranted("READ_EXTERNAL_STORAGE");
        Assert.Equal("READ_EXTERNAL_STORAGE", granted);
        Assert.Null(denied);
        callback.OnPermissionDenied("RECORD_AUDIO");
        Assert.Equal("RECORD_AUDIO", denied);
    }

    [Fact]
    public void RateUsOpensTheStorePageAndRemembersIt()
    {
        TestGame.Boot();
        // RateUs opens the store page built from Application.identifier, stores 99 under RateLater
        // and logs Button_Rate_Us.
        Util.RateUs();
        Assert.Equal(new[] { "http://play.google.com/store/apps/details?id=" + Application.identifier }, Host.OpenedUrls);
        Assert.Equal(99, PlayerPrefs.GetInt("RateLater", 0));
        Assert.True(TestGame.Logged("Button_Rate_Us"));
    }

    [Fact]
    public void GiftIconShakesWithItsBadgeThirtyMinutesAfterTheLastGift()
    {
        TestGame.Boot();
        Transform gift = TopBar.instance.freeIcon.transform;
        Transform icon = gift.Find("GiftIcon");
        GameObject badge = gift.Find("Badge").gameObject;
        Host.Run(0.5f);
        // The badge shows shortly after the first boot. Claiming the free video pays the
        // 10-diamond hourly gift and hides the badge.
        Assert.True(badge.activeSelf);
        TopBar.instance.ShowFreeVideo();
        Watch(FreeVideo.instance.Watch_Click);
        Assert.Equal(10, CoreData.instance.GetDiamonds());
        Assert.Equal("HOURLY_GIFT", Param("currency_income", "income_type"));
        Assert.False(badge.activeSelf);
        // A last gift 29 minutes ago keeps the badge hidden and the icon at rest; 31 minutes ago
        // brings the badge back and moves the icon off zero.
        PlayerPrefs.SetString("hourlygift_time", DateTime.Now.AddMinutes(-29).ToString());
        Host.Run(0.5f);
        Assert.False(badge.activeSelf);
        Assert.Equal(Vector3.zero, icon.localPosition);
        PlayerPrefs.SetString("hourlygift_time", DateTime.Now.AddMinutes(-31).ToString());
        Host.Run(0.5f);
        Assert.True(badge.activeSelf);
        Assert.NotEqual(Vector3.zero, icon.localPosition);
    }
}
