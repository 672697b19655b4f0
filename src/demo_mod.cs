/*
 * Runs the moderator-led tour of the chat window as a step machine on seq. Each OK click runs the
 * branch for the current seq, revealing, dimming or hiding panels through their CanvasGroups and
 * moving the moderator bubble. Some steps hide OK and wait for the user instead. addToFeed
 * advances seq from 1 after a post containing a letter, check_if_liked advances it once the like
 * counter reports 5, and the popup's Done button advances it through feeling_clicked. At seq 9 the
 * wait_room scene loads. The feeling buttons switch sprites by click-count parity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System.Text.RegularExpressions;

public class demo_mod : MonoBehaviour
{
    public GameObject chat_window;
    public GameObject prompt_window;
    public GameObject online_users;
    public GameObject new_chat_post;

	public GameObject feeling_popup;

    public GameObject mod;
    public TMP_Text mod_text;
    public Image like_highlight;
    /// <summary>
    /// Tour step counter raised by both OK and the user-action callbacks; a branch that neither
    /// raises it nor hides OK would repeat itself on the next click.
    /// </summary>
    public int seq;
    public Button ok;
    public Button like_button;
    public TMP_Text UserPostText;
    public TMP_InputField UserField;

    public GameObject chat_post;
    public RectTransform feedPanel;
    float update;
    /// <summary>
    /// Alternates on each check_if_liked call that sees the limit reached; seq advances only on the
    /// calls where it was false.
    /// </summary>
    public bool liked_done;

    // The 6 feeling buttons on popup
    public Button happy;
    public Button vhappy;
    public Button sad;
    public Button angry;
    public Button skull;
    public Button done;
    public Sprite onsprite;
    public Sprite offsprite;

    /// <summary>
    /// Per-feeling click counts: an odd count means the button shows onsprite, an even count means
    /// offsprite.
    /// </summary>
    public int happy_click;
    public int vhappy_click;
    public int sad_click;
    public int skull_click;
    public int angry_click;

    void Awake()
    {
        update = 0f;
    }

    void Start()
    {
        liked_done = false;

        ok.onClick.AddListener(() => {
            buttonCallBack();
        });

        // The moderator starts at its parent's local origin; later steps move it beside whichever
        // panel is being introduced.
        MoveGameObject(mod, 0, 0, 0);

        // Every tour panel starts hidden and is revealed one at a time by buttonCallBack.
        turn_off(chat_window);
        turn_off(online_users);
        turn_off(prompt_window);

		turn_off(feeling_popup);
        

        change_mod_text("Hi! I am your chat moderator. I will quickly introduce main features of this chat interface! Click Ok to proceed");


		// Feelings Callback Functions
        happy.onClick.AddListener(() => {
            buttonfeeling(happy);
        });

        vhappy.onClick.AddListener(() => {
            buttonfeeling(vhappy);
        });

        sad.onClick.AddListener(() => {
            buttonfeeling(sad);
        });

        angry.onClick.AddListener(() => {
            buttonfeeling(angry);
        });

        skull.onClick.AddListener(() => {
            buttonfeeling(skull);
        });

        done.onClick.AddListener(() => {
            buttonfeeling(done);
        });

        // Done stays disabled until activate_done runs when some feeling is first switched on;
        // switching that feeling off again does not disable it.
        done.interactable = false;
    }

    /// <summary>
    /// Sets localPosition, so x, y and z are relative to the object's parent.
    /// </summary>
    public void MoveGameObject(GameObject go, float x, float y, float z)
    {
        go.transform.localPosition = new Vector3(x, y, z);
    }

    /// <summary>
    /// The object is deactivated, so it is hidden and takes no clicks whatever the CanvasGroup
    /// flags; turn_on and turn_dim reset all three flags when reactivating it.
    /// </summary>
    private void turn_off(GameObject go)
    {
        go.SetActive(false);
        go.GetComponent<CanvasGroup>().alpha = 0f; 
        go.GetComponent<CanvasGroup>().interactable = false; 
        go.GetComponent<CanvasGroup>().blocksRaycasts = true;
    }

    /// <summary>
    /// Leaves the panel visible at 20% opacity as context while the moderator points elsewhere, and
    /// lets clicks pass through it.
    /// </summary>
    private void turn_dim(GameObject go)
    {
        go.SetActive(true);
        go.GetComponent<CanvasGroup>().alpha = 0.2f; 
        go.GetComponent<CanvasGroup>().interactable = false; 
        go.GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    private void turn_on(GameObject go)
    {
        go.SetActive(true);
        go.GetComponent<CanvasGroup>().alpha = 1f; 
        go.GetComponent<CanvasGroup>().interactable = true; 
        go.GetComponent<CanvasGroup>().blocksRaycasts = true;
    }

    private void change_mod_text(string newtext)
    {
        mod_text.text = newtext;
    }

    /// <summary>
    /// Sets the Image to opaque white; dehighlight keeps the RGB and sets alpha to 0, so the Image
    /// turns invisible rather than going back to an earlier color.
    /// </summary>
    private void highlight(GameObject go)
    {
        go.GetComponent<Image>().color = Color.white;
    }

    private void dehighlight(GameObject go)
    {
        Image img = go.GetComponent<Image>();
        img.color = new Color(img.color.r, img.color.g, img.color.b, 0f);
    }

    // The six feeling button callback function
    public void buttonfeeling(Button buttonPressed)
    {
        // Happy
        if (buttonPressed == happy)
        {
            happy_click++;

            // Click 1 and 3 switch the button on, click 2 and 4 switch it off; only switching on
            // calls activate_done. The other feelings below follow the same pattern.
            if (happy_click % 2 != 0)
            {
                happy.gameObject.GetComponent<Image>().sprite = onsprite;

                activate_done();

            }
            else
            {   
                happy.gameObject.GetComponent<Image>().sprite = offsprite;

            }

        }
        
        // Sad
        if (buttonPressed == sad)
        {
            sad_click++;

            if (sad_click % 2 != 0)
            {
                sad.gameObject.GetComponent<Image>().sprite = onsprite;

                activate_done();
            }
            else
            {
                sad.gameObject.GetComponent<Image>().sprite = offsprite;

            }

        }

        // Anger
        if (buttonPressed == angry)
        {
            angry_click++;

            if (angry_click % 2 != 0)
            {
                angry.gameObject.GetComponent<Image>().sprite = onsprite;

                activate_done();
            }
            else
            {
                angry.gameObject.GetComponent<Image>().sprite = offsprite;

            }

        }

        // Very Happy
        if (buttonPressed == vhappy)
        {
            vhappy_click++;

            if (vhappy_click % 2 != 0) 
            {
                vhappy.gameObject.GetComponent<Image>().sprite = onsprite;

                activate_done();
            }
            else
            {
                vhappy.gameObject.GetComponent<Image>().sprite = offsprite;

            }

        }

        // Appal
        if (buttonPressed == skull)
        {
            skull_click++;

            if (skull_click % 2 != 0)
            {
                skull.gameObject.GetComponent<Image>().sprite = onsprite;

                activate_done();
            }
            else
            {
                skull.gameObject.GetComponent<Image>().sprite = offsprite;

            }

        }

        // Done hands off to feeling_clicked, which closes the popup and moves the tour forward.
        if (buttonPressed == done)
        {
            feeling_clicked();
        }
    }

    public void buttonCallBack()
	{
        if (seq == 0)
        {
            turn_on(chat_window);
            change_mod_text("This is the chat window where you will see messages posted by others, like the messages and post your own message!");
            seq++;
            Debug.Log(seq);
            StartCoroutine(pause());

        }
        else if (seq == 1)
        {
            // Step 1 highlights the input field and hides OK without raising seq, so the tour
            // waits until addToFeed accepts a post, raises seq to 2 and shows OK again.
            change_mod_text("Let us go ahead and try to send a message.");

            highlight(UserField.gameObject);
            turn_off(ok.gameObject);
            StartCoroutine(pause());
        }
        else if (seq == 2)
        {
            change_mod_text("Let us try to Like the message now. Click it once.");

            // like_highlight was reassigned by addToFeed to an Image inside the new post, so this
            // lights up that post's like area.
            turn_on(like_highlight.gameObject);
            seq++;
            StartCoroutine(pause());
        }
        else if (seq == 3)
        {
            change_mod_text("You can Like a message up to 5 times. If you click it 6 times, it undoes the Likes and resets it to 0. ");

            // The like button stops accepting input while step 3 is read; step 4 re-enables it and
            // hides OK, so only check_if_liked can take seq from 4 to 5.
            like_button.gameObject.GetComponent<CanvasGroup>().interactable = false;

            seq++;
            StartCoroutine(pause());

        }
        else if (seq == 4)
        {
            change_mod_text("You can also read how many times a message has been liked by other users. Please click it at least 6 times to see how it works. ");

            like_button.gameObject.GetComponent<CanvasGroup>().interactable = true;

            turn_off(ok.gameObject);

        }
        else if (seq == 5)
        {
            // Steps 5 to 7 walk the moderator to the prompt, the online users and then the popup,
            // showing each new panel in full and dimming the one before it.
            MoveGameObject(mod, 460, 430, 0);
            turn_on(prompt_window);
            change_mod_text("This is where you will be able to see what topic to chat about.");
            turn_dim(chat_window);
            turn_on(ok.gameObject);
            seq++;
            StartCoroutine(pause());

        }
        else if (seq == 6)
        {
            turn_dim(prompt_window);
            MoveGameObject(mod, 775, -386, 0);
            turn_on(online_users);
            change_mod_text("The window will show all the users in this chat session. The green dot on the end will turn red when they logout.");
            seq++;
            StartCoroutine(pause());
        }
        else if (seq == 7)
        {
            turn_dim(online_users);
            MoveGameObject(mod, 575.55f, 387, 0);
            change_mod_text("Finally, every now and then you will be asked to report your feelings in a prompt like this.");

            StartCoroutine(pause());
            
            // The popup opens while seq becomes 8, so the next OK click gives the selection
            // instructions and hides OK; feeling_clicked then raises seq to 9.
            turn_on(feeling_popup);
            seq++;
        
        }
        else if (seq == 8)
        {

            change_mod_text("Please select one of the emotions here that best describes how you are feeling. You can click twice to deselect a feeling too.");

            turn_off(ok.gameObject);
        }
        else if (seq == 9)
        {
            // end demo and go to wait room

            SceneManager.LoadScene("wait_room");
        }
    }

    /// <summary>
    /// Waits 3 seconds in its own coroutine; callers start it without yielding on it, so the
    /// statements after each call run at once.
    /// </summary>
    IEnumerator pause()
    {
        yield return new WaitForSeconds(3);  
    }

    public void addToFeed()
    {

        Vector3 pos = new Vector3(0,0,0);

        // The post is instantiated under feedPanel before the text is checked; its first two
        // TextMeshProUGUI children receive the username and the typed text.
        new_chat_post = GameObject.Instantiate(chat_post, pos, transform.rotation);

        new_chat_post.transform.SetParent(feedPanel.transform, false);

        TMP_Text[] texts = new_chat_post.GetComponentsInChildren<TextMeshProUGUI>();

        // Accepts only text with at least one Latin letter in either case: "hi 2" passes, "42!"
        // does not.
        if (Regex.IsMatch(UserPostText.text, "[a-z]", RegexOptions.IgnoreCase) == true)
        {

            texts[0].text = DBManager.username;

            texts[1].text = UserPostText.text;

            new_chat_post.gameObject.SetActive(true);

            Image[] images;

            images = new_chat_post.GetComponentsInChildren<Image>();

            // The fifth Image in the first post's hierarchy becomes like_highlight, so the prefab's
            // child order must keep that Image in that place.
            if (seq == 1) like_highlight = images[4];

            new_chat_post.GetComponentInChildren<like_demo>().like_number_text.text = "0";

            new_chat_post.GetComponentInChildren<like_demo>().number_of_likes = 0;

            new_chat_post.GetComponentInChildren<like_demo>().post_id = 0;

            // The tag lets check_if_liked find this post, and it reads element 0 of the search
            // result, which throws if no tagged post exists yet.
            new_chat_post.tag = "post";

            UserField.text = "";

            change_mod_text("Great! Click below to move to the next step.");

            dehighlight(UserField.gameObject);

            turn_on(ok.gameObject);

            // Raises seq from 1 to 2 so the next OK click starts the like step.
            if (seq == 1) seq++;
        }
        else
        {
            change_mod_text("Please type a word!");
            UserField.text = ""; 
            Destroy(new_chat_post);
        }

    }

    public void check_if_liked()
    {
        // Reads only the first object tagged "post"; once its like_demo reports did_it_reach_5,
        // the highlight goes away and OK returns.
        if (GameObject.FindGameObjectsWithTag("post")[0].GetComponentInChildren<like_demo>().did_it_reach_5)
        {
            change_mod_text("Great! Click below to move to the next step.");
            turn_off(like_highlight.gameObject);
            turn_on(ok.gameObject);
            if (!liked_done)
            {
                seq++;
                liked_done = true;
            }
            else
            {
                liked_done = false;
            }
        }
    }

    /// <summary>
    /// Only ever enables Done; nothing in this class disables it again after Start.
    /// </summary>
    public void activate_done()
    {
        Debug.Log("working");
        done.interactable = true;
    }

    private void feeling_clicked()
	{
		turn_off(feeling_popup);

        change_mod_text("Perfect! Click below to exit the demo!");

        turn_on(ok.gameObject);

		// Raises seq from 8 to 9, so the next OK click loads wait_room.
		seq++;

		StartCoroutine(pause());
    } 

}
