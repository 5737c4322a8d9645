/*
 * Drives a game session through the host the way a player's finger would. Boot resets the host,
 * registers the built scenes, loads Main and runs frames until the song list and remote data are
 * ready. OpenSong then enters gameplay. Touch records the press point and the ball's x at that
 * moment, and Steer moves the finger relative to both, so a Touch, directly or through Tap, must
 * come before any Steer. LiftAboveBlock and LetFall interrupt or end a run, and ContinueWithVideo
 * resumes play after a fall.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// The player's finger, as the host plays it: taps, drags the ball onto the next block, lifts and touches again.
public static class Player
{
    /// <summary>
    /// Spawner keeps its block list private, so the list is read by reflection. The name string
    /// must match the private field in Spawner, or GetField returns null.
    /// </summary>
    static readonly FieldInfo blockList = typeof(Spawner).GetField("blockList", BindingFlags.NonPublic | BindingFlags.Instance);
    /// <summary>
    /// Every press and move uses this same screen y, so only x carries the steering.
    /// </summary>
    const float fingerY = 300f;
    /// <summary>
    /// Set by Touch and read by Steer: the screen x of the press, and the ball's world x at that
    /// moment.
    /// </summary>
    static float pressX, centerX;

    /// <summary>
    /// Returns the first entry of the spawner's list, which Steer treats as the block to land on
    /// next. An empty list throws.
    /// </summary>
    public static Block NextBlock()
    {
        return ((List<Block>)blockList.GetValue(Spawner.s))[0];
    }

    /// <summary>
    /// Scenes must be registered before LoadScene. Main's builder loads Home, where SongList lives,
    /// and frames run until that list exists and the remote files report ready.
    /// </summary>
    public static void Boot(string persistentDataPath = null)
    {
        Host.Reset(persistentDataPath);
        Scenes.Register();
        Host.LoadScene("Main");
        Host.RunUntil(() => SongList.instance != null && RemoteFilesData.instance.IsReady());
    }

    /// <summary>
    /// Returns whether GameController appeared within RunUntil's limit. One extra frame runs
    /// afterwards either way.
    /// </summary>
    public static bool OpenSong(string song)
    {
        Util.GoToGamePlay(song);
        bool loaded = Host.RunUntil(() => GameController.controller != null);
        Host.Frame();
        return loaded;
    }

    public static void Touch(float x)
    {
        pressX = x;
        // Before the run starts there is no ball position to follow, so 0 serves as the reference.
        centerX = GameController.controller.game ? Ball.b.cTransform.position.x : 0f;
        Host.Press(x, fingerY);
        Host.Frame();
    }

    /// <summary>
    /// Releases any held press and presses again at the screen centre, which also resets the
    /// steering reference.
    /// </summary>
    public static void Tap()
    {
        Host.Release();
        Host.Frame();
        Touch(Screen.width / 2f);
    }

    // Drags toward the next block's x plus offset, frame by frame, until the score reaches target or the run ends.
    public static bool Steer(int targetScore, float offset = 0f, float maxSeconds = 60f)
    {
        return Host.RunUntil(() =>
        {
            float x = NextBlock().obj.transform.position.x + offset;
            // Maps a world-space x offset from centerX to screen pixels. For example, a block 2
            // units right of the reference puts the finger at pressX + 2 * Screen.width /
            // FingerSpeed.
            Host.Move(pressX + (x - centerX) * Screen.width / RemoteVariables.FingerSpeed, fingerY);
            // Stopping on game over as well means a fall ends the wait at once rather than running
            // out the time limit.
            return GameController.controller.score >= targetScore || !GameController.controller.game;
        }, maxSeconds);
    }

    /// <summary>
    /// Waits until the ball is more than one unit above Spawner.s.block before releasing, so the
    /// finger lifts while the ball is in the air.
    /// </summary>
    public static void LiftAboveBlock()
    {
        Host.RunUntil(() => Ball.b.cTransform.position.y > Spawner.s.block.transform.position.y + 1f);
        Host.Release();
        Host.Frame();
    }

    public static void LetFall()
    {
        // Aims 4 units right of each block with a target score that is never reached, so the loop
        // ends on game over or at Steer's 60 s limit.
        Steer(int.MaxValue, 4f);
    }

    /// <summary>
    /// Waits 1 s for the continue screen, then triggers its button as a tap would, which asks
    /// AdsManager for the continue reward. Returns once the game UI is back and the continue panel
    /// is gone.
    /// </summary>
    public static void ContinueWithVideo()
    {
        Host.Run(1f);
        UIController.ui.continueui.GetComponent<ContinueUI>().Continue_Click();
        Host.RunUntil(() => !UIController.ui.continueui.activeSelf && UIController.ui.gameui.activeSelf);
    }
}
