/*
 * Walks the two guided tours click by click. The moderator tour goes from a first message through
 * likes and an emotion choice back to the wait room; the prompt tour goes from a post and its
 * likes to the feelings popup and the chat. Each step moves on only after the expected action, so
 * the text shown pins down which step was reached. Clicks that return false were refused at that
 * step.
 */
using UnityEngine.SceneManagement;

public class TourTests
{
    [Fact]
    public void The_moderator_tour_walks_every_step_to_the_wait_room()
    {
        using var world = new World("demo");
        world.player.Click("ok");
        world.player.Click("ok");
        Assert.Equal("Let us go ahead and try to send a message.", world.Shown("mod_text"));
        // On the send step OK is refused, and sending an empty field only shows a warning.
        Assert.False(world.player.Click("ok"));
        world.player.Click("send");
        Assert.Equal("Please type a word!", world.Shown("mod_text"));
        world.player.Type("UserField", "hi there");
        world.player.Click("send");
        // The post's second text holds the message body.
        Assert.Equal("hi there", UnityEngine.GameObject.FindGameObjectsWithTag("post").Single().GetComponentsInChildren<TMPro.TMP_Text>()[1].text);

        for (int i = 0; i < 3; i++) world.player.Click("ok");
        Assert.StartsWith("You can also read how many times", world.Shown("mod_text"));
        for (int i = 0; i < 5; i++) world.player.Click("like_button");
        // After five likes OK is still gone, and only the sixth like brings it back.
        Assert.Null(Player.Find("ok"));
        world.player.Click("like_button");
        for (int i = 0; i < 4; i++) world.player.Click("ok");
        Assert.StartsWith("Please select one of the emotions", world.Shown("mod_text"));
        // The emotion has to be picked before done is taken.
        world.player.Click("sad");
        world.player.Click("done");
        Assert.Equal("Perfect! Click below to exit the demo!", world.Shown("mod_text"));
        world.player.Click("ok");

        Assert.Equal("wait_room", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void A_second_post_during_the_like_steps_skips_no_step()
    {
        using var world = new World("demo");
        world.player.Click("ok");
        world.player.Click("ok");
        world.player.Type("UserField", "hi there");
        world.player.Click("send");
        world.player.Type("UserField", "and again");
        // A second post arrives before the like steps start.
        world.player.Click("send");
        world.player.Click("ok");
        Assert.Equal("Let us try to Like the message now. Click it once.", world.Shown("mod_text"));
        // The lit post is the one whose highlight image has alpha above zero; it must still be the
        // first message.
        var lit = UnityEngine.GameObject.FindGameObjectsWithTag("post").Single(p => p.GetComponentsInChildren<UnityEngine.UI.Image>().Any(i => i.gameObject.name == "highlight" && i.GetComponent<UnityEngine.CanvasGroup>().alpha > 0));
        Assert.Equal("hi there", lit.GetComponentsInChildren<TMPro.TMP_Text>()[1].text);
    }

    [Fact]
    public void The_prompt_tour_goes_from_a_post_and_its_likes_to_the_feelings_popup_and_the_chat()
    {
        using var world = new World("prompt_demo");
        world.player.Click("send");
        Assert.Equal("Please type a word.", world.Shown("promptText"));
        world.player.Type("UserField", "hello");
        world.player.Click("send");
        Assert.Equal("Like a message", world.Shown("promptTitle"));

        // As in the moderator tour, the title stays on liking through five likes and moves on with
        // the sixth.
        for (int i = 0; i < 5; i++) world.player.Click("like_button");
        Assert.Equal("Like a message", world.Shown("promptTitle"));
        world.player.Click("like_button");
        Assert.Equal("Online users window", world.Shown("promptTitle"));
        Assert.True(world.Until(() => Player.Find("feelings_popup") != null, 5));
        // Done is refused until a feeling is chosen.
        Assert.False(world.player.Click("done"));
        world.player.Click("happy");
        world.player.Click("done");
        Assert.Equal("Perfect! You will now be taken to the chat! ", world.Shown("promptText"));

        // The chat scene loads within two seconds of the closing text.
        Assert.True(world.Until(() => SceneManager.GetActiveScene().name == "new_chat_ui", 2));
    }
}
