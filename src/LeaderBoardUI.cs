/*
 * Drives the leaderboard panel header: it shows the signed-in user's photo and total rank,
 * localizes the title and diamond texts, and opens the board popup on request. Start subscribes to
 * language changes and also fills the texts at once, because the event only fires on later
 * changes. OnDestroy removes the same stored delegate, so the persistent localization manager
 * never calls back into a destroyed panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LeaderBoardUI : MonoBehaviour
{
    public static LeaderBoardUI instance;
    public Image profileImage;
    public Text profileText, titleText, diamondText;
    LocalizationManager.LanguageChangeHandler handler;
    void Awake()
    {
        instance = this;
    }
    // Use this for initialization
    void Start()
    {
        if (LocalizationManager.instance != null)
        {
            Subscribe(LocalizationManager.instance);
            LanguageHasChanged();
        }
        if (CoreUser.instance.user != null)
        {
            SetProfilePhoto(CoreUser.instance.user.photoUrl);
            // Friend data that is already loaded gets its total rank shown right away.
            if (CoreUser.instance.loadedFriend)
            {
                FriendLoadedTrigger();
            }
        }
    }
    public void FacebookLogin_Click()
    {
        SoundManager.instance.PlayGameButton();
        CoreUser.instance.FacebookLogin();
    }
    public void SetProfilePhoto(string url)
    {
        // With no URL the image keeps its current sprite but is shown, and the EventEgg sibling is
        // moved 80 units below it, the same layout the download path ends with.
        if (url == null)
        {
            profileImage.transform.gameObject.SetActive(true);
            profileImage.transform.parent.Find("EventEgg").localPosition = profileImage.transform.localPosition + Vector3.down * 80f;
        }
        else
        {
            StartCoroutine(UpdateProfilePhoto(url));
        }
    }
    public void FriendLoadedTrigger()
    {
        profileText.text = CoreUser.instance.user.GetMyRank("Total").ToString();
    }
    IEnumerator UpdateProfilePhoto(string url)
    {
        using (WWW www = new WWW(url))
        {
            // Wait for download to complete
            yield return www;
            // The sprite rect uses the texture width for both sides, with a centred pivot.
            Sprite sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.width), Vector2.one * 0.5f);
            sprite.name = url;
            profileImage.sprite = sprite;
            profileImage.transform.gameObject.SetActive(true);
            profileImage.transform.parent.Find("EventEgg").localPosition = profileImage.transform.localPosition + Vector3.down * 80f;
        }
    }
    
    public void ShowBoard(string boardID, int yourScore)
    {
        // Only one board popup opens at a time: nothing happens while a BoardManager instance
        // already exists.
        if (BoardManager.instance == null)
        {
            GameObject boardManager = Util.ShowPopUp("LeaderBoard");
            boardManager.GetComponent<BoardManager>().SetupBoard(boardID, yourScore);
        }
    }

    void LanguageHasChanged()
    {
        if (CoreUser.instance.user != null)
        {
            titleText.text = LocalizationManager.instance.GetLocalizedValue("SHARE_YOUR_FRIENDS");
        }
        else
        {
            titleText.text = LocalizationManager.instance.GetLocalizedValue("LOGIN_DESC");
        }
        // The localized diamond sentence is reused, with any 10 in it changed to 20.
        diamondText.text = LocalizationManager.instance.GetLocalizedValue("GET_FREE_X_DIAMONDS").Replace("10", "20");
    }
    public void Subscribe(LocalizationManager localizationManager)
    {
        handler = () => LanguageHasChanged();
        localizationManager.OnLanguageChange += handler;
    }
    void OnDestroy()
    {
        if (LocalizationManager.instance != null)
        {
            LocalizationManager.instance.OnLanguageChange -= handler;
        }
    }
}
