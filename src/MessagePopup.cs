/*
 * Shows a message and closes itself; the setFunc given to Set chooses what Close does next.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessagePopup : MonoBehaviour
{
    // 1 (CANT_LOAD_SONG): closing leads back home.
    int setFunc;

    public void Set(string msg, int setFunc)
    {
        GetComponent<Text>().text = msg;
        this.setFunc = setFunc;
    }

    public void Close()
    {
        Destroy(gameObject);
        // Any other setFunc value only closes the popup.
        if (setFunc == 1)
        {
            SceneFader.instance.FadeTo("Home", null);
        }
    }
}
