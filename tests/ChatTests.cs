/*
 * Drives whole chats in the chat_fmri and chat_exp scenes, for the subject and for the
 * confederate, through the World and Player harness. Chat prepares a registered user, a done
 * record and the starting prompt. It then waits for the mod panel and presses Return to dismiss
 * it, so each test starts in a running chat. Messages from the other side are written straight
 * into the database with Put. The checks read posts tagged "post", values from the EventManager
 * CSV, and records under the chat database.
 */
using TMPro;
using UnityEngine;

public class ChatTests
{
    const string Room = "https://your-project-chat1.firebaseio.com/";

    /// <summary>
    /// The done record is put before Start, so the scene finds it on load. Return is pressed only
    /// once the mod panel exists, within the limit of 7.
    /// </summary>
    static World Chat(int userId, string scene, int promptId = 0)
    {
        var world = new World();
        World.Registered(userId);
        DBManager.prompt_id = promptId;
        world.Put(DBManager.main_path + "done/.json", new Chatdone(promptId, 1, 5, 0, 0));
        world.player.Start(scene);
        Assert.True(world.Until(() => Player.Find("mod") != null, 7));
        world.player.Key(KeyCode.Return);
        return world;
    }

    /// <summary>
    /// Returns the seventh field of the first CSV line whose sixth field equals type, or null if
    /// there is none. Lines with fewer than seven fields are skipped.
    /// </summary>
    static string Event(string type) =>
        EventManager.Instance.SerializeEventsToCsv().Split('\n').Select(l => l.Split(',')).FirstOrDefault(l => l.Length > 6 && l[5] == type)?[6];

    static int Posts() => GameObject.FindGameObjectsWithTag("post").Length;

    // A post's texts: name, text, dislike count, like count.
    static TMP_Text[] Post(int index) => GameObject.FindGameObjectsWithTag("post")[index].GetComponentsInChildren<TMP_Text>();

    [Fact]
    public void The_subject_posts_with_two_returns_rates_karma_reads_the_reply_gives_likes_and_receives_likes()
    {
        // Prompt 1 shows the question prompts[0, 0], and at the end prompt_id has moved on to 2.
        using var world = Chat(2, "chat_fmri", 1);
        Assert.Equal(DBManager.prompts[0, 0], world.Shown("question"));
        world.player.Wait(31);
        world.player.Type("UserField", "Remote work, for sure");
        // Two Returns send the typed text. Posts 1/1 holds it, and letters/1 holds 22 entries.
        world.player.Key(KeyCode.Return);
        world.player.Key(KeyCode.Return);
        Assert.Equal("Remote work, for sure", (string)world.Get(Room + "posts/1/1.json")["text"]);
        Assert.Equal(22, world.Get(Room + "letters/1.json").Children().Count());
        // Stands in for the other user's reply by writing post 1/2 straight into the database.
        world.Put(Room + "posts/1/2.json", new ChatMsg("Anonymous XYZ", "Totally, no commute at all.", 0, 0, 1, 2, 1, "nan", "exp1", 1, 1));

        Assert.True(world.Until(() => world.Shown("karma_ques") == "how much karma do you give the other user?", 10));
        // RightArrow changes the karma rating and Return submits it. The two frames that follow
        // let the save finish, leaving 3 karma entries and a logged karma event.
        world.player.Key(KeyCode.RightArrow);
        world.player.Key(KeyCode.Return);
        world.player.Frame();
        world.player.Frame();
        Assert.Equal(3, world.Get(Room + "karma/1.json").Children().Count());
        Assert.NotNull(Event("karma"));

        Assert.True(world.Until(() => Event("likesReceived") != null, 15));
        world.player.Wait(1);
        // The like count shown on the subject's own post, text index 3, must equal the logged
        // likesReceived value.
        Assert.Equal(Event("likesReceived"), Post(0)[3].text);

        Assert.True(world.Until(() => Posts() == 2 && Post(1)[1].text == "Totally, no commute at all." && Post(1).Length == 4, 30));
        // Each UpArrow gives one like, so two presses raise number_likes on post 1/2 to 2 and add
        // two entries to likes/1. The logged likeGiven value is "+1".
        world.player.Key(KeyCode.UpArrow);
        world.player.Key(KeyCode.UpArrow);
        world.player.Wait(1);
        Assert.Equal(2, (int)world.Get(Room + "posts/1/2.json")["number_likes"]);
        Assert.Equal(2, world.Get(Room + "likes/1.json").Children().Count());
        Assert.Equal("+1", Event("likeGiven"));
        // The words of the received message are logged, and a word that holds a comma is quoted in
        // the CSV.
        Assert.Contains(",msgReceivedWords,\"Totally,\",", EventManager.Instance.SerializeEventsToCsv());

        Assert.True(world.Until(() => Player.Find("feelings_panel") != null, 200));
        Assert.Equal(2, DBManager.prompt_id);
    }

