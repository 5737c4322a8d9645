/*
 * Tests sign-in, cloud save and leaderboards by reading and writing raw paths in the Firebase
 * database the game uses. Each test clears the database, signs in by setting FB.StandInPlayer and
 * clicking the login button, then waits until friends are loaded. Users/uid-<id> holds name, fbId,
 * createdDate, a gameData JSON string and a score map. Links/<fbId> names the user key.
 * LeaderBoards/<board>/<user key> holds scores, with board names being song file names without
 * .mp3 and Total adding up the songs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.MiniJSON;
using Facebook.Unity;
using Firebase.Auth;
using Firebase.Database;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Sign-in with Facebook, cloud save and leaderboards.
public class CloudTests
{
    static DatabaseReference Db => FirebaseDatabase.DefaultInstance.RootReference;

    static void Boot()
    {
        TestGame.Boot();
        // Writing null at the root removes all users, links and boards, so no test sees data left
        // by another.
        Db.SetValueAsync(null);
    }

    static string Photo()
    {
        string dir = TestGame.TempDir();
        string file = Path.Combine(dir, "me.png");
        File.Copy(Path.Combine(Host.ProjectPath, "Resources", "ThemeDisk", "0.png"), file);
        // The file URI becomes the Facebook photo link, which AssertPhotoShown expects as the
        // loaded sprite's name.
        return new Uri(file).AbsoluteUri;
    }

    static void SignIn(string id, string photo = null)
    {
        FB.StandInPlayer = new FB.Player(id, "Player " + id, photo);
        LeaderBoardUI.instance.FacebookLogin_Click();
        // Sign-in counts as finished once friends are loaded; 5 is passed as the waiting limit.
        Assert.True(Host.RunUntil(() => CoreUser.instance.loadedFriend, 5f));
    }

    static object Read(string path)
    {
        // Result blocks until the read completes; Value is null when nothing is stored at the
        // path.
        return Db.Child(path).GetValueAsync().Result.Value;
    }

    static void Put(string path, object value)
    {
        Db.Child(path).SetValueAsync(value);
    }

    /// <summary>
    /// Builds a map from alternating keys and values, e.g. Map("a", 50, "b", 30) gives a→50 and
    /// b→30; an odd count throws when the last value is read.
    /// </summary>
    static Dictionary<string, object> Map(params object[] kv)
    {
        Dictionary<string, object> map = new Dictionary<string, object>();
        for (int i = 0; i < kv.Length; i += 2)
        {
            map[(string)kv[i]] = kv[i + 1];
        }
        return map;
    }

    // A stored player record as the game writes it (no photo URL: that comes from Facebook).
    static void PutPlayer(string id, Dictionary<string, object> gameData, Dictionary<string, object> scores)
    {
        // gameData is stored as one JSON string, while score is a nested map from board to score.
        Put("Users/uid-" + id, Map("name", "Player " + id, "fbId", id, "createdDate", "2020-01-01 00:00:00",
            "gameData", Utilities.ToJson(gameData), "score", scores));
    }

    static void AssertPhotoShown(string photo)
    {
        LeaderBoardUI board = LeaderBoardUI.instance;
        Assert.True(Host.RunUntil(() => board.profileImage.sprite != null, 5f));
        Assert.Equal(photo, board.profileImage.sprite.name);
        Assert.True(board.profileImage.gameObject.activeSelf);
        Assert.Equal("Share your score with your friends!", board.titleText.text);
        // The photo must have been fetched and shown without any error being logged.
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ProgressBeforeAndAfterSignInReachesANewPhone()
    {
        Boot();
        CoreData.OpenSong("Brooklyn_Heights.mp3");
        CoreData.SetBestScore(7, "Brooklyn_Heights.mp3");
        CoreData.instance.SetDiamonds(10);
        Assert.Equal("Log in with Facebook to save your progress", LeaderBoardUI.instance.titleText.text);
        string photo = Photo();
        // Progress made before sign-in is uploaded on the first sign-in: the best score of 7 goes
        // to its song board and to Total.
        SignIn("1", photo);
        Assert.Equal("Player 1", Read("Users/uid-1/name"));
        Assert.Equal("uid-1", Read("Links/1"));
        Assert.NotNull(Read("Users/uid-1/createdDate"));
        Assert.Equal(7L, Read("LeaderBoards/Brooklyn_Heights/uid-1"));
        Assert.Equal(7L, Read("LeaderBoards/Total/uid-1"));
        AssertPhotoShown(photo);
        CoreData.instance.IncreaseDiamonds(15);
        Host.Pause(true);

        // A fresh data folder acts as a new phone, so only the cloud can supply the 25 diamonds
        // (10 + 15), the best score and the opened song.
        TestGame.Restart(TestGame.TempDir());
        SignIn("1");
        Assert.Equal(25, CoreData.instance.GetDiamonds());
        Assert.Equal(7, CoreData.GetBestScore("Brooklyn_Heights.mp3"));
        Assert.Equal(SONGTYPE.OPEN, CoreData.GetSongType("TrapHipHop.mp3", "OPEN"));
        Assert.Equal("Brooklyn Heights", SongList.instance.transform.Find("Brooklyn_Heights.mp3").GetComponent<Text>().text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ReturningPlayerGameDataIsRestored()
    {
        Boot();
        PutPlayer("2", Map("diamonds", 77, "balls", "120100", "themes", "21000", "achievement_SCORE_100", (int)AchievementStatus.RECEIVED),
            Map("TrapHipHop", 15, "Total", 15));
        string photo = Photo();
        SignIn("2", photo);
        Assert.Equal(77, CoreData.instance.GetDiamonds());
        Assert.Equal("77", TopBar.instance.diamiondText.text);
        Assert.Equal(THEME_STATUS.OPENED, CoreData.GetBallStatus(1));
        Assert.Equal(THEME_STATUS.LOCKED, CoreData.GetBallStatus(2));
        Assert.Equal(THEME_STATUS.CURRENT, CoreData.GetThemeStatus(1));
        Assert.Equal(15, CoreData.GetBestScore("TrapHipHop.mp3"));
        Assert.Equal(AchievementStatus.RECEIVED, CoreData.instance.achievementList.Find(a => a.type == AchievementType.SCORE_100).status);
        AssertPhotoShown(photo);
    }

    [Fact]
    public void FinishedRunGoesToSongAndTotalBoards()
    {
        Boot();
        CoreData.SetBestScore(20, "Brooklyn_Heights.mp3");
        SignIn("3");
        Assert.True(Player.OpenSong("TrapHipHop.mp3"));
        Player.Tap();
        Player.Steer(3);
        Player.LetFall();
        // If a continue offer appears it is declined so that the run ends and its score is posted.
        if (UIController.ui.continueui.activeSelf)
        {
            UIController.ui.continueui.GetComponent<ContinueUI>().Cancel();
        }
        long score = GameController.controller.score;
        Assert.True(score >= 3);
        Assert.Equal(score, Read("LeaderBoards/TrapHipHop/uid-3"));
        // Total adds the new score to the 20 held for another song, e.g. a run scoring 3 gives 23.
        Assert.Equal(score + 20, Read("LeaderBoards/Total/uid-3"));
        Assert.Equal(score, Read("Users/uid-3/score/TrapHipHop"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void RankIsShownAndOneBoardOpensWithRankedEntries()
    {
        Boot();
        // Total scores of 50, 30, 30, 30 and 5 rank as 1, 2, 2, 2, 5: equal scores share a rank
        // and the next lower score skips past them, so the player is 2.
        Put("LeaderBoards/Total", Map("a", 50, "b", 30, "c", 30, "d", 5, "uid-4", 30));
        Put("LeaderBoards/TrapHipHop", Map("a", 50, "uid-4", 30));
        PutPlayer("4", Map(), Map("TrapHipHop", 30, "Total", 30));
        SignIn("4");
        Assert.Equal("2", LeaderBoardUI.instance.profileText.text);

        TopBar.instance.ShowLeaderBoard();
        BoardManager board = BoardManager.instance;
        Host.Frame();
        Assert.Equal("Total", board.boardId);
        Assert.Equal("30", board.scoreText.text);
        Assert.Equal("2", board.rankText.text);
        Assert.Equal(new long[] { 1, 2, 2, 2, 5 }, board.entries.Select(e => e.ranks["Total"]));
        Assert.Equal(new[] { "a", "d" }, new[] { board.entries[0].auId, board.entries[4].auId });
        // Opening again while a board is shown, by either path, must keep the same BoardManager.
        TopBar.instance.ShowLeaderBoard();
        LeaderBoardUI.instance.ShowBoard("TrapHipHop", 30);
        Assert.Same(board, BoardManager.instance);

        board.Close();
        Host.Frame();
        // After closing, ShowBoard opens the song board, which lists only its own entries with the
        // player second behind a.
        LeaderBoardUI.instance.ShowBoard("TrapHipHop", 30);
        Host.Frame();
        Assert.Equal("TrapHipHop", BoardManager.instance.boardId);
        Assert.Equal(new[] { "a", "uid-4" }, BoardManager.instance.entries.Select(e => e.auId));
        Assert.Equal("2", BoardManager.instance.rankText.text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void RestoreRebuildsSongsFromCloudScoresBeforeTheJson()
    {
        Boot();
        CoreData.OpenSong("Night_Drive.mp3");
        CoreData.SetBestScore(99, "Night_Drive.mp3");
        CoreData.instance.SetDiamonds(5);
        PlayerPrefs.SetInt("retry", 3);
        PutPlayer("5", Map("bestscoreBrooklyn_Heights.mp3", 12, "diamonds", "many", "retry", "x", "achievement_LOGIN_1ST", 2.5),
            Map("TrapHipHop", 15, "Brooklyn_Heights", 9, "Total", 24));
        SignIn("5");
        Assert.Equal(15, CoreData.GetBestScore("TrapHipHop.mp3"));
        Assert.Equal(SONGTYPE.OPEN, CoreData.GetSongType("Brooklyn_Heights.mp3", "VIDEO"));
        Assert.Equal(12, CoreData.GetBestScore("Brooklyn_Heights.mp3"));
        Assert.Equal(0, CoreData.GetBestScore("Night_Drive.mp3"));
        Assert.Equal(SONGTYPE.LOCK, CoreData.GetSongType("Night_Drive.mp3", "LOCK"));
        Assert.Equal(5, CoreData.instance.GetDiamonds());
        Assert.Equal(3, PlayerPrefs.GetInt("retry"));
        Assert.False(PlayerPrefs.HasKey("achievement_LOGIN_1ST"));
    }

    [Fact]
    public void CreatedDateIsSentOnlyOnce()
    {
        Boot();
        SignIn("6");
        // createdDate is deleted after the first sign-in. A later backup must not write it again
        // but must still send the game data JSON.
        Put("Users/uid-6/createdDate", null);
        CoreData.instance.SetDiamonds(9);
        CoreUser.instance.user.Backup();
        Assert.Null(Read("Users/uid-6/createdDate"));
        Assert.Contains("\"diamonds\":9", (string)Read("Users/uid-6/gameData"));
    }

    [Fact]
    public void MissingOrZeroRankIsRefreshed()
    {
        Boot();
        // Against scores 40 and 10, a score of 20 ranks 2. After the rank is zeroed, a score of 5
        // ranks 3 after a refresh. A known non-zero rank is then returned as is even when the
        // score becomes 50, and no refresh changes it.
        Put("LeaderBoards/TrapHipHop", Map("a", 40, "b", 10));
        SignIn("7");
        UserEntry me = CoreUser.instance.user;
        me.scores["TrapHipHop"] = 20;
        me.GetMyRank("TrapHipHop");
        Host.Frame();
        Assert.Equal(2, me.ranks["TrapHipHop"]);
        me.ranks["TrapHipHop"] = 0;
        me.scores["TrapHipHop"] = 5;
        me.GetMyRank("TrapHipHop");
        Host.Frame();
        Assert.Equal(3, me.ranks["TrapHipHop"]);
        me.scores["TrapHipHop"] = 50;
        Assert.Equal(3, me.GetMyRank("TrapHipHop"));
        Host.Frame();
        Assert.Equal(3, me.ranks["TrapHipHop"]);
    }
}
