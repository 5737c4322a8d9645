/*
 * Runs one play session of a ball-bouncing rhythm game. GamePrepare resets the ball, shadow ball,
 * spawner and UI. A click while not playing calls GameStart, which turns on ball physics and sets
 * game to true. GameStop ends the round and shows either the continue screen or game over. Update
 * sends each frame to OnGame or OffGame, and each of these passes onGame or offGame to the
 * registered subscribers through callEvent. While playing, GameInput steers the ball sideways from
 * a horizontal drag, and a release while the ball is above the current block pauses the song and
 * time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;


public class GameController : MonoBehaviour
{
    public Vector3 ballPosition;
    private Quaternion ballRotation;
    public bool game;//playing a song

    public int score;
    public int diamond;
    public int perfectCountMax;
    public int replayCount;//ball is gone and replay again
    public static GameController controller;
    public ParticleSystem streakPs;
    /// <summary>
    /// callEvent casts each element to GameSubscriber while iterating, so only GameSubscriber
    /// objects should be stored here.
    /// </summary>
    public ArrayList gameSubcribers;

    /// <summary>
    /// Written only while the button is held, so after a release the ball keeps easing toward the
    /// last target.
    /// </summary>
    private float destination; //desired position determined by user's track

    /// <summary>
    /// Counts pauses that came between half a jump and two jumps after the previous one; GameStop
    /// shows the touch tip when this reaches 3.
    /// </summary>
    private int badTouchCount;
    private float badTouchStartTime;
    public float pauseTime;
    public GameObject shadowBall;
    DateTime playTime;

    public delegate void EventCall(GameSubscriber s);

    void Awake()
    {
        gameSubcribers = new ArrayList();
        controller = this;
        // With multi-touch off, a single finger drives the mouse-button calls used in GameInput.
        Input.multiTouchEnabled = false;
    }
    public void callEvent(EventCall call)
    {
        foreach (GameSubscriber _s in gameSubcribers)
        {
            call(_s);
        }
    }
    public void addSubcriber(GameSubscriber s)
    {
        gameSubcribers.Add(s);
    }
    void Start()
    {
        controller = this;
        // The starting pose is captured before GamePrepare so every later prepare or replay can
        // restore it.
        ballRotation = Ball.b.cTransform.localRotation;
        ballPosition = Ball.b.cTransform.position;

        // If the audio SDK is not ready, the round is never prepared, and OffGame also refuses to
        // start it.
        if (SuperpoweredSDK.instance.IsReady())
        {
            GamePrepare();
        }
        else
        {
            Util.ShowMessage(LocalizationManager.instance.GetLocalizedValue("CANT_LOAD_SONG"), 1);
        }

        AnalyticHelper.Song(SONG_STATUS.song_start, Spawner.s.song);

        if (Configuration.instance.isTutorial)
        {
            AnalyticHelper.Tutorial("tutorial", 0, 0);
            AnalyticHelper.Tutorial("tutorial_start", 0, 0);
        }
    }

    void Update()
    {
        if (game)
        {
            OnGame();
        }
        else
        {
            OffGame();
        }
    }

    public void GamePrepare()
    {
        score = 0;
        diamond = 0;
        Ball.b.cTransform.position = ballPosition;
        Ball.b.cTransform.localRotation = ballRotation;
        //ball prepare
        Ball.b.gameObject.SetActive(true);
        // Gravity stays off until GameStart, so the ball rests at the start point.
        Ball.b.ph.rb.useGravity = false;
        Ball.b.ph.endlessMode = 0;

        Ball.b.mr.material.SetColor("_EmissionColor", Color.black);
        shadowBall.SetActive(true);
        // Only z is aligned with the ball; the shadow keeps its own x and y.
        shadowBall.transform.position = Util.SetPositionZ(shadowBall.transform.position, Ball.b.cTransform.position.z);
        UIController.ui.gameui.SetActive(true);

        if (TopBar.instance != null)
        {
            TopBar.instance.GamePrepare();
        }

        //block prepare
        Spawner.s.gamePrepare();
        if (streakPs != null)
        {
            streakPs.Clear();
            streakPs.Stop();
            // A particle system named "Snow" is restarted straight away, so it also plays on the
            // pre-game screen.
            if (streakPs.name == "Snow")
            {
                streakPs.Play();
            }
        }

        UIController.ui.ResetSetRoadPercent();
    }
    public void GameStart()
    {
        // GameStop adds the time since this moment to playDuration.
        playTime = DateTime.Now;
        shadowBall.SetActive(false);

        game = true;
        badTouchCount = 0;
        // Resetting this makes the first pause of the round measure its interval from the start.
        badTouchStartTime = Time.time;

        callEvent((s) => { s.gameStart(); });
        Ball.b.ph.enabled = true;
        Ball.b.ph.rb.useGravity = true;
        // Jump sets the first arc's gravity and upward speed after gravity is switched on.
        Ball.b.ph.Jump();
        Spawner.s.MoveBlock(0);

        if (streakPs != null)
        {
            streakPs.Play();
        }

        // Only a fresh run counts as a play; revivals have replayCount above zero.
        if (replayCount == 0)
        {
            PlayerPrefs.SetInt("PlayCount", PlayerPrefs.GetInt("PlayCount", 0) + 1);
        }
    }
    /// <summary>
    /// Does not set game to true. It reactivates gameui, so the next click in OffGame calls
    /// GameStart again, and PlayCount is not incremented because replayCount is now above zero.
    /// </summary>
    public void GameContinue(SONG_PLAY_COST cost)
    {
        replayCount++;

        AnalyticHelper.Song(SONG_STATUS.song_revival, Spawner.s.song, Spawner.s.savedMusicTime, replayCount, cost);

        Ball.b.mr.material.SetColor("_EmissionColor", Color.black);
        UIController.ui.gameui.SetActive(true);

        if (game == false)
        {
            callEvent((s) => { s.gameContinue(); });
        }

        shadowBall.SetActive(true);
        shadowBall.transform.position = Util.SetPositionZ(shadowBall.transform.position, Ball.b.cTransform.position.z);
    }

    public void GameStop()
    {
        // The guard makes repeated calls after the first do nothing.
        if (game)
        {
            game = false;

            // Three or more suspicious pauses with a score under 30 show the tip, unless the
            // setting is "OFF". A later round scoring 30 or more while it is "ON" switches it to
            // "OFF", and from then on the tip is never shown.
            if (badTouchCount >= 3 && score < 30 && Configuration.GetWrongPlay() != "OFF")
            {
                Util.ShowPopUp("TouchTip");
                AnalyticHelper.FireEvent(FIRE_EVENT.Wrong_Play);

                if (Configuration.GetWrongPlay() != "ON")
                {
                    Configuration.SetWrongPlay("ON");
                }
            }
            else
            {
                if (score >= 30 && Configuration.GetWrongPlay()== "ON")
                {
                    Configuration.SetWrongPlay("OFF");
                    AnalyticHelper.FireEvent(FIRE_EVENT.Wrong_Play_Fixed);
                }


                // A continue is offered only when the score is above 10 and the number of
                // continues is below the limit. With a limit of 2, the third failure goes to game
                // over.
                if(replayCount < RemoteVariables.MaxContinue && score > 10)
                {
                    UIController.ui.continueui.SetActive(true);
                }
                else
                {
                    UIController.ui.gameover.SetActive(true);

                    // The interstitial is requested when any one of the four conditions holds.
                    if (Configuration.IsABTestNew() == false ||
                        CoreData.SongUnlockCount() > 2 ||
                        Configuration.isTutorialAdOn() ||
                        GetStars() >= RemoteVariables.Tutorial_AdsStar)
                    {
                        Configuration.SetTutorialAdOn();
                        AdsManager.instance.RequestInterstitialVideo();
                    }
                }
            }

            callEvent((s) => { s.gameOver(); });
            Configuration.instance.playDuration += (float)(DateTime.Now - playTime).TotalSeconds;
            playTime = DateTime.Now;
        }
    }

    public int GetStars()
    {
        int stars = 0;
        // Gives the number of blocks the full song holds. For example, fullTime 120 and time 0.5
        // give 240 blocks; a score of 150 is then 0.625, which earns 2 stars.
        float totalScore = Spawner.s.fullTime / Spawner.s.time;
        float score = this.score / totalScore;

        if (score >= 0.3f)
            stars = 1;
        if (score >= 0.6f)
            stars = 2;
        if (score >= 1f)
            stars = 3;

        return stars;
    }

    void OnGame()
    {
        // Subscribers get onGame only while unpaused, but GameInput still runs so that a press can
        // resume.
        if (Time.timeScale == 1)
        {
            callEvent((s) => { s.onGame(); });
        }
        GameInput();

    }

    Vector2 pos;
    float centerX;

    void OffGame()
    {
        if (SuperpoweredSDK.instance.IsReady())
        {
            // While waiting, pos follows the pointer and centerX is 0. The press that starts the
            // game is consumed in this frame, so the drag that follows steers from that press
            // point around x = 0.
            pos = Input.mousePosition;
            centerX = 0;
            callEvent((s) => { s.offGame(); });

            if (Input.GetMouseButtonDown(0) && UIController.ui.gameui.activeSelf)
            {
                GameStart();
            }
        }
    }
    void GameInput()
    {
        if (Input.GetMouseButtonDown(0))
        {
            pos = Input.mousePosition;
            centerX = Ball.b.cTransform.position.x;

            // While paused, any press resumes.
            if (UIController.ui.pauseui.gameObject.activeSelf)
            {
                UIController.ui.pauseui.Resume();
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            if (Time.timeScale == 1)
            {
                if (Ball.b.cTransform.position.y > Spawner.s.block.transform.position.y)
                {
                    float wrongTouchTime = Time.time - badTouchStartTime;
                    float jumpTime = Ball.b.ph.GetJumpTime();

                    SuperpoweredSDK.instance.SmoothStop();
                    pauseTime = SuperpoweredSDK.instance.GetPosition();
                    Time.timeScale = 0;
                    UIController.ui.pauseui.gameObject.SetActive(true);

                    // With a jump time of 0.5, a pause counts as suspicious when it comes between
                    // 0.25 and 1.0 seconds after the previous one.
                    if (wrongTouchTime < jumpTime * 2f &&
                        wrongTouchTime > jumpTime / 2f)
                    {
                        badTouchCount++;
                    }
                    badTouchStartTime = Time.time;
                }
            }
        }

        if (Time.timeScale == 1)
        {
            if (Input.GetMouseButton(0))
            {
                // Dragging across the full screen width shifts the target by FingerSpeed units
                // from the x where the press began.
                destination = centerX + (Input.mousePosition.x - pos.x) * RemoteVariables.FingerSpeed / Screen.width;
            }

            // The step is proportional to the remaining distance, which gives easing. It grows
            // with ball speed and song bpm and shrinks as FingerSensitivity rises.
            float dif = Ball.b.ph.timeScale * (Spawner.s.bpm / 100f) * (destination - Ball.b.cTransform.position.x) / RemoteVariables.FingerSensitivity;
            // Scaled for the target frame rate instead of the measured deltaTime: at a target of
            // 30 fps, each step is doubled.
            dif *= 60f / Application.targetFrameRate;

            Ball.b.cTransform.position += Vector3.right * dif;
            // Rolls the ball forward by forwardSpeed degrees per frame and yaws it by twice the
            // sideways step.
            Ball.b.cTransform.Rotate(Vector3.right * Ball.b.ph.forwardSpeed + Vector3.up * dif * 2, Space.World);

        }
    }
}
