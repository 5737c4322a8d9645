// Stand-in for the Facebook SDK (Facebook.Unity): login answers at once with the player named in FB.StandInPlayer; JSON by System.Text.Json.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);

    public static class FB
    {
        public class Player
        {
            public string id, name, photoUrl;

            public Player(string id, string name, string photoUrl)
            {
                this.id = id;
                this.name = name;
                this.photoUrl = photoUrl;
            }
        }

        public static Player StandInPlayer;

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// IsInitialized turns true and onInit runs at once with no app id; the real FB.Init reads
        /// the app id from settings and completes asynchronously.
        /// </summary>
        public static void Init(Action onInit = null)
        {
            IsInitialized = true;
            onInit?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            LoginResult result = new LoginResult();
            // Error is never set, so the callback gets either a cancel (when FB.StandInPlayer is
            // null) or a token; the real SDK can also report an error.
            if (StandInPlayer == null)
            {
                result.Cancelled = true;
            }
            else
            {
                AccessToken.CurrentAccessToken = new AccessToken { TokenString = AccessToken.Prefix + StandInPlayer.id, UserId = StandInPlayer.id };
                result.AccessToken = AccessToken.CurrentAccessToken;
            }
            callback?.Invoke(result);
        }
    }

    public class AccessToken
    {
        internal const string Prefix = "standin-fb-token:";

        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; internal set; }
        public string UserId { get; internal set; }

        internal static string IdOf(string token)
        {
            return token != null && token.StartsWith(Prefix) ? token.Substring(Prefix.Length) : null;
        }
    }

    public interface ILoginResult
    {
        AccessToken AccessToken { get; }
        bool Cancelled { get; }
        string Error { get; }
    }

    class LoginResult : ILoginResult
    {
        public AccessToken AccessToken { get; set; }
        public bool Cancelled { get; set; }
        public string Error { get; set; }
    }

    public static class Utilities
    {
        public static string ToJson(object value)
        {
            return JsonSerializer.Serialize(value, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }
    }
}

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    return ToObject(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> map = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        map[p.Name] = ToObject(p.Value);
                    }
                    return map;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        list.Add(ToObject(item));
                    }
                    return list;
                case JsonValueKind.Number:
                    return e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
            }
            return null;
        }
    }
}
