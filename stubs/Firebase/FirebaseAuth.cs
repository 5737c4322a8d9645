// Stand-in for Firebase Authentication (Firebase.Auth): signs in the player the Facebook stand-in named; the user id is "uid-" + Facebook id.
using System;
using System.Threading.Tasks;
using Facebook.Unity;

namespace Firebase.Auth
{
    public class Credential
    {
        internal string token;
    }

    public static class FacebookAuthProvider
    {
        public static Credential GetCredential(string accessToken)
        {
            return new Credential { token = accessToken };
        }
    }

    public class FirebaseUser
    {
        public string UserId { get; internal set; }
        public string DisplayName { get; internal set; }
        public Uri PhotoUrl { get; internal set; }
    }

    public class FirebaseAuth
    {
        public static FirebaseAuth DefaultInstance { get; } = new FirebaseAuth();
        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            string fbId = AccessToken.IdOf(credential?.token);
            if (fbId == null)
            {
                return Task.FromException<FirebaseUser>(new Exception("The credential is not a Facebook access token."));
            }
            // Name and photo come only from FB.StandInPlayer while its id matches the token, else
            // null; Firebase takes them from the Facebook profile.
            FB.Player p = FB.StandInPlayer != null && FB.StandInPlayer.id == fbId ? FB.StandInPlayer : null;
            FirebaseUser user = new FirebaseUser
            {
                UserId = "uid-" + fbId,
                DisplayName = p?.name,
                PhotoUrl = string.IsNullOrEmpty(p?.photoUrl) ? null : new Uri(p.photoUrl, UriKind.RelativeOrAbsolute)
            };
            return Task.FromResult(user);
        }
    }
}
