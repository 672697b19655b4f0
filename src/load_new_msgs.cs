/*
 * Polls the current prompt's posts in the database one id at a time and adds each new post to the
 * feed, with a different flow depending on whether this client is the subject (DBManager.user_id
 * equal to subj_id). For the subject, read_from_db may first run a reward slider, then replays
 * likes and dislikes on the previous post with partly random counts. It then polls until the next
 * post arrives, types that post out piece by piece with logged timings, and finally enables its
 * like buttons. For other users a post appears at once and, if the subject wrote it, is sent to
 * ChatGPT. DBManager.last_post_id and the done flag are shared by these coroutines, and the timing
 * lists are filled during display and cleared after posting.
 */
using Proyecto26;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class load_new_msgs : MonoBehaviour
{
    public GameObject chat_post;
    public RectTransform feedPanel;
    /// <summary>
    /// True while polling continues; db's reply or addToFeed sets it false once a post is found,
    /// which ends the loop in read_from_db.
    /// </summary>
    public bool done = true;
    public int new_post_id;
    public string type;
    public GameObject canvas;
    /// <summary>
    /// Set once received reactions have played or cannot be fetched; read_from_db waits on it.
    /// </summary>
    public bool likes_done = false;
    /// <summary>
    /// Parallel buffers with one entry per displayed text piece, posted by sendtodb and then
    /// cleared.
    /// </summary>
    public List<string> words;
    public List<float> times;
    public List<float> taus;
    /// <summary>
    /// Parallel buffers with one entry per replayed reaction, posted by sendtodb_likes and then
    /// cleared.
    /// </summary>
    public List<string> likes_;
    public List<float> l_times;
    public List<float> l_taus;
    public GameObject blocktext;
    /// <summary>
    /// Like and dislike counts for the previous post, reset at the start of each read cycle.
    /// </summary>
    public int l;
    public int dl;
    /// <summary>
    /// Keeps addToFeed from sending more than one post to ChatGPT per polling run; it is cleared
    /// before each db call.
    /// </summary>
    private bool gpt;

    void Start()
    {
        // Resetting to 0 makes the first poll ask for post 1.
        DBManager.last_post_id = 0;
        Application.runInBackground = true;
    }
    public void read_posts_fromdb_update2()
    {
        // Re-arms polling and shows the blocking text before reading starts.
        blocktext.SetActive(true);
        done = true;
        StartCoroutine(read_from_db());
    }

    public IEnumerator slider()
    {
        // Runs only for the chat task. last_t records time_passed, so the reward condition in
        // read_from_db needs time_passed to move on before another slider can run; the coroutine
        // then waits for the slider to finish and for its data to be sent.
        if (this.gameObject.GetComponent<time_mod>().task == "chat")
        {
            DBManager.last_t = DBManager.time_passed;
            this.gameObject.GetComponent<karmaButton>().enabled = true;
            GetComponent<karmaButton>().start_slider();
            yield return new WaitUntil(()=>GetComponent<karmaButton>().done);
            GetComponent<karmaButton>().db();
            yield return new WaitUntil(() => GetComponent<karmaButton>().sent);
            this.gameObject.GetComponent<karmaButton>().enabled = false;
            yield return null;

        }
    }
    public IEnumerator read_from_db()
    {
        likes_done = false;
        l = 0;
        dl = 0;

        yield return new WaitForSecondsRealtime(2f);

        if (DBManager.user_id == DBManager.subj_id)
        {
            // Integer division caps rewards per prompt: with prompt_id 1, nine rewards give 9/2=4
            // and a slider runs, while ten give 5 and none does.
            if (DBManager.num_rewards / (DBManager.prompt_id + 1) < 5 && DBManager.time_passed > DBManager.last_t)
            {
                if (!DBManager.demo)
                {
                    DBManager.num_rewards++;
                    yield return StartCoroutine(slider());
                }
                else
                {
                    DBManager.num_rewards++;
                    yield return StartCoroutine(slider());
                }
            }

            // read_from_db resumes as soon as likes_done is set, and the rest of connect_likes
            // keeps running alongside polling.
            yield return new WaitForSecondsRealtime(5f);
            yield return StartCoroutine(db_likes());
            // Each round is db's own 2 s wait plus 2 s here, so a new post is checked about every
            // 4 s until done turns false.
            while (done == true)
            {
                gpt = false;
                yield return StartCoroutine(db());
                yield return new WaitForSecondsRealtime(2f);
            }
        }
        else
        {
            while (done == true)
            {
                gpt = false;
                yield return StartCoroutine(db());
                yield return new WaitForSecondsRealtime(2f);
            }
        }


    }

    public IEnumerator db_likes()
    {
        string pid = DBManager.prompt_id.ToString();
        int n = DBManager.last_post_id;
        GameObject last_post = GetComponent<read_postedtext_new>().last_post;

        // Reads the previous post's stored counts; on error likes_done is set so the wait below
        // does not hang.
        RestClient.Get<ChatMsg>(DBManager.path + "posts/" + pid + "/" + n.ToString() + "/.json").Then(response =>
        {
            l = response.number_likes;
            dl = response.number_dislikes;
            StartCoroutine(connect_likes(last_post));
        }).Catch(err => likes_done = true);

        yield return new WaitUntil(() => likes_done == true);

    }
    public IEnumerator connect_likes(GameObject last_post)
    {
        int post_id = DBManager.last_post_id;
        // For the subject, one count is replaced by a random 1 to 4 (the integer Range excludes
        // 5): dislikes for a negative stance, likes otherwise. The other count stays as stored.
        if (DBManager.user_id == DBManager.subj_id)
        {
            if (DBManager.neg_stance)
            {
                dl = UnityEngine.Random.Range(1, 5);
            }
            else if (!DBManager.neg_stance)
            {
                l = UnityEngine.Random.Range(1, 5);
            }
        }




        // With nothing to play, likes_done is set at once.
        if (l == 0 && dl == 0)
        {
            likes_done = true;
        }

        // Index 0 is the dislike button and index 1 the like button, matching
        // activate_likebuttons.
        like_button_multi_clicks[] all_like_buttons = last_post.GetComponentsInChildren<like_button_multi_clicks>();
        if (l > 0)
        {
            float t_start = TimeManager.Instance.GlobalTime;
            float t_start_time = Time.realtimeSinceStartup;

            // Shows counts 1..l in turn, with a random real-time gap of tau_like to tau_like+0.5
            // s; for example l=3 shows 1, 2, 3 and records three entries.
            for (int n = 1; n < l + 1; n++)
            {
                all_like_buttons[1].animate(n);
                float time_stamp = Time.realtimeSinceStartup;
                float rand_tau_like = UnityEngine.Random.Range(DBManager.tau_like, DBManager.tau_like + 0.5f);
                likes_.Add("like");
                l_taus.Add(rand_tau_like);
                l_times.Add(time_stamp);
                yield return new WaitForSecondsRealtime(rand_tau_like);

            }
            // Setting likes_done here lets read_from_db continue while any dislikes still play.
            likes_done = true;
            float t_end = TimeManager.Instance.GlobalTime;
            float t_end_time = Time.realtimeSinceStartup;
            EventManager.Instance.LogEvent(post_id, "likesReceived", l.ToString(), t_start, t_end, t_start_time, t_end_time);
        }

        if (dl > 0)
        {
            float t_start = TimeManager.Instance.GlobalTime;
            float t_start_time = Time.realtimeSinceStartup;

            for (int n = 1; n < dl + 1; n++)
            {
                all_like_buttons[0].animate(n);
                float time_stamp = Time.realtimeSinceStartup;
                float rand_tau_like = UnityEngine.Random.Range(DBManager.tau_like, DBManager.tau_like + 0.5f);
                likes_.Add("dislike");
                l_taus.Add(rand_tau_like);
                l_times.Add(time_stamp);
                yield return new WaitForSecondsRealtime(rand_tau_like);
            }
            likes_done = true;
            float t_end = TimeManager.Instance.GlobalTime;
            float t_end_time = Time.realtimeSinceStartup;
            EventManager.Instance.LogEvent(post_id, "dislikesReceived", dl.ToString(), t_start, t_end, t_start_time, t_end_time);
        }
        // Waits 5 s, then posts the replay timings under this post id.
        yield return new WaitForSecondsRealtime(5f);
        yield return StartCoroutine(sendtodb_likes(post_id));
    }
    public IEnumerator db()
    {
        string temp_name = DBManager.prompt_id.ToString();
        // Asks for the post right after the last one shown.
        int n = DBManager.last_post_id + 1;
        blocktext.SetActive(true);
        // While paused outside demo mode nothing is fetched, and the loop keeps polling.
        if (!DBManager.demo && !DBManager.pause)
        {
            //load message from database
            RestClient.Get<ChatMsg>(DBManager.path + "posts/" + temp_name + "/" + n.ToString() + "/.json").Then(response =>
            {
                if (response != null)
                {
                    done = false;
                    //store the message at this location
                    DBManager.last_post_id = response.postID;
                    // Adds the post only when the number of active objects tagged post, plus one,
                    // equals postID, for example three posts and postID 4; a reply for a post
                    // already shown is skipped.
                    if (GameObject.FindGameObjectsWithTag("post").Length + 1 == response.postID)
                    {
                        StartCoroutine(addToFeed(response));
                    }
                }
            });
        }
        else if (DBManager.demo)
        {
            // Demo mode builds a random local post with userID 0 and id n instead of reading the
            // database; addToFeed clears done.
            List<string> options = new List<string>
              {
                  "Hello world! This is Anon.",
                  "Very nice, indeed.",
                  "This is a nice chat interface.",
                  "lorem ipsum"
              };
            DBManager.last_post_id += 1;
            //make a dummy post locally 
            string text = options[UnityEngine.Random.Range(0, options.Count)];
            ChatMsg temp = new ChatMsg("Anon", text, 0, 0, 0, n, 0, "nan","nan",0,0);
            StartCoroutine(addToFeed(temp));
        }

        yield return new WaitForSecondsRealtime(2f);
    }
    public void read_posts_fromdb_update()
    {
        GameObject[] posts = GameObject.FindGameObjectsWithTag("post");
        string temp_name = DBManager.prompt_id.ToString();

        // Fetches every post of the prompt ordered by key and adds each one whose id is above
        // last_post_id.
        RestClient.GetArray<ChatMsg>(DBManager.path + "posts/" + temp_name + "/.json?orderBy=\"$key\"").Then(response =>
        {
            if (response.Length != 0)
            {
                foreach (ChatMsg post in response)
                {
                    if (post.postID > DBManager.last_post_id)
                    {
                        StartCoroutine(addToFeed(post));
                    }
                }
            }
        });
    }

    public IEnumerator addToFeed(ChatMsg post)
    {
        // Stops the polling loop in read_from_db.
        done = false;

        DBManager.last_post_id = post.postID;

        Vector3 temp = new Vector3(0, 0, 0);
        GameObject new_chat_post = Instantiate(chat_post, temp, transform.rotation);
        new_chat_post.transform.SetParent(feedPanel.transform, false);

        TextMeshProUGUI[] display = new_chat_post.GetComponentsInChildren<TextMeshProUGUI>();
        string input = post.text;

        display[0].text = post.userName;
        display[1].text = ""; //blank as prompts are not visible
        // The avatar is chosen by userID from load_chat_msgs.avtarSprites, so userID must be a
        // valid index.
        new_chat_post.GetComponentsInChildren<Image>()[0].sprite = gameObject.GetComponent<load_chat_msgs>().avtarSprites[post.userID];

        // Like buttons stay hidden until the text has been shown; activate_likebuttons reveals
        // them.
        new_chat_post.transform.Find("like_button_background").gameObject.SetActive(false);
        // This tag is what db counts to decide whether a reply is the next post.
        new_chat_post.tag = "post";
        if (DBManager.user_id == DBManager.subj_id)
        {
            display[0].text = post.userName;
            // The subject sees the text typed out; display_text activates the post and then
            // enables reactions.
            StartCoroutine(display_text(input, display[1],post,new_chat_post));
            DBManager.last_post_id = post.postID;
        }
        else
        {
            display[1].text = post.text;
            DBManager.last_post_id = post.postID;
            new_chat_post.gameObject.SetActive(true);
            // A post by the subject makes this client store its ids on load_chat_msgs, drop the
            // blocking text, request suggestions, and set new_gen so load_chat_msgs builds
            // buttons.
            if (post.userID == DBManager.subj_id)
            {
                GetComponent<load_chat_msgs>().otherUserID = post.id;
                GetComponent<load_chat_msgs>().post_id = post.postID;
                blocktext.SetActive(false);
                if (!gpt)
                {
                    gpt = true;
                    GetComponent<ChatGPTWrapper.ChatGPTConversation>().SendToChatGPT2(input);
                }
                GetComponent<load_chat_msgs>().new_gen = true;
            }
        }


        yield return null;

    }
    /// <summary>
    /// Shows the reaction buttons and seeds both from the post: stored counts, id, and time stamps
    /// taken now, from which like_button_multi_clicks measures its reaction window.
    /// </summary>
    public IEnumerator activate_likebuttons(ChatMsg post, GameObject new_chat_post)
    {
        new_chat_post.transform.Find("like_button_background").gameObject.SetActive(true);
        like_button_multi_clicks[] all_like_buttons = new_chat_post.GetComponentsInChildren<like_button_multi_clicks>();

        all_like_buttons[0].post_time_stamp = Time.realtimeSinceStartup;
        all_like_buttons[0].post_id = post.postID;
        all_like_buttons[0].like_number_text.text = post.number_dislikes.ToString();
        all_like_buttons[0].number_of_likes = post.number_dislikes;
        all_like_buttons[0].t_start = TimeManager.Instance.GlobalTime;
        all_like_buttons[0].t_start_time = Time.realtimeSinceStartup;

        all_like_buttons[1].post_time_stamp = Time.realtimeSinceStartup;
        all_like_buttons[1].post_id = post.postID;
        all_like_buttons[1].like_number_text.text = post.number_likes.ToString();
        all_like_buttons[1].number_of_likes = post.number_likes;
        all_like_buttons[1].t_start = TimeManager.Instance.GlobalTime;
        all_like_buttons[1].t_start_time = Time.realtimeSinceStartup;

        yield return null;
    }
    public IEnumerator display_text(string input, TMP_Text box,ChatMsg post,GameObject new_chat_post)
    {
        string whole = "";
        // Waits 4 s before the first piece appears.
        yield return new WaitForSecondsRealtime(4f);
        float t_start = TimeManager.Instance.GlobalTime;
        float t_start_time = Time.realtimeSinceStartup;
        string[] s = Regex.Split(input, "(?<=[.,; ])");
        foreach(string word in s)
        {
            whole += word;
            box.text = whole;
            float time_start = TimeManager.Instance.GlobalTime;
            float time_start_time = Time.realtimeSinceStartup;
            // Each piece is shown alone for a random tau_words to tau_words+1 real seconds, and
            // that same gap is logged as its end time.
            float rand_tau = UnityEngine.Random.Range(DBManager.tau_words, DBManager.tau_words + 1f);
            words.Add(word);
            times.Add(time_start_time);
            taus.Add(rand_tau);
            EventManager.Instance.LogEvent(post.postID, "msgReceivedWords", word, time_start, time_start + rand_tau, time_start_time, time_start_time + rand_tau);

            new_chat_post.gameObject.SetActive(true);
            yield return new WaitForSecondsRealtime(rand_tau);
        }

        // The end stamps are taken before the wait below, so the logged message span excludes
        // time_bw_msg_like.
        float t_end = TimeManager.Instance.GlobalTime;
        float t_end_time = Time.realtimeSinceStartup;
        yield return new WaitForSecondsRealtime(DBManager.time_bw_msg_like);
        EventManager.Instance.LogEvent(post.postID, "msgReceived", input, t_start, t_end, t_start_time, t_end_time);
        yield return StartCoroutine(activate_likebuttons(post, new_chat_post));
        yield return StartCoroutine(sendtodb(post.postID));

    }

    /// <summary>
    /// Posts one read_time record per displayed piece, matching words and taus by index with times,
    /// then clears all three lists for the next post.
    /// </summary>
    private IEnumerator sendtodb(int new_post_id)
    {
        int i = 0;
        foreach(float t in times)
        {
            ChatMsg_read new_msg = new ChatMsg_read(words[i], new_post_id, DBManager.prompt_id, taus[i], t, DBManager.prolific, DBManager.order1[DBManager.prompt_id], DBManager.order2[DBManager.prompt_id]);
            RestClient.Post<ChatMsg_read>(DBManager.og_path + "read_time.json", new_msg);
            i++;
        }
        yield return new WaitUntil(() => i == times.Count);
        words.Clear();
        times.Clear();
        taus.Clear();
        yield return null;
    }

    /// <summary>
    /// Posts one like_time record per replayed reaction in the same way, then clears those buffers.
    /// </summary>
    private IEnumerator sendtodb_likes(int new_post_id)
    {
        int i = 0;
        if (l_times.Count > 0)
        {
            foreach (float t in l_times)
            {
                ChatMsg_read new_msg = new ChatMsg_read(likes_[i], new_post_id, DBManager.prompt_id, l_taus[i], t, DBManager.prolific, DBManager.order1[DBManager.prompt_id], DBManager.order2[DBManager.prompt_id]);
                RestClient.Post<ChatMsg_read>(DBManager.og_path + "like_time.json", new_msg);
                i++;
            }
        }
        yield return new WaitUntil(() => i == l_times.Count);
        likes_.Clear();
        l_times.Clear();
        l_taus.Clear();
        yield return null;
    }
}
