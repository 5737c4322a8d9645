/*
 * Keeps the top bar's diamond and score labels in step with game data. UpdateDiamond plays a sound
 * and starts a coroutine that flashes a signed label for 0.4 seconds and then hands the amount to
 * Update, which moves the displayed number toward the new total a few units per frame. CoreData
 * gets the whole change at once. The score label has a white and a black copy that are written
 * together, and the bar also opens the leaderboard, shop and free-video pop-ups.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class TopBar : MonoBehaviour {

	public Text diamiondText;
	public GameObject diamondContainer;

	public Text scoreTextWhite;
	public Text scoreTextBlack;

	public static TopBar instance;

	// Use this for initialization
	void Awake () {
		instance = this;
	}

	void Start () {
		diamiondText.text = CoreData.instance.GetDiamonds ().ToString ();
	}

	// Update is called once per frame
	private int updateSign = 1;
	/// <summary>
	/// How many diamonds the label still has to move; Update runs the count-up only while this is
	/// above zero, in the direction held by updateSign.
	/// </summary>
	private int updateAmount;
	private int updateAmountFrame;

	void Update () {
		// PLUS diamond smoothly
		if (updateAmount > 0) {
			// Example: 10 pending with a step of 4 moves the label by 4, then 4, then the step
			// shrinks to the last 2 and the count-up stops.
			if (updateAmount - updateAmountFrame > 0) {
				updateAmount = updateAmount - updateAmountFrame;
			} else {
				updateAmountFrame = updateAmount;
				updateAmount = 0;
			}

			diamiondText.text = (int.Parse(diamiondText.text) + updateSign * updateAmountFrame).ToString();
		} 
	}

	public void UpdateDiamond(int change, Income_Type type = Income_Type.NONE){
		if (type != Income_Type.NONE) {
			AnalyticHelper.Currency_Income (type, change); 
		}
		// Gains of 1 to 4 play no sound; zero or negative changes play the buy sound.
		if (change > 0) {
			if (change >= 5) {
				SoundManager.instance.PlayCoins ();
			}
		} else {
			SoundManager.instance.PlayBuy ();
		}
		StartCoroutine (PlayTextEffect (change)); 
	}

	public Text diamondPlusText;
	public Animation diamondPlusAnim;

	IEnumerator PlayTextEffect(int amount) {
		string amountSign;
		if (amount > 0) {
			amountSign = "+" + amount;
		} else {
			amountSign = "-" + Mathf.Abs(amount);
		}
		diamondPlusText.text = amountSign;
		if (diamondPlusText.transform.gameObject.activeSelf) {
			diamondPlusAnim.Play (); 
		} else {
			diamondPlusAnim.Play (); 
			diamondPlusText.transform.gameObject.SetActive (true);
		}
		yield return new WaitForSeconds (0.4f); 
		diamondPlusText.transform.gameObject.SetActive (false);

		// The pending remainder and this change are summed with their signs; updateSign keeps the
		// direction of the sum and updateAmount its size.
		int pending = updateSign * updateAmount + amount;
		if (pending < 0) {
			updateSign = -1;
		} else {
			updateSign = 1;
		}
		updateAmount = Mathf.Abs(pending);
		// The cast truncates before the multiply: at 0.016 s per frame, 100 pending gives (int)1.6
		// = 1, so a step of 4; 50 pending gives 0, which is raised to 1 below.
		updateAmountFrame = (int)(Time.deltaTime * updateAmount) * 4; // every frame should increase how much
		if (updateAmountFrame == 0) {
			updateAmountFrame = 1;
		}

		// CoreData is credited only after the 0.4 second label has finished.
		CoreData.instance.IncreaseDiamonds(amount);
	}




	public Animation scorePlusAnim;
	public Animation highScoreAnim;

	public void UpdateScore(int score) {
		scoreTextWhite.text = score.ToString ();
		scoreTextBlack.text = scoreTextWhite.text;

		scorePlusAnim.Play ();
	}


	public void ToggleDiamond(bool enable){
		diamondContainer.SetActive (enable);
	}

	/// <summary>
	/// Rebuilds the "Total" best score as the sum over every song before opening, and opens the
	/// pop-up only when no board exists yet.
	/// </summary>
	public void ShowLeaderBoard(){
		SoundManager.instance.PlayGameButton ();
		int total = 0;
		if (total == 0) {
			foreach (string key in RemoteFilesData.instance.songList.Keys) {
				total = total + CoreData.GetBestScore (key); 
			}
			CoreData.SetBestScore (total, "Total"); 
		}
		if (BoardManager.instance == null) {
			GameObject boardObj = Util.ShowPopUp ("LeaderBoard");
			boardObj.GetComponent<BoardManager> ().SetupBoard ("Total", total); 
		}
	}

	public GameObject freeIcon;
	public void ToggleScore(bool enable){
		scoreTextBlack.
		transform.parent.gameObject.SetActive (enable);
		diamondContainer.SetActive (false);
		if (freeIcon != null) {
			freeIcon.SetActive (false);
		}
	}

	public void GamePrepare(){
		ToggleScore (true);
		scoreTextWhite.text = GameController.controller.score.ToString ();
		scoreTextBlack.text = scoreTextWhite.text;
	}

	public void ShowShop(){
		if (Shop.instance == null) {
			SoundManager.instance.PlayGameButton();
			Util.ShowPopUp ("Shop");
			AnalyticHelper.ButtonClick (FIRE_EVENT.Button_Shop); 

		}
	}

	public void ShowFreeVideo(){
		SoundManager.instance.PlayGameButton();

		AnalyticHelper.ButtonClick (FIRE_EVENT.Button_FreeVideo); 
		FreeVideo.ShowPopUp ();
	}
}
