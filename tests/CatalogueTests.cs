/*
 * Each test boots the game with TestGame, advances game time with Host.Run or Host.RunUntil and
 * then checks state. The remote cases serve a catalogue CSV and a language CSV from a TestServer.
 * They then restart on the same data folder, so downloading, caching and falling back can be seen
 * across restarts. Local songs are placed in a folder set as the SD card path and picked through
 * the file selector. The CSV parser and the four sound channels are checked directly.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Song catalogue, song files, local songs, languages and sound effects.
public class CatalogueTests
{
    /// <summary>
    /// Catalogue rows after this header give path, name, BPM, start time, diamonds, type and
    /// version, in the order the CSV test maps them.
    /// </summary>
    const string Header = "Path,Name,BMP,StartTime,Diamonds,Type,MP3 version\n";
    const string Remote = "Remote.mp3";
    const string Downloaded = "Night_Drive.mp3";

    static RemoteFilesData Files => RemoteFilesData.instance;

    /// <summary>
    /// Text of the PLAY key, which shows which language table is loaded: Play, Chơi, or Go from the
    /// served file.
    /// </summary>
    static string Play => LocalizationManager.instance.GetLocalizedValue("PLAY");

    /// <summary>
    /// Serves a one-song catalogue (only Remote, type OPEN, version 1) and a language file mapping
    /// PLAY to Go. A download that succeeded therefore shows as Remote in the song list and Go on
    /// the play label.
    /// </summary>
    static TestServer Serve()
    {
        TestServer server = new TestServer();
        server.Put("data/songconfig.csv", Header + Remote + ",Remote,100,0,0,OPEN,1");
        server.Put("data/localization.csv", "Key,English\nPLAY,Go");
        return server;
    }

    // Starts the app again on the same device with remote settings that arrive before its first frame.
    static void Launch(string data, string url, string dataVersion, string languageVersion)
    {
        TestGame.Restart(data, () =>
        {
            RemoteVariables.ConfigPath = url + "data/songconfig.csv";
            RemoteVariables.DataVersion = dataVersion;
            RemoteVariables.LanguageVersion = languageVersion;
        });
        // The list must already be ready when the restart returns, before any download could
        // finish; half a second of game time then lets the download arrive.
        Assert.True(Files.IsReady());
        Host.Run(0.5f);
    }

    static bool[] Channels()
    {
        // Whether each of the four sound channels, 0 to 3, is playing.
        return Enumerable.Range(0, 4).Select(AudioPlayer.IsPlaying).ToArray();
    }

    [Fact]
    public void NewerCatalogueAndLanguageAreDownloadedCachedAndKept()
    {
        // Boot returns the data folder; later restarts reuse it so that saved settings and cached
        // files carry over.
        string data = TestGame.Boot();
        Assert.Equal(new[] { "TrapHipHop.mp3", "Brooklyn_Heights.mp3", Downloaded }, Files.songList.Keys);
        // The server is gone before the next restart, so the Remote list and the Go label after it
        // can only come from the cached copies.
        using (TestServer server = Serve())
        {
            Launch(data, server.Url, "1.1", "1.1");
        }
        Assert.Equal("Go", SongList.instance.transform.parent.Find("PlayLabel").GetComponent<Text>().text);
        TestGame.Restart(data);
        Assert.Equal(new[] { Remote }, Files.songList.Keys);
        Assert.Equal(new[] { "1.1", "1.1", "Go" }, new[] { Configuration.GetDataVersion(), Configuration.GetLanguageVersion(), Play });
    }

    [Theory]
    [InlineData("1.9", "1.10", true)]
    [InlineData("1.10", "1.9", false)]
    public void VersionsCompareAsNumbersAndTheBundledListIsTheFallback(string stored, string remote, bool downloaded)
    {
        string data = TestGame.Boot();
        Configuration.SetDataVersion(stored);
        using (TestServer server = Serve())
        {
            Launch(data, server.Url, remote, "1.0");
        }
        Assert.Equal(downloaded, Files.songList.ContainsKey(Remote));
        Assert.Equal(!downloaded, Files.songList.ContainsKey("TrapHipHop.mp3"));
        Assert.Equal(downloaded ? remote : stored, Configuration.GetDataVersion());
    }

    [Theory]
    [InlineData("no catalogue here\n1,2")]
    [InlineData(null)]
    public void EmptyOrBrokenDownloadsKeepTheOldListAndLanguage(string body)
    {
        string data = TestGame.Boot();
        using (TestServer server = Serve())
        {
            Launch(data, server.Url, "1.1", "1.1");
            // The second launch finds either no files (null case) or a body that is neither a
            // catalogue nor a language table. Either way the 1.1 data cached by the first launch
            // must survive and neither version may move to 1.2.
            server.Files.Clear();
            if (body != null)
            {
                server.Put("data/songconfig.csv", body);
                server.Put("data/localization.csv", body);
            }
            Launch(data, server.Url, "1.2", "1.2");
        }
        Assert.Equal(new[] { Remote }, Files.songList.Keys);
        Assert.Equal(new[] { "1.1", "1.1", "Go" }, new[] { Configuration.GetDataVersion(), Configuration.GetLanguageVersion(), Play });
    }

    [Fact]
    public void DownloadConfigFileFetchesWhenTheServerAnswersLastModified()
    {
        TestGame.Boot();
        using (TestServer server = Serve())
        {
            RemoteVariables.ConfigPath = server.Url + "data/songconfig.csv";
            // The server sends no Last-Modified yet, and the test expects nothing to be loaded.
            Files.DownloadConfigFile();
            Host.Run(0.5f);
            Assert.False(Files.songList.ContainsKey(Remote));
            server.LastModified = "Wed, 01 Jan 2025 00:00:00 GMT";
            // With Last-Modified present, one GET fails, so this attempt must leave the list
            // unchanged and the next attempt must load it.
            server.FailingGets = 1;
            Files.DownloadConfigFile();
            Host.Run(0.5f);
            Assert.False(Files.songList.ContainsKey(Remote));
            Files.DownloadConfigFile();
            Assert.True(Host.RunUntil(() => Files.songList.ContainsKey(Remote)));
            // The content changes but Last-Modified does not, so the list is expected to stay as
            // it was.
            server.Put("data/songconfig.csv", Header + "Changed.mp3,Changed,100,0,0,OPEN,1");
            Files.DownloadConfigFile();
            Host.Run(0.5f);
            Assert.False(Files.songList.ContainsKey("Changed.mp3"));
        }
    }

    [Fact]
    public void SongFilesAreCopiedDownloadedAndFetchedAgainWhenStale()
    {
        TestGame.Boot();
        byte[] first = File.ReadAllBytes(TestGame.Mp3("TrapHipHop.mp3"));
        byte[] second = File.ReadAllBytes(TestGame.Mp3("Brooklyn_Heights.mp3"));
        // Bundled songs are not new data: their bytes are copied from the bundled MP3 to the local
        // path instead of being downloaded.
        Assert.False(Files.IsNewData("TrapHipHop.mp3"));
        Assert.True(Host.RunUntil(() => Files.currentFileStatus == FILE_DATA_STATUS.READY));
        Assert.Equal(first, File.ReadAllBytes(RemoteFilesData.LocalPath("TrapHipHop.mp3")));
        using (TestServer server = new TestServer())
        {
            // The server starts empty, so the first attempt to open the downloadable song ends in
            // a popup whose text starts with 404.
            RemoteVariables.DataPath = server.Url;
            Util.GoToGamePlay(Downloaded);
            MessagePopup popup = null;
            Assert.True(Host.RunUntil(() => (popup = TopBar.instance.transform.parent.GetComponentInChildren<MessagePopup>()) != null));
            Assert.StartsWith("404", popup.GetComponent<Text>().text);
            popup.Close();
            // Once the file is served, opening succeeds, progress reaches 1 and the fader shows a
            // percentage.
            server.Files[Downloaded] = first;
            Assert.True(Player.OpenSong(Downloaded));
            Assert.Equal(1f, Files.GetProgress());
            Assert.EndsWith("%", SceneFader.instance.progressText.text);
            Assert.True(SuperpoweredSDK.instance.IsReady());
            // A catalogue version above the stored one makes the cached file stale. Entering
            // gameplay sets NEED_UPDATE, and the second MP3 is fetched until the stored version
            // reaches 2.
            Files.songList[Downloaded].version = 2;
            server.Files[Downloaded] = second;
            Util.GoToGamePlay(Downloaded);
            Assert.Equal(FILE_DATA_STATUS.NEED_UPDATE, Files.currentFileStatus);
            Assert.True(Host.RunUntil(() => CoreData.GetSongVersion(Downloaded) == 2));
        }
        Assert.Equal(second, File.ReadAllBytes(RemoteFilesData.LocalPath(Downloaded)));
    }

    [Fact]
    public void LocalSongIsPickedKeptPlayedAndRemoved()
    {
        string data = TestGame.Boot();
        string root = Path.Combine(data, "sdcard");
        string folder = Path.Combine(root, "Music");
        string song = Path.Combine(folder, "My_Song.mp3");
        Directory.CreateDirectory(folder);
        File.Copy(TestGame.Mp3("TrapHipHop.mp3"), song);
        SuperpoweredSDK.instance.sdCardPath = root;
        SongList.instance.Upload_Click();
        Assert.True(Host.RunUntil(() => FileSelector.instance != null));
        Assert.Equal(new[] { folder }, FileSelector.instance.folders);
        FileSelector.instance.OpenFolder(folder);
        // My_Song.mp3 is listed as My Song: underscores become spaces and the extension is
        // dropped.
        Assert.Equal(new[] { "My Song" }, FileSelector.instance.titles);
        FileSelector.instance.Up();
        Assert.Equal(root, FileSelector.instance.currentFolder);
        // Picking adds a local song that must still be listed after a restart, with the full path
        // as the label's object name.
        FileSelector.instance.Pick(song);
        TestGame.Restart(data);
        Assert.Contains(SongList.instance.GetComponentsInChildren<Text>(), t => t.name == song && t.text == "My Song");
        Assert.True(Player.OpenSong(song));
        Assert.True(SuperpoweredSDK.instance.IsReady());
        SceneFader.instance.FadeTo("Home", null);
        Assert.True(Host.RunUntil(() => SongList.instance != null));
        // Removing the song that was last opened also unloads it from the audio engine, and the
        // removal lasts across a restart.
        SongList.instance.RemoveLocal(song);
        Assert.False(SuperpoweredSDK.instance.IsReady());
        TestGame.Restart(data);
        Assert.False(Files.IsLocalSong(song));
    }

    [Fact]
    public void SavedLocalListRoundTripsThroughBase64AndRaisesSlowSpeeds()
    {
        string data = TestGame.Boot();
        // Commas and accented letters in both the path and the name must survive the saved list. A
        // BPM of 30 is expected back as 100.
        string path = "/sdcard/Mùsic, live/a,b.mp3";
        Files.AddSongLocal(new Item { path = path, name = "Chanson, été", bpm = 30, type = "OPEN", version = 1 });
        TestGame.Restart(data);
        Item song = Files.localSongList[path];
        Assert.Equal("Chanson, été", song.name);
        Assert.Equal(100f, song.bpm);
    }

    [Fact]
    public void LabelsFollowTheChosenLanguage()
    {
        TestGame.Boot();
        Text play = SongList.instance.transform.parent.Find("PlayLabel").GetComponent<Text>();
        LeaderBoardUI board = LeaderBoardUI.instance;
        Assert.True(LocalizationManager.instance.GetIsReady());
        Assert.Equal(new[] { "Play", "Get 20 free diamonds" }, new[] { play.text, board.diamondText.text });
        // Reloading the dictionary after the saved language changes must update labels already on
        // screen, the leaderboard title included.
        PlayerPrefs.SetString("language_id", "Vietnamese");
        LocalizationManager.instance.GetDictionary(RemoteFilesData.GetLanguageData());
        Assert.Equal(new[] { "Chơi", "Nhận 20 kim cương miễn phí", "Đăng nhập Facebook để lưu tiến trình" },
            new[] { play.text, board.diamondText.text, board.titleText.text });
    }

    [Theory]
    [InlineData("English", SystemLanguage.Vietnamese, "Play")]
    [InlineData("", SystemLanguage.Vietnamese, "Chơi")]
    [InlineData("", SystemLanguage.French, "Play")]
    public void SavedThenSystemThenEnglishAndMissingKeysWithSpaces(string saved, SystemLanguage system, string play)
    {
        TestGame.Boot();
        PlayerPrefs.SetString("language_id", saved);
        Application.systemLanguage = system;
        LocalizationManager.instance.GetDictionary(RemoteFilesData.GetLanguageData());
        Assert.Equal(play, Play);
        Assert.Equal("NO SUCH KEY", LocalizationManager.instance.GetLocalizedValue("NO_SUCH_KEY"));
    }

    [Fact]
    public void CsvQuotedFieldsKeepCommasAndBadRowsAreSkipped()
    {
        // Row a has a quoted name with a comma and doubled quotes and ends in CRLF. Row b has a
        // BPM that is not a number, the blank line is dropped, and row c has only six fields. So
        // only a is kept.
        var items = CSVReader.GetConfig(Header + "a.mp3,\"Song, \"\"Live\"\"\",90,0.5,10,LOCK,2\r\nb.mp3,B,fast,0,0,OPEN,1\n\nc.mp3,C,1,2,3,OPEN\n");
        Item a = Assert.Single(items.Values);
        Assert.Equal(("a.mp3", "Song, \"Live\"", 90f, 0.5f, 10, "LOCK", 2), (a.path, a.name, a.bpm, a.startTime, a.diamonds, a.type, a.version));
        // Indexing is column first, so grid[1, 1] is the English cell of the K row. Both sizes are
        // 3 for two columns and two kept rows, the blank line being skipped.
        string[,] grid = CSVReader.SplitCsvGrid("Key,English\r\n\nK,\"a, b\"\n", true);
        Assert.Equal(new[] { 3, 3 }, new[] { grid.GetLength(0), grid.GetLength(1) });
        Assert.Equal("a, b", grid[1, 1]);
    }

    [Fact]
    public void EffectsPlayOverFourChannelsAndNotWhenSoundIsOff()
    {
        TestGame.Boot();
        // After two seconds of game time the test expects every channel to be idle.
        Host.Run(2f);
        SoundManager sound = SoundManager.instance;
        sound.PlayGameButton();
        // Each effect takes the next free channel: one effect uses channel 0, and four fill all
        // four.
        Assert.Equal(new[] { true, false, false, false }, Channels());
        sound.PlayDie();
        sound.PlayStar();
        sound.PlayDiamond();
        Assert.All(Channels(), Assert.True);
        Host.Run(1f);
        // The earlier effects have ended during the second that passed; with the sound setting at
        // 0 no new effect starts.
        PlayerPrefs.SetInt("sound", 0);
        sound.PlayBuy();
        Assert.All(Channels(), Assert.False);
        PlayerPrefs.SetInt("sound", 1);
        sound.PlayBuy();
        Assert.Equal(new[] { true, false, false, false }, Channels());
    }
}
