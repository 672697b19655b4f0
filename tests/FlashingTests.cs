/*
 * Runs the flashing-images scenes for a registered participant. Pressing the 5 key starts five
 * images, each stored in flash.json with scene 1, and a sync entry is written before the chat
 * scene loads. The second scene ends on the exit panel and quits instead of opening a chat.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class FlashingTests
{
    [Fact]
    public void Images_are_flashed_stored_and_followed_by_the_chat()
    {
        using var world = new World();
        World.Registered(2);
        world.player.Start("flashing_imgs");
        world.player.Key(KeyCode.Alpha5);
        // The first sprite must be on the avatar box within one second of the key.
        Assert.True(world.Until(() => Player.Find("avtar_box").GetComponent<UnityEngine.UI.Image>().sprite?.name == "flash_1", 1));

        Assert.True(world.Until(() => SceneManager.GetActiveScene().name == "chat_fmri", 10));
        // Each child is a property whose single value is the stored record, which First reaches.
        var flashes = world.Get(DBManager.og_path + "flash.json").Children().Select(f => f.First).ToList();
        Assert.Equal(new[] { "flash_1", "flash_2", "flash_3", "flash_4", "flash_5" }, flashes.Select(f => (string)f["img_name"]));
        Assert.All(flashes, f => Assert.Equal(1, (int)f["scene"]));
        Assert.Single(world.Get(DBManager.og_path + "sync5.json").Children());
    }

    [Fact]
    public void After_the_chats_the_flashes_end_on_the_exit_panel()
    {
        using var world = new World();
        World.Registered(2);
        world.player.Start("flashing_imgs2");
        // Six seconds is enough for all five images and the exit panel.
        world.player.Wait(6);

        Assert.Equal("Thank you! Please take the survey.", world.Shown("exit_text"));
        Assert.Contains("Application.Quit called", world.log);
        Assert.Equal(5, world.Get(DBManager.og_path + "flash.json").Children().Count());
    }
}
