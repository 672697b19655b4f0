using TMPro;
using UnityEngine;

public class ChatTests
{
    const string Room = "https://your-project-chat1.firebaseio.com/";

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

    static string Event(string type) =>
        EventManager.Instance.SerializeEventsToCsv().Split('\n').Select(l => l.Split(',')).FirstOrDefault(l => l.Length > 6 && l[5] == type)?[6];

    static int Posts() => GameObject.FindGameObjectsWithTag("post").Length;

    // A post's texts: name, text, dislike count, like count.
    static TMP_Text[] Post(int index) => GameObject.FindGameObjectsWithTag("post")[index].GetComponentsInChildren<TMP_Text>();

    [Fact]
    public void The_subject_posts_with_two_returns_rates_karma_reads_the_reply_gives_likes_and_receives_likes()
    {
        using var world = Chat(2, "chat_fmri", 1);
        Assert.Equal(DBManager.prompts[1, 0], world.Shown("question"));
        world.player.Wait(31);
        world.player.Type("UserField", "Remote work, for sure");
        world.player.Key(KeyCode.Return);
        world.player.Key(KeyCode.Return);
        Assert.Equal("Remote work, for sure", (string)world.Get(Room + "posts/1/1.json")["text"]);
        Assert.Equal(22, world.Get(Room + "letters/1.json").Children().Count());
        world.Put(Room + "posts/1/2.json", new ChatMsg("Anonymous XYZ", "Totally, no commute at all.", 0, 0, 1, 2, 1, "nan", "exp1", 1, 1));

        Assert.True(world.Until(() => world.Shown("karma_ques") == "how much karma do you give the other user?", 10));
        world.player.Key(KeyCode.RightArrow);
        world.player.Key(KeyCode.Return);
        world.player.Frame();
        world.player.Frame();
        Assert.Equal(3, world.Get(Room + "karma/1.json").Children().Count());
        Assert.NotNull(Event("karma"));

        Assert.True(world.Until(() => Event("likesReceived") != null, 15));
        world.player.Wait(1);
        Assert.Equal(Event("likesReceived"), Post(0)[3].text);

        Assert.True(world.Until(() => Posts() == 2 && Post(1)[1].text == "Totally, no commute at all." && Post(1).Length == 4, 30));
        world.player.Key(KeyCode.UpArrow);
        world.player.Key(KeyCode.UpArrow);
        world.player.Wait(1);
        Assert.Equal(2, (int)world.Get(Room + "posts/1/2.json")["number_likes"]);
        Assert.Equal(2, world.Get(Room + "likes/1.json").Children().Count());
        Assert.Equal("+1", Event("likeGiven"));
        Assert.Contains(",msgReceivedWords,\"Totally,\",", EventManager.Instance.SerializeEventsToCsv());

        Assert.True(world.Until(() => Player.Find("feelings_panel") != null, 200));
        Assert.Equal(2, DBManager.prompt_id);
    }
}
