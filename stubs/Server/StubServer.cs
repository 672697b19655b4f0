// Stand-in for every outside server the scripts call: servertime.php, the friends endpoints, the
// Firebase Realtime Database REST API (one JSON tree per database host) and the chat-completions
// API. One local process, memory only; the first path segment is the host the code asked for.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class StubServer
{
    readonly object gate = new object();
    readonly Dictionary<string, JObject> databases = new Dictionary<string, JObject>();
    readonly Dictionary<string, SortedSet<int>> friends = new Dictionary<string, SortedSet<int>>();
    long lastKey;

    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        WebApplication app = builder.Build();
        app.Run(new StubServer().Handle);
        return app;
    }

    async Task Handle(HttpContext context)
    {
        // Request.Path carries no query string, so Firebase parameters such as auth or orderBy are
        // ignored here, unlike the real REST API.
        string[] segments = context.Request.Path.Value.Split('/', StringSplitOptions.RemoveEmptyEntries);
        string host = segments.FirstOrDefault() ?? "";
        string path = string.Join("/", segments.Skip(1));
        string method = context.Request.Method;
        string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
        Console.WriteLine(method + " " + host + " /" + path);

        int status = 200;
        string answer;
        lock (gate)
        {
            if (path == "unity_webgl/servertime.php")
                answer = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            else if (method == "POST" && (path == "sqlconnect/add_friends.php" || path == "sqlconnect/remove_friends.php"))
                answer = Friends(path.EndsWith("add_friends.php"), Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(body));
            else if (host.EndsWith(".firebaseio.com") && path.EndsWith(".json"))
                answer = Database(host, method, path.Substring(0, path.Length - 5), body, out status);
            else if (method == "POST" && path == "v1/chat/completions")
                answer = Completions(JObject.Parse(body));
            else
            {
                status = 404;
                answer = "not found";
            }
        }
        context.Response.StatusCode = status;
        await context.Response.WriteAsync(answer);
    }

    string Friends(bool add, Dictionary<string, Microsoft.Extensions.Primitives.StringValues> form)
    {
        string user = form["user_id"];
        if (!friends.TryGetValue(user, out SortedSet<int> set)) friends[user] = set = new SortedSet<int>();
        int friend = int.Parse(form["friend_id"]);
        if (add) set.Add(friend);
        else set.Remove(friend);
        return string.Join(",", set) + "\n";
    }

    string Database(string host, string method, string path, string body, out int status)
    {
        status = 200;
        string[] keys = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (method == "GET")
        {
            if (!databases.TryGetValue(host, out JObject root))
            {
                status = 404;
                return "{\"error\": \"database " + host + " not found\"}";
            }
            JToken node = root;
            foreach (string key in keys) node = (node as JObject)?[key];
            return node == null ? "null" : node.ToString(Formatting.None);
        }

        if (!databases.TryGetValue(host, out JObject tree)) databases[host] = tree = new JObject();
        if (method == "POST")
        {
            lastKey = Math.Max(lastKey + 1, DateTime.UtcNow.Ticks);
            // Push names here are a dash and 16 hex digits of a rising tick counter, not the
            // 20-character push IDs the real database returns. They still sort in creation order.
            string name = "-" + lastKey.ToString("x16");
            Set(tree, keys.Append(name).ToArray(), JToken.Parse(body));
            return "{\"name\": \"" + name + "\"}";
        }
        if (method == "PUT")
        {
            JToken value = JToken.Parse(body);
            if (keys.Length == 0) databases[host] = value as JObject ?? new JObject();
            else Set(tree, keys, value);
            return value.ToString(Formatting.None);
        }
        if (method == "DELETE")
        {
            if (keys.Length == 0) databases[host] = new JObject();
            else Set(tree, keys, JValue.CreateNull());
            return "null";
        }
        // PATCH gets 405 here, though the real REST API accepts it for partial updates.
        status = 405;
        return "{\"error\": \"method not allowed\"}";
    }

    static void Set(JObject node, string[] keys, JToken value)
    {
        for (int i = 0; i < keys.Length - 1; i++)
        {
            if (node[keys[i]] is not JObject child)
            {
                if (value.Type == JTokenType.Null) return;
                node[keys[i]] = child = new JObject();
            }
            node = child;
        }
        // Removing a key leaves its emptied parents in place, and a PUT of {} stores an empty
        // object. The real database keeps no empty nodes and would report such paths as null.
        if (value.Type == JTokenType.Null) node.Remove(keys[^1]);
        else node[keys[^1]] = value;
    }

    // A plain stand-in for the chat model: each choice takes up a different word of the last user
    // message, disagreeing when the system message asks it to, agreeing otherwise.
    static string Completions(JObject request)
    {
        var messages = request["messages"]?.ToObject<List<JObject>>() ?? new List<JObject>();
        string system = (string)messages.FirstOrDefault(m => (string)m["role"] == "system")?["content"] ?? "";
        string user = (string)messages.LastOrDefault(m => (string)m["role"] == "user")?["content"] ?? "";
        bool disagree = system.Contains("disagree");
        string[] words = System.Text.RegularExpressions.Regex.Replace(user, "<[^>]*>", " ")
            .Split(new[] { ' ', ',', '.', '?', '!', ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(w => w.ToLowerInvariant()).Distinct().OrderByDescending(w => w.Length).ToArray();
        if (words.Length == 0) words = new[] { "that" };

        int n = (int?)request["n"] ?? 1;
        var choices = new JArray();
        for (int i = 0; i < n; i++)
        {
            string word = words[i % words.Length];
            string content = disagree
                ? new[] { "no way, " + word + " is overrated", "i really disagree about " + word, "nah " + word + " makes no sense to me" }[i % 3]
                : new[] { "yeah " + word + " is so true", "totally agree about " + word, "same, i feel that way about " + word }[i % 3];
            choices.Add(new JObject { ["index"] = i, ["message"] = new JObject { ["role"] = "assistant", ["content"] = content }, ["finish_reason"] = "stop" });
        }
        return new JObject { ["object"] = "chat.completion", ["model"] = (string)request["model"], ["choices"] = choices }.ToString(Formatting.None);
    }
}
