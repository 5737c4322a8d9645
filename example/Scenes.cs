/*
 * Builds the object graphs for the Main scene, the Home scene and five gameplay scenes in code,
 * and registers one builder per scene name with the host. Main creates the long-lived managers and
 * then loads Home. Home and the game scenes each build a canvas with a top bar and wire components
 * to their child objects by assigning fields directly. Panels that the game toggles start
 * inactive, and Ball is added after the components it looks up in Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

// The host's part: builds the scenes Unity would load from the project, with the Inspector values they would hold.
public static class Scenes
{
    public static void Register()
    {
        Host.RegisterScene("Main", BuildMain);
        Host.RegisterScene("Home", BuildHome);
        // Theme0 to Theme4 share one builder, one scene for each of the CoreData.themeCount
        // themes.
        for (int i = 0; i < 5; i++)
        {
            Host.RegisterScene("Theme" + i, BuildGame);
        }
    }

    static GameObject Obj(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            // SetParent with worldPositionStays false leaves the child's local position, rotation
            // and scale at their defaults under the parent.
            go.transform.SetParent(parent, false);
        }
        return go;
    }

    static T Add<T>(string name, Transform parent = null) where T : Component
    {
        return Obj(name, parent).AddComponent<T>();
    }

    static Text Label(string name, Transform parent, string text = "")
    {
        Text t = Add<Text>(name, parent);
        t.text = text;
        return t;
    }

    static Gradient Trail(Color c)
    {
        // The trail fades from white at its start to c at its end, and from full opacity down to
        // 0.2.
        Gradient g = new Gradient();
        g.colorKeys = new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(c, 1f) };
        g.alphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0.2f, 1f) };
        return g;
    }

    public static void BuildMain()
    {
        Configuration config = Add<Configuration>("Configuration");
        config.defaultCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        config.eventThemeId = -1;

        CoreData data = Add<CoreData>("CoreData");
        // Six trails, one for each of the CoreData.ballCount balls.
        data.ballGradient = new Gradient[] {
            Trail(Color.white), Trail(new Color(1f, 0.3f, 0.3f)), Trail(new Color(0.3f, 1f, 0.3f)),
            Trail(new Color(0.3f, 0.3f, 1f)), Trail(new Color(1f, 1f, 0.2f)), Trail(new Color(1f, 0.2f, 1f))
        };

        // Points the audio component at an sdcard folder under the host's project path.
        Add<SuperpoweredSDK>("SuperpoweredSDK").sdCardPath = Host.ProjectPath + "/sdcard";
        Add<RemoteFilesData>("RemoteFilesData");
        Add<LocalizationManager>("LocalizationManager");
        GameObject sound = Obj("SoundManager");
        sound.AddComponent<AudioPlayer>();
        sound.AddComponent<SoundManager>();

        GameObject ads = Obj("AdsManager");
        AdsManager adsManager = ads.AddComponent<AdsManager>();
        adsManager.mainAdn = ads.AddComponent<StandInAdNetwork>();
        adsManager.secondaryAdn = ads.AddComponent<StandInAdNetwork>();
        adsManager.secondaryCountries = new List<string> { "IN" };

        SceneFader fader = Add<SceneFader>("SceneFader");
        fader.overlay = Obj("Overlay", fader.transform);
        // The fade overlay starts hidden. Only the progress label is wired beside it.
        fader.overlay.SetActive(false);
        fader.progressText = Label("Progress", fader.transform);
        Add<CoreUser>("CoreUser");
        AppsFlyerInit flyer = Add<AppsFlyerInit>("AppsFlyer");
        flyer.appsFlyerKey = "example-dev-key";
        flyer.iosAppId = "0";
        // Home is loaded last, after every long-lived object above has been created.
        SceneManager.LoadScene("Home");
    }

    static TopBar BuildTopBar(Transform canvas)
    {
        TopBar bar = Add<TopBar>("TopBar", canvas);
        Transform t = bar.transform;
        bar.diamondContainer = Obj("Diamonds", t);
        // The field name diamiondText is TopBar's own. The plus text beside it starts hidden, and
        // its Animation sits on the same object.
        bar.diamiondText = Label("DiamondText", bar.diamondContainer.transform, "0");
        bar.diamondPlusText = Label("DiamondPlus", bar.diamondContainer.transform);
        bar.diamondPlusAnim = bar.diamondPlusText.gameObject.AddComponent<Animation>();
        bar.diamondPlusText.gameObject.SetActive(false);
        // Score holds a white and a black copy of the score text, each with its own Animation.
        Transform score = Obj("Score", t).transform;
        bar.scoreTextWhite = Label("ScoreWhite", score, "0");
        bar.scoreTextBlack = Label("ScoreBlack", score, "0");
        bar.scorePlusAnim = bar.scoreTextWhite.gameObject.AddComponent<Animation>();
        bar.highScoreAnim = bar.scoreTextBlack.gameObject.AddComponent<Animation>();
        return bar;
    }

    public static void BuildHome()
    {
        Transform canvas = Obj("Canvas").transform;
        TopBar bar = BuildTopBar(canvas);
        // The parent of scoreTextBlack is the Score object, so this hides both score labels on the
        // home screen.
        bar.scoreTextBlack.transform.parent.gameObject.SetActive(false);

        HomeManager home = Add<HomeManager>("HomeManager", canvas);
        home.groundMusic = home.gameObject.AddComponent<GroundMusic>();

        Transform board = Obj("LeaderBoard", canvas).transform;
        LeaderBoardUI leader = board.gameObject.AddComponent<LeaderBoardUI>();
        leader.profileImage = Add<Image>("Profile", board);
        leader.profileImage.gameObject.SetActive(false);
        Obj("EventEgg", board);
        leader.profileText = Label("Rank", board);
        leader.titleText = Label("Title", board);
        leader.diamondText = Label("FreeDiamonds", board);

        Add<SongList>("SongList", canvas);
        Add<BallList>("BallList", canvas);
        Add<ThemeList>("ThemeList", canvas);

        Transform gift = Obj("Gift", canvas).transform;
        // The gift's parent object is also what the top bar uses as freeIcon. Its badge starts
        // hidden.
        bar.freeIcon = gift.gameObject;
        Obj("GiftIcon", gift).AddComponent<ItweenShakeEffect>();
        Obj("Badge", gift).SetActive(false);

        Text play = Label("PlayLabel", canvas);
        // Tagged with the localization key PLAY; no text is set here.
        play.gameObject.AddComponent<LocalizedText>().key = "PLAY";
    }

    public static void BuildGame()
    {
        Transform canvas = Obj("Canvas").transform;
        TopBar bar = BuildTopBar(canvas);
        // The game scene's top bar starts with the diamond display toggled off.
        bar.ToggleDiamond(false);

        GameController gc = Add<GameController>("GameController");
        gc.shadowBall = Obj("ShadowBall");
        gc.streakPs = Add<ParticleSystem>("Snow");

        // The block: a moving platform whose "Square" is what the ball lands on.
        GameObject block = Obj("Block");
        PlatformJoker pj = block.AddComponent<PlatformJoker>();
        // The curve dips to -1 halfway through and returns to 0. curve_moving runs linearly from
        // -1 to 1.
        pj.curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, -1f), new Keyframe(1f, 0f));
        pj.curve_moving = AnimationCurve.Linear(0f, -1f, 1f, 1f);
        GameObject square = Obj("Square", block.transform);
        // Ball scores only on colliders tagged Block, and this child carries both the tag and the
        // collider, not the Block root.
        square.tag = "Block";
        square.transform.localScale = new Vector3(2f, 0.5f, 2f);
        square.AddComponent<MeshRenderer>().material = new Material();
        square.AddComponent<BoxCollider>();
        Add<ParticleSystem>("PS", square.transform);
        Add<Animator>("Perfect", square.transform);
        Add<TextMesh>("Text", block.transform).gameObject.SetActive(false);

        Spawner spawner = Add<Spawner>("Spawner");
        spawner.block = block;
        GameObject diamond = Obj("Diamond");
        // Sits one unit above its origin with a trigger collider, so Ball.OnTriggerEnter detects
        // it without a physical bounce. It starts hidden.
        diamond.transform.localPosition = new Vector3(0f, 1f, 0f);
        diamond.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        diamond.AddComponent<SphereCollider>().isTrigger = true;
        diamond.SetActive(false);
        spawner.diamond = diamond;
        spawner.followCamera = Obj("Camera");
        spawner.hitShadow = Add<HitShadowAnim>("HitShadow");
        spawner.brustEffect = Add<ParticleSystem>("Brust");
        spawner.burnedEffect = Add<ParticleSystem>("Burned");
        spawner.burnedColor = new Color(1f, 0.4f, 0f);
        spawner.bgsIm = new Image[] { Add<Image>("Bg0", canvas), Add<Image>("Bg1", canvas), Add<Image>("Bg2", canvas) };
        spawner.colors = new Color[] {
            new Color(0.9f, 0.3f, 0.5f), new Color(0.5f, 0.2f, 0.4f), new Color(0.3f, 0.6f, 0.9f),
            new Color(0.2f, 0.3f, 0.6f), new Color(0.4f, 0.9f, 0.5f), new Color(0.2f, 0.5f, 0.3f)
        };
        spawner.colorSub = new Color[] { Color.white, new Color(0.8f, 0.8f, 1f), new Color(0.8f, 1f, 0.8f) };

        GameObject ballObj = Obj("Ball");
        ballObj.transform.position = new Vector3(0f, 0.55f, 0f);
        ballObj.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
        ballObj.AddComponent<MeshRenderer>().material = new Material();
        Rigidbody rb = ballObj.AddComponent<Rigidbody>();
        ballObj.AddComponent<SphereCollider>();
        Physics2 ph = ballObj.AddComponent<Physics2>();
        ph.rb = rb;
        ph.trailParticleSystem = Add<ParticleSystem>("Trail");
        Add<ParticleSystem>("Smoke", ph.trailParticleSystem.transform);
        ph.roundLight = Add<Light>("Light", ballObj.transform);
        ph.enabled = false;
        // Added last because Ball.Awake fetches Physics2 and MeshRenderer from this object, so
        // both must already be attached.
        ballObj.AddComponent<Ball>();

        UIController ui = Add<UIController>("UI", canvas);
        Transform u = ui.transform;
        ui.gameui = Obj("GameUI", u);
        Label("TapToPlay", ui.gameui.transform, "TAP").gameObject.AddComponent<LocalizedText>().key = "TAP_TO_PLAY";

        GameCompletedUI over = Add<GameCompletedUI>("GameOver", u);
        over.scoreText = Label("Score", over.transform);
        over.bestText = Label("Best", over.transform);
        over.stars = new GameObject[] { Obj("Star1", over.transform), Obj("Star2", over.transform), Obj("Star3", over.transform) };
        ui.gameover = over.gameObject;
        // Configuration.GetCurrentLocation reads activeSelf on gameover and continueui, so both
        // start inactive and a fresh run reads as prepare or play.
        ui.gameover.SetActive(false);

        ui.continueui = Add<ContinueUI>("Continue", u).gameObject;
        ui.continueui.SetActive(false);

        PauseUI pause = Add<PauseUI>("Pause", u);
        pause.countDownText = Label("CountDown", pause.transform);
        pause.pauseText = Obj("PauseText", pause.transform);
        pause.overlay = Add<Image>("Overlay", pause.transform);
        ui.pauseui = pause;
        pause.gameObject.SetActive(false);

        ui.roadPercent = Obj("RoadPercent", u);
        ui.roadPercentFill = Add<Image>("Fill", ui.roadPercent.transform);
        ui.roadPercentPin = Add<RectTransform>("Pin", ui.roadPercent.transform);
        // Three marker transforms on the progress bar, matching the three stars on the game-over
        // panel.
        ui.roadPercentStars = new Transform[] {
            Obj("Star1", ui.roadPercent.transform).transform,
            Obj("Star2", ui.roadPercent.transform).transform,
            Obj("Star3", ui.roadPercent.transform).transform
        };
    }
}
