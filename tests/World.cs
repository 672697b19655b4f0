/*
 * Each test builds a World and disposes it at the end. Building one starts a local HTTP server on
 * a port taken from the OS and points the environment variable at it. It then resets the engine,
 * restores every public DBManager field from copies taken once when the type loads, and sends
 * engine output into log. Tests run one at a time because these fields and the variable belong to
 * the whole process.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test's world: the engine and DBManager at their first values, the server stand-in on a free
// loopback port, and the player run as fast as it goes.
public sealed class World : IDisposable
{
    static readonly HttpClient http = new HttpClient();
    /// <summary>
    /// Arrays and int lists are copied on capture and again on restore, so a test that shuffles or
    /// edits them in place leaves the next test's starting values intact; other values are reused
    /// as they are.
    /// </summary>
    public static readonly List<(System.Reflection.FieldInfo, object)> firstValues =
        typeof(DBManager).GetFields().Select(f => (f, Copy(f.GetValue(null)))).ToList();
    public readonly List<string> log = new List<string>();
    public readonly Player player;
    readonly WebApplication server;
    readonly string url;

    public World(string scene = null)
    {
        // Port 0 makes the OS pick a free port; the listener stops before the server binds it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = StubServer.Create(new[] { "--urls", url });
        server.StartAsync().GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("UNITY_STUB_SERVER", url);

        Engine.Reset();
        foreach (var (field, value) in firstValues) field.SetValue(null, Copy(value));
        // Each world gets its own new temporary folder for persistent data.
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        Engine.Output = log.Add;
        player = new Player();
        if (scene != null) player.Start(scene);
    }

    // DBManager as registration leaves it for a participant in room 1.
    public static void Registered(int userId, string name = "alice", string id = "par1")
    {
        DBManager.user_id = userId;
        DBManager.username = name;
        DBManager.prolific = id;
        DBManager.chatroom = 1;
        DBManager.path = DBManager.og_path = DBManager.path_prefix + "1.firebaseio.com/";
    }

    string url_of(string address) => url + "/" + address.Substring(address.IndexOf("://") + 3);

    // Reads the database once the requests in flight have completed.
    public JToken Get(string address)
    {
        player.Frame();
        return JToken.Parse(http.GetStringAsync(url_of(address)).Result);
    }

    public void Put(string address, object value) =>
        http.PutAsync(url_of(address), new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();

    public string Shown(string name) => Player.Find(name)?.GetComponent<TMPro.TMP_Text>()?.text;

    public bool Until(Func<bool> condition, float seconds)
    {
        // Allows 30 frames per second requested, checking before each frame, so 6 seconds gives up
        // to 180 frames; the last check covers the final frame.
        for (int i = 0; i < seconds * 30 && !condition(); i++) player.Frame();
        return condition();
    }

    static object Copy(object value) => value switch
    {
        Array array => array.Clone(),
        List<int> list => new List<int>(list),
        _ => value
    };

    public void Dispose()
    {
        // Engine output goes back to the console before the server stops.
        Engine.Output = Console.WriteLine;
        server.StopAsync().Wait();
    }
}
