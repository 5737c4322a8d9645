/*
 * Moves the ball forward and times its bounces so that each landing matches the block schedule.
 * Jump, called from GameController.GameStart, rewrites global gravity and vertical velocity so the
 * arc lasts exactly until the next scheduled landing. UpdateTimeScale sets forwardSpeed so that
 * one block span is covered per jump, and gives the same scale to the audio speed. Update moves
 * the ball along z while playing and unpaused. UpTrailerEffect blends the trail, light and
 * emission from plain toward the selected ball's gradient as a 0–1 progress rises.
 */
using UnityEngine;

public class Physics2 : MonoBehaviour {

    Vector3 playerPosition;
    public float vspeed;

    /// <summary>
    /// The total scheduled landing time since beginTime; each accepted Jump adds one block span.
    /// </summary>
    public float trustTime;
    private float speedUpTime;

    public Rigidbody rb;
    public ParticleSystem trailParticleSystem;
    ParticleSystem.ColorOverLifetimeModule colorModule;
    ParticleSystem.EmissionModule emiModule;
    ParticleSystem.ShapeModule shapeModule;
    ParticleSystem smokeParticleSystem;
    ParticleSystem.MainModule smokeMainModule;

    float beginTime;

    public int endlessMode;

    Gradient trailGradient;
    ParticleSystem.MinMaxGradient mmGradient;
    public GradientColorKey[] colorKeys;
    public GradientAlphaKey[] alphaKeys;
    public Light roundLight;
    public float forwardSpeed;

    public float timeScale = 1;
    public float timeScaleRoot = 1;

    float maxRange = 2.2f, minRange = 1.6f;


    void Awake()
    {
        if(trailParticleSystem != null)
        {
            smokeParticleSystem = trailParticleSystem.transform.GetChild(0).GetComponent<ParticleSystem>();
            shapeModule = smokeParticleSystem.shape;
            smokeMainModule = smokeParticleSystem.main;
            trailGradient = CoreData.instance.ballGradient[CoreData.GetSelectedBall()];
            colorModule = trailParticleSystem.colorOverLifetime;
            emiModule = trailParticleSystem.emission;
            mmGradient = colorModule.color;
            // UpTrailerEffect writes blended values into these arrays and reads the base values
            // from trailGradient.
            colorKeys = trailGradient.colorKeys;
            alphaKeys = trailGradient.alphaKeys;
        }
    }
    // Use this for initialization
    void OnEnable () {
        // A full reset happens only on the first life; a revival keeps the speed, endless level
        // and trail progress.
        if (GameController.controller.replayCount == 0)
        {
            UpdateTimeScale(1);

            speedUpTime = 0;
            timeScaleRoot = 1;
            endlessMode = 0;
            trailParticleSystem.transform.position = transform.position;

            UpTrailerEffect(0);
            emiModule.rateOverDistance = new ParticleSystem.MinMaxCurve(0);
        }

        // Landing timing restarts from the moment of enabling.
        trustTime = 0;
        Ball.b.Reset();
        beginTime = Time.time;

        trailParticleSystem.Clear();
        trailParticleSystem.Play();
    }

    private void OnDisable()
    {
        if (trailParticleSystem != null)
        {
            trailParticleSystem.Stop();
            roundLight.range = 0;
        }
    }

    void UpTrailerEffect(float t)
    {
        // At t = 0 the trail emits 30 particles per second, is white with faint alpha, and the
        // light range is 1.6. At t = 1 it emits 50, uses the full gradient, and the range is 2.2;
        // t = 0.5 gives 40 particles per second.
        emiModule.rateOverTime = new ParticleSystem.MinMaxCurve(Mathf.Lerp(30f, 50f, t));

        for (int i = 0; i < colorKeys.Length; i++)
        {
            colorKeys[i].color = Color.Lerp(Color.white, trailGradient.colorKeys[i].color, t);
        }
        for (int i = 0; i < alphaKeys.Length; i++)
        {
            alphaKeys[i].alpha = Mathf.Lerp(trailGradient.alphaKeys[i].alpha / 15f, trailGradient.alphaKeys[i].alpha, t);
        }

        mmGradient.gradient.colorKeys = colorKeys;
        mmGradient.gradient.alphaKeys = alphaKeys;

        // The edited gradient is assigned back through the module so the particle system picks up
        // the change.
        colorModule.color = mmGradient;
        shapeModule.radius = Mathf.Lerp(0.01f, 0.3f, t);
        smokeMainModule.startLifetime = new ParticleSystem.MinMaxCurve(Mathf.Lerp(0.15f, 0.3f, t));

        roundLight.range = Mathf.Lerp(minRange, maxRange, t);
        roundLight.color = colorKeys[0].color;

        Ball.b.mr.material.SetColor("_EmissionColor", Color.Lerp(Color.black, trailGradient.colorKeys[colorKeys.Length - 1].color, t));
    }

