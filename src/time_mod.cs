/*
 * Runs one participant's session in a chat study scene. It shows each topic prompt, times the
 * chat, then runs the feeling and likability ratings, the block breaks and the exit screen, moving
 * through phases held in the task string. The subject instance (user_id equal to subj_id) owns the
 * schedule: it advances prompt_id and the per-category counters in DBManager and writes them to a
 * shared done record. A partner instance polls that record every frame while chatting and follows
 * it. Pausing, restarting a chat or block, and moving to another room all rewrite that same
 * record, and showing or hiding any panel posts a sync record.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using System;
using UnityEngine.SceneManagement;
using Proyecto26;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

public class time_mod : MonoBehaviour
{
    /// <summary>
    /// Current phase. This class sets it to prompt, chat, feels, slider, break, fixate, pause or
    /// exit, and Update and OnGUI branch on it.
    /// </summary>
    public string task = "prompt";

    /// <summary>
    /// Used by sendDbEventManager to write the event log to disk before it is uploaded.
    /// </summary>
    public SaveToDisk saveToDisk;

    /// <summary>
    /// SendToDB holds this true for two seconds, and OnGUI ignores Return while it is set, so one
    /// question cannot record a second final value.
    /// </summary>
    private bool isSendingData = false;

    /// <summary>
    /// GetServerTime sets this only when a response arrives. Sync waits on it through
    /// servertimedone.
    /// </summary>
    private bool servertime = false;

    /// <summary>
    /// Raw response text from the server time request. It is passed unchanged into partner sync
    /// records.
    /// </summary>
    private string unixtime;

    /// <summary>
    /// Set by the error callback in check_room and by the callbacks in read_db and read_room. The
    /// room search loops wait on it, and change_chat and change_chat_block clear it first.
    /// </summary>
    private bool roomfound = false;

    public GameObject mod;
    public TMP_Text mod_text;

    public TMP_Text mod_text_avt;
    public Image mod_avt;

    public Button ok;

    public GameObject mod_button;
    public TMP_InputField UserField;
    public GameObject foreground_image;


    /// <summary>
    /// Realtime clock value when the current chat started. The countdown in Update is measured from
    /// it.
    /// </summary>
    public float begin_time;

    public float current_time;

    /// <summary>
    /// Seconds left in the chat, recomputed each frame in Update while task is chat.
    /// </summary>
    public float time_left;

    public TextMeshProUGUI question;

    private string prompt;

    /// <summary>
    /// Realtime at the moment pause ran. resume subtracts it to get the length of the pause.
    /// </summary>
    private float pause_t0;

    /// <summary>
    /// Phase that was active before pausing, restored by resume.
    /// </summary>
    private string pause_task;

    /// <summary>
    /// For a partner, the last pid read from the shared record. Update compares it with prompt_id
    /// to see that the subject has moved on. read_db treats 100 as not yet known.
    /// </summary>
    public int scene;

    public TMP_Text username;

    public Image avtar;

    private bool exitdone = false;

    public GameObject likability;

    public TMP_Text lik_ques;

    public Slider lik_slider;

    private bool done = false;

    /// <summary>
    /// Likability question number: 1 for the first question and 2 for the second. It is stored in
    /// every Likability record.
    /// </summary>
    private int order;

    /// <summary>
    /// Category of the current prompt. It is the row of DBManager.prompts and the slot of
    /// DBManager.ids in use, and after_chat increments that slot.
    /// </summary>
    private int index;


    /// <summary>
    /// Parallel to times. Each arrow key press adds the slider value, with -1000 marking a
    /// question's start and 1000 its confirmation.
    /// </summary>
    public List<float> likes;

    public List<float> times;

    public GameObject blocktext;


    public GameObject fixate;

    public GameObject pausePanel;

    public Button pauseButton;

    public Button resumeButton;

    public Button GoToFirstChat;

    public Button RestartCurrentChat;

    public Button RestartBlock;

    public Button RestartExperiment;

    /// <summary>
    /// Set when key 5 is pressed during a break while no signal is active. breaktime waits on it,
    /// and Next clears it.
    /// </summary>
    public bool fivedone;

    /// <summary>
    /// Set by LeftShift during a break. It is the last gate before Next runs.
    /// </summary>
    public bool ready;

    private int room;

    private bool room_sent = false;

    private bool roomchanged = false;

    /// <summary>
    /// Seconds spent paused during the current chat. start_chat resets it, and the subject's
    /// countdown adds it back.
    /// </summary>
    public float pause_time;

    /// <summary>
    /// Set by updatedb and cleared by pause. The room-search paths wait on it before changing
    /// scene.
    /// </summary>
    private bool updated;

    private bool reload;


    /// <summary>
    /// GlobalTime at the start and end of whichever event is being timed. The prompt, likability,
    /// break and key-5 events share these fields.
    /// </summary>
    private float t0;
    private float t1;

    /// <summary>
    /// Realtime counterparts of t0 and t1, logged alongside them.
    /// </summary>
    private float t0_time;
    private float t1_time;

    void Start()
    {

        updated = false;
        DBManager.pause = false;
        username.text = DBManager.username;

        // user_id 100 uses sprite 0. Every other id indexes avtarSprites directly.
        if (DBManager.user_id != 100)
        {
            avtar.sprite = this.gameObject.GetComponent<load_chat_msgs>().avtarSprites[DBManager.user_id];
        }
        else
        {
            avtar.sprite = this.gameObject.GetComponent<load_chat_msgs>().avtarSprites[0];
        }


        // Only the subject outside demo mode gets pause controls. add_listener wires the buttons
        // one second later.
        if ((DBManager.user_id == DBManager.subj_id) && !DBManager.demo)
        {
            turn_off(pausePanel);
            pauseButton.gameObject.SetActive(true);
            StartCoroutine(add_listener());
        }

        foreground_image.SetActive(true);

        StartCoroutine(firstFixate());
    }

    /// <summary>
    /// The subject sees the fixation cross for a random 2 to 6 seconds, and it is logged against
    /// the current block. Every instance then hooks the OK button to start_chat and shows the first
    /// prompt through next_prompt.
    /// </summary>
    private IEnumerator firstFixate()
    {
        if (DBManager.user_id == DBManager.subj_id)
        {
            fixate.SetActive(true);

            // These locals shadow the t0_time and t1_time fields, so the prompt timing fields are
            // left untouched.
            float t0_ = TimeManager.Instance.GlobalTime;
            float t0_time = Time.realtimeSinceStartup;

            float t = UnityEngine.Random.Range(2f, 6f);
            yield return new WaitForSeconds(t);

            fixate.SetActive(false);

            float t1_ = TimeManager.Instance.GlobalTime;
            float t1_time = Time.realtimeSinceStartup;

            EventManager.Instance.LogEvent(DBManager.block, "fixate", "nan", t0_, t1_, t0_time, t1_time);
        }

        ok.onClick.AddListener(() => start_chat());

        next_prompt();
    }

    /// <summary>
    /// Ends a chat: clears the input, advances or adopts the prompt position, resets per-chat
    /// values, removes the chat posts and opens the feeling slider.
    /// </summary>
    private IEnumerator after_chat()
    {
        task = "feels";

        UserField.DeactivateInputField();
        UserField.text = "";

        DBManager.last_post_id = 0;

        if (DBManager.user_id == DBManager.subj_id)
        {
            // The subject advances the overall position and the counter of the category just used,
            // then publishes them. A partner's Update sees the new pid and ends its own chat.
            DBManager.prompt_id = DBManager.prompt_id + 1;
            DBManager.ids[index] = DBManager.ids[index] + 1;
            StartCoroutine(updatedb(DBManager.prompt_id));
        }
        else if ((DBManager.user_id != DBManager.subj_id) && !DBManager.demo)
        {
            // A partner takes the pid that Update read from the shared record.
            DBManager.prompt_id = scene;
        }

        DBManager.last_t = 0;

        yield return new WaitForSecondsRealtime(0.5f);


        foreground_image.SetActive(true);

        // Same starting list that start_chat assigns, so each chat begins with identical values.
        DBManager.karma_dis = new List<int> { 0, 2, 4, 0, 2, 4 };

        foreground_image.SetActive(true);

        // destroy chat posts


        GameObject[] go = GameObject.FindGameObjectsWithTag("post");
        // Every object tagged post is destroyed, so the next chat starts empty.
        if (go.Length != 0)
        {
            foreach (GameObject goo in go)
            {
                Destroy(goo);
            }
        }

        StartCoroutine(this.gameObject.GetComponent<feeling_slider>().open_feelings());
    }

    /// <summary>
    /// Polls the shared done record once a second while scene is still 100, then adopts the pid
    /// found and reloads the active scene. The request callback runs asynchronously, so scene can
    /// change one or more loop turns after its request.
    /// </summary>
    private IEnumerator read_db()
    {

        while (scene == 100)
        {
            yield return new WaitForSeconds(1f);
            RestClient.Get<Chatdone>(DBManager.main_path + "done/.json").Then(response =>
            {
                if (response != null)
                    {
                        scene = response.pid;
                        
                    }

                    if (response != null && DBManager.chatroom != response.room)
                    {
                        DBManager.chatroom = response.room;
                        roomfound = true;
                    }
            });
        }

        foreground_image.SetActive(false);

        DBManager.prompt_id = scene;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);

        yield return null;
    }

    /// <summary>
    /// Remembers task so resume can restore it, stamps the pause start, covers the screen and
    /// writes room 0 to the shared record. A partner's Update skips room 0, so partners keep their
    /// room.
    /// </summary>
    private IEnumerator pause()
    {
        updated = false;
        pause_task = task;
        task = "pause";
        DBManager.pause = true;
        pause_t0 = Time.realtimeSinceStartup;
        foreground_image.SetActive(true);
        turn_on(pausePanel);

        yield return StartCoroutine(updatedb(DBManager.prompt_id));
        yield return send_room(0, DBManager.ids[0], DBManager.ids[1]);

        pauseButton.gameObject.SetActive(false);
        resumeButton.gameObject.SetActive(true);
        RestartCurrentChat.gameObject.SetActive(true);
        RestartBlock.gameObject.SetActive(true);

        yield return null;
    }

    private IEnumerator add_listener()
    {
        yield return new WaitForSeconds(1f);

        // Each button gets two listeners: the action itself and a Send_pause record naming the
        // button.
        pauseButton.onClick.AddListener(() => StartCoroutine(pause()));
        pauseButton.onClick.AddListener(() => StartCoroutine(Send_pause("pause")));

        resumeButton.onClick.AddListener(() => StartCoroutine(resume()));
        resumeButton.onClick.AddListener(() => StartCoroutine(Send_pause("resume")));

        // Restarting the chat keeps the current prompt and counters and only moves the pair to a
        // newly found room.
        RestartCurrentChat.onClick.AddListener(() => StartCoroutine(change_chat(DBManager.prompt_id, 100, true, DBManager.ids[0], DBManager.ids[1])));
        RestartCurrentChat.onClick.AddListener(() => StartCoroutine(Send_pause("restart_chat")));

        // The block restart targets prompt block * block_id. For example, block 1 with block_id 5
        // gives prompt 5.
        RestartBlock.onClick.AddListener(() => StartCoroutine(change_chat_block((DBManager.block * DBManager.block_id), 100, true)));
        RestartBlock.onClick.AddListener(() => StartCoroutine(Send_pause("restart_block")));


        yield return null;
    }

/// <summary>
/// Posts the button name, the current prompt and the realtime clock to pauseEvents. The post is not
/// waited on.
/// </summary>
private IEnumerator Send_pause(string button)
    {
        Pause P = new Pause(button, DBManager.prompt_id, Time.realtimeSinceStartup);

        RestClient.Post<Pause>(DBManager.og_path + "pauseEvents/.json", P);

        yield return null;
    }

    /// <summary>
    /// Writes the real room back, uncovers the screen and, one second later, clears the pause flag.
    /// The whole pause, including that second, is then added to pause_time. For example, a pause
    /// stamped at 100 s that ends at 131 s adds 31 s.
    /// </summary>
    private IEnumerator resume()
    {

        yield return send_room(DBManager.chatroom, DBManager.ids[0], DBManager.ids[1]);

        turn_off(pausePanel);
        pauseButton.gameObject.SetActive(true);
        foreground_image.SetActive(false);

        yield return new WaitForSeconds(1f);

        DBManager.pause = false;
        pause_time = pause_time + Time.realtimeSinceStartup - pause_t0;

        task = pause_task;
        yield return null;
    }

    /// <summary>
    /// Rewinds the current category's counter to the start of its block, then loads scene with
    /// new_id published. When path is true it first searches for a free room; otherwise it keeps
    /// the current room. A scene of 100 means reloading the active scene.
    /// </summary>
    private IEnumerator change_chat_block(int new_id, int scene, bool path)
    {
        roomfound = false;
        turn_off(pausePanel);
        pauseButton.gameObject.SetActive(true);


        // With block_id 5 and prompt_id 7 the offset is 7 % 5 = 2, so that counter drops by 2.
        // Only the counter of the current prompt's category is rewound.
        if (DBManager.order1[DBManager.prompt_id] == 0)
        {
            DBManager.ids[0] = DBManager.ids[0] - (DBManager.prompt_id % DBManager.block_id);
        }
        else
        {
            DBManager.ids[1] = DBManager.ids[1] - (DBManager.prompt_id % DBManager.block_id);
        }



        if (path)
        {
            // loop_rooms may end without finding a room, so the whole scan repeats with a
            // one-second gap until one is found.
            while (roomfound == false)
            {
                yield return StartCoroutine(loop_rooms());
                yield return new WaitForSeconds(1.0f);
            }

            yield return new UnityEngine.WaitUntil(() => roomfound);

            DBManager.prompt_id = new_id;
            yield return StartCoroutine(updatedb(DBManager.prompt_id));
            yield return new UnityEngine.WaitUntil(() => updated);

            yield return new WaitForSeconds(5f);


            if (scene != 100)
            {
                SceneManager.LoadScene(scene);
            }
            else
            {
                // reload makes next_prompt skip the break in the reloaded scene, and getprompt
                // clears it.
                DBManager.reload = true;
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            }
        }
        else
        {
            DBManager.prompt_id = new_id;
            yield return StartCoroutine(updatedb(DBManager.prompt_id));
            yield return send_room(DBManager.chatroom, DBManager.ids[0], DBManager.ids[1]);

            yield return new WaitForSeconds(5f);

            if (scene != 100)
            {
                SceneManager.LoadScene(scene);
            }
            else
            {
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            }
        }

        yield return null;
    }

    /// <summary>
    /// Same flow as change_chat_block, except that the two counters are set directly from id1 and
    /// id2 instead of being rewound.
    /// </summary>
    private IEnumerator change_chat(int new_id, int scene, bool path, int id1, int id2)
    {
        roomfound = false;
        turn_off(pausePanel);
        pauseButton.gameObject.SetActive(true);

        DBManager.ids[0] = id1;
        DBManager.ids[1] = id2;

        if (path)
        {
            while (roomfound == false)
            {
                yield return StartCoroutine(loop_rooms());
                yield return new WaitForSeconds(1.0f);
            }

            yield return new UnityEngine.WaitUntil(() => roomfound);

            DBManager.prompt_id = new_id;
            yield return StartCoroutine(updatedb(DBManager.prompt_id));
            yield return new UnityEngine.WaitUntil(() => updated);

            yield return new WaitForSeconds(5f);


            if (scene != 100)
            {
                SceneManager.LoadScene(scene);
            }
            else
            {
                DBManager.reload = true;
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            }
        }
        else
        {
            DBManager.prompt_id = new_id;
            yield return StartCoroutine(updatedb(DBManager.prompt_id));
            yield return send_room(DBManager.chatroom, id1, id2);

            yield return new WaitForSeconds(5f);

            if (scene != 100)
            {
                SceneManager.LoadScene(scene);
            }
            else
            {
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            }
        }

        yield return null;
    }

    /// <summary>
    /// Public entry that starts the two likability questions.
    /// </summary>
    public void open_slider()
    {
        StartCoroutine(Likable());
    }

    /// <summary>
    /// After a random 3 to 5 second delay, asks two questions in turn on the slider. Each answer is
    /// logged, and the events are uploaded before the next prompt is shown.
    /// </summary>
    private IEnumerator Likable()
    {

        float t_ = UnityEngine.Random.Range(3f, 5f);
        yield return new WaitForSeconds(t_);

        task = "slider";
        likability.SetActive(true);

        string[] questions = new string[] {"how much did you like the other user?", "how much do you think they liked you?"};
        order = 0;

        foreach (var question in questions)
        {
            likability.SetActive(true);

            t0 = TimeManager.Instance.GlobalTime;
            t0_time = Time.realtimeSinceStartup;
            lik_ques.text = question;
            // The slider starts at 5 for each question, and OnGUI moves it by 1 per arrow key.
            lik_slider.value = 5;

            order++;
            done = false;
            // The lists are cleared at each question start, so the trace holds only that question.
            // The -1000 sentinel records when the question appeared.
            times.Clear();
            likes.Clear();
            times.Add(Time.realtimeSinceStartup);
            likes.Add(-1000f);

            yield return new UnityEngine.WaitUntil(() => done);

            float like = lik_slider.value;

            t1 = TimeManager.Instance.GlobalTime;
            t1_time = Time.realtimeSinceStartup;

            likability.SetActive(false);

            // Both events are logged against prompt_id - 1, because after_chat has already
            // advanced prompt_id.
            if (order == 1)
            {
                EventManager.Instance.LogEvent(DBManager.prompt_id - 1, "likability", like.ToString(), t0, t1, t0_time, t1_time);
            }

            else
            {
                EventManager.Instance.LogEvent(DBManager.prompt_id - 1, "likabilityRev", like.ToString(), t0, t1, t0_time, t1_time);
                        
            }

            float t = UnityEngine.Random.Range(3f, 5f);
            yield return new WaitForSecondsRealtime(t);
        }


        yield return null;

        likability.SetActive(false);
        // Events are saved, uploaded and cleared before next_prompt runs.
        yield return StartCoroutine(sendDbEventManager());

        next_prompt();
    }


    /// <summary>
    /// Saves the event log to disk, uploads it, then clears it, with one-second gaps. Clearing
    /// happens only after the upload coroutine finishes.
    /// </summary>
    private IEnumerator sendDbEventManager()
    {
        saveToDisk.SaveEvents();

        yield return new WaitForSeconds(1f);

        yield return StartCoroutine(EventManager.Instance.SendDataToFirebase());

        yield return new WaitForSeconds(1f);
        EventManager.Instance.ClearEvents();
    }



    /// <summary>
    /// Posts one Likability record per recorded entry. All records share the current prompt id and
    /// one new likabilityEventID, and order says which question they belong to. The order1 and
    /// order2 values come from prompt_id - 1, the prompt just chatted about.
    /// </summary>
    private IEnumerator send_to_db()
        {
            string p_id = DBManager.prompt_id.ToString();
            int ind = 0;
            DBManager.likabilityEventID = DBManager.likabilityEventID + 1;

            foreach (var time in times)
            {
                Likability likab = new Likability(DBManager.prolific, likes[ind], times[ind], order, DBManager.prompt_id, DBManager.order1[DBManager.prompt_id-1], DBManager.order2[DBManager.prompt_id-1], DBManager.likabilityEventID);
                RestClient.Post<Likability>(DBManager.og_path + "likability/" + p_id + ".json", likab);
                ind = ind + 1;
            }

            // The loop above posts synchronously, so ind already equals times.Count and this wait
            // ends at once before the lists are cleared.
            yield return new UnityEngine.WaitUntil(() => ind == times.Count);

            times.Clear();
            likes.Clear();
            yield return null;
        }
    
    /// <summary>
    /// For the subject, a break follows every block_id prompts unless the scene was reloaded by a
    /// restart. With block_id 5, prompt_id 5 or 10 goes to breaktime and 6 goes to getprompt. At
    /// prompt 0, and for partners, the prompt always comes next.
    /// </summary>
    public void next_prompt()

    {
        if (DBManager.prompt_id > 0)
        {
            if (DBManager.subj_id == DBManager.user_id)
            {
                if (DBManager.prompt_id % DBManager.block_id == 0 && !DBManager.reload)

                {
                
                    StartCoroutine(breaktime());
                }
  
                else
                {
                    getprompt();
                    
                }

            }
            else
            {
                getprompt();
            }

        }
        else
        {
            getprompt();
        }

    }

    /// <summary>
    /// While prompts remain, shows the next topic panel. Once prompt_id reaches the length of
    /// order1, the exit message is shown a single time.
    /// </summary>
    private void getprompt()
    {

        if (DBManager.order1.Count() > DBManager.prompt_id)
        {
            task = "prompt";
            //// get chat prompt
            index = DBManager.order1[DBManager.prompt_id];
            int chat_ind = DBManager.ids[index];
            prompt = DBManager.prompts[index, chat_ind];

            if (DBManager.order2[DBManager.prompt_id] == 0)
            {
                DBManager.neg_stance = true;
            }
            else
            {
                DBManager.neg_stance = false;
            }

            if (DBManager.reload)
            {
                // Clearing reload here restores the normal break check for later prompts.
                DBManager.reload = false;
            }
            //// display



            string pre = "You will be chatting on the question: ";

            change_mod_text(pre + prompt);
            float t = UnityEngine.Random.Range(1f, 3f);
            // This only waits inside its own coroutine; getprompt carries on straight away.
            StartCoroutine(pause(t));
            turn_on(mod);
            turn_on(mod_button);

            // Start of the prompt event, which start_chat closes and logs.
            t0 = TimeManager.Instance.GlobalTime;
            t0_time = Time.realtimeSinceStartup;

            // The subject publishes the position and the prompt order so that partners and the
            // record follow.
            if (DBManager.user_id == DBManager.subj_id)
            {
                StartCoroutine(updatedb(DBManager.prompt_id));
                StartCoroutine(update_order());
            }


        }
        else
        {
            if (!exitdone)
            {
                task = "exit";
                string exittext = "Thank you for participating! The chats in this session are now over.";
                exitdone = true;
                change_mod_text(exittext);
                turn_on(mod);
                turn_off(mod_button);
                StartCoroutine(exit());
            }
        }
    }


    /// <summary>
    /// Waits t seconds. Only a caller that yields on it, as Next does, is delayed.
    /// </summary>
    private IEnumerator pause(float t)
    {
        yield return new WaitForSeconds(t);
    }

    /// <summary>
    /// After five seconds only the subject moves to the flashing_imgs2 scene; partners stay on the
    /// exit message.
    /// </summary>
    private IEnumerator exit()
    {

        exitdone = true;

        yield return new WaitForSeconds(5f);

        if (DBManager.user_id == DBManager.subj_id)
        {
            SceneManager.LoadScene("flashing_imgs2");

        }
    }

    /// <summary>
    /// Shows the break panel without an OK button, and it stays until the SignalMonitor reports no
    /// active signal and has disabled itself. The break end is logged against the block, then it
    /// waits for key 5, one second, and LeftShift, in that order, before starting Next.
    /// </summary>
    private IEnumerator breaktime()
    {
        foreground_image.SetActive(true);

        task = "break";
        string pre = "Break time.";

        change_mod_text(pre);
        turn_on(mod);

        t0 = TimeManager.Instance.GlobalTime;
        t0_time = Time.realtimeSinceStartup;

        turn_off(mod_button);

        GetComponent<SignalMonitor>().StartMonitoring();
        yield return new UnityEngine.WaitUntil(() => !GetComponent<SignalMonitor>().signalActive && !GetComponent<SignalMonitor>().enabled);

        GetComponent<SignalMonitor>().StopMonitoring();
        GetComponent<SignalMonitor>().enabled = false;

        turn_off(mod);
        t1 = TimeManager.Instance.GlobalTime;
        t1_time = Time.realtimeSinceStartup;
        EventManager.Instance.LogEvent(DBManager.block, "endOfBlockPrompt", "nan", t0, t1, t0_time, t1_time);

        yield return new UnityEngine.WaitUntil(() => fivedone);
        yield return new WaitForSecondsRealtime(1f);
        yield return new UnityEngine.WaitUntil(() => ready);
        StartCoroutine(Next());
    }

    /// <summary>
    /// Advances the block, clears the break gates, shows a 2 to 6 second fixation logged under the
    /// new block, then calls getprompt directly, skipping the break check in next_prompt.
    /// </summary>
    private IEnumerator Next()
    {
        task = "fixate";
        DBManager.block = DBManager.block + 1;

        fivedone = false;
        ready = false;

        float t00 = TimeManager.Instance.GlobalTime;
        float t0_time = Time.realtimeSinceStartup;


        fixate.SetActive(true);

        float t = UnityEngine.Random.Range(2f, 6f);
        yield return StartCoroutine(pause(t));

        fixate.SetActive(false);

        float t11 = TimeManager.Instance.GlobalTime;
        float t1_time = Time.realtimeSinceStartup;
        EventManager.Instance.LogEvent(DBManager.block, "fixate", "nan", t00, t11, t0_time, t1_time);

        getprompt();



    }


    /// <summary>
    /// Closes the prompt panel and logs the prompt event from panel display to now. It resets
    /// pause_time and karma_dis, enables the message components and starts the chat clock.
    /// </summary>
    private void start_chat()
    {

        turn_off(mod);

        t1 = TimeManager.Instance.GlobalTime;
        t1_time = Time.realtimeSinceStartup;
        EventManager.Instance.LogEvent(DBManager.prompt_id, "prompt", prompt, t0, t1, t0_time, t1_time);

        pause_time = 0f;

        DBManager.karma_dis = new List<int> { 0, 2, 4, 0, 2, 4 };

        UserField.text = "";
        this.gameObject.GetComponent<load_new_msgs>().enabled = true;
        this.gameObject.GetComponent<read_postedtext_new>().enabled = true;
        blocktext.SetActive(false);

        question.text = prompt;
        foreground_image.SetActive(false);

        if (DBManager.user_id != 100)
        {
            // A partner takes on a persona chosen by neg_stance: user_id 3 and Anonymous ABC for
            // negative, user_id 1 and Anonymous XYZ otherwise. The conversation component is reset
            // with an instruction matching that stance, and objects tagged options are removed.
            if (DBManager.user_id != DBManager.subj_id)
            {
                this.GetComponent<load_new_msgs>().read_posts_fromdb_update2();

                if (DBManager.neg_stance)
                {
                    // These ids match the avatars the subject sees in change_mod_text: index 3 for
                    // the negative stance and 1 for the positive.
                    DBManager.user_id = 3;
                    DBManager.username = "Anonymous ABC";
                    string s = "you are chatting with another user on the question:" + prompt + "be unfriendly with the user and disagree with their beliefs. you can be hostile, sarcastic, and mean. Infer their personality based on their beliefs and develop your personality to be opposite to theirs. stay consistent in your beliefs and personality traits. engage in a natural, online-based conversation. do not use emojis. stay informal without focusing on grammar and punctuation. limit words to 10. ";
                    this.GetComponent<ChatGPTWrapper.ChatGPTConversation>()._initialPrompt = s;
                    this.GetComponent<ChatGPTWrapper.ChatGPTConversation>().ResetChat(s);

                    GameObject[] go = GameObject.FindGameObjectsWithTag("options");
                    if (go.Length != 0)
                    {
                        foreach (GameObject goo in go)
                        {
                            Destroy(goo);
                        }
                    }
                }
                else if (!DBManager.neg_stance)
                {
                    DBManager.user_id = 1;
                    DBManager.username = "Anonymous XYZ";
                    string s = "you are chatting with another user on the question:" + prompt + " be friendly with the user and agree with their beliefs. Infer their personality based on their beliefs and develop your personality to be similar to theirs and stay consistent in your beliefs and personality traits. engage in a natural, online-based conversation. stay informal without focusing on grammar and punctuation.do not use emojis. limit words to 10. ";
                    this.GetComponent<ChatGPTWrapper.ChatGPTConversation>()._initialPrompt = s;
                    this.GetComponent<ChatGPTWrapper.ChatGPTConversation>().ResetChat(s);

                    GameObject[] go = GameObject.FindGameObjectsWithTag("options");
                    if (go.Length != 0)
                    {
                        foreach (GameObject goo in go)
                        {
                            Destroy(goo);
                        }
                    }

                }
                username.text = DBManager.username;
                avtar.sprite = this.gameObject.GetComponent<load_chat_msgs>().avtarSprites[DBManager.user_id];
            }
            task = "chat";
            begin_time = Time.realtimeSinceStartup;

            // chat_time is in minutes, so 3 gives 180 seconds.
            time_left = (DBManager.chat_time * 60);

        }

        task = "chat";
        begin_time = Time.realtimeSinceStartup;
        time_left = (DBManager.chat_time * 60);

        // read_postedtext_new gets the same chat start times.
        this.gameObject.GetComponent<read_postedtext_new>().t0 = TimeManager.Instance.GlobalTime;
        this.gameObject.GetComponent<read_postedtext_new>().t0_time = Time.realtimeSinceStartup;
    }
    private void Update()
    {
        // Return starts the chat while the prompt panel shows, but not on the break or exit panel.
        if (mod.activeSelf && task != "break" && task != "exit")
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                start_chat();
                turn_off(mod);
            }
        }


        // A partner reads the shared record every frame while chatting. A pid different from
        // prompt_id means the subject has finished, and a new nonzero room means a move; either
        // ends the chat. The callback is asynchronous, so the checks below see values from earlier
        // responses.
        if (DBManager.user_id != DBManager.subj_id && DBManager.user_id != 100)
        {
            if (task == "chat")
            {
                RestClient.Get<Chatdone>(DBManager.main_path + "done/.json").Then(response =>
                {
                    scene = response.pid;
                    DBManager.ids[0] = response.id1;
                    DBManager.ids[1] = response.id2;

                    if (response.room != DBManager.chatroom && response.room != 0)
                    {
                        roomchanged = true;
                        DBManager.chatroom = response.room;
                    }
                });

                if (scene != DBManager.prompt_id)
                {
                    DBManager.prompt_id = scene;

                    //// brief feeling prompt

                    StartCoroutine(after_chat());
                    task = "feels";
                }
                else if (roomchanged)
                {
                    DBManager.prompt_id = scene;
                    // The database path is rebuilt from the new room number before the chat ends.
                    DBManager.og_path = DBManager.path_prefix + DBManager.chatroom.ToString() + ".firebaseio.com/";
                    DBManager.path = DBManager.og_path;
                    roomchanged = false;
                    StartCoroutine(after_chat());
                    task = "feels";
                }



            }


        }
        else if (DBManager.user_id == DBManager.subj_id)
        {

            if (task == "chat")
            {

                // For the subject, time_left is the chat length minus elapsed time plus pause
                // time. For example, chat_time 3 with 200 s elapsed and 30 s paused gives 10.
                // time_passed rounds elapsed minutes, so 100 s gives 2.
                current_time = Time.realtimeSinceStartup;
                float elapsed_time = current_time - begin_time;
                DBManager.time_passed = Mathf.RoundToInt(elapsed_time / 60f);

                time_left = (DBManager.chat_time * 60) - elapsed_time + pause_time;

                // The chat ends once time_left + t_like reaches 0, but only when the input field
                // is empty and blocktext is hidden, so a half-typed message keeps it open.
                if (time_left + DBManager.t_like <= 0)
                {
                    if (UserField.text.Length == 0)
                    {
                        if (!blocktext.activeInHierarchy)
                        {
                            this.gameObject.GetComponent<load_new_msgs>().enabled = false;
                            this.gameObject.GetComponent<read_postedtext_new>().enabled = false;
                            UserField.DeactivateInputField();
                            UserField.text = "";
                            StartCoroutine(after_chat());
                        }
                    }
                }
            }


        }
        else if (DBManager.user_id == 100)
        {
            // user_id 100 runs a plain countdown with no pause time and no t_like.
            if (task == "chat")
            {
                current_time = Time.realtimeSinceStartup;
                float elapsed_time = current_time - begin_time;

                time_left = (DBManager.chat_time * 60) - elapsed_time;

                if (time_left <= 0)
                {
                    StartCoroutine(after_chat());
                }
            }
        }


    }

    void OnGUI()
    {

        if (DBManager.user_id == DBManager.subj_id)
        {

            // During the slider phase each arrow key moves the slider by 1 and records the new
            // value with its time.
            if ((task == "slider") && Event.current.type == EventType.KeyDown)
            {
                if (Input.GetKeyDown("right"))
                {
                    lik_slider.value = lik_slider.value + 1f;
                    times.Add(Time.realtimeSinceStartup);
                    likes.Add(lik_slider.value);
                }
                if (Input.GetKeyDown("left"))
                {
                    lik_slider.value = lik_slider.value - 1f;
                    times.Add(Time.realtimeSinceStartup);
                    likes.Add(lik_slider.value);
                }

                // Return appends the 1000 marker, releases the wait in Likable and posts the
                // trace, unless a post started within the last two seconds.
                if (Input.GetKeyDown("return"))
                {
                    if (isSendingData == false)
                    {
                        times.Add(Time.realtimeSinceStartup);
                        likes.Add(1000f);
                        done = true;
                        StartCoroutine(SendToDB());
                    }
                }
            }

            // Key 5 counts only while no signal is active. It resets the TimeManager clock, logs a
            // zero-length 5 event and posts a sync5 record.
            if ((task == "break" && !fivedone))
            {
                if (Input.GetKeyDown(KeyCode.Alpha5))
                {
                    if (GetComponent<SignalMonitor>().signalActive == false)
                    {
                        fivedone = true;
                        TimeManager.Instance.ResetTime();

                        t0 = TimeManager.Instance.GlobalTime;
                        t0_time = Time.realtimeSinceStartup;
                        t1 = TimeManager.Instance.GlobalTime;
                        t1_time = Time.realtimeSinceStartup;

                        EventManager.Instance.LogEvent(DBManager.block, "5", "nan", t0, t1, t0_time, t1_time);
                        StartCoroutine(Sync5(Time.time, Time.realtimeSinceStartup));
                    }
                }
            }
            // LeftShift sets ready during a break, whether or not key 5 has been pressed yet;
            // breaktime checks it only after fivedone.
            if ((task == "break" && Input.GetKeyDown(KeyCode.LeftShift)))
            {
                ready = true;
            }
        }
    }

    /// <summary>
    /// Blocks further Return handling in OnGUI for two seconds while the trace posts.
    /// </summary>
    private IEnumerator SendToDB()
    {
        isSendingData = true;
        StartCoroutine(send_to_db());

        yield return new WaitForSeconds(2f);

        isSendingData = false;

    }

    /// <summary>
    /// Stores the server time text and sets servertime. On failure it retries after a second
    /// through a new coroutine, so servertime stays false until a request succeeds.
    /// </summary>
    private IEnumerator GetServerTime()
    {
        servertime = false;
        string uri = "https://www.servertime.example/unity_webgl/servertime.php" + "?action=getservertime";
        using (UnityWebRequest www = UnityWebRequest.Get(uri))
        {
            yield return www.SendWebRequest();
            if (www.result == UnityWebRequest.Result.Success)
            {
                unixtime = www.downloadHandler.text;
                servertime = true;
            }
            else
            {
                yield return new WaitForSeconds(1f);
                StartCoroutine(GetServerTime());
            }
        }
    }

    /// <summary>
    /// Predicate for WaitUntil in Sync.
    /// </summary>
    private bool servertimedone()
    {
        if (servertime)
        {
            return true;
        }
        else
        {
            return false;
        }
    }



    /// <summary>
    /// Posts a sync5 record with game and real time, the next prompt number (prompt_id + 1) and its
    /// order values. Nothing is sent once the prompts are used up, since order1 would be read past
    /// its end.
    /// </summary>
    private IEnumerator Sync5(float t1, float t2)
    {

        if (DBManager.prompt_id < DBManager.order1.Count())
        {
            Sync sy = new Sync(t1, t2, DBManager.prompt_id + 1, "nan", DBManager.prolific, DBManager.order1[DBManager.prompt_id], DBManager.order2[DBManager.prompt_id], task);

            RestClient.Post<Sync>(DBManager.og_path + "sync5/.json", sy);
        }
        yield return null;
    }

    /// <summary>
    /// Posts a sync record for the current task. The subject sends nan as server time; other
    /// instances first fetch the server time and wait for it.
    /// </summary>
    private IEnumerator Sync(float t1, float t2, string task)
    {

        if (DBManager.prompt_id < DBManager.order1.Count())
        {
            if ((DBManager.user_id == DBManager.subj_id))
            {
                Sync sy = new Sync(t1, t2, DBManager.prompt_id + 1, "nan", DBManager.prolific, DBManager.order1[DBManager.prompt_id], DBManager.order2[DBManager.prompt_id], task);


                RestClient.Post<Sync>(DBManager.og_path + "sync/.json", sy);

                yield return null;
            }
            else
            {
                StartCoroutine(GetServerTime());
                yield return new WaitUntil(servertimedone);
                Sync sy = new Sync(t1, t2, DBManager.prompt_id + 1, unixtime, DBManager.prolific, DBManager.order1[DBManager.prompt_id], DBManager.order2[DBManager.prompt_id], task);


                RestClient.Post<Sync>(DBManager.og_path + "sync/.json", sy);
                yield return null;
            }
        }
    }

    /// <summary>
    /// Overwrites the shared done record with the prompt id, room, seed and both counters; this is
    /// the record partners poll. updated is set once the request is issued, without waiting for its
    /// response.
    /// </summary>
    private IEnumerator updatedb(int id)
    {
        Chatdone Cd = new Chatdone(id, DBManager.chatroom, DBManager.seed, DBManager.ids[0], DBManager.ids[1]);


        RestClient.Put<Chatdone>(DBManager.main_path + "done/.json", Cd);
        updated = true;
        yield return new WaitForSeconds(1);
    }

    /// <summary>
    /// Stores the prompt text, id and stance under order/ and the prompt id.
    /// </summary>
    private IEnumerator update_order()
    {

        Chatorder order = new Chatorder(prompt, DBManager.prompt_id, DBManager.neg_stance);

        RestClient.Put<Chatorder>(DBManager.og_path + "order/" + DBManager.prompt_id.ToString() + "/.json", order);

        yield return new WaitForSeconds(1);
    }

    /// <summary>
    /// Needs a CanvasGroup on go. It hides the object, blocks its input and posts a
    /// topic_prompt_off sync for any panel it hides, including the pause panel.
    /// </summary>
    private void turn_off(GameObject go)
    {
        go.SetActive(false);
        go.GetComponent<CanvasGroup>().alpha = 0;
        go.GetComponent<CanvasGroup>().interactable = false;
        go.GetComponent<CanvasGroup>().blocksRaycasts = false;

        StartCoroutine(Sync(Time.time, Time.realtimeSinceStartup, "topic_prompt_off"));
    }

    /// <summary>
    /// Mirror of turn_off: shows the object, restores input and posts a topic_prompt_on sync.
    /// </summary>
    private void turn_on(GameObject go)
    {
        go.SetActive(true);
        go.GetComponent<CanvasGroup>().alpha = 1;
        go.GetComponent<CanvasGroup>().interactable = true;
        go.GetComponent<CanvasGroup>().blocksRaycasts = true;

        StartCoroutine(Sync(Time.time, Time.realtimeSinceStartup, "topic_prompt_on"));
    }

    /// <summary>
    /// Sets the panel text for every instance. Only the subject also gets the partner line:
    /// neg_stance picks Anonymous ABC with sprite 3, otherwise Anonymous XYZ with sprite 1, both
    /// cleared during a break. Demo mode shows Anon with sprite 0.
    /// </summary>
    private void change_mod_text(string newtext)
    {
        mod_text.text = newtext;

        if (DBManager.user_id == DBManager.subj_id)
        {
            if (!DBManager.demo)
            {
                if (!DBManager.neg_stance)
                {
                    mod_text_avt.text = "Next, you will be chatting with Anonymous XYZ";
                    mod_avt.sprite = this.gameObject.GetComponent<load_chat_msgs>().avtarSprites[1];
                }

                else
                {
                    if (DBManager.neg_stance)
                    {
                        mod_text_avt.text = "Next, you will be chatting with Anonymous ABC";
                        mod_avt.sprite = this.gameObject.GetComponent<load_chat_msgs>().avtarSprites[3];
                    }
                }

                if (task == "break")
                {
                    mod_text_avt.text = "";
                    mod_avt.sprite = null;
                }
            }
            else
            {
                mod_text_avt.text = "Next, you will be chatting with Anon";
                mod_avt.sprite = this.gameObject.GetComponent<load_chat_msgs>().avtarSprites[0];
            }
        }
    }

    /// <summary>
    /// Tries rooms 1 to total_rooms in order. The first one that check_room marks is written to the
    /// shared record and becomes chatroom, with the database paths rebuilt. If none is marked, the
    /// loop ends and the callers scan again.
    /// </summary>
    private IEnumerator loop_rooms()
    {

        for (int i = 1; i <= DBManager.total_rooms; i++)
        {
            yield return StartCoroutine(check_room(i));
            // check_room returns before its request completes, so this wait lets its callback set
            // roomfound before the test.
            yield return new WaitForSeconds(1.0f);

            if (roomfound)
            {
                yield return StartCoroutine(send_room(i, DBManager.ids[0], DBManager.ids[1]));
                yield return new WaitForSeconds(1.0f);

                DBManager.chatroom = i;
                DBManager.og_path = DBManager.path_prefix + DBManager.chatroom.ToString() + ".firebaseio.com/";
                DBManager.path = DBManager.og_path;
                room_sent = true;
                break;
            }
        }
        yield return null;

    }

    /// <summary>
    /// Writes the same record as updatedb but with room i and the given counters. pause uses room 0
    /// and resume the real room.
    /// </summary>
    private IEnumerator send_room(int i, int id1, int id2)
    {

        Chatdone Cd = new Chatdone(DBManager.prompt_id, i, DBManager.seed, id1, id2);

        RestClient.Put<Chatdone>(DBManager.main_path + "done/.json", Cd);
        yield return null;
    }
    /// <summary>
    /// Polls room.json every three seconds until its room differs from chatroom, then adopts that
    /// room and rebuilds the paths.
    /// </summary>
    private IEnumerator read_room()
    {

        while (roomfound == false)
        {
            RestClient.Get<Room>(DBManager.main_path + "room.json").Then(response =>
            {
                if (response.room != DBManager.chatroom)
                {
                    DBManager.chatroom = response.room;
                    roomfound = true;
                    DBManager.og_path = DBManager.path_prefix + DBManager.chatroom.ToString() + ".firebaseio.com/";
                    DBManager.path = DBManager.og_path;
                }
            });
            yield return new WaitForSeconds(3f);
        }

        yield return null;


    }
    /// <summary>
    /// Requests room i's database root. Only the error callback sets roomfound, so a room counts as
    /// found when that request fails, and success leaves the flag unchanged.
    /// </summary>
    private IEnumerator check_room(int i)
    {
        RestClient.Get<Chatdone>(DBManager.path_prefix + i.ToString() + ".firebaseio.com/" + ".json").Then(response =>
            {

            })
            .Catch(err =>
            {
                roomfound = true;
            });

        yield return null;
    }
}
