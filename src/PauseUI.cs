/*
 * Shows the pause screen and resumes play either at once through Resume or after a countdown. Both
 * paths restore the time scale and restart audio from the saved pause position.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PauseUI : MonoBehaviour {
    public Text countDownText;
    public GameObject pauseText;
    public Image overlay;

    void OnEnable(){
        countDownText.gameObject.SetActive(false);
        pauseText.SetActive(true);
        overlay.canvasRenderer.SetAlpha(0);
        // Passing true makes the fade run on unscaled time, so it does not depend on
        // Time.timeScale.
        overlay.CrossFadeAlpha(1f, 0.5f, true);
    }

    public void CountDown()
    {
        // The pause label doubles as a guard: once the countdown starts it is hidden, so repeated
        // taps don't start a second coroutine.
        if(pauseText.activeSelf)
        {
            countDownText.gameObject.SetActive(true);
            pauseText.SetActive(false);
            StartCoroutine(CountDown(2f));
        }
        
    }

    public void Resume()
    {
        gameObject.SetActive(false);
        Time.timeScale = 1f;
        SuperpoweredSDK.instance.SetPosition(GameController.controller.pauseTime, false);
        SuperpoweredSDK.instance.SetVolume(1f);
        SuperpoweredSDK.instance.SmoothPlay(0.5f);
    }

    IEnumerator CountDown(float time)
    {
        // Starting at 2, this shows 2, 1 and 0 for one realtime second each. The lines after
        // SetActive(false) below still run in the same step, because no yield follows them.
        while(time >= 0) {
            countDownText.text = time.ToString();
            time--;
            yield return new WaitForSecondsRealtime(1f);
        }
        countDownText.text = "0";
        yield return new WaitForSecondsRealtime(0f);
        pauseText.SetActive(true);
        gameObject.SetActive(false);
        Time.timeScale = 1f;
        SuperpoweredSDK.instance.SetPosition(GameController.controller.pauseTime, false);
        SuperpoweredSDK.instance.SetVolume(1f);
        SuperpoweredSDK.instance.SmoothPlay(1f);
        overlay.CrossFadeAlpha(0f, 0.5f, true);
    }
}
