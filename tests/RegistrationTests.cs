/*
 * Drives registration in the wait room against the local server. Valid input takes the first room
 * whose users slot is empty, stores the user and a done record, and then waits for the scanner key
 * or joins the room a done record names. Invalid input only shows an error. What the id contains
 * sets the user id, the database path and the demo flag. A failed server time request is retried
 * until one gets through.
 */
using UnityEngine;

public class RegistrationTests
{
    /// <summary>
    /// Rooms 2 and 3 use the same address with the room number changed.
    /// </summary>
    const string Room1 = "https://your-project-chat1.firebaseio.com/";

    /// <summary>
    /// Fills both fields, confirms with Return and lets one frame pass so the submission is
    /// handled.
    /// </summary>
    static void Register(World world, string name, string id)
    {
        world.player.Type("name_input", name);
        world.player.Type("prolific_input", id);
        world.player.Key(KeyCode.Return);
        world.player.Frame();
    }

    [Fact]
    public void A_subject_gets_a_free_room_a_user_record_and_after_the_scanner_5_the_flashed_images()
    {
        using var world = new World("wait_room");
        Register(world, "alice5", "par123");
        world.player.Wait(1);
        world.player.Click("submit_button");

        Assert.True(world.Until(() => world.Shown("prompt") == "Waiting to connect you to online participants...", 30));
        // The typed name is alice5, but the stored username is alice.
        Assert.Equal("alice", DBManager.username);
        // On an empty server the participant gets room 1 and is stored under users/2.
        Assert.Equal(1, DBManager.chatroom);
        var user = world.Get(Room1 + "users/2.json");
        Assert.Equal("alice", (string)user["userName"]);
        Assert.Equal("par123", (string)user["prolific"]);
        Assert.Equal(DBManager.seed, (int)world.Get(DBManager.main_path + "done.json")["seed"]);

        // The 5 key is taken as the scanner trigger; the scene then moves to flashing_imgs and a
        // register entry joins the sync list.
        world.player.Key(KeyCode.Alpha5);
        Assert.True(world.Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "flashing_imgs", 40));
        Assert.Contains(world.Get(Room1 + "sync5.json").Children(), s => (string)s.First["task"] == "register");
        var shuffled = DBManager.prompts.Cast<string>().ToList();
        // Compared with their values before the run, the prompts are the same set in a different
        // order, so registration shuffled them.
        var first = (string[,])World.firstValues.Single(f => f.Item1.Name == "prompts").Item2;
        Assert.Equal(first.Cast<string>().OrderBy(p => p), shuffled.OrderBy(p => p));
        Assert.NotEqual(first.Cast<string>(), shuffled);
        // Registration logs exactly one event of the avtars type.
        Assert.Single(EventManager.Instance.SerializeEventsToCsv().Split('\n'), l => l.Contains(",avtars,"));
    }

    [Fact]
    public void A_failed_server_time_request_is_sent_again_until_it_succeeds()
    {
        using var world = new World("wait_room");
        string server = Environment.GetEnvironmentVariable("UNITY_STUB_SERVER");
        // While the variable points elsewhere, time requests fail; restoring it after eight
        // seconds lets a retried request reach the server.
        Environment.SetEnvironmentVariable("UNITY_STUB_SERVER", "http://127.0.0.1:1");
        Register(world, "alice", "par1");
        world.player.Wait(8);
        Environment.SetEnvironmentVariable("UNITY_STUB_SERVER", server);

        Assert.True(world.Until(() => world.Shown("prompt") == "Waiting to connect you to online participants...", 10));
        // A stored utime after the address is restored shows that a later retry succeeded.
        Assert.True(long.Parse((string)world.Get(Room1 + "users/2.json")["utime"]) > 1_700_000_000);
    }

    [Fact]
    public void A_confederate_joins_the_room_the_subject_announced_and_goes_to_the_chat()
    {
        using var world = new World("wait_room");
        // A done record already on the server makes this exp participant join the room it names,
        // room 3, as user 1 and go straight to the chat scene.
        world.Put(DBManager.main_path + "done/.json", new Chatdone(0, 3, 42, 0, 0));
        Register(world, "bob", "exp7");

        Assert.True(world.Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "chat_exp", 30));
        Assert.Equal(1, DBManager.user_id);
        Assert.Equal(3, DBManager.chatroom);
        Assert.Equal("bob", (string)world.Get("https://your-project-chat3.firebaseio.com/users/1.json")["userName"]);
    }

    [Fact]
    public void The_room_search_passes_over_rooms_whose_database_is_in_use()
    {
        using var world = new World("wait_room");
        // Slots already taken in rooms 1 and 2 make the search move on to room 3.
        world.Put(Room1 + "users/2.json", new { userName = "earlier" });
        world.Put("https://your-project-chat2.firebaseio.com/users/2.json", new { userName = "earlier" });
        Register(world, "alice", "par9");

        Assert.True(world.Until(() => world.Shown("prompt") == "Waiting to connect you to online participants...", 30));
        Assert.Equal(3, DBManager.chatroom);
        Assert.Equal("alice", (string)world.Get("https://your-project-chat3.firebaseio.com/users/2.json")["userName"]);
    }

    [Theory]
    [InlineData("alice", "pa", "Please type the ID provided.")]
    [InlineData("al ice", "par1", "Please select a username without any space.")]
    [InlineData("al", "par1", "Please select a username with at least 3 characters.")]
    public void Input_errors_are_shown_and_nothing_is_registered(string name, string id, string error)
    {
        using var world = new World("wait_room");
        Register(world, name, id);
        world.player.Wait(3);

        Assert.Equal(error, world.Shown("prompt"));
        // The submit button staying in place shows that the input was rejected before registering.
        Assert.True(Player.Find("submit_button") != null);
    }

    [Theory]
    [InlineData("alphapar1", 2, "https://your-project-default-rtdb.firebaseio.com/")]
    [InlineData("betaexp1", 1, "https://your-project-1.firebaseio.com/")]
    [InlineData("demo1", 2, "https://your-project-demo.firebaseio.com/")]
    public void The_condition_follows_from_the_id(string id, int userId, string path)
    {
        using var world = new World("wait_room");
        Register(world, "alice", id);

        // An id containing par, or starting with demo, gives user 2 and an exp id gives user 1;
        // each condition has its own database path, and only demo ids set the demo flag.
        Assert.Equal(userId, DBManager.user_id);
        Assert.Equal(path, DBManager.og_path);
        Assert.Equal(id.StartsWith("demo"), DBManager.demo);
    }
}
