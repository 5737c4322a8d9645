/*
 * Keeps a fixed ring of platform blocks ahead of the ball in step with a song, and recycles each
 * block the ball leaves to the far end at a new depth and a randomized sideways offset. Awake
 * works out the beat length, builds the regular and clone pools from the block prefab, and marks
 * points in the music; Start registers with the game controller. The public callbacks reset and
 * lay out the track, start or resume music, pick the play mode from the spawn count, and restore
 * the track after a fall. MoveBlock rotates the front block to the back, and the Hit coroutine
 * respawns it after one and a half jump times. Clone blocks fill extra lanes in the grid modes,
 * and background changes fade the block colors through coroutines that share currentBg and
 * burnPosition.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;
using UnityEngine.UI;

public class Spawner : MonoBehaviour, GameSubscriber {

	// cached game object references
	public GameObject block;
	public GameObject trees;
	public GameObject diamond;
	public GameObject followCamera;
	public HitShadowAnim hitShadow;
	public ParticleSystem brustEffect;
	public ParticleSystem burnedEffect;
	public Color burnedColor;

	// variable things
	[HideInInspector]public float bpm;
	[HideInInspector]public float time;
	[HideInInspector]public int spawnCount;

	// local variables
	private Vector3 scaleTextSize = new Vector3(16f, 0.6f, 4f);
	/// <summary>
	/// Offset in seconds where the music starts; Awake shortens it by one beat when it is longer
	/// than a beat.
	/// </summary>
	private float delayTime;
	/// <summary>
	/// Size of the clone pool, two per regular block plus two (for example 22 when Block_Total is
	/// 10), or zero when no new challenge is active.
	/// </summary>
	private int cloneTotal;

	/// <summary>
	/// Regular blocks ordered front to back; index 0 is the block the ball is on or about to reach,
	/// and MoveBlock moves it to the end.
	/// </summary>
	private List<Block> blockList;
	/// <summary>
	/// Lane-filling clones; an inactive clone is free, and spawn takes the first inactive one it
	/// finds.
	/// </summary>
	private List<Block> cloneList;
	/// <summary>
	/// Sideways position of the previous spawn, used to make consecutive blocks tend to switch
	/// sides.
	/// </summary>
	private float prevPosX;
	[HideInInspector]public float fullTime;
	private Vector3 blockPosition;
	private Vector3 blockScale;
	private GameObject cloneTrees;
	private List<SpriteRenderer> colorySprites = new List<SpriteRenderer>();

	[HideInInspector]public float savedMusicTime;

	/// <summary>
	/// Set in Awake to the most recently awakened instance.
	/// </summary>
	public static Spawner s;
	public Image[] bgsIm;
	public Color[] colors;
	/// <summary>
	/// Built in Awake from consecutive pairs of colors; with an odd count the last color is left
	/// out.
	/// </summary>
	public List<Color[]> colorMap;
	/// <summary>
	/// Blocks a new background switch while a fade is running; cleared when the fade ends or
	/// ResetBlock stops it.
	/// </summary>
	private bool onTransition = false;
	[HideInInspector]public int themeId;
	private int currentBg = 0;
	/// <summary>
	/// Depth of the last block hit; background fades only recolor blocks beyond it, so blocks
	/// already passed keep their tint.
	/// </summary>
	private float burnPosition;
	public Item song;
	/// <summary>
	/// Whole-second marks near and at each third of the music; onGame reads only parts[4] to start
	/// endless mode.
	/// </summary>
	private List<int> parts = new List<int>();
	public bool showedEndlessModeText;
	private int bestScore = 0;

	public Color[] colorSub;
	public Image coloryImage;

	private Coroutine bgCoroutine;
	private bool isNewChallenge = false;

	void Awake () {
		s = this;
		song = CoreData.instance.GetCurrentSong();
		themeId = CoreData.GetSelectedTheme(song.path);
		// Example: Block_Total 10 gives 10 * 2 + 2 = 22 clones.
		cloneTotal = RemoteVariables.Block_Total * 2 + 2;
		this.bpm = song.bpm;
		this.delayTime = song.startTime;
		
		isNewChallenge = CoreData.CheckNewChallenge();
		if(!isNewChallenge){
			cloneTotal = 0;
		}

		if (SuperpoweredSDK.instance.IsReady()) {
			if(song.type == SONGTYPE.OPEN.ToString() && !RemoteFilesData.instance.IsLocalSong(song.path)){
				isNewChallenge = false;
			}
			
			// Seconds per beat; at 120 bpm this is 0.5, so a 1.3 second start delay becomes 0.8
			// below, since only one beat is taken off.
			this.time = 60 / this.bpm;
			if (delayTime > time) {
				delayTime -= time; //delay speed only one block
			}

			this.fullTime = SuperpoweredSDK.instance.musicLength - delayTime;

			blockScale = block.transform.Find("Square").localScale;
			blockList = new List<Block>();
			cloneList = new List<Block>();

			if (blockList.Count == 0) {
				// The scene's own block becomes blockList[0], so with the loop there are
				// Block_Total regular blocks in all.
				InsertBlock(block);
				for (int i = 1; i < RemoteVariables.Block_Total; i++) {
					GameObject newObj = Instantiate(block);
					InsertBlock(newObj);
				}
				
				// Clones start hidden, and InsertBlock strips their text, particles and animator.
				for(int i=0; i<cloneTotal; i++){
					GameObject newObj = Instantiate(block);
					newObj.SetActive(false);
					InsertBlock(newObj, true);
				}
			}

			blockPosition = block.transform.position;

			colorMap = new List<Color[]>();
			for(int i=0; i<colors.Length/2; i++){
				Color[] temp = new Color[2];
				temp[0] = colors[i * 2];
				temp[1] = colors[i * 2 + 1];
				colorMap.Add(temp);
			}
			
			// Example: a max distance of 3 and a block scale of 2 give a text width of 3 * 2 + 2 =
			// 8, spanning from the left edge to the right edge.
			scaleTextSize.x = RemoteVariables.Block_MaxDistance * 2 + blockList[0].sq.transform.localScale.x;
		}

		// Interval covers the span of the block ring; if the audio engine was not ready, time
		// stays zero and each pair of marks matches.
		var interval = (time * (RemoteVariables.Block_Total - 2));

		parts.Add((int)(SuperpoweredSDK.instance.musicLength / 3 - interval));
		parts.Add((int)(SuperpoweredSDK.instance.musicLength / 3));
		parts.Add((int)(SuperpoweredSDK.instance.musicLength * 2 / 3 - interval));
		parts.Add((int)(SuperpoweredSDK.instance.musicLength * 2 / 3));
		parts.Add((int)(SuperpoweredSDK.instance.musicLength - interval));
		parts.Add((int)(SuperpoweredSDK.instance.musicLength));
	}

	private GAME_PLAY gamePlay;
	private bool endlessMode;
	/// <summary>
	/// The tier is spawnCount / Distance_Interval in integer division; tiers 0 to 2 pick their own
	/// distance range, and tier 3 and above or endless play use the widest range. NORMAL returns 14
	/// choices: center, five evenly spaced steps from min, then max eight times, so about 8 in 14
	/// picks land at max. For min 2 and max 4 the steps are 2, 2.4, 2.8, 3.2, 3.6. The grid modes
	/// return three lanes, with max raised so lane spacing is more than the largest block scale.
	/// </summary>
	private float[] GetMapPositions () {
		var normal = spawnCount / RemoteVariables.Distance_Interval;
		float min = 0;
		float max = 0;
		
		if(normal >= 3 || Ball.b.ph.endlessMode > 0){
			max = RemoteVariables.Distance_MinMax4[1];
			min = RemoteVariables.Distance_MinMax4[0];
		}else if(normal == 0){
			max = RemoteVariables.Distance_MinMax1[1];
			min = RemoteVariables.Distance_MinMax1[0];
		}else if(normal == 1){
			max = RemoteVariables.Distance_MinMax2[1];
			min = RemoteVariables.Distance_MinMax2[0];
		}else if(normal == 2){
			max = RemoteVariables.Distance_MinMax3[1];
			min = RemoteVariables.Distance_MinMax3[0];
		}
		
		if (gamePlay == GAME_PLAY.NORMAL) {
			return new float[] {
				0.0f,
				min, 
				min + 0.2f * (max - min), 
				min + 0.4f * (max - min), 
				min + 0.6f * (max - min),
				min + 0.8f * (max - min),
				max, 
				max, 
				max, 
				max,
				max,
				max,
				max,
				max,
			}; 
		} else {
			if(max <= RemoteVariables.Block_MaxSize){
				max = RemoteVariables.Block_MaxSize + 0.1f;
			}
			
			return new float[] {
				-max, 
				0.0f,
				max, 
			};
		}
	}

	void Start () {
		GameController.controller.addSubcriber(this);
	}

	/// <summary>
	/// Moves a block to the next slot, at a depth of Block_Span times the new spawnCount, and picks
	/// its sideways offset, movement, text, diamond and lane clones.
	/// </summary>
	public void spawn (Block bl) {
		
		var positions = GetMapPositions();
		var index = 0;
		
		Vector3 pos = bl.obj.transform.position;
		this.spawnCount ++;
		
		pos.z = RemoteVariables.Block_Span * this.spawnCount;
		
		// The first two spawns are centered so the opening is straight.
		if (spawnCount <= 2){
			pos.x = 0;
		} else {
			if (this.spawnCount == 3) {
				// The third spawn draws only from the last two entries: max in NORMAL, and center
				// or right in the grid modes.
				index = UnityEngine.Random.Range(positions.Length - 2, positions.Length);
			} else {
				index = UnityEngine.Random.Range(0, positions.Length);
			}

			// After a block on the right, a positive pick is mirrored to the left five times in
			// six.
			if (prevPosX > 0 && positions[index] > 0 && UnityEngine.Random.Range(0, 6) != 0) {
				pos.x = -positions[index];
			} else {
				pos.x = positions[index];
			}

			prevPosX = pos.x;
		}
		
		bool moving = false;
		bool inverse = UnityEngine.Random.Range(0, 2) == 0;
		
		// Only for songs that are not open-type and only in NORMAL mode; outside endless play,
		// Block_EndlessMovingOnly must be 0. Even then the chance is 1 in 10 and only after
		// UpSpeedScore spawns.
		if(song.type != SONGTYPE.OPEN.ToString() && gamePlay == GAME_PLAY.NORMAL){
			if(Ball.b.ph.endlessMode > 0 || 
				(Ball.b.ph.endlessMode == 0 && RemoteVariables.Block_EndlessMovingOnly == 0)){
				moving = UnityEngine.Random.Range(0, 10) == 0 && spawnCount > RemoteVariables.UpSpeedScore;
			}
		}
		
		bool isTextBlock = false;
		
		// A count above blockList.Count means the block is spawned during play, not in the first
		// layout from generate.
		if(spawnCount > blockList.Count){
			if(!showedEndlessModeText && endlessMode){
				bl.text.text = "ENDLESS MODE";
				isTextBlock = true;
				showedEndlessModeText = true;
			}
			
			// If the endless text already took this block, bestScore is raised so the highscore
			// text shows on the next spawn.
			if(spawnCount == bestScore){
				if(!isTextBlock){
					bl.text.text = "NEW HIGHSCORE";
					isTextBlock = true;
				}else{
					bestScore++;
				}
			}
		}
		
		// Text blocks are centered, still and widened, with the perfect animation hidden.
		if(isTextBlock){
			bl.text.gameObject.SetActive(true);
			
			pos.x = 0;
			moving = false;
			
			bl.sq.transform.localScale = scaleTextSize;
			bl.anim.gameObject.SetActive(false);
			
			bl.obj.transform.position = pos;
		}else{
			ClearText(bl);
			bl.obj.transform.position = pos;
		}
		
		// At most one diamond exists; it is shown on a block spawned in play with a 1 in
		// (int)(DiamondsRate * timeScale) chance, for example 1 in 20 at a rate of 20 and a time
		// scale of 1. It is hidden during the first layout.
		if(spawnCount > blockList.Count){
			if(!isTextBlock && !diamond.activeSelf){
				if(UnityEngine.Random.Range(0, (int)(RemoteVariables.DiamondsRate * Ball.b.ph.timeScale)) == 1){
					diamond.SetActive(true);
					diamond.transform.SetParent(bl.obj.transform, false);
				}
			}
		}else{
			diamond.SetActive(false);
		}

		bl.ma.color = colors[currentBg];
		bl.pj.Moving(moving, inverse, gamePlay != GAME_PLAY.NORMAL);
		
		// Every lane other than the block's own gets the next free clone at the same depth, so a
		// full pool leaves all three lanes filled; if the pool runs out, the lane stays empty.
		if(gamePlay == GAME_PLAY.GRID3 && !isTextBlock){
			for(int j=0; j<positions.Length; j++){
				if(!Mathf.Approximately(pos.x, positions[j])){
				
					for(int i=0; i<cloneList.Count; i++){
						Block b = cloneList[i];
						if(!b.obj.activeSelf){
							var tp = pos;
							tp.x = positions[j];
							
							b.obj.transform.position = tp;
							b.obj.SetActive(true);
							
							b.pj.Moving(moving, inverse, gamePlay != GAME_PLAY.NORMAL);

							break;
						}
					}
					
				}
			}			
		}else if(gamePlay == GAME_PLAY.GRID2 && !isTextBlock){
			// Finds the block's lane, defaulting to the left lane when none matches. A side block
			// gets a clone in the center, and a center block gets one on a random side.
			var sourceIndex = 0;
			for(int j=0; j<positions.Length; j++){
				if(Mathf.Approximately(pos.x, positions[j])){
					sourceIndex = j;
					break;
				}
			}
			
			for(int i=0; i<cloneList.Count; i++){
				Block b = cloneList[i];
				if(!b.obj.activeSelf){
					var tp = pos;
					if(sourceIndex == 0 || sourceIndex == 2){
						tp.x = positions[1];
					}else{
						if(UnityEngine.Random.Range(0, 2) == 0){
							tp.x = positions[0];
						}else{
							tp.x = positions[2];
						}
					}
					
					b.obj.transform.position = tp;
					b.obj.SetActive(true);
					
					b.pj.Moving(moving, inverse, gamePlay != GAME_PLAY.NORMAL);

					break;
				}
			}
			
		}else{
			// Only NORMAL blocks and text blocks get the fly effect.
			bl.pj.FlyEffect();
		}
	}
	
	/// <summary>
	/// Restores normal width by copying the scale of the first of blockList[0..2] that is not
	/// text-sized; this relies on at most two of those three being text blocks.
	/// </summary>
	void ClearText(Block bl){
		bl.text.gameObject.SetActive(false);
		if(!Mathf.Approximately(blockList[0].sq.transform.localScale.x, scaleTextSize.x)){
			bl.sq.transform.localScale = blockList[0].sq.transform.localScale;
		}else{
			if(blockList[1].sq.transform.localScale.x != scaleTextSize.x){
				bl.sq.transform.localScale = blockList[1].sq.transform.localScale;
			}else{
				bl.sq.transform.localScale = blockList[2].sq.transform.localScale;
			}
		}
		bl.anim.gameObject.SetActive(true);
	}

	void InsertBlock (GameObject obj, bool isClone = false) {
		// Block is a value type here (it starts as default and then has fields set), so each list
		// entry is its own copy of these references.
		Block b = default(Block);
		b.obj = obj;
		b.pj = obj.GetComponent<PlatformJoker>();
		b.sq = obj.transform.Find("Square").gameObject;
		b.ps = b.sq.transform.Find("PS").GetComponent<ParticleSystem>();
		b.ma = b.sq.GetComponent<MeshRenderer>().material;
		b.anim = b.sq.transform.Find("Perfect").GetComponent<Animator>();
		b.text = b.obj.transform.Find("Text").GetComponent<TextMesh>(); 

		// Only regular blocks cache particle modules; clones lose their text, particles and
		// animator and get the BlockClone tag, so code that uses those parts works only on
		// blockList.
		if(!isClone){
			b.psMain = b.ps.main;
			b.psSize = b.ps.sizeOverLifetime;
			b.psEmi = b.ps.emission;

			blockList.Add(b);
		}else{
			b.sq.tag = "BlockClone";
			GameObject.DestroyObject(b.text.gameObject);
			GameObject.DestroyObject(b.ps.gameObject);
			GameObject.DestroyObject(b.anim.gameObject);
			cloneList.Add(b);
		}
	}

	/// <summary>
	/// blockList[0] stays where ResetBlock put it, and the rest are spawned at depths Block_Span *
	/// 1 onward; clones get the base scale but stay hidden.
	/// </summary>
	public void generate () {
		spawnCount = 0;
		Block blockA = this.blockList[0];
		
		blockA.sq.transform.localScale = blockScale;
		
		for (int i = 1; i < this.blockList.Count; i++) { 
			Block b = this.blockList[i];
			b.sq.transform.localScale = blockScale;
			this.spawn(b);
		}
		
		for (int i = 0; i < this.cloneList.Count; i++) { 
			cloneList[i].sq.transform.localScale = blockScale;
		}
	}
	
	public void gameStart(){
		// A replay resumes from savedMusicTime instead of the song start.
		if(GameController.controller.replayCount > 0){
			PlayMusic(true);
		}else{
			PlayMusic(false);
		}
	}
	
	public void PlayMusic(bool isContinue = false){
		if (Configuration.instance.MusicIsOn()) {
			SuperpoweredSDK.instance.SetVolume(1f);
		} else {
			SuperpoweredSDK.instance.SetVolume(0f);
		}
		
		// A negative position means the music must start later: for example, a delay of 0.2 with
		// FixLatency -0.5 gives -0.3, so playback waits 0.3 seconds.
		float delayTime = 0;
		if (isContinue){
			delayTime = this.savedMusicTime;
		}else{
			delayTime = this.delayTime + RemoteVariables.FixLatency;
		}
		SuperpoweredSDK.instance.SetPosition(delayTime, false);
		
		if(delayTime < 0){
			StartCoroutine(PlayMusicDelay(-delayTime));
		}else{
			SuperpoweredSDK.instance.SmoothPlay(1);
		}
	}
	
	public IEnumerator PlayMusicDelay(float delayTime){
		yield return new WaitForSeconds(delayTime);
		
		SuperpoweredSDK.instance.SmoothPlay(1);
	}
	
	public float GetMusicTime(){
		// Takes out the same latency that PlayMusic added, so game time lines up with the start
		// delay.
		return SuperpoweredSDK.instance.GetPosition() - RemoteVariables.FixLatency;
	}

	public void gamePrepare () {
		gamePlay = GAME_PLAY.NORMAL;

		bestScore = CoreData.GetBestScore(song.path);
		showedEndlessModeText = false;
		endlessMode = false;
		
		followCamera.transform.position = new Vector3(0f, 0f, -7f);
		
		// ResetBlock must run before generate, since it puts blockList[0] back at the start, picks
		// currentBg and clears text that generate relies on.
		ResetBlock();
		generate();
		
		if(trees != null){
			if(cloneTrees != null){
				GameObject.DestroyObject(cloneTrees);
			}
			
			cloneTrees = GameObject.Instantiate(trees);
			
			// For these themes, the sprites of the first two child groups are tinted with the sub
			// color; this assumes the second group has at least as many children as the first.
			if(themeId == 4 || themeId == Configuration.instance.eventThemeId){
				int c = cloneTrees.transform.GetChild(0).childCount;
				colorySprites = new List<SpriteRenderer>();
				for(int a=0; a<c; a++){
					colorySprites.Add(cloneTrees.transform.GetChild(0).GetChild(a).GetComponent<SpriteRenderer>());
					colorySprites.Add(cloneTrees.transform.GetChild(1).GetChild(a).GetComponent<SpriteRenderer>());
				}
				
				foreach(SpriteRenderer image in colorySprites){
					image.color = this.colorSub[this.currentBg];
				}
			}
		}
			
		if(coloryImage != null){
			coloryImage.color = this.colorSub[this.currentBg];
		}
		
		hitShadow.Prepare();
	}

	/// <summary>
	/// Recenters every regular block at base scale and stops it. Clones in the same row come back
	/// at y 0, and if the block was off center, the first clone goes to ±offset at random (Range(1,
	/// 3) yields 1 or 2) and later ones to the opposite side.
	/// </summary>
	public void gameContinue () {
		foreach (Block bl in this.blockList) { 
			bl.obj.SetActive(true);
			
			float offsetX = bl.obj.transform.position.x;
			
			bl.obj.transform.position = Util.SetPositionX(bl.obj.transform.position, 0); 
			bl.sq.transform.localScale = blockScale;
			bl.pj.Moving(false, false, false);
			
			var firstPos = 0.0f;
			foreach (Block c in this.cloneList) {
				if (Mathf.Approximately(c.obj.transform.position.z, bl.obj.transform.position.z)) {
					c.obj.SetActive(true);
					c.obj.transform.position = Util.SetPositionY(c.obj.transform.position, 0);
					
					if(offsetX != 0){
						if(firstPos == 0){
							firstPos = offsetX;
							
							if(UnityEngine.Random.Range(1, 3) == 2){
								firstPos *= -1;
							}
							
							c.obj.transform.position = Util.SetPositionX(c.obj.transform.position, firstPos);
						}else{
							c.obj.transform.position = Util.SetPositionX(c.obj.transform.position, -firstPos);
						}
					}
				}
			}
		}
		
		// Sorting by depth restores front-to-back order, which MoveBlock and UpdateBlockSize rely
		// on through index 0.
		this.blockList.Sort (delegate (Block x, Block y) {
			return x.obj.transform.position.z.CompareTo(y.obj.transform.position.z);
		});
		
		Block firstBlock = this.blockList[0];
		// The first block takes the second's color, which clears the burned tint from the hit.
		firstBlock.ma.color = this.blockList[1].ma.color;
		
		Ball.b.gameObject.SetActive(true);
		Vector3 temp = firstBlock.obj.transform.position;
		temp.x = 0;
		temp.y = GameController.controller.ballPosition.y;
		// The ball goes to the first block's depth, centered, at the controller's ball height,
		// with the camera 7 units behind.
		Ball.b.cTransform.position = temp;
		Ball.b.ph.trailParticleSystem.transform.position = temp;
		
		temp = followCamera.transform.position;
		temp.z = Ball.b.cTransform.position.z - 7f;
		temp.x = 0f;
		
		followCamera.transform.position = temp;
		Ball.b.ph.rb.useGravity = false;
		
		hitShadow.Prepare();
	}

	public void gameOver () {
		foreach (Block bl in this.blockList) { 
			bl.obj.SetActive(false);
		}
		
		foreach (Block bl in this.cloneList) { 
			bl.obj.SetActive(false);
		}
		
		Ball.b.ph.rb.velocity = Vector3.zero;
		Ball.b.gameObject.SetActive(false);
		Ball.b.ph.enabled = false;
		
		SuperpoweredSDK.instance.SmoothStop(0.1f);
	}

	public void onGame () {
		// Tier mod 3 chooses the mode: 0 NORMAL, 1 GRID3 and 2 GRID2, with the grid modes only in
		// a new challenge. For example, Distance_Interval 20 and spawnCount 45 give tier 2, so
		// GRID2.
		var normal = spawnCount / RemoteVariables.Distance_Interval;
		int index = (int)SuperpoweredSDK.instance.GetPosition();
		
		if(normal % 3 == 1){
			this.gamePlay = isNewChallenge ? GAME_PLAY.GRID3 : GAME_PLAY.NORMAL;
		}else if(normal % 3 == 2){
			this.gamePlay = isNewChallenge ? GAME_PLAY.GRID2 : GAME_PLAY.NORMAL;
		}else if(normal % 3 == 0){
			this.gamePlay = GAME_PLAY.NORMAL;
		}
		
		// After the first layout, the background changes each time the extra spawns reach a
		// multiple of Distance_Interval.
		if (!this.onTransition && spawnCount > RemoteVariables.Block_Total && 
			(spawnCount - RemoteVariables.Block_Total)%RemoteVariables.Distance_Interval==0)
		{
			SwitchBackGround();
		}
		
		// The position is truncated to whole seconds, so endless mode starts only if onGame runs
		// during the second equal to parts[4].
		if(index == parts[4]){
			endlessMode = true;
		}
	}

	public void offGame () {
	}
	
	void ResetBlock(){
		if(this.blockList.Count > 0 ){
			foreach (Block bl in this.blockList) { 
				bl.obj.SetActive(true);
			}
			
			this.blockList[0].pj.Moving(false, false, false);
			this.blockList[0].obj.transform.position = this.blockPosition;
			ClearText(blockList[0]);
			
			// Theme 0 starts on a random background; other themes start on the first.
			if (themeId == 0) {
				currentBg = UnityEngine.Random.Range(0, bgsIm.Length);
			} else {
				currentBg = 0;
			}
			
			if(bgCoroutine != null){
				StopCoroutine(bgCoroutine);
				onTransition = false;
			}
			
			for(int i=0; i<bgsIm.Length; i++){
				bgsIm[i].gameObject.SetActive(false);
			}
			
			bgsIm[currentBg].gameObject.SetActive(true);
			bgsIm[currentBg].CrossFadeAlpha(1f, 0f, false);

			for(int i=0; i<blockList.Count; i++){
				Block bl = blockList[i];
				bl.ma.color = colors[currentBg];
			}
		}
		
		if(cloneList.Count > 0){
			// Clones use the block color darkened 30 percent toward black.
			var burnedColor = Color.Lerp(colors[this.currentBg], Color.black, 0.3f);
			for (int i = 0; i < this.cloneList.Count; i++) {
				this.cloneList[i].ma.color = burnedColor;
			}
		}
	}

	/// <summary>
	/// Moves the front block to the back and starts Hit, which respawns it later.
	/// </summary>
	public void MoveBlock (int perfectCount) {
		var bl = this.blockList[0]; 
		this.blockList.RemoveAt(0);
		this.blockList.Add(bl);
		
		StartCoroutine(Hit(bl, perfectCount));
		
		if (bl.sq.transform.localScale.x > 10f) {
			SoundManager.instance.PlayCheckPoint();
		}
		
		UIController.ui.SetRoadPercent();
	}
	
	/// <summary>
	/// Rotates and respawns at once, with no hit effects.
	/// </summary>
	public void MoveBlock2(){
		var bl = this.blockList[0]; 
		this.blockList.RemoveAt(0);
		this.blockList.Add(bl);
		
		spawn(bl);
	}

	IEnumerator Hit (Block bl, int perfectCount) {
		foreach(Block cl in cloneList){
			// Clones in the same row as the hit block, found by equal depth, sink and are freed.
			if(Mathf.Approximately(cl.obj.transform.position.z, bl.obj.transform.position.z)){
				StartCoroutine(HideClone(cl));
			}
		}
			
		// Effects play only while score is not negative; endless play uses the burned effect and a
		// 70 percent darkening instead of 20.
		if(GameController.controller.score >= 0){
			if(Ball.b.ph.endlessMode == 0){
				burnedEffect.gameObject.SetActive(false);
				brustEffect.gameObject.SetActive(true);
				
				Vector3 v = brustEffect.transform.position;
				v.x = Ball.b.cTransform.position.x;
				v.z = Ball.b.cTransform.position.z;
				brustEffect.transform.position = v;
				brustEffect.Play();
			}else{
				burnedEffect.gameObject.SetActive(true);
				brustEffect.gameObject.SetActive(false);
				
				Vector3 v = burnedEffect.transform.position;
				v.x = Ball.b.cTransform.position.x;
				v.z = Ball.b.cTransform.position.z;
				burnedEffect.transform.position = v;
				burnedEffect.Play();
			}
			
			if(Ball.b.ph.endlessMode == 0){
				bl.ma.color = Color.Lerp(bl.ma.color, Color.black, 0.2f);
			}else{
				bl.ma.color = Color.Lerp(bl.ma.color, Color.black, 0.7f);
			}
			
			burnPosition = bl.obj.transform.position.z;
			bl.pj.SinkEffect();
			
			StartCoroutine(BurnBlock(bl));	
			
			if(!bl.ps.isPlaying){
				hitShadow.transform.SetParent(bl.sq.transform, false);
				hitShadow.ActiveAnim();
			}
		}

		bl.ps.gameObject.SetActive(false);
		if(perfectCount > 0){
			// Extra particles start above Block_PerfectTrigger - 3. For example, with a trigger of
			// 5, perfectCount 4 gives 4 - 2 = 2 particles and a size multiplier of 3.5.
			var triger = RemoteVariables.Block_PerfectTrigger - 3;
			if(perfectCount > triger){
				bl.ps.gameObject.SetActive(true);
				bl.psMain.maxParticles = perfectCount - triger;
				var size = bl.psSize.size;
				
				if(bl.psMain.maxParticles == 1){
					size.curveMultiplier = 3f;
				}else if(bl.psMain.maxParticles == 2){
					size.curveMultiplier = 3.5f;
				}else{
					size.curveMultiplier = 4f;
				}
				
				bl.psSize.size = size;
				bl.ps.Play();
			}
			
			foreach(Block b in blockList){
				if(b.anim.gameObject.activeSelf){
					b.anim.Play("FadeInOut", -1, 0f);
				}
			}
			
		}
		
		// Respawns only if the ball is still above y -1, so after a fall the blocks stay where
		// they are for gameContinue.
		yield return new WaitForSeconds(Ball.b.ph.GetJumpTime()*1.5f);

		if (Ball.b.cTransform.position.y > -1)
			this.spawn(bl);

		bl.ps.Stop();
		bl.ps.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Drops a clone at 40 units per second for about 0.3 seconds (about 12 units), then hides it,
	/// which returns it to the pool.
	/// </summary>
	IEnumerator HideClone(Block bl){
		var time = 0f;
		var maxTime = 0.3f;

		while(time < maxTime){
			time += Time.deltaTime;
			bl.obj.transform.position += (Vector3.down * Time.deltaTime * 40f);
			yield return null;
		}

		bl.obj.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Fades toward a lighter color over at most 0.2 seconds, or over 1.5 jump times if that is
	/// shorter; endless play fades 90 percent toward burnedColor.
	/// </summary>
	IEnumerator BurnBlock(Block bl){
		var time = 0f;
		var showTimer = 0.2f;
		var maxTime = Ball.b.ph.GetJumpTime() * 1.5f;
		
		if(showTimer > maxTime){
			showTimer = maxTime;
		}
		
		var color = bl.ma.color;
		var burnedColor = Color.white;
		
		if(Ball.b.ph.endlessMode == 0){
			burnedColor = Color.Lerp(color, Color.white, 0.4f);
		}else{
			burnedColor = Color.Lerp(color, this.burnedColor, 0.9f);
		}
		
		burnPosition = bl.obj.transform.position.z;
		
		while(time < showTimer){
			time += Time.deltaTime;
			bl.ma.color = Color.Lerp(color, burnedColor, time/showTimer);
			yield return null;
		}
	}

	public void ChangeBlockSize (int perfectCount) {
		StartCoroutine(UpdateBlockSize(perfectCount));
	}

	/// <summary>
	/// The step per frame is fixed from the first frame's deltaTime and keeps the z to x ratio,
	/// while newScale counts down by each frame's deltaTime, so the change lasts about 0.2 seconds.
	/// For example, a DeltaSize of 0.5 at 0.02 seconds per frame gives 0.05 per frame over about 10
	/// frames. A zero perfectCount takes the shrink branch without the minimum check.
	/// </summary>
	IEnumerator UpdateBlockSize (int perfectCount) {
		float plusX;
		if (gamePlay == GAME_PLAY.GRID3) {
			plusX = 1f;
		} else {
			plusX = 1f;
		}
		
		float newScale = RemoteVariables.Block_DeltaSize;
		Vector3 temp = new Vector3(plusX, 0, this.blockList[0].sq.transform.localScale.z/this.blockList[0].sq.transform.localScale.x) * RemoteVariables.Block_DeltaSize * Time.deltaTime/0.2f;
		
		while (newScale > 0) {
			newScale -= RemoteVariables.Block_DeltaSize * Time.deltaTime/0.2f;

			if (perfectCount < 0) {
				if (this.blockList[0].sq.transform.localScale.x - RemoteVariables.Block_DeltaSize  <= RemoteVariables.Block_MinSize)
					break;
			} else if (perfectCount > 0) {
				if (this.blockList[0].sq.transform.localScale.x + RemoteVariables.Block_DeltaSize  >= RemoteVariables.Block_MaxSize)
					break;
			}
			
			foreach (Block bl in this.blockList) {
				// Text-sized blocks are left at full width; clones below are always resized.
				if (bl.sq.transform.localScale.x < scaleTextSize.x) {
					if (perfectCount > 0) {
						bl.sq.transform.localScale += temp;
					} else {
						bl.sq.transform.localScale -= temp;
					}
				}
			}
			
			foreach (Block bl in this.cloneList) {
				if (perfectCount > 0) {
					bl.sq.transform.localScale += temp;
				} else {
					bl.sq.transform.localScale -= temp;
				}
			}
			
			yield return null;
		}
	}

	//texture manage
	public void SwitchBackGround () {
		// Starts a fade from the active background to the next one, wrapping to index 0 after the
		// last.
		onTransition = true;

		var current = -1;
		var next = -1;

		for (int i=0; i<bgsIm.Length; i++) {
			if (bgsIm[i].transform.gameObject.activeSelf) {
				current = i;
				next = i + 1;

				if (next == bgsIm.Length)
					next = 0;
				
				//switch background
				bgCoroutine = StartCoroutine(BackgroundTransition(current, next));
				break;
			}
		}
	}

	IEnumerator BackgroundTransition (int current, int next) {
		bgsIm[next].transform.gameObject.SetActive (true);
		float change = 4f;
		// currentBg changes at once, so blocks spawned during the fade already use the new color.
		currentBg = next;
		
		bgsIm [current].CrossFadeAlpha (0f, change, false);
		bgsIm [next].canvasRenderer.SetAlpha (0f);
		bgsIm [next].CrossFadeAlpha (1f, change, false);

		float time = 0;
		Color c;
		while (time < change) { 
			time += Time.deltaTime;
			
			// Color.Lerp clamps its t, so with raw seconds as t the block colors reach the new
			// color after 1 second, while the images take 4.
			c = Color.Lerp(colors[current], colors[next], time);
			
			for (int i = 0; i < blockList.Count; i++) {
				Block bl = blockList[i];
				if (bl.obj.transform.position.z > burnPosition) {
					bl.ma.color = c;
				}
			}
			
			var burnedColor = Color.Lerp(c, Color.black, 0.3f);
			for (int i = 0; i < this.cloneList.Count; i++) {
				this.cloneList[i].ma.color = burnedColor;
			}
			
			if(colorSub != null && colorSub.Length > 0){
				c = Color.Lerp(colorSub[current], colorSub[next], time);
				
				if(coloryImage != null){
					coloryImage.color = c;
				}
				
				if(colorySprites.Count > 0){
					foreach(SpriteRenderer image in colorySprites){
						image.color = c;
					}
				}
			}
			
			yield return null;
		}

		bgsIm[current].transform.gameObject.SetActive (false);
		
		onTransition = false;
	}
}
