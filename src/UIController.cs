/*
 * Shows or hides the in-game panel as GameController reports starts and continues, having
 * registered with it in Start. It also drives a road progress bar with a pin and three stars.
 * ResetSetRoadPercent clears the bar, and SetRoadPercent then maps the current score to a fraction
 * of Spawner's fullTime over time. Stars lit here stay lit until the next reset.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIController : MonoBehaviour, GameSubscriber {
    public static UIController ui;
    public GameObject gameui;
    public GameObject gameover;
    public GameObject continueui;
    public PauseUI pauseui;

    public GameObject roadPercent;
    public Image roadPercentFill;
    public RectTransform roadPercentPin;
    public Transform[] roadPercentStars;


    // Use this for initialization
    void Awake() {
        ui = this;
    }

    void Start() {
        GameController.controller.addSubcriber(this);
    }

    public void gameOver() {
    }

    public void gameStart() {
        gameui.SetActive(false);
    }

    public void gameContinue() {
        gameui.SetActive(true);
    }

    public void offGame() {
    }

    public void onGame() {
    }
    public void HideRoadPercent(){
        roadPercent.SetActive(false);
    }
    public void ResetSetRoadPercent(){
        roadPercent.SetActive(true);
        roadPercentFill.fillAmount = 0;
        Vector3 point = roadPercentPin.anchoredPosition;
        point.y = 0;
        roadPercentPin.anchoredPosition = point;
        roadPercentStars[0].gameObject.SetActive(false);
        roadPercentStars[1].gameObject.SetActive(false);
        roadPercentStars[2].gameObject.SetActive(false);
    }
    /// <summary>
    /// A full road moves the pin 240 units inside a 290-unit bar, so the stars light past one
    /// third, past two thirds and at the end. Example: fullTime/time = 240 and score 120 give
    /// percent 0.5, fill about 0.41, pin at 120, and only the first star.
    /// </summary>
    public void SetRoadPercent(){
        float maxforStar = Spawner.s.fullTime/Spawner.s.time;
        float percent = GameController.controller.score/maxforStar ;
        roadPercentFill.fillAmount = percent * 240f/290f;
        Vector3 point = roadPercentPin.anchoredPosition;
        point.y = percent*240;
        if(point.y > 79){
            roadPercentStars[0].gameObject.SetActive(true);
        }
        if(point.y > 159){
            roadPercentStars[1].gameObject.SetActive(true);
        }
        if(point.y >= 239){
            roadPercentStars[2].gameObject.SetActive(true);
        }
        if(point.y <= 290){ 
        roadPercentPin.anchoredPosition = point;
        }
    }
}