    [Fact]
    public void The_confederate_reads_the_subjects_post_gets_reply_suggestions_and_sends_one()
    {
        // User 1 in chat_exp is the confederate, named "Anonymous ABC". The subject's post is put
        // in by the test.
        using var world = Chat(1, "chat_exp");
        Assert.Equal("Anonymous ABC", DBManager.username);
        world.Put(Room + "posts/0/1.json", new ChatMsg("alice", "I think summer is the best", 0, 0, 2, 1, 0, "nan", "par1", 0, 0));

        // Three reply suggestions appear, tagged "options", and three entries are stored in
        // gpt.json. Clicking one and pressing Return sends it.
        Assert.True(world.Until(() => GameObject.FindGameObjectsWithTag("options").Length == 3, 10));
        Assert.Equal("I think summer is the best", Post(0)[1].text);
        Assert.Equal(3, world.Get(Room + "gpt.json").Children().Count());
        string suggestion = Player.Find("option").GetComponentInChildren<TMP_Text>().text;
        world.player.Click("option");
        world.player.Key(KeyCode.Return);

        var reply = world.Get(Room + "posts/0/2.json");
        // The sent reply is the suggestion wrapped in lowercase tags, with userID 3, and the
        // suggestions are then removed.
        Assert.Equal("<lowercase>" + suggestion + "</lowercase>", (string)reply["text"]);
        Assert.Equal(3, (int)reply["userID"]);
        Assert.Empty(GameObject.FindGameObjectsWithTag("options"));

        // Putting a done record for prompt 1 ends the chat and brings up the feelings panel.
        // Return then moves on to the next prompt's mod text.
        world.Put(DBManager.main_path + "done/.json", new Chatdone(1, 1, 5, 0, 0));
        Assert.True(world.Until(() => Player.Find("feelings_panel") != null, 7));
        world.player.Key(KeyCode.Return);
        Assert.True(world.Until(() => world.Shown("mod_text") == "You will be chatting on the question: " + DBManager.prompts[0, 0], 2));
    }

    [Fact]
    public void After_a_chat_come_feelings_two_likability_ratings_the_saved_events_and_the_next_prompt()
    {
        using var world = Chat(2, "chat_fmri");
        Assert.True(world.Until(() => Player.Find("feelings_panel") != null, 200));
        // RightArrow and two Returns store the emojis happy, vhappy and done under feelings/1.
        world.player.Key(KeyCode.RightArrow);
        world.player.Key(KeyCode.Return);
        world.player.Key(KeyCode.Return);
        Assert.True(world.Until(() => world.Shown("lik_ques") == "how much did you like the other user?", 10));
        // A pause and resume in the middle of the rating must leave it working once
        // DBManager.pause is false again.
        world.player.Click("pauseButton");
        Assert.True(world.Until(() => Player.Find("resumeButton") != null, 3));
        world.player.Click("resumeButton");
        Assert.True(world.Until(() => !DBManager.pause, 3));
        // The rating starts at 5, since the second question, left alone, logs likabilityRev 5. Two
        // RightArrows raise it to 7, which is both shown and logged as likability.
        world.player.Key(KeyCode.RightArrow);
        world.player.Key(KeyCode.RightArrow);
        world.player.Frame();
        Assert.Equal("7", world.Shown("lik_value"));
        world.player.Key(KeyCode.Return);
        Assert.True(world.Until(() => world.Shown("lik_ques") == "how much do you think they liked you?", 10));
        world.player.Key(KeyCode.Return);

        Assert.True(world.Until(() => world.Shown("question") != null && Player.Find("mod") != null, 10));
        Assert.Equal("You will be chatting on the question: " + DBManager.prompts[0, 1], world.Shown("mod_text"));
        Assert.Equal(new[] { "happy", "vhappy", "done" }, world.Get(Room + "feelings/1/alice.json").Children().Select(f => (string)f.First["emoji"]));
        Assert.Equal(6, world.Get(Room + "likability/1.json").Children().Count());
        // The chat's events are saved to a CSV in persistentDataPath. events/1 holds one entry per
        // CSV line minus the header.
        string csv = File.ReadAllText(Path.Combine(Application.persistentDataPath, "par1_events_block0_chat_1.csv"));
        Assert.Contains(",likability,7,", csv);
        Assert.Contains(",likabilityRev,5,", csv);
        Assert.Equal(csv.Trim().Split('\n').Length - 1, world.Get(Room + "events/1.json").Children().Count());

        // The next chat, prompts[0, 1], saves its feelings under feelings/2, which shows that the
        // index moved on.
        world.player.Key(KeyCode.Return);
        Assert.True(world.Until(() => Player.Find("feelings_panel") != null, 200));
        world.player.Key(KeyCode.RightArrow);
        world.player.Key(KeyCode.Return);
        world.player.Wait(1);
        Assert.Equal(new[] { "happy", "vhappy", "done" }, world.Get(Room + "feelings/2/alice.json").Children().Select(f => (string)f.First["emoji"]));
    }

