/*
 * Static helpers used across the game: scene and popup loading, resource lookups by the selected
 * theme or ball, random picks, song and board ID conversion, file and folder checks, texture
 * masking and small vector edits. The methods keep no state of their own. Each works only on its
 * arguments, the game's singletons and Resources.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using System.Text;

public class Util : MonoBehaviour
{
    public static void Move(GameObject obj, Vector3 movement)
    {
        obj.transform.position = obj.transform.position + movement;
    }

    public static void GoToGamePlay(string songID)
    {
        int theme = CoreData.GetSelectedTheme(songID);
        // Gameplay scenes are named Theme followed by the theme number chosen for the song, for
        // example Theme3.
        SceneFader.instance.FadeTo("Theme" + theme, songID);
    }

    public static int Rand(int max)
    {
        // The float range 0 to max + 0.5 is truncated to an int, so max = 3 yields 0, 1, 2 or 3.
        float randomValue = UnityEngine.Random.Range(0, max + 0.5f);
        return (int)randomValue;
    }

    public static void ShowMessage(string msg, int setFunc = 0)
    {
        GameObject popUp = ShowPopUp("MessagePopup");
        popUp.GetComponent<MessagePopup>().Set(msg, setFunc);
    }

    public static Material GetBallMaterial()
    {
        // Ball materials are numbered from 1, so selected ball 0 loads Balls/Materials/1.
        var name = "Balls/Materials/" + (CoreData.GetSelectedBall() + 1);
        Material mat = Resources.Load(name, typeof(Material)) as Material;
        return mat;
    }

    public static Sprite GetThemeDisk(string songID)
    {
        var name = "ThemeDisk/" + CoreData.GetSelectedTheme(songID);
        Sprite sprite = Resources.Load(name, typeof(Sprite)) as Sprite;
        return sprite;
    }

    /// <summary>
    /// Needs exclude to lie inside [start, end), because the array has end - start - 1 slots.
    /// Example: start 0, end 5 and exclude 2 fill the array with {0, 1, 3, 4}, and the integer
    /// Range picks one of those four.
    /// </summary>
    public static int RandomExclude(int start, int end, int exclude)
    {
        int[] randoms = new int[end - start - 1];
        int index = 0;
        for (int i = start; i < end; i = i + 1)
        {
            if (i == exclude)
            {
                continue;
            }
            randoms[index] = i;
            index += 1;
        }
        int randomized = randoms[UnityEngine.Random.Range(0, randoms.Length)];
        return randomized;
    }

    public static string SongToBoardId(string songId)
    {
        return songId.Replace(".mp3", string.Empty);
    }

    public static string BoardToSongId(string boardId)
    {
        // Total is the overall board and has no song file. Other IDs get back the .mp3 that
        // SongToBoardId strips, so abc.mp3 maps to abc and back.
        if (boardId != "Total")
        {
            return boardId + ".mp3";
        }
        return boardId;
    }

	public static string GetAppUrl()
	{
		string format = "http://play.google.com/store/apps/details?id={0}";
		return format.Replace("{0}", Application.identifier);
	}

    public static Texture2D RoundTexture(Texture2D sourceTex)
    {
        // Keeps the pixels inside a circle of radius height / 2 - 1 and clears the rest. For a 100
        // by 100 texture, the radius and both centre coordinates are 49, because integer division
        // happens before the subtraction.
        int h = sourceTex.height;
        int w = sourceTex.width;
        float r = -1 + sourceTex.height / 2;
        float c_x = -1 + sourceTex.height / 2;
        float c_y = -1 + sourceTex.width / 2;
        Color[] pixels = sourceTex.GetPixels(0, 0, sourceTex.width, sourceTex.height);
        Texture2D returnTex = new Texture2D(h, w);

        for (int i = 0; i < h * w; ++i)
        {
            // The flat index walks the pixel array row by row, w pixels per row.
            int row = Mathf.FloorToInt(i / w);
            int col = Mathf.FloorToInt(i - row * w);

            if (r * r >= (col - c_x) * (col - c_x) + (row - c_y) * (row - c_y))
            {
                returnTex.SetPixel(col, row, pixels[i]);
            }
            else
            {
                returnTex.SetPixel(col, row, Color.clear);
            }
        }
        returnTex.Apply();
        return returnTex;
    }

    public static GameObject ShowPopUp(string name)
    {
        bool returnToParent = false;
        // These popups load a prefab whose name ends in 2, so LeaderBoard loads
        // Prefabs/LeaderBoard2.
        if(name == "LeaderBoard" || name == "AchievementPopUp")
        {
            name = name + "2";
        }
        else if (name == "AdsPurchase" || name == "Shop" || name == "Challenge" || name == "LanguageSelection" || name == "FreeVideo" || name == "FileSelector" || name == "DailyGift")
        {
            name = name + "2";
        }

        GameObject popUp = Resources.Load<GameObject>("Prefabs/" + name);
        // Popups are parented under TopBar's parent, so a TopBar instance must exist in the scene.
        popUp = Instantiate(popUp, TopBar.instance.transform.parent);
        if(returnToParent)
        {
            TopBar.instance.transform.SetAsLastSibling();
        }
        return popUp;
    }

    public static void RateUs()
    {
        SoundManager.instance.PlayGameButton();
		string url = Util.GetAppUrl();
        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
        // This preference is written whether or not a URL was opened.
        PlayerPrefs.SetInt("RateLater", 99);
        AnalyticHelper.ButtonClick(FIRE_EVENT.Button_Rate_Us);
    }

    public static string GetAndroidExternalStoragePath()
    {
        return SuperpoweredSDK.instance.AndroidSdCardPath();
    }

    public static string Base64Encode(string plainText)
    {
        var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
        return System.Convert.ToBase64String(plainTextBytes);
    }

    public static string Base64Decode(string base64EncodedData)
    {
        // FromBase64String throws FormatException on text that is not valid Base64.
        var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
        String decodedString = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        return decodedString;
    }

    public static string FileNameToTitle(string name)
    {
        // Example: my_song-live.mp3 becomes my song live. Titles longer than 22 characters are cut
        // to 22 and followed by three dots.
        string s = name.Replace(".mp3", string.Empty).Replace(".MP3", string.Empty).Replace("-", " ").Replace("_", " ").Replace(",", " ");
        if(s.Length > 22){
            s = s.Remove(22) + "...";
        }
        return s;
    }

    public static string GetParentFolder(string folder)
    {
        DirectoryInfo dInfo = new DirectoryInfo(folder);
        // Returns null for a root folder, which has no parent.
        if (dInfo != null && dInfo.Parent != null)
        {
            return dInfo.Parent.FullName;
        }
        return null;
    }

    public static bool CanReadDirectory(string path)
    {
        if (Directory.Exists(path))
        {
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(path);
                // Listing the subdirectories tests read access. Any exception, such as a
                // permission error, gives false.
                dInfo.GetDirectories();
                return true;
            }
            catch
            {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Vector3 is a struct, so in these setters the caller's vector is unchanged and must be
    /// replaced with the returned copy.
    /// </summary>
    public static Vector3 SetPositionY(Vector3 position, float y)
    {
        position.y = y;
        return position;
    }

    public static Vector3 SetPositionX(Vector3 position, float x)
    {
        position.x = x;
        return position;
    }

    public static Vector3 SetPositionZ(Vector3 position, float z)
    {
        position.z = z;
        return position;
    }

    public static Vector3 SetPositionXY(Vector3 position, float x, float y)
    {
        position.x = x;
        position.y = y;
        return position;
    }

    public static void UpdateBannerContent(Transform transform)
    {
        RectTransform scrollView = transform.Find("ScrollView").GetComponent<RectTransform>();
        // Space for the banner is kept unless loading it failed, so a banner that is still loading
        // keeps the 80-unit bottom inset.
        if (AdsManager.instance.GetBannerStatus() != AdNetwork.BANNER_STATUS.FAILED)
        {
            scrollView.offsetMin = new Vector2(scrollView.offsetMin.x, 80f);
        }
        else
        {
            scrollView.offsetMin = new Vector2(scrollView.offsetMin.x, 0f);
        }
    }

    public static void ShowNeedMore(int x)
    {
        // ShowPopUp maps the Shop name to the Shop2 prefab.
        GameObject shop = ShowPopUp("Shop");
        shop.GetComponent<Shop>().SetNeedMore(x);
    }
}
