/*
 * Runs the chat_fmri scene through the World and Player harness to check block breaks and the
 * pause menu. Each test builds a fresh World with Subject, moves simulated time on with Until,
 * Wait and Frame, and feeds keys and clicks. The assertions read the harness log, the texts on
 * screen, DBManager statics and the JSON that the game wrote to the database paths. World is
 * disposed at the end of each test by its using declaration.
 */
using UnityEngine;

public class BreakAndPauseTests
{
    const string Main = "https://your-project-main.firebaseio.com/";

    /// <summary>
    /// Registers user 2 and sets DBManager.prompt_id before Start, so the values are in place when
    /// the scene starts. Each test chooses a prompt_id that puts the chat at the point it needs,
    /// such as just before a break.
    /// </summary>
    static World Subject(int promptId)
    {
        var world = new World();
        World.Registered(2);
        DBManager.prompt_id = promptId;
        world.player.Start("chat_fmri");
        return world;
    }

    [Fact]
    public void A_block_break_waits_for_the_scanner_to_stop_then_5_and_shift_before_the_next_block()
    {
        // Starting at prompt 4, the break screen must appear within the limit of 7. After the
        // break, the first prompt of the next block, prompts[1, 0], is expected, with
        // DBManager.block at 1.
        using var world = Subject(4);
        Assert.True(world.Until(() => world.Shown("mod_text") == "Break time.", 7));
        // A 5 during the break counts as a scanner signal. LeftControl then ends it, and on the
        // next frame "Signal has stopped." is logged and the mod panel is gone.
        world.player.Key(KeyCode.Alpha5);
        Assert.Contains(world.log, l => l.StartsWith("Signal received at: "));
        world.player.Key(KeyCode.LeftControl);
        world.player.Frame();
        Assert.Contains("Signal has stopped.", world.log);
        Assert.Null(Player.Find("mod"));

        // A second 5 after the signal has stopped writes one sync5 record whose unix field is
        // "nan".
        world.player.Key(KeyCode.Alpha5);
        Assert.Equal("nan", (string)world.Get(DBManager.og_path + "sync5.json").Children().Single().First["unix"]);
        world.player.Wait(1.5f);
        world.player.Key(KeyCode.LeftShift);

        Assert.True(world.Until(() => world.Shown("mod_text") == "You will be chatting on the question: " + DBManager.prompts[1, 0], 8));
        Assert.Equal(1, DBManager.block);
    }

    [Fact]
    public void Without_a_scanner_signal_for_two_minutes_the_break_goes_on_to_the_5()
    {
        using var world = Subject(4);
        Assert.True(world.Until(() => Player.Find("mod") != null, 7));
        // 181 is one more than two minutes in seconds, so the break has to end by its own timeout,
        // with no key pressed.
        Assert.True(world.Until(() => Player.Find("mod") == null, 181));
        Assert.Contains("Signal has stopped.", world.log);
    }

    [Fact]
    public void The_pause_menu_pauses_resumes_and_restarts_the_chat_in_a_new_room()
    {
        using var world = Subject(0);
        Assert.True(world.Until(() => Player.Find("mod") != null, 7));
        world.player.Key(KeyCode.Return);
        world.player.Wait(1);

        Assert.True(world.player.Click("pauseButton"));
        Assert.True(world.Until(() => Player.Find("resumeButton") != null, 3));
        // The room in done.json reads 0 while the chat is paused and 1 after resume.
        Assert.Equal(0, (int)world.Get(Main + "done.json")["room"]);
        Assert.True(world.player.Click("resumeButton"));
        world.player.Frame();
        Assert.Null(Player.Find("pausePanel"));
        Assert.Equal(1, (int)world.Get(Main + "done.json")["room"]);

        world.player.Click("pauseButton");
        Assert.True(world.Until(() => Player.Find("RestartCurrentChat") != null, 3));
        Assert.True(world.player.Click("RestartCurrentChat"));
        // Restarting reloads the scene, so its load line appears in the log a second time. The
        // chatroom moves on to 2, and the chat's pauseEvents record all four actions in order.
        Assert.True(world.Until(() => world.log.Count(l => l == "scene chat_fmri loaded") == 2, 30));
        Assert.Equal(2, DBManager.chatroom);
        Assert.Equal(new[] { "pause", "resume", "pause", "restart_chat" },
            world.Get("https://your-project-chat1.firebaseio.com/pauseEvents.json").Children().Select(p => (string)p.First["eventType"]));
    }

    [Fact]
    public void Restarting_the_block_from_its_second_chat_goes_back_to_its_first_prompt_in_a_new_room()
    {
        using var world = Subject(1);
        // Prompt 1 with ids {1, 0} places the subject on the second chat of the block. Restarting
        // the block must show prompts[0, 0] again and record room 2 with id1 and id2 both 0.
        DBManager.ids = new[] { 1, 0 };
        Assert.True(world.Until(() => Player.Find("mod") != null, 7));
        world.player.Key(KeyCode.Return);
        world.player.Wait(1);
        world.player.Click("pauseButton");
        Assert.True(world.Until(() => Player.Find("RestartBlock") != null, 3));
        Assert.True(world.player.Click("RestartBlock"));
        Assert.True(world.Until(() => world.log.Count(l => l == "scene chat_fmri loaded") == 2, 30));

        Assert.True(world.Until(() => Player.Find("mod") != null, 7));
        Assert.Equal("You will be chatting on the question: " + DBManager.prompts[0, 0], world.Shown("mod_text"));
        var done = world.Get(Main + "done.json");
        Assert.Equal((0, 2, 0, 0), ((int)done["pid"], (int)done["room"], (int)done["id1"], (int)done["id2"]));
    }
}
