/*
 * Keeps one Firebase-backed user across scenes and runs Facebook sign-in. FacebookLogin starts the
 * Facebook SDK if needed and requests profile and friends permissions. A good access token goes to
 * the SignIn coroutine, which exchanges it for a Firebase credential and reads the user's record
 * under Users. An existing record is loaded and its game data restored; a missing one is built
 * from the Firebase profile and saved. SignIn then refreshes any open top bar, song list and
 * leaderboard, and starts LoadRank on the Total board.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Facebook.Unity;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using UnityEngine;

public class CoreUser : MonoBehaviour
{
    public static CoreUser instance;
    public DatabaseReference db;
    public UserEntry user;
    public bool loadedFriend;

    void Awake()
    {
        // Only the first copy survives scene loads; a later copy destroys itself, so instance and
        // db stay with the first.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            db = FirebaseDatabase.DefaultInstance.RootReference;
        }
        else if (instance != null)
        {
            Destroy(gameObject);
        }
    }

    public void FacebookLogin()
    {
        if (FB.IsInitialized)
        {
            LogIn();
        }
        else
        {
            // FB.Init calls LogIn back once the SDK is ready, so the login request always waits
            // for initialisation.
            FB.Init(LogIn);
        }
    }

    void LogIn()
    {
        FB.LogInWithReadPermissions(new List<string>() { "public_profile", "user_friends" }, OnLogIn);
    }

    void OnLogIn(ILoginResult result)
    {
        // A cancelled, failed or token-less login ends here with no message and no retry.
        if (result != null && !result.Cancelled && string.IsNullOrEmpty(result.Error) && result.AccessToken != null)
        {
            StartCoroutine(SignIn(result.AccessToken));
        }
    }

    IEnumerator SignIn(AccessToken token)
    {
        Credential credential = FacebookAuthProvider.GetCredential(token.TokenString);
        Task<FirebaseUser> signIn = FirebaseAuth.DefaultInstance.SignInWithCredentialAsync(credential);
        // The task is polled once a frame rather than awaited, so the code after it runs on
        // Unity's main thread.
        while (!signIn.IsCompleted)
        {
            yield return null;
        }
        // A failed sign-in leaves user as it was.
        if (signIn.IsFaulted || signIn.IsCanceled)
        {
            yield break;
        }
        FirebaseUser firebaseUser = signIn.Result;
        Task<DataSnapshot> read = db.Child("Users").Child(firebaseUser.UserId).GetValueAsync();
        while (!read.IsCompleted)
        {
            yield return null;
        }
        if (read.IsFaulted || read.IsCanceled)
        {
            yield break;
        }
        if (read.Result.Exists)
        {
            user = new UserEntry(read.Result);
            // fbId and photoUrl come from this login and replace whatever the stored record held.
            user.fbId = token.UserId;
            user.photoUrl = firebaseUser.PhotoUrl != null ? firebaseUser.PhotoUrl.ToString() : null;
            user.RestoreGameData();
            AnalyticHelper.FacebookLogin(LOGIN_TYPE.Existing_User);
        }
        else
        {
            user = new UserEntry(firebaseUser, token.UserId);
            user.SaveProfiles();
            user.Backup();
            AnalyticHelper.FacebookLogin(LOGIN_TYPE.New_User);
        }
        if (TopBar.instance != null)
        {
            TopBar.instance.diamiondText.text = CoreData.instance.GetDiamonds().ToString();
        }
        if (SongList.instance != null)
        {
            SongList.instance.ShowSongs();
        }
        if (LeaderBoardUI.instance != null)
        {
            LeaderBoardUI.instance.SetProfilePhoto(user.photoUrl);
            // Rebuilding the table fires OnLanguageChange, which puts the signed-in title on the labels.
            LocalizationManager.instance.GetDictionary(RemoteFilesData.GetLanguageData());
        }
        GetFriendList("Total");
    }

    public void GetFriendList(string board)
    {
        StartCoroutine(LoadRank(board));
    }

    IEnumerator LoadRank(string board)
    {
        Task<DataSnapshot> task = db.Child("LeaderBoards").Child(board).GetValueAsync();
        while (!task.IsCompleted)
        {
            yield return null;
        }
        // GetFriendList is public, so user can still be null here; the coroutine then ends without
        // a rank.
        if (user == null || task.IsFaulted || task.IsCanceled)
        {
            yield break;
        }
        int myScore;
        user.scores.TryGetValue(board, out myScore);
        // Rank is 1 plus the number of entries with a strictly higher score on this board. With
        // scores 50, 80 and 80 and myScore 60, the rank is 3. Ties never push the rank down, and
        // with no own score myScore stays 0.
        long rank = 1;
        foreach (DataSnapshot child in task.Result.Children)
        {
            UserEntry entry = new UserEntry(child, board, 0);
            if (entry.scores.ContainsKey(board) && entry.scores[board] > myScore)
            {
                rank++;
            }
        }
        user.ranks[board] = rank;
        loadedFriend = true;
        if (LeaderBoardUI.instance != null)
        {
            LeaderBoardUI.instance.FriendLoadedTrigger();
        }
    }
}
