// Stand-in for the Facebook SDK for Unity (sign-in service), plain: Init succeeds at once; login
// succeeds as the local user of stubs/Facebook/user.json (env FB_USER_FILE overrides the path);
// Graph calls "me?fields=..." and "/me/invitable_friends" answer from that file; events are dropped.
// Login, Graph and request answers come on the next frame through the caller's MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Facebook.Unity
{
    public enum HttpMethod { GET, POST, DELETE }

    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        IDictionary<string, object> ResultDictionary { get; }
        bool Cancelled { get; }
        string Error { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IAppRequestResult : IResult { }

    class Result : ILoginResult, IGraphResult, IAppRequestResult
    {
        public IDictionary<string, object> ResultDictionary { get; set; }
        /// <summary>
        /// This stub always gives false, unlike the SDK, where a dismissed dialog gives true.
        /// </summary>
        public bool Cancelled { get { return false; } }
        public string Error { get; set; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; set; }
        public string TokenString { get; private set; }
        internal AccessToken(string token) { TokenString = token; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        /// <summary>
        /// This stub ignores onHideUnity and authResponse, and never calls onHideUnity, which the
        /// SDK calls when its own UI covers or uncovers the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
                onInitComplete();
        }

        public static void ActivateApp() { }
        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) { }
        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null) { }

        /// <summary>
        /// The permissions are ignored: the SDK asks the user for them, while this stub grants the
        /// token with no dialog and no permission list.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Hashtable user = User();
            var result = new Result();
            if (user == null)
                result.Error = "Stand-in user file not found or not valid";
            else
            {
                AccessToken.CurrentAccessToken = new AccessToken("local-token-" + user["id"]);
                result.ResultDictionary = new Dictionary<string, object>
                {
                    { "user_id", user["id"].ToString() }, { "access_token", AccessToken.CurrentAccessToken.TokenString },
                };
            }
            Answer(callback, result);
        }

        /// <summary>
        /// The method and formData are ignored, so a POST or DELETE gets the same answer as a GET,
        /// unlike the Graph API.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Hashtable user = IsLoggedIn ? User() : null;
            var result = new Result { ResultDictionary = new Dictionary<string, object>() };
            string path = query.TrimStart('/');
            if (user == null)
                result.Error = "An active access token must be used to query information about the current user.";
            else if (path.StartsWith("me/invitable_friends"))
            {
                var data = new List<object>();
                foreach (Hashtable friend in user["friends"] as ArrayList ?? new ArrayList())
                {
                    var picture = new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", "" } } } };
                    data.Add(new Dictionary<string, object> { { "id", friend["id"] }, { "name", friend["name"] }, { "picture", picture } });
                }
                result.ResultDictionary["data"] = data;
            }
            else if (path == "me" || path.StartsWith("me?"))
            {
                int at = path.IndexOf("fields=");
                string fields = at < 0 ? "id,name" : path.Substring(at + 7).Split('&')[0];
                foreach (string field in fields.Split(','))
                {
                    if (field == "name")
                        result.ResultDictionary[field] = user["first_name"] + " " + user["last_name"];
                    else if (user.ContainsKey(field) && !(user[field] is ArrayList))
                        result.ResultDictionary[field] = user[field];
                }
            }
            else
                result.Error = "Unsupported request in the stand-in: " + query;
            Answer(callback, result);
        }

        /// <summary>
        /// No dialog is shown and only to is read: every recipient given counts as sent, while the
        /// SDK lets the user choose or cancel and applies the message, filters and limits.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            var result = new Result
            {
                ResultDictionary = new Dictionary<string, object>
                {
                    { "request", "1" + DateTime.UtcNow.Ticks % 100000000 }, { "to", new List<object>(to ?? new string[0]) },
                },
            };
            Answer(callback, result);
        }

        static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
        {
            if (callback != null)
                StandInCallbacks.Later(callback.Target, () => callback(result));
        }

        /// <summary>The stand-in's user, read from FB_USER_FILE or stubs/Facebook/user.json found upward
        /// from the current directory or the program's directory; null when missing.</summary>
        static Hashtable User()
        {
            string file = Environment.GetEnvironmentVariable("FB_USER_FILE");
            if (string.IsNullOrEmpty(file))
                file = Find(Directory.GetCurrentDirectory()) ?? Find(AppContext.BaseDirectory);
            return file != null && File.Exists(file) ? JSON.JsonDecode(File.ReadAllText(file)) as Hashtable : null;
        }

        static string Find(string dir)
        {
            for (; dir != null; dir = Path.GetDirectoryName(dir))
            {
                string file = Path.Combine(dir, "stubs", "Facebook", "user.json");
                if (File.Exists(file))
                    return file;
            }
            return null;
        }
    }
}
