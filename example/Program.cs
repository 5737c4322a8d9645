/*
 * Plays one song from the command line and prints what the game stored. Main takes the song and
 * the landing target from the arguments, gives the host a fresh temporary data folder and deletes
 * that folder afterwards. Play boots the game and opens the song, then plays half the landings and
 * lifts the finger to pause. It resumes, plays on to the full target, falls, takes a continue if
 * one is offered and reports the final state.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        // args[0] names the song and args[1] the landing target. A non-numeric second argument
        // makes int.Parse throw before any data folder is used.
        string song = args.Length > 0 ? args[0] : "TrapHipHop.mp3";
        int landings = args.Length > 1 ? int.Parse(args[1]) : 24;
        // The "N" format gives 32 hex digits with no hyphens, so each run gets its own folder
        // name.
        string data = Path.Combine(Path.GetTempPath(), "beatball-" + Guid.NewGuid().ToString("N"));
        try
        {
            Play(data, song, landings);
        }
        finally
        {
            // Deletes recursively in finally, so saved prefs and files from one run are not left
            // behind, even when Play throws.
            Directory.Delete(data, true);
        }
    }

    static void Play(string data, string song, int landings)
    {
        Player.Boot(data);
        Console.WriteLine("Catalogue: " + string.Join(", ", RemoteFilesData.instance.songList.Keys));
        // The second check short-circuits, so the audio engine's readiness is read only after the
        // scene has loaded.
        if (!Player.OpenSong(song) || !SuperpoweredSDK.instance.IsReady())
        {
            Console.WriteLine("Song " + song + " could not be loaded.");
            return;
        }
        Console.WriteLine("Playing " + song + " (" + Spawner.s.bpm + " BPM, " + SuperpoweredSDK.instance.musicLength.ToString("0.0") + " s)");

        Player.Tap();
        // With the default target of 24, the first phase steers until the score reaches 12.
        Player.Steer(landings / 2);
        Console.WriteLine("Score " + GameController.controller.score + ", lifting the finger");
        // Lifts the finger mid-air. The next line reports whether the pause screen came up.
        Player.LiftAboveBlock();
        Console.WriteLine("Paused: " + UIController.ui.pauseui.gameObject.activeSelf);
        // One second passes while paused before the finger touches down again to resume.
        Host.Run(1f);
        Player.Touch(Screen.width / 2f);
        Console.WriteLine("Resumed: " + !UIController.ui.pauseui.gameObject.activeSelf);
        Player.Steer(landings);
        Player.LetFall();
        Console.WriteLine("Fell at score " + GameController.controller.score + "; continue offered: " + UIController.ui.continueui.activeSelf);
        // When no continue is offered the run is over and the results are printed straight away.
        if (UIController.ui.continueui.activeSelf)
        {
            Player.ContinueWithVideo();
            Player.Tap();
            // Plays eight landings past the score at the moment of resuming, then falls on purpose
            // to end the run.
            Player.Steer(GameController.controller.score + 8);
            Player.LetFall();
        }
        // A further second lets the end-of-run screens and saves happen before the results are
        // read.
        Host.Run(1f);
        GameController gc = GameController.controller;
        Console.WriteLine("Score: " + gc.score);
        Console.WriteLine("Stars: " + gc.GetStars());
        Console.WriteLine("Perfect streak: " + gc.perfectCountMax);
        Console.WriteLine("Diamonds this run: " + gc.diamond + ", balance: " + CoreData.instance.GetDiamonds());
        Console.WriteLine("Best score saved: " + CoreData.GetBestScore(song));
        Console.WriteLine("Analytics events: " + string.Join(", ", Firebase.Analytics.FirebaseAnalytics.Logged.Select(e => e.Key)));
    }
}