    void Update () {
        if (GameController.controller.game && Time.timeScale == 1)
        {
            playerPosition = Ball.b.cTransform.position;
            playerPosition.z += forwardSpeed * Time.deltaTime;

            Ball.b.cTransform.position = playerPosition;
            if (trailParticleSystem != null)
            {
                trailParticleSystem.transform.position = Ball.b.cTransform.position;
            }
        }
    }

    public bool Jump()
    {
        // When the song has stopped and the score is past Block_Total, the song restarts in
        // endless mode. Timing is reset, and the current speed becomes the base for further
        // speed-ups.
        if (SuperpoweredSDK.instance.IsPlaying() == false && GameController.controller.score > RemoteVariables.Block_Total)
        {
            Spawner.s.PlayMusic(false);
            trustTime = 0;
            speedUpTime = 0;
            beginTime = Time.time;

            timeScaleRoot = timeScale;
            endlessMode++;
        }

        // In the first pass, trail progress follows song position divided by song length; in later
        // passes the ball stays fully lit.
        if (endlessMode == 0 && trailParticleSystem != null)
        {
            UpTrailerEffect(SuperpoweredSDK.instance.GetPosition() / SuperpoweredSDK.instance.musicLength);
        }
        else
        {
            Ball.b.mr.material.SetColor("_EmissionColor", trailGradient.colorKeys[colorKeys.Length - 1].color);
        }

        // Speed is recomputed only after UpSpeed, or once the scale is already above 1.
        if (speedUpTime > 0 || timeScale > 1)
        {
            UpdateTimeScale(GetTimeScale());
        }

        Vector3 velocity = rb.velocity;
        float blockSpanTime = Spawner.s.time / timeScale;


        trustTime += blockSpanTime;

        // Time left until the newly scheduled landing. With a span of 0.5, only values from 0.4 to
        // 0.6 are accepted; otherwise the schedule is rolled back and no bounce is applied.
        float remain = trustTime - (Time.time - beginTime);

        if (remain < blockSpanTime * 0.8f)
        {
            trustTime -= blockSpanTime;
            return false;
        }
        else if (remain > blockSpanTime * 1.2f)
        {
            trustTime -= blockSpanTime;
            remain /= 2;
            return false;
        }

        // The arc takes remain seconds and peaks at JumpHeight. With height 2 and remain 0.5,
        // gravity is −64 and vertical speed is 16, giving a peak of 16²/128 = 2.
        float gravity = (-8 * RemoteVariables.JumpHeight) / (remain * remain);

        Vector3 gT = Physics.gravity;
        gT.y = gravity;

        // Physics.gravity is global and affects every rigidbody in the scene.
        Physics.gravity = gT;
        velocity.y = Mathf.Abs((remain / 2) * Physics.gravity.y);

        rb.velocity = velocity;

        // Recorded at each accepted bounce; GameContinue reports it.
        Spawner.s.savedMusicTime = SuperpoweredSDK.instance.GetPosition();
        return true;
    }

    public float GetJumpTime()
    {
        return Spawner.s.time / timeScale;
    }

    public void UpdateTimeScale(float scale)
    {
        timeScale = scale;
        // Block_Span divided by the jump time makes the ball cover one block gap per jump.
        forwardSpeed = RemoteVariables.Block_Span / GetJumpTime();
        SuperpoweredSDK.instance.SetSpeed(timeScale);
    }

    public void UpSpeed()
    {
        speedUpTime = Spawner.s.GetMusicTime();
    }

    float GetTimeScale()
    {
        float time = Spawner.s.GetMusicTime() - speedUpTime;

        if (time >= 0)
        {
            // Grows linearly from timeScaleRoot to timeScaleRoot + UpSpeedMax − 1 over one song
            // length. With a root of 1 and UpSpeedMax of 1.5, a quarter song after UpSpeed gives
            // 1.125.
            return timeScaleRoot + (time / SuperpoweredSDK.instance.musicLength) * (RemoteVariables.UpSpeedMax - 1);
        }
        else
        {
            // When the music time is before speedUpTime, the full increase applies at once.
            return timeScaleRoot + (RemoteVariables.UpSpeedMax - 1);
        }
    }

}
