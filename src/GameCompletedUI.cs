/*
 * Fills the results screen each time it is enabled. It saves a new best score and best star count
 * for the song, then shows the score, the best and one star object per earned star. It also
 * credits the diamonds collected. For a signed-in user on a catalogue song, it submits the best
 * score together with the sum of all catalogue bests. The click handlers request reward videos,
 * and UnlockedVideo and X2DiamondFinish grant what those videos pay for.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameCompletedUI : MonoBehaviour
{
    public Text scoreText;
    public Text bestText;
    public GameObject[] stars;

    void OnEnable()
    {
        GameController controller = GameController.controller;
        Item song = Spawner.s.song;

        int starCount = controller.GetStars();
        int best = CoreData.GetBestScore(song.path);
        if (controller.score > best)
        {
            best = controller.score;
            CoreData.SetBestScore(best, song.path);
        }
        if (starCount > CoreData.GetBestStars(song.path))
        {
            CoreData.SetBestStars(starCount, song.path);
        }

        scoreText.text = controller.score.ToString();
        bestText.text = best.ToString();
        for (int i = 0; i < stars.Length; i++)
        {
            // Stars light from the left: with 2 of 3 earned, stars[0] and stars[1] show.
            stars[i].SetActive(i < starCount);
        }

        if (controller.diamond > 0)
        {
            TopBar.instance.UpdateDiamond(controller.diamond, Income_Type.COLLECT_DIAMOND);
        }

        if (CoreUser.instance != null && CoreUser.instance.user != null && !RemoteFilesData.instance.IsLocalSong(song.path))
        {
            int total = 0;
            // Only catalogue songs are summed, so local songs never add to the submitted total.
            foreach (string key in RemoteFilesData.instance.songList.Keys)
            {
                total += CoreData.GetBestScore(key);
            }
            CoreUser.instance.user.SaveScores(Util.SongToBoardId(song.path), best, total);
        }

        AnalyticHelper.Song(SONG_STATUS.song_end, song, Spawner.s.savedMusicTime);
        SoundManager.instance.PlayGameCompleted();
    }

    public void UnlockedVideo()
    {
        CoreData.OpenSong(Spawner.s.song.path);
    }

    public void X2DiamondFinish()
    {
        if (GameController.controller.diamond > 0)
        {
            TopBar.instance.UpdateDiamond(GameController.controller.diamond, Income_Type.VIDEO_X2);
        }
    }

    public void Unlock_Click()
    {
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKSONG);
    }

    public void X2_Click()
    {
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.X2DIAMOND);
    }

    public void Replay_Click()
    {
        PlayerPrefs.SetInt("retry", PlayerPrefs.GetInt("retry", 0) + 1);
        Util.GoToGamePlay(CoreData.instance.GetCurrentSong().path);
    }
}
