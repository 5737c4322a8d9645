/*
 * Plays whole rounds under simulated time and input. Play boots, opens a song and taps to start;
 * Player steers the ball onto blocks until a target score; Fall lets it drop and checks that the
 * round ended without errors. The tests then read GameController, Spawner, the ball's physics and
 * the audio SDK to check scoring, pausing, continues, stars, jump timing and block spawning.
 * Values in RemoteVariables and PlayerPrefs are set in Play's before action, after boot and before
 * the song opens, so the round is built with them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RoundTests
{
    const string Song = "TrapHipHop.mp3";
    static GameController Gc => GameController.controller;
    static UIController Ui => UIController.ui;
    static SuperpoweredSDK Sdk => SuperpoweredSDK.instance;

    /// <summary>
    /// Order matters: before runs after the fresh boot, so its settings are not wiped, and before
    /// OpenSong builds the blocks. OpenSong must succeed.
    /// </summary>
    static void Play(Action before = null, string song = Song)
    {
        TestGame.Boot();
        before?.Invoke();
        Assert.True(Player.OpenSong(song));
        Player.Tap();
    }

    static void Fall()
    {
        Player.LetFall();
        Assert.False(Gc.game);
        Assert.Empty(Host.Errors);
    }

    static List<Block> Clones()
    {
        // Reads Spawner's non-public cloneList through reflection. If the field is renamed,
        // GetField returns null and this line throws.
        return (List<Block>)typeof(Spawner).GetField("cloneList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Spawner.s);
    }

    static Transform Canvas => TopBar.instance.transform.parent;

    [Fact]
    public void TapStartsMusicAndFirstJump()
    {
        // Reset first, so the assertion shows that Boot itself started the SDK with its dev key.
        AppsFlyer.started = false;
        TestGame.Boot();
        Assert.True(AppsFlyer.started);
        Assert.Equal("example-dev-key", AppsFlyer.devKey);
        Assert.True(Player.OpenSong(Song));
        Assert.Equal(Song, CoreData.instance.GetCurrentSong().path);
        Assert.True(Ui.gameui.activeSelf);
        // Opening a song spawns Block_Total - 1 blocks before the round starts.
        Assert.Equal(RemoteVariables.Block_Total - 1, Spawner.s.spawnCount);
        Host.Run(1f);
        // For one second before the tap there is neither music nor a running game. The tap starts
        // both, lifts the ball with upward velocity and hides the game UI.
        Assert.False(Sdk.IsPlaying());
        Assert.False(Gc.game);
        Player.Tap();
        Assert.True(Gc.game);
        Assert.True(Sdk.IsPlaying());
        Assert.True(Ball.b.ph.rb.velocity.y > 0);
        Assert.False(Ui.gameui.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void NegativeStartDelayWaitsBeforeTheMusicPlays()
    {
        // TrapHipHop starts at 0.5 s; a latency fix of -1 s gives a start delay of -0.5 s.
        Play(() => RemoteVariables.FixLatency = -1f);
        // The round starts on the tap, but the music is silent at 0.3 s and playing by 0.6 s.
        Assert.True(Gc.game);
        Host.Run(0.3f);
        Assert.False(Sdk.IsPlaying());
        Host.Run(0.3f);
        Assert.True(Sdk.IsPlaying());
    }

    [Fact]
    public void SongThatCannotLoadShowsMessageAndGoesHome()
    {
        TestGame.Boot();
        string song = "Night_Drive.mp3";
        // A file that is not an MP3 sits at the song's local path, and the version from the remote
        // list is recorded for it, so the local copy counts as current. Loading fails, a popup
        // explains, taps start nothing, and closing the popup returns to the home screen.
        File.WriteAllText(RemoteFilesData.LocalPath(song), "not an mp3");
        CoreData.SetSongVersion(song, RemoteFilesData.instance.songList[song].version);
        Player.OpenSong(song);
        MessagePopup popup = Canvas.GetComponentInChildren<MessagePopup>();
        Assert.Equal("Can't load the song, please try again.", popup.GetComponent<Text>().text);
        Player.Tap();
        Assert.False(Gc.game);
        popup.Close();
        Assert.True(Host.RunUntil(() => HomeManager.instance != null && SongList.instance != null));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void LandingsScoreFillTheBarAndRespawnBlocksAhead()
    {
        Play(() => RemoteVariables.DiamondsRate = 2);
        // Steer returns true once the score reaches 32 while the round is still running.
        Assert.True(Player.Steer(32));
        Assert.True(Gc.game);
        Assert.Equal("32", TopBar.instance.scoreTextWhite.text);
        Assert.True(Ui.roadPercentFill.fillAmount > 0.25f);
        Assert.True(Ui.roadPercentStars[0].gameObject.activeSelf);
        Assert.False(Ui.roadPercentStars[1].gameObject.activeSelf);
        // With Block_Total 10, for example, at least 39 blocks must have been spawned, so respawns
        // stay ahead of the ball.
        Assert.True(Spawner.s.spawnCount >= 32 + RemoteVariables.Block_Total - 3);
        // The ball's physics time scale has risen above 1 during the round, and the next block
        // lies ahead of the ball in z.
        Assert.True(Ball.b.ph.timeScale > 1f);
        Assert.True(Player.NextBlock().obj.transform.position.z > Ball.b.cTransform.position.z);
        Assert.True(Gc.diamond > 0);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void PerfectStreakGrowsBlocksAndOffCentreLandingShrinksThem()
    {
        Play();
        float start = Player.NextBlock().sq.transform.localScale.x;
        // Eight centred landings grow the next block and set perfectCountMax to 8. Two more
        // landings 0.6 off centre keep the round going but shrink the next block within 0.3 s,
        // while the maximum stays at 8.
        Player.Steer(8);
        float grown = Player.NextBlock().sq.transform.localScale.x;
        Assert.True(grown > start);
        Assert.Equal(8, Gc.perfectCountMax);
        Player.Steer(10, 0.6f);
        Assert.True(Gc.game);
        Host.Run(0.3f);
        Assert.True(Player.NextBlock().sq.transform.localScale.x < grown);
        Assert.Equal(8, Gc.perfectCountMax);
    }

    [Fact]
    public void BallFollowsTheFingersOffset()
    {
        Play();
        foreach (float dx in new[] { 120f, -60f })
        {
            Host.Move(Screen.width / 2f + dx, 300f);
            Host.Run(0.3f);
            // A finger dx pixels right of centre puts the ball at x = dx * FingerSpeed /
            // Screen.width, to 2 decimals. For example, 120 px on a 1080 px screen with
            // FingerSpeed 9 gives 1.0; -60 px gives -0.5.
            Assert.Equal(dx * RemoteVariables.FingerSpeed / Screen.width, Ball.b.cTransform.position.x, 2);
        }
    }

    [Fact]
    public void LiftingPausesAndTouchOrCountDownResumes()
    {
        Play();
        Player.Steer(3);
        for (int i = 0; i < 2; i++)
        {
            // Lifting the finger over a block pauses the round: the pause UI shows, the music
            // stops and the ball stays still for a second.
            Player.LiftAboveBlock();
            Assert.True(Ui.pauseui.gameObject.activeSelf);
            Assert.False(Sdk.IsPlaying());
            Vector3 at = Ball.b.cTransform.position;
            Host.Run(1f);
            Assert.Equal(at, Ball.b.cTransform.position);
            if (i == 0)
            {
                Player.Touch(Screen.width / 2f);
            }
            else
            {
                // The second pause resumes through the countdown. It is still up after 2 s and
                // must close within 1.5 s more.
                Ui.pauseui.CountDown();
                Host.Run(2f);
                Assert.True(Ui.pauseui.gameObject.activeSelf);
                Host.RunUntil(() => !Ui.pauseui.gameObject.activeSelf, 1.5f);
            }
            Assert.False(Ui.pauseui.gameObject.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(Sdk.IsPlaying());
            // Either way, time scale returns to 1 and the music restarts within 0.1 s after
            // pauseTime.
            Assert.InRange(Sdk.GetPosition(), Gc.pauseTime, Gc.pauseTime + 0.1f);
        }
        Player.Touch(Screen.width / 2f);
        // After both resumes the round continues normally to a score of 6.
        Assert.True(Player.Steer(6) && Gc.game);
    }

    [Theory]
    [InlineData(0, true)]
    [InlineData(1, false)]
    public void MissShowsGameOverKeepsBestAndPacesTheInterstitial(int abTestNew, bool interstitial)
    {
        // The A/B test's new group sees no interstitial before three songs are open or a star is won.
        Play(() =>
        {
            // A best of 50 makes a fall at 4 show game over with best 50 kept, no stars and no
            // continue. The first fall never logs an interstitial.
            CoreData.SetBestScore(50, Song);
            PlayerPrefs.SetInt("abtest_new", abTestNew);
        });
        Player.Steer(4);
        Fall();
        Assert.False(Ball.b.gameObject.activeSelf);
        Assert.False(Sdk.IsPlaying());
        Assert.False(Ui.continueui.activeSelf);
        Assert.True(Ui.gameover.activeSelf);
        GameCompletedUI over = Ui.gameover.GetComponent<GameCompletedUI>();
        Assert.Equal(Gc.score.ToString(), over.scoreText.text);
        Assert.Equal("50", over.bestText.text);
        Assert.All(over.stars, s => Assert.False(s.activeSelf));
        Assert.Equal(50, CoreData.GetBestScore(Song));
        Assert.False(TestGame.Logged("fad_impression"));

        over.Replay_Click();
        Host.RunUntil(() => !Ui.gameover.activeSelf);
        // Waiting AdsTime before the second fall makes the interstitial depend only on the A/B
        // group.
        Host.Run(RemoteVariables.AdsTime);
        Player.Tap();
        Fall();
        Assert.Equal(interstitial, TestGame.Logged("fad_impression"));
    }

    [Fact]
    public void VideoContinueBringsBlocksBackAndResumesTheSong()
    {
        Play();
        Player.Steer(12);
        Fall();
        Assert.True(Ui.continueui.activeSelf);
        Assert.False(Ui.gameover.activeSelf);
        Host.Run(1f);
        // After the continue video, the next block is active again and the ball sits at its z.
        Player.ContinueWithVideo();
        Assert.True(Player.NextBlock().obj.activeSelf);
        Assert.True(Ball.b.gameObject.activeSelf);
        Assert.Equal(Player.NextBlock().obj.transform.position.z, Ball.b.cTransform.position.z);
        float saved = Spawner.s.savedMusicTime;
        Assert.True(saved > 5f);
        Player.Tap();
        Assert.True(Gc.game);
        Assert.True(Sdk.IsPlaying());
        // savedMusicTime is above 5 s after 12 blocks, and the tap resumes the music within 0.1 s
        // of it.
        Assert.InRange(Sdk.GetPosition(), saved - 0.1f, saved + 0.1f);
        Player.Steer(24);
        Fall();
        Assert.True(Ui.gameover.activeSelf);
        Assert.Equal(24, CoreData.GetBestScore(Song));
        // Reaching 24 afterwards records a best of 24 with one star, and only the first star is
        // lit on game over.
        Assert.Equal(1, CoreData.GetBestStars(Song));
        GameObject[] stars = Ui.gameover.GetComponent<GameCompletedUI>().stars;
        Assert.True(stars[0].activeSelf && !stars[1].activeSelf);
    }

    [Fact]
    public void StarsAtThirdsOfTheSongsBlocks()
    {
        TestGame.Boot();
        Player.OpenSong(Song);
        // total is the number of blocks in the song: playable time (music length minus the 0.5 s
        // start) divided by the time per block.
        float total = Spawner.s.fullTime / Spawner.s.time;
        Assert.Equal(Sdk.musicLength - 0.5f, Spawner.s.fullTime, 3);
        int stars = 0;
        foreach (float share in new[] { 0.3f, 0.6f, 1f })
        {
            // At each share of 30%, 60% and 100%, the score one below share * total rounded up
            // keeps the earlier star count, and one more adds a star.
            Gc.score = (int)Math.Ceiling(share * total) - 1;
            Assert.Equal(stars, Gc.GetStars());
            Gc.score++;
            Assert.Equal(++stars, Gc.GetStars());
        }
    }

    [Theory]
    [InlineData(10, 0, false)]
    [InlineData(11, 0, true)]
    [InlineData(11, 1, false)]
    public void ContinueOnlyAboveTenWithRevivesLeft(int score, int replays, bool offered)
    {
        Play();
        Gc.score = score;
        Gc.replayCount = replays;
        // GameStop offers a continue only when the score is above 10 and no revive has been used:
        // 10 gives game over, 11 gives continue, and 11 after one replay gives game over. Cancel
        // then shows game over.
        Gc.GameStop();
        Assert.Equal(offered, Ui.continueui.activeSelf);
        Assert.Equal(!offered, Ui.gameover.activeSelf);
        if (offered)
        {
            Ui.continueui.GetComponent<ContinueUI>().Cancel();
            Assert.True(Ui.gameover.activeSelf);
        }
    }

    [Theory]
    [InlineData(0.4f, 0, true)]
    [InlineData(0.2f, 0, false)]
    [InlineData(0.4f, 30, false)]
    public void ThreeRhythmicReleasesUnderThirtyShowTheTouchTip(float gap, int score, bool tip)
    {
        Play();
        for (int i = 0; i < 3; i++)
        {
            // Each release pauses, and each touch resumes. Three releases 0.4 s apart under a
            // score of 30 make the fall show TouchTip and log Wrong_Play instead of continue or
            // game over. Gaps of 0.2 s, or a score raised by 30, give the normal ending.
            Host.Run(gap);
            Host.Release();
            Host.Frame();
            Assert.True(Ui.pauseui.gameObject.activeSelf);
            Player.Touch(Screen.width / 2f);
        }
        Gc.score += score;
        Fall();
        Assert.Equal(tip, Canvas.Find("TouchTip(Clone)") != null);
        Assert.Equal(tip, TestGame.Logged("Wrong_Play"));
        Assert.Equal(!tip, Ui.continueui.activeSelf || Ui.gameover.activeSelf);
    }

    [Fact]
    public void JumpOnlyWithinEightyToHundredTwentyPercentOfABeat()
    {
        Play();
        // With gravity off the ball does not land, so only elapsed time decides. Jump is refused
        // at 70% of the jump time and accepted at 90%.
        Ball.b.ph.rb.useGravity = false;
        float span = Ball.b.ph.GetJumpTime();
        Host.Run(span * 0.7f);
        Assert.False(Ball.b.ph.Jump());
        Host.Run(span * 0.2f);
        Assert.True(Ball.b.ph.Jump());
        Host.Run(span * 1.4f);
        // Jump is refused again 1.4 jump times after the accepted one.
        Assert.False(Ball.b.ph.Jump());
    }

    [Fact]
    public void MovingBlockSweepsWithinHalfTheMaxDistance()
    {
        TestGame.Boot();
        Player.OpenSong(Song);
        PlatformJoker block = Player.NextBlock().pj;
        block.Moving(true);
        float min = float.MaxValue, max = float.MinValue;
        // The condition always returns false, so RunUntil runs for the full two moving periods and
        // samples x every frame.
        Host.RunUntil(() =>
        {
            min = Mathf.Min(min, block.transform.position.x);
            max = Mathf.Max(max, block.transform.position.x);
            return false;
        }, RemoteVariables.Block_MovingTime * 2f);
        float half = RemoteVariables.Block_MaxDistance / 2f;
        // The sweep reaches about ±Block_MaxDistance / 2, allowing 0.1 short of the edge and 0.01
        // past it.
        Assert.InRange(min, -half - 0.01f, -half + 0.1f);
        Assert.InRange(max, half - 0.1f, half + 0.01f);
    }

    [Fact]
    public void EarlyLandingIsRefusedAndCountsNothing()
    {
        Play();
        Host.Frame();
        Vector3 block = Player.NextBlock().obj.transform.position;
        // The ball is put 0.5 above the next block with no velocity on an early frame; that
        // landing is refused, and the score and label stay at 0.
        Ball.b.cTransform.position = block + new Vector3(0f, 0.5f, 0f);
        Ball.b.ph.rb.velocity = Vector3.zero;
        Host.Frame();
        Assert.Equal(0, Gc.score);
        Assert.Equal("0", TopBar.instance.scoreTextWhite.text);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(0)]
    public void GridPhasesPlaceDecoysOnlyWithTheChallenge(int challenge)
    {
        Play(() =>
        {
            PlayerPrefs.SetInt("abtest_new", challenge);
            RemoteVariables.Distance_Interval = 4;
        }, "Brooklyn_Heights.mp3");
        // Index of the background showing at the start; the assertion below expects the following
        // one, wrapping around the array.
        int background = Array.FindIndex(Spawner.s.bgsIm, b => b.gameObject.activeSelf);
        Player.Steer(7);
        Host.RunUntil(() => Spawner.s.spawnCount >= 13);
        // The background switches every Distance_Interval blocks after the first row.
        Assert.True(Spawner.s.bgsIm[(background + 1) % Spawner.s.bgsIm.Length].gameObject.activeSelf);
        // Spawn 8 came in phase 1 (GRID3: two decoys), spawn 9 in phase 2 (GRID2: one), spawn 13 in phase 3 (NORMAL: none).
        Dictionary<int, int> decoys = new Dictionary<int, int>();
        foreach (Block c in Clones())
        {
            if (c.obj.activeSelf)
            {
                Assert.Equal("BlockClone", c.sq.tag);
                // A clone's row is its z divided by Block_Span, rounded, so row 8 holds the decoys
                // spawned with block 8.
                int row = Mathf.RoundToInt(c.obj.transform.position.z / RemoteVariables.Block_Span);
                decoys[row] = decoys.GetValueOrDefault(row) + 1;
            }
        }
        Assert.Equal(challenge * 2, decoys.GetValueOrDefault(8));
        Assert.Equal(challenge, decoys.GetValueOrDefault(9));
        Assert.Equal(0, decoys.GetValueOrDefault(13));
        if (challenge == 1)
        {
            Block next = Player.NextBlock();
            Block decoy = Clones().Find(c => c.obj.activeSelf && Mathf.Approximately(c.obj.transform.position.z, next.obj.transform.position.z));
            // Steer keeps going until the round ends. Aiming at the decoy's x offset makes the
            // ball miss: the round ends at 7 and the ball is still above y 0.
            Player.Steer(int.MaxValue, decoy.obj.transform.position.x - next.obj.transform.position.x);
            Assert.False(Gc.game);
            Assert.Equal(7, Gc.score);
            Assert.True(Ball.b.cTransform.position.y > 0);
        }
    }

    [Fact]
    public void EndedSongRestartsInEndlessModeOnlyPastTheBlockTotal()
    {
        Play();
        Player.Steer(3);
        // Moving the music to its end stops playback while the round goes on. endlessMode stays 0
        // until the score passes Block_Total + 2; then the music restarts near its beginning and
        // endlessMode becomes 1.
        Sdk.SetPosition(Sdk.musicLength, false);
        Player.Steer(5);
        Assert.False(Sdk.IsPlaying());
        Assert.Equal(0, Ball.b.ph.endlessMode);
        Player.Steer(RemoteVariables.Block_Total + 2);
        Assert.True(Sdk.IsPlaying());
        Assert.Equal(1, Ball.b.ph.endlessMode);
        Assert.True(Sdk.GetPosition() < 2f);
    }
}
