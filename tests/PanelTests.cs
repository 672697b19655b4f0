/*
 * Exercises single panels, each started on its own or after flashing, through clicks. The checks
 * cover what each panel writes to the database or the log, and how it shows or hides itself
 * through CanvasGroup alpha.
 */
using TMPro;
using UnityEngine;

public class PanelTests
{
    /// <summary>
    /// A panel's visibility as its CanvasGroup alpha, from 0 for hidden to 1 for fully shown.
    /// </summary>
    static float Alpha(string name) => Player.Find(name).GetComponent<CanvasGroup>().alpha;

    [Fact]
    public void The_survey_button_stores_the_logout_with_the_server_time_and_opens_the_survey()
    {
        using var world = new World();
        World.Registered(2);
        world.player.Start("flashing_imgs2");
        Assert.True(world.Until(() => Player.Find("survey_button") != null, 6));
        world.player.Frame();
        world.player.Click("survey_button");
        // The wait gives the logout request and the survey opening time to finish before the
        // database is read.
        world.player.Wait(2.5f);

        var logout = world.Get(DBManager.og_path + "logout/0.json");
        Assert.Equal("par1", (string)logout["prolificID"]);
        // A zero or missing time fails this check, so the stored value has to come from the server
        // clock.
        Assert.True(long.Parse((string)logout["time"]) > 1_700_000_000);
        Assert.Contains("Application.OpenURL: https://survey.example/jfe/form/SV_PLACEHOLDER", world.log);
    }

    [Fact]
    public void The_friend_toggle_adds_and_removes_the_friend()
    {
        using var world = new World("friends");
        world.player.Click("friend_toggle");
        world.player.Frame();
        // The log's last line lists the friends, one per line: 7 after the first click and nothing
        // after the second.
        Assert.Equal("7\n", world.log.Last());
        world.player.Click("friend_toggle");
        world.player.Frame();
        Assert.Equal("\n", world.log.Last());
    }

    [Fact]
    public void The_body_map_records_each_click_with_position_and_time_and_done_stores_them()
    {
        using var world = new World();
        World.Registered(2);
        world.player.Start("body");
        // Clicks on the body before start are refused and record nothing.
        Assert.False(world.player.Click("body", 960, 540));
        world.player.Click("start");
        world.player.Wait(1);
        world.player.Click("body", 960, 540);
        world.player.Click("body", 1500, 270);
        world.player.Click("done");

        var clicks = world.Get(DBManager.og_path + "embody.json").Children().Select(c => c.First).ToList();
        // Screen pixels become units from the centre, 108 pixels to a unit with y pointing up:
        // 960,540 gives 0,0, and 1500,270 is 540 right and 270 up, giving 5 and -2.5.
        Assert.Equal(new[] { 0f, 5f }, clicks.Select(c => (float)c["posx"]));
        Assert.Equal(new[] { 0f, -2.5f }, clicks.Select(c => (float)c["posy"]));
        // The one-second wait after start makes the second click's time exceed 1.
        Assert.True((float)clicks[1]["time"] > 1f);
        Assert.Equal(0, Alpha("body"));
    }

    [Fact]
    public void The_mouse_panel_opens_after_the_directions()
    {
        using var world = new World("mouse");
        // Before OK the mouse panel is dimmed to 0.3; OK removes the directions and raises it to
        // full alpha.
        Assert.Equal(0.3f, Alpha("mouse"));
        world.player.Click("ok");
        Assert.Null(Player.Find("directions"));
        Assert.Equal(1f, Alpha("mouse"));
    }

    [Fact]
    public void The_avatar_panel_replaces_its_button_a_second_later()
    {
        DBManager.username = "alice";
        using var world = new World("avatar");
        world.player.Click("avtarbutton");
        // One click hides the button and leaves the panel hidden; the panel shows only after a
        // second.
        Assert.Equal(0, Alpha("avtarbutton"));
        Assert.Equal(0, Alpha("avtarpanel"));
        world.player.Wait(1);
        Assert.Equal(1, Alpha("avtarpanel"));
    }

    [Fact]
    public void The_dropdown_sample_shows_both_selections_or_asks_for_one()
    {
        using var world = new World("dropdown");
        world.player.Click("button");
        // Clicking with no selection shows the error; after picking option 2, the text lists both
        // dropdowns, 0 for the untouched one.
        Assert.Equal("Error: Please make a selection", world.Shown("text"));
        world.player.Select("dropdownWithPlaceholder", 2);
        world.player.Click("button");
        Assert.Equal("Selected values:\n0 - 2", world.Shown("text"));
    }
}
