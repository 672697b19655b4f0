// The scenes of the study, built in code with the objects, components, references, blank named
// sprites and scene wiring (listeners and onValueChanged hooks) that their scripts use.
using System.Collections.Generic;
using System.Linq;
using ChatGPTWrapper;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Each builder creates the objects of one scene under a root named canvas and fills the public
/// fields of the scene's scripts with them. Names matter, since Player finds objects by name.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// A scene's position in this table is its index: Scenes.Index reports it, and Player.Start
    /// loads index 0 when no scene is named. chat_fmri, chat_exp and new_chat_ui share one builder,
    /// and the two flashing scenes differ only in the exit panel's script and survey button.
    /// </summary>
    static readonly (string name, System.Action build)[] all =
    {
        ("wait_room", WaitRoom), ("flashing_imgs", () => Flashing(false)), ("chat_fmri", Chat), ("chat_exp", Chat),
        ("flashing_imgs2", () => Flashing(true)), ("demo", Demo), ("prompt_demo", PromptDemo), ("new_chat_ui", Chat),
        ("avatar", Avatar), ("body", Body), ("mouse", Mouse), ("dropdown", Dropdown), ("friends", Friends)
    };
    /// <summary>
    /// Static, so it outlives any one Player. Scenes are registered again on each Register call,
    /// but the sceneLoaded handler that prints "scene ... loaded" is added only once.
    /// </summary>
    static bool announced;

    public static void Register()
    {
        SceneManager.RegisterScenes(all);
        if (announced) return;
        announced = true;
        SceneManager.sceneLoaded += (scene, mode) => Engine.Output("scene " + scene.name + " loaded");
    }

    /// <summary>
    /// Returns -1 for a name that is not in the table.
    /// </summary>
    public static int Index(string name) => System.Array.FindIndex(all, s => s.name == name);

    /// <summary>
    /// Every built object gets a RectTransform and is parented with worldPositionStays false. A
    /// null parent leaves it a root object, which is what puts each builder's canvas at the top of
    /// the scene.
    /// </summary>
    static GameObject Make(string name, GameObject parent = null, bool active = true)
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    static T Make<T>(string name, GameObject parent, bool active = true) where T : Component, new() =>
        Make(name, parent, active).AddComponent<T>();

    /// <summary>
    /// The CanvasGroup alpha follows the starting state: a panel built inactive also has alpha 0.
    /// Player.Show skips such a panel and everything under it until something raises the alpha,
    /// even after the panel is activated.
    /// </summary>
    static GameObject Panel(string name, GameObject parent, bool active = true)
    {
        GameObject go = Make(name, parent, active);
        go.AddComponent<CanvasGroup>().alpha = active ? 1 : 0;
        return go;
    }

    static TMP_Text Label(string name, GameObject parent, string text = "")
    {
        TMP_Text label = Make<TextMeshProUGUI>(name, parent);
        label.text = text;
        return label;
    }

    /// <summary>
    /// Sprites are blank objects known only by name; with no name the Image has no sprite, and Show
    /// reports nothing for it.
    /// </summary>
    static Image Picture(string name, GameObject parent, string sprite = null)
    {
        Image image = Make<Image>(name, parent);
        if (sprite != null) image.sprite = new Sprite(sprite);
        return image;
    }

    /// <summary>
    /// Show reports sprites from the Image added alongside the Button. The caption becomes a child
    /// label named after the button plus _text, and group adds the CanvasGroup that scripts and the
    /// checks in Player.Click work through.
    /// </summary>
    static Button MakeButton(string name, GameObject parent, string caption, bool group = false, bool active = true)
    {
        Button button = Make<Button>(name, parent, active);
        button.gameObject.AddComponent<Image>();
        if (caption != null) Label(name + "_text", button.gameObject, caption);
        if (group) button.gameObject.AddComponent<CanvasGroup>();
        return button;
    }

    static TMP_InputField Field(string name, GameObject parent)
    {
        TMP_InputField field = Make<TMP_InputField>(name, parent);
        // The text component is a child label named after the field plus _text. Show drops it
        // because its parent is an input field, so the field's text is listed once.
        field.textComponent = Label(name + "_text", field.gameObject);
        return field;
    }

    static RectTransform Area(string name, GameObject parent) => (RectTransform)Make(name, parent).transform;

    /// <summary>
    /// Always six buttons in this order. Callers take them apart by index 0 to 5 as happy, vhappy,
    /// sad, angry, skull and done, so the two lists must stay aligned.
    /// </summary>
    static List<Button> Emotions(GameObject parent) =>
        new[] { "happy", "vhappy", "sad", "angry", "skull", "done" }.Select(n => MakeButton(n, parent, n)).ToList();

    static void WaitRoom()
    {
        GameObject canvas = Make("canvas");
        var register = canvas.AddComponent<register_new>();
        register.prompt = Label("prompt", canvas, "Please choose a username and type the ID provided.");
        register.real_register = Make("real_register", canvas);
        register.name_input = Field("name_input", register.real_register);
        // Persistent listeners ignore the new value and call the script's check on every change of
        // that field's text.
        register.name_input.onValueChanged.AddPersistentListener(register, (r, v) => r.checkfor5_username());
        register.prolific_input = Field("prolific_input", register.real_register);
        register.prolific_input.onValueChanged.AddPersistentListener(register, (r, v) => r.checkfor5_prolific());
        register.submit_button = MakeButton("submit_button", register.real_register, "Submit");
        register.unregistered_icon = Picture("register_icon", canvas, "unregistered_icon");
        register.registered_icon = new Sprite("registered_icon");
        // Built inactive, so the two avatar pictures under it are missing from Find and Show until
        // it is activated.
        register.other_avtars = Make("other_avtars", canvas, false);
        Picture("avatar_xyz", register.other_avtars, "avatar_xyz");
        Picture("avatar_abc", register.other_avtars, "avatar_abc");
    }

    static void Flashing(bool after)
    {
        GameObject canvas = Make("canvas");
        var flash = canvas.AddComponent<flashing>();
        // Range(1, 5) yields 1 to 5, which gives five sprites, flash_1 to flash_5, in that order.
        flash.avtarSprites = Enumerable.Range(1, 5).Select(i => new Sprite("flash_" + i)).ToList();
        flash.image_obj = Panel("image_obj", canvas);
        flash.avtar_box = Picture("avtar_box", flash.image_obj);
        flash.exit = Panel("exit_panel", canvas, false);
        // Only the second flashing scene gets the exit script and its survey button; in the first,
        // the exit panel is empty.
        if (after)
        {
            var leave = flash.exit.AddComponent<exit>();
            Label("exit_text", flash.exit, "Thank you! Please take the survey.");
            leave.survey_button = MakeButton("survey_button", flash.exit, "Take the survey");
        }
    }

    static void Chat()
    {
        GameObject canvas = Make("canvas");
        var mod = canvas.AddComponent<time_mod>();
        var posting = canvas.AddComponent<read_postedtext_new>();
        var loading = canvas.AddComponent<load_new_msgs>();
        var replies = canvas.AddComponent<load_chat_msgs>();
        var feelings = canvas.AddComponent<feeling_slider>();
        // karmaButton is added disabled and then fetched again so its fields can be filled.
        canvas.AddComponent<karmaButton>().enabled = false;
        var karma = canvas.GetComponent<karmaButton>();
        canvas.AddComponent<SignalMonitor>();
        canvas.AddComponent<ChatGPTConversation>();
        mod.saveToDisk = canvas.AddComponent<SaveToDisk>();

        replies.avtarSprites = new[] { "avatar_anon", "avatar_xyz", "avatar_subject", "avatar_abc" }.Select(n => new Sprite(n)).ToList();
        mod.foreground_image = Picture("foreground_image", canvas, "foreground").gameObject;
        // One object is often handed to several scripts, as here and with the input field and
        // blocktext below, so every script sees the same instance.
        mod.username = replies.username = Label("username", canvas);
        mod.avtar = Picture("avtar", canvas);
        // The casts hold because Label always creates a TextMeshProUGUI.
        mod.question = (TextMeshProUGUI)Label("question", canvas);
        posting.feedPanel = loading.feedPanel = Area("feedPanel", canvas);
        replies.profilepanel = Area("profilepanel", canvas);

        TMP_InputField field = Field("UserField", canvas);
        // Both checks hang on the same field and run one after the other on each text change, in
        // the order they were added.
        field.onValueChanged.AddPersistentListener(posting, (p, v) => p.checkfor5());
        field.onValueChanged.AddPersistentListener(posting, (p, v) => p.checkforpercent());
        posting.UserField = mod.UserField = replies.UserField = field;
        posting.UserPostText = field.textComponent;

        GameObject blocktext = Make("blocktext", canvas);
        Label("blocktext_text", blocktext, "Please wait...");
        // The same wait overlay goes to three scripts here and to both like buttons of the post
        // template.
        posting.blocktext = loading.blocktext = mod.blocktext = blocktext;
        loading.canvas = canvas;

        mod.fixate = Make("fixate", canvas, false);
        Label("fixation_cross", mod.fixate, "+");
        // The moderator panel starts inactive and, being a Panel, at alpha 0; its OK button has a
        // CanvasGroup of its own.
        mod.mod = Panel("mod", canvas, false);
        mod.mod_text = Label("mod_text", mod.mod);
        mod.mod_text_avt = Label("mod_text_avt", mod.mod);
        mod.mod_avt = Picture("mod_avt", mod.mod);
        mod.ok = MakeButton("ok", mod.mod, "OK", true);
        mod.mod_button = mod.ok.gameObject;

        mod.likability = Make("likability", canvas, false);
        mod.lik_ques = Label("lik_ques", mod.likability);
        mod.lik_slider = Make<Slider>("lik_slider", mod.likability);
        // The slider range ends at 10 here and at 4 for karma below. The likability_slider script
        // and the lik_value label live on the slider's object.
        mod.lik_slider.maxValue = 10;
        mod.lik_slider.gameObject.AddComponent<likability_slider>();
        Label("lik_value", mod.lik_slider.gameObject);

        // The pause controls start inactive, and those on the pause panel also sit under a panel
        // that is inactive with alpha 0, so all of them stay out of Find until activated.
        mod.pauseButton = MakeButton("pauseButton", canvas, "Pause", active: false);
        mod.pausePanel = Panel("pausePanel", canvas, false);
        mod.resumeButton = MakeButton("resumeButton", mod.pausePanel, "Resume", active: false);
        mod.RestartCurrentChat = MakeButton("RestartCurrentChat", mod.pausePanel, "Restart chat", active: false);
        mod.RestartBlock = MakeButton("RestartBlock", mod.pausePanel, "Restart block", active: false);
        mod.GoToFirstChat = MakeButton("GoToFirstChat", mod.pausePanel, "First chat", active: false);
        mod.RestartExperiment = MakeButton("RestartExperiment", mod.pausePanel, "Restart experiment", active: false);

        feelings.feelings_panel = Panel("feelings_panel", canvas);
        List<Button> emotions = Emotions(feelings.feelings_panel);
        (feelings.happy, feelings.vhappy, feelings.sad, feelings.angry, feelings.skull, feelings.done) = (emotions[0], emotions[1], emotions[2], emotions[3], emotions[4], emotions[5]);
        feelings.onsprite = new Sprite("emotion_on");
        feelings.offsprite = new Sprite("emotion_off");

        karma.karma = Make("karma", canvas, false);
        karma.karma_ques = Label("karma_ques", karma.karma);
        karma.karma_slider = Make<Slider>("karma_slider", karma.karma);
        karma.karma_slider.maxValue = 4;

        // The post template comes from Engine.Prefab rather than Make, so it is given its
        // RectTransform here; its children are built like any scene object.
        GameObject post = Engine.Prefab("chat_post");
        post.AddComponent<RectTransform>();
        Picture("avatar", post);
        Label("name", post);
        Label("text", post);
        GameObject likes = Panel("like_button_background", post);
        // false builds dislike_button and true builds like_button. Both share the canvas, the like
        // area they sit in and blocktext, and both take their on and off sprites from their own
        // name.
        foreach (bool like in new[] { false, true })
        {
            string name = like ? "like_button" : "dislike_button";
            var button = Make<like_button_multi_clicks>(name, likes);
            button.gameObject.AddComponent<Image>().sprite = new Sprite(name + "_off");
            button.like = like;
            button.canvas = canvas;
            button.allbuttons = likes;
            button.blocktext = blocktext;
            button.like_number_text = Label("count", button.gameObject, "0");
            button.highlight = Picture("highlight", button.gameObject, "like_highlight").gameObject;
            button.img_on_click = new Sprite(name + "_on");
            button.img_off_click = new Sprite(name + "_off");
        }
        posting.chat_post = loading.chat_post = post;

        // Given to load_chat_msgs as profile_post: a Button that carries one label.
        GameObject option = Engine.Prefab("option");
        option.AddComponent<RectTransform>();
        option.AddComponent<Button>();
        Label("option_text", option);
        replies.profile_post = option;
    }

    // The post of the two tours: avatar, name, text, then the like area, whose fifth Image is the
    // like highlight.
    static GameObject TourPost(out Button likeButton, out Image highlight)
    {
        GameObject post = Engine.Prefab("chat_post");
        post.AddComponent<RectTransform>();
        Picture("avatar", post, "avatar_subject");
        Label("name", post);
        Label("text", post);
        // A plain Image with no sprite, holding the dislike picture and the like button.
        Image background = Picture("like_button_background", post);
        Picture("dislike_button", background.gameObject, "dislike_off");
        likeButton = MakeButton("like_button", background.gameObject, null, true);
        var like = likeButton.gameObject.AddComponent<like_demo>();
        like.like_number_text = Label("count", likeButton.gameObject, "0");
        highlight = Picture("highlight", likeButton.gameObject, "like_highlight");
        // The highlight's CanvasGroup starts at alpha 0, so Show leaves it out until the alpha is
        // raised.
        highlight.gameObject.AddComponent<CanvasGroup>().alpha = 0;
        like.img_on_click = new Sprite("like_on");
        like.img_off_click = new Sprite("like_off");
        return post;
    }

    static void Demo()
    {
        GameObject canvas = Make("canvas");
        var tour = canvas.AddComponent<demo_mod>();
        tour.chat_window = Panel("chat_window", canvas);
        tour.feedPanel = Area("feedPanel", tour.chat_window);
        tour.UserField = Field("UserField", tour.chat_window);
        // The input field here also carries an Image, unlike the one in the chat scenes.
        tour.UserField.gameObject.AddComponent<Image>();
        tour.UserPostText = tour.UserField.textComponent;
        // Send is wired in the scene, so clicking it calls demo_mod.addToFeed; the post's like
        // button is wired to check_if_liked in the same way.
        MakeButton("send", tour.chat_window, "Send").onClick.AddPersistentListener(tour, t => t.addToFeed());
        tour.prompt_window = Panel("prompt_window", canvas);
        // The prompt shown is the first and only demo prompt.
        Label("prompt_text", tour.prompt_window, DBManager.prompts_demo[0, 0]);
        tour.online_users = Panel("online_users", canvas);
        Label("online_user", tour.online_users, "Anon");
        tour.feeling_popup = Panel("feeling_popup", canvas);
        List<Button> emotions = Emotions(tour.feeling_popup);
        (tour.happy, tour.vhappy, tour.sad, tour.angry, tour.skull, tour.done) = (emotions[0], emotions[1], emotions[2], emotions[3], emotions[4], emotions[5]);
        tour.onsprite = new Sprite("emotion_on");
        tour.offsprite = new Sprite("emotion_off");
        tour.mod = Make("mod", canvas);
        tour.mod_text = Label("mod_text", tour.mod);
        tour.ok = MakeButton("ok", tour.mod, "OK", true);
        tour.chat_post = TourPost(out tour.like_button, out tour.like_highlight);
        tour.like_button.onClick.AddPersistentListener(tour, t => t.check_if_liked());
    }

    static void PromptDemo()
    {
        GameObject canvas = Make("canvas");
        var tour = canvas.AddComponent<read_postedtext_demo>();
        tour.feedPanel = Area("feedPanel", canvas);
        tour.UserField = Field("UserField", canvas);
        tour.UserPostText = tour.UserField.textComponent;
        MakeButton("send", canvas, "Send").onClick.AddPersistentListener(tour, t => t.addToFeed());
        tour.prompt = Panel("prompt", canvas);
        tour.promptTitle = Label("promptTitle", tour.prompt, "Send a message");
        tour.promptText = Label("promptText", tour.prompt, "Type a message and click Send.");
        tour.icon = Picture("icon", tour.prompt, "icon_message");
        tour.right_icon = new Sprite("icon_right");
        tour.feelings_popup = Panel("feelings_popup", canvas);
        var popup = tour.feelings_popup.AddComponent<feelings_demo>();
        List<Button> emotions = Emotions(tour.feelings_popup);
        (popup.happy, popup.vhappy, popup.sad, popup.angry, popup.skull, popup.done) = (emotions[0], emotions[1], emotions[2], emotions[3], emotions[4], emotions[5]);
        // Take(5) leaves out done, so each of the five feelings calls activate_done, and done
        // itself gets no listener here.
        foreach (Button emotion in emotions.Take(5)) emotion.onClick.AddPersistentListener(popup, p => p.activate_done());
        popup.prompt = tour.prompt;
        popup.promptText = tour.promptText;
        tour.chat_post = TourPost(out Button like, out Image highlight);
        like.onClick.AddPersistentListener(tour, t => t.check_if_liked());
    }

    static void Avatar()
    {
        GameObject canvas = Make("canvas");
        var avatar = canvas.AddComponent<select_avtar>();
        avatar.welcometext = Label("welcometext", canvas);
        avatar.userAvtar = new Sprite("avatar_subject");
        GameObject panel = Panel("avtarpanel", canvas);
        Picture("avatar_1", panel, "avatar_xyz");
        Picture("avatar_2", panel, "avatar_abc");
        // The script receives CanvasGroups rather than objects; the panel and both buttons each
        // carry one.
        avatar.avtarpanel = panel.GetComponent<CanvasGroup>();
        Button choose = MakeButton("avtarbutton", canvas, "Choose your avatar", true);
        choose.onClick.AddPersistentListener(avatar, a => a.displayavtar_func());
        avatar.avtarbutton = choose.GetComponent<CanvasGroup>();
        avatar.main_menubutton = MakeButton("main_menubutton", canvas, "Main menu", true).GetComponent<CanvasGroup>();
    }

    static void Body()
    {
        GameObject camera = Make("Main Camera");
        // The MainCamera tag is what Unity's Camera.main looks up.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        GameObject canvas = Make("canvas");
        var body = canvas.AddComponent<click_body>();
        body.start = MakeButton("start", canvas, "Start", true);
        body.done = MakeButton("done", canvas, "Done", true);
        CanvasGroup done = body.done.GetComponent<CanvasGroup>();
        (done.alpha, done.interactable, done.blocksRaycasts) = (0, false, false);
        body.uiImageObject = MakeButton("body", canvas, null, true).gameObject;
        body.uiImageObject.GetComponent<Image>().sprite = new Sprite("body");
        CanvasGroup image = body.uiImageObject.GetComponent<CanvasGroup>();
        (image.interactable, image.blocksRaycasts) = (false, false);
    }

    static void Mouse()
    {
        GameObject canvas = Make("canvas");
        var mouse = canvas.AddComponent<open_mouse>();
        mouse.directions = Panel("directions", canvas);
        Label("directions_text", mouse.directions, "Move the mouse to the option you choose and click it.");
        mouse.ok = MakeButton("ok", mouse.directions, "OK");
        mouse.mouse = Panel("mouse", canvas);
        MakeButton("option1", mouse.mouse, "Option 1");
        MakeButton("option2", mouse.mouse, "Option 2");
    }

    static void Dropdown()
    {
        GameObject canvas = Make("canvas");
        var sample = canvas.AddComponent<DropdownSample>();
        var text = (TextMeshProUGUI)Label("text", canvas);
        var without = Make<TMP_Dropdown>("dropdownWithoutPlaceholder", canvas);
        var with = Make<TMP_Dropdown>("dropdownWithPlaceholder", canvas);
        // Only the dropdown with a placeholder starts at value -1.
        with.value = -1;
        // The sample's three fields are not public, so they are set by name through reflection. A
        // name that matches no such field makes GetField return null and SetValue throw.
        foreach (var (field, value) in new (string, object)[] { ("text", text), ("dropdownWithoutPlaceholder", without), ("dropdownWithPlaceholder", with) })
            typeof(DropdownSample).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(sample, value);
        MakeButton("button", canvas, "Show selection").onClick.AddPersistentListener(sample, s => s.OnButtonClick());
    }

    static void Friends()
    {
        GameObject canvas = Make("canvas");
        Toggle toggle = Make<Toggle>("friend_toggle", canvas);
        Label("friend_label", toggle.gameObject, "Friend");
        var friend = toggle.gameObject.AddComponent<add_friend>();
        friend.friend_id = 7;
        // Player.Click on friend_toggle flips isOn, and the listener on onValueChanged then calls
        // toggled_friend, ignoring the new value.
        toggle.onValueChanged.AddPersistentListener(friend, (f, on) => f.toggled_friend());
    }
}