    [Fact]
    public void After_the_last_prompt_and_its_break_the_participant_is_thanked_and_sees_the_last_images()
    {
        // Prompt 7 is the last. Its likability entries go under likability/8, and each of the four
        // carries order1[7] and order2[7].
        using var world = Chat(2, "chat_fmri", 7);
        Assert.True(world.Until(() => Player.Find("feelings_panel") != null, 200));
        world.player.Key(KeyCode.Return);
        Assert.True(world.Until(() => Player.Find("likability") != null, 10));
        world.player.Key(KeyCode.Return);
        Assert.True(world.Until(() => world.Shown("lik_ques") == "how much do you think they liked you?", 10));
        world.player.Key(KeyCode.Return);
        Assert.True(world.Until(() => world.Shown("mod_text") == "Break time.", 10));
        var likability = world.Get(Room + "likability/8.json").Children().Select(l => l.First).ToList();
        Assert.Equal(4, likability.Count);
        Assert.All(likability, l => Assert.Equal((DBManager.order1[7], DBManager.order2[7]), ((int)l["order1"], (int)l["order2"])));
        // This ends the break the same way as in BreakAndPauseTests. The thank-you text follows,
        // then the scene flashing_imgs2.
        world.player.Key(KeyCode.LeftControl);
        world.player.Key(KeyCode.Alpha5);
        world.player.Wait(1.5f);
        world.player.Key(KeyCode.LeftShift);

        Assert.True(world.Until(() => world.Shown("mod_text") == "Thank you for participating! The chats in this session are now over.", 10));
        Assert.True(world.Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "flashing_imgs2", 10));
    }

    [Fact]
    public void Only_two_returns_within_a_second_send_a_message()
    {
        using var world = Chat(2, "chat_fmri");
        world.player.Type("UserField", "hello");
        world.player.Key(KeyCode.Return);
        // A gap of 1.2 between the two Returns sends nothing. The third Return follows the second
        // with no wait, and the post appears.
        world.player.Wait(1.2f);
        world.player.Key(KeyCode.Return);
        world.player.Frame();
        Assert.Equal(0, Posts());
        world.player.Key(KeyCode.Return);
        Assert.Equal(1, Posts());
    }

    [Fact]
    public void A_chat_ends_by_time_once_the_chat_time_and_the_like_window_are_over()
    {
        using var world = Chat(2, "chat_fmri");
        // The chat ends at chat_time * 60 + t_like. One before that, the task is still "chat", and
        // 0.1 past it the task is "feels". One more later, the feelings panel is still absent.
        world.player.Wait(DBManager.chat_time * 60 + DBManager.t_like - 1);
        Assert.Equal("chat", Player.Find("canvas").GetComponent<time_mod>().task);
        world.player.Wait(1.1f);
        Assert.Equal("feels", Player.Find("canvas").GetComponent<time_mod>().task);
        world.player.Wait(1);
        Assert.Null(Player.Find("feelings_panel"));
    }
}
