/*
 * Drives one like or dislike button on a chat post. Arrow presses add reactions up to five and
 * then take them back one at a time. Each change recolours and pulses the button, logs an event,
 * and writes the new count to the post plus a reaction record to the database. The field like sets
 * which role an instance plays; the like and dislike copies on a post run the same Update, so some
 * shared steps are done only by the like copy. The reaction window is measured from
 * post_time_stamp and closes after DBManager.t_like real seconds or on Space, after which the
 * buttons stop being interactable and the component disables itself.
 */
using Proyecto26;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;

public class like_button_multi_clicks : MonoBehaviour
{
    /// <summary>
    /// Holds the read_postedtext_new component whose enableInput coroutine the like copy starts
    /// when the window closes.
    /// </summary>
    public GameObject canvas;
    public string type;
    public TMP_Text like_number_text;
    /// <summary>
    /// Count shown on the button; it starts from the count stored with the post and moves by one
    /// per arrow press.
    /// </summary>
    public int number_of_likes;
    /// <summary>
    /// Parent whose CanvasGroup is made non-interactable when the reaction window closes.
    /// </summary>
    public GameObject allbuttons;
    /// <summary>
    /// Presses still counted for this user, kept between 0 and 5 by update_likes.
    /// </summary>
    public int number_clicked_by_user;
    public int post_id;
    /// <summary>
    /// True for the like button and false for the dislike button; it selects the arrow key, the
    /// colour ramp, the event names and which stored count is overwritten.
    /// </summary>
    public bool like;
    public Sprite img_on_click;
    public Sprite img_off_click;
    /// <summary>
    /// Set when number_clicked_by_user reaches 5 and cleared again at 0; while it is set, presses
    /// subtract instead of add.
    /// </summary>
    public bool did_it_reach_5;
    /// <summary>
    /// Realtime-since-startup value at which the buttons were shown; the window length is measured
    /// from it.
    /// </summary>
    public double post_time_stamp;
    /// <summary>
    /// Global-time and real-time start stamps sent with every event logged for this post.
    /// </summary>
    public float t_start;
    public float t_start_time;
    Vector3 minScale = new Vector3(1, 1, 1);
    Vector3 maxScale = new Vector3(1.25f, 1.25f, 1.25f);
    private Vector3 scaleChange;
    public bool like_changed;
    /// <summary>
    /// Server reply stored by GetServerTime and attached to removal and Space records.
    /// </summary>
    public string unix_time;
    public GameObject highlight;
    public GameObject blocktext;
    /// <summary>
    /// When true, the button hides its highlight and ignores all input.
    /// </summary>
    public bool self;

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // With self set, Update returns early every frame, so the window never closes and nothing
        // is logged.
        if (self)
        {
            highlight.SetActive(false);
            return;
        }
        // Up acts only on the like copy and Down only on the dislike copy, so one key never
        // changes both counts; real time and global time are passed as the two end stamps.
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            float end_time = TimeManager.Instance.GlobalTime;
            if (like == true)
            {
                update_likes(Time.realtimeSinceStartup, end_time);
            }
        }
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            float end_time = TimeManager.Instance.GlobalTime;
            if (like == false)
            {
                update_likes(Time.realtimeSinceStartup, end_time);
            }
        }
        // The window closes once real time since the post appeared reaches DBManager.t_like, or at
        // once on Space; both copies reach this in the same frame and each logs its own totals.
        if ((Time.realtimeSinceStartup - post_time_stamp >= DBManager.t_like) || (Input.GetKeyDown(KeyCode.Space)))
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                // Space records are written only by the like copy, see update_space.
                update_space(Time.realtimeSinceStartup);
            }
            highlight.SetActive(false);
            float t_end = TimeManager.Instance.GlobalTime;
            float t_end_time = Time.realtimeSinceStartup;

            // A positive count gives one total event per button, counting the post's stored count
            // plus this user's presses; when the like count is zero the like copy logs
            // noLikeDislikeGiven whatever the dislike copy did, and a dislike copy at zero logs
            // nothing.
            if (number_of_likes > 0)
            {
                if (like == true)
                {
                    EventManager.Instance.LogEvent(post_id, "totalLikesGiven", number_of_likes.ToString(), t_start, t_end, t_start_time, t_end_time);
                }
                else
                {
                    EventManager.Instance.LogEvent(post_id, "totalDislikesGiven", number_of_likes.ToString(), t_start, t_end, t_start_time, t_end_time);
                }
            }
            else if (like == true)
            {
                EventManager.Instance.LogEvent(post_id, "noLikeDislikeGiven", number_of_likes.ToString(), t_start, t_end, t_start_time, t_end_time);
            }

            // Both copies make the shared buttons non-interactable, but only the like copy
            // restarts input on the canvas, so enableInput starts once per post.
            allbuttons.GetComponent<CanvasGroup>().interactable = false;
            if (like)
            {
                canvas.GetComponent<read_postedtext_new>().StartCoroutine("enableInput");
            }


            // Disabling stops Update, so the closing logic runs a single time per button.
            this.enabled = false;
        }
        else
        {
            // Until the window closes, the blocking text is switched on each frame for the subject
            // user (user_id equal to subj_id).
            if (DBManager.user_id == DBManager.subj_id)
                blocktext.SetActive(true);
        }
    }

    /// <summary>
    /// Waits one second of real time, unaffected by Time.timeScale, when run as a coroutine.
    /// </summary>
    public IEnumerator pause()
    {
        yield return new WaitForSecondsRealtime(1f);
    }
    /// <summary>
    /// Starts like_animation so callers outside a coroutine can show a count of num.
    /// </summary>
    public void animate(int num)
    {
        StartCoroutine(like_animation(num));
    }
    /// <summary>
    /// Shows count i with the pressed sprite, darkens the colour as i grows and pulses the size;
    /// for example like i=3 gives green 207-78=129 and dislike i=3 gives red 244-60=184. Values of
    /// i up to 7 for likes and 12 for dislikes keep the channel within 0..255 before the byte cast.
    /// </summary>
    public IEnumerator like_animation(int i)
    {
        this.gameObject.GetComponent<Image>().sprite = img_on_click;
        if (like == true)
        {
            like_number_text.text = i.ToString();
            int g_ = 207 - 26 * i;
            this.gameObject.GetComponent<Image>().color = new Color32(19, (byte)g_, 207, 255);
            yield return StartCoroutine(Size(0.05f, i));
        }
        else
        {
            like_number_text.text = i.ToString();
            int r_ = 244 - 20 * i;
            this.gameObject.GetComponent<Image>().color = new Color32((byte)r_, 60, 32, 255);
            yield return StartCoroutine(Size(0.05f, i));
        }
        yield return null;
    }
    /// <summary>
    /// Scales the button to 1+f*n on every axis, holds it for DBManager.like_animation_time real
    /// seconds, then resets it to 1; for example f=0.05 and n=4 give 1.2.
    /// </summary>
    private IEnumerator Size(float f, int n)
    {
        float af = 1f + (f * n);
        scaleChange = new Vector3(af, af, af);
        gameObject.transform.localScale = scaleChange;
        yield return new WaitForSecondsRealtime(DBManager.like_animation_time);
        scaleChange = new Vector3(1f, 1f, 1f);
        gameObject.transform.localScale = scaleChange;
        yield return null;
    }
    /// <summary>
    /// Each call adds or removes one reaction. Presses one to five add, and the fifth sets
    /// did_it_reach_5; later presses remove one each until zero, where the sprite, colour and flag
    /// reset and the cycle starts over. For a post stored with 2 likes, five Up presses show 3 to
    /// 7, the sixth shows 6 and the tenth shows 2 again. time is real time and t0 global time, both
    /// logged as end stamps.
    /// </summary>
    public void update_likes(float time, float t0)
    {
        if (number_clicked_by_user < 5 & !did_it_reach_5)
        {
            number_of_likes = number_of_likes + 1;
            like_number_text.text = number_of_likes.ToString();
            GetComponent<Image>().sprite = img_on_click;
            number_clicked_by_user = number_clicked_by_user + 1;
            if (number_clicked_by_user == 5)
            {
                did_it_reach_5 = true;
            }
            if (like == true)
            {
                // The colour ramp follows presses: like green is 207-26*n, so n=5 gives 77;
                // dislike red is 244-20*n, so n=5 gives 144.
                int gg = 207 - 26 * number_clicked_by_user;
                this.gameObject.GetComponent<Image>().color = new Color32(19, (byte)gg, 207, 255);
                EventManager.Instance.LogEvent(post_id, "likeGiven", "+1", t_start, t0, t_start_time, time);
            }
            else
            {
                int rr = 244 - 20 * number_clicked_by_user;
                this.gameObject.GetComponent<Image>().color = new Color32((byte)rr, 60, 32, 255);
                EventManager.Instance.LogEvent(post_id, "dislikeGiven", "+1", t_start, t0, t_start_time, time);
            }
            // Additions pulse by 5% per press, reaching 1.25 at five.
            StartCoroutine(Size(0.05f, number_clicked_by_user));
            update_likes_indb(true, time);
        }
        else
        {
            if (number_clicked_by_user > 0 & did_it_reach_5)
            {
                number_of_likes = number_of_likes - 1;
                like_number_text.text = number_of_likes.ToString();
                number_clicked_by_user = number_clicked_by_user - 1;
                GetComponent<Image>().sprite = img_on_click;
                if (like == true)
                {
                    int gg = 207 - 26 * number_clicked_by_user;
                    this.gameObject.GetComponent<Image>().color = new Color32(19, (byte)gg, 207, 255);
                    EventManager.Instance.LogEvent(post_id, "likeGiven", "-1", t_start, t0, t_start_time, time);
                }
                else
                {
                    int rr = 244 - 20 * number_clicked_by_user;
                    this.gameObject.GetComponent<Image>().color = new Color32((byte)rr, 60, 32, 255);
                    EventManager.Instance.LogEvent(post_id, "dislikeGiven", "-1", t_start, t0, t_start_time, time);
                }
                // Removals pulse by 10% per remaining press, so going from 5 to 4 scales to 1.4,
                // and reaching 0 gives size 1.
                StartCoroutine(Size(0.1f, number_clicked_by_user));
                if (number_clicked_by_user == 0)
                {
                    // Returning to zero restores the unpressed look and clears did_it_reach_5, so
                    // the next press adds again.
                    GetComponent<Image>().sprite = img_off_click;
                    this.gameObject.GetComponent<Image>().color = Color.black;
                    did_it_reach_5 = false;
                }
                update_likes_indb(false, time);
            }
        }

    }

    /// <summary>
    /// Reads the post back from posts/{prompt_id}/{post_id} and copies every field except the count
    /// for this button's role, which takes number_of_likes as it stands when the reply arrives. It
    /// PUTs the result to the key given by the reply's postID, then POSTs a Likes record under
    /// likes/{prompt_id} with 1 for an addition or 0 for a removal. Both writes run inside the
    /// GET's Then callback, so they happen only once the read succeeds.
    /// </summary>
    public void update_likes_indb(bool add_or_subtract, float time_stamp)
    {
        like_changed = true;
        string new_post_name = "posts/" + DBManager.prompt_id.ToString();
        RestClient.Get<ChatMsg>(DBManager.path + new_post_name + "/" + post_id.ToString() + ".json").Then(response =>
        {
            if (add_or_subtract)
            {
                if (like == true)
                {
                    // In the like role the stored like count is replaced and the dislike count is
                    // kept from the server.
                    ChatMsg new_post = new ChatMsg(
                         response.userName,
                         response.text,
                         number_of_likes,
                         response.number_dislikes,
                         response.userID,
                         response.postID,
                         response.pid,
                         response.utime,
                         response.id,
                         response.order1,
                         response.order2);
                    RestClient.Put<ChatMsg>(DBManager.path + new_post_name + "/" + response.postID.ToString() + ".json", new_post);

                    // Additions send the literal "nan" as their time string, while removals send
                    // unix_time.
                    string timestamp = "nan";

                    Likes new_like = new Likes(
                      DBManager.username,
                      "other",
                      post_id,
                      DBManager.user_id,
                      1,
                      number_of_likes,
                      time_stamp,
                      post_time_stamp,
                      like,
                      timestamp,
                      DBManager.prolific,
                      DBManager.order1[DBManager.prompt_id],
                      DBManager.order2[DBManager.prompt_id],
                      DBManager.prompt_id);

                    RestClient.Post<Likes>(DBManager.path + "likes/" + DBManager.prompt_id.ToString() + ".json", new_like);



                }
                else
                {
                    // In the dislike role the like count is kept from the server and the dislike
                    // count is replaced.
                    ChatMsg new_post = new ChatMsg(
                         response.userName,
                         response.text,
                         response.number_likes,
                         number_of_likes,
                         response.userID,
                         response.postID,
                         response.pid,
                         response.utime,
                         response.id,
                         response.order1,
                         response.order2);
                    RestClient.Put<ChatMsg>(DBManager.path + new_post_name + "/" + response.postID.ToString() + ".json", new_post);

                    string timestamp = "nan";

                    Likes new_like = new Likes(
                      DBManager.username,
                      "other",
                      post_id,
                      DBManager.user_id,
                      1,
                      number_of_likes,
                      time_stamp,
                      post_time_stamp,
                      like,
                      timestamp,
                      DBManager.prolific,
                      DBManager.order1[DBManager.prompt_id],
                      DBManager.order2[DBManager.prompt_id],
                      DBManager.prompt_id);

                    RestClient.Post<Likes>(DBManager.path + "likes/" + DBManager.prompt_id.ToString() + ".json", new_like);
                }
            }
            // The removal path mirrors the addition path but sends 0 as the direction value.
            if (!add_or_subtract)
            {
                if (like == true)
                {
                    ChatMsg new_post = new ChatMsg(
                        response.userName,
                        response.text,
                        number_of_likes,
                        response.number_dislikes,
                        response.userID,
                        response.postID,
                        response.pid,
                        response.utime,
                        response.id,
                        response.order1,
                        response.order2);
                    RestClient.Put<ChatMsg>(DBManager.path + new_post_name + "/" + response.postID.ToString() + ".json", new_post);

                    Likes new_like = new Likes(
                        DBManager.username,
                        "other",
                        post_id,
                        DBManager.user_id,
                        0,
                        number_of_likes,
                        time_stamp,
                        post_time_stamp,
                        like,
                        unix_time,
                        DBManager.prolific,
                        DBManager.order1[DBManager.prompt_id],
                        DBManager.order2[DBManager.prompt_id],
                        DBManager.prompt_id);

                    RestClient.Post<Likes>(DBManager.path + "likes/" + DBManager.prompt_id.ToString() + ".json", new_like);


                }
                else
                {
                    ChatMsg new_post = new ChatMsg(
                        response.userName,
                        response.text,
                        response.number_likes,
                        number_of_likes,
                        response.userID,
                        response.postID,
                        response.pid,
                        response.utime,
                        response.id,
                        response.order1,
                        response.order2);
                    RestClient.Put<ChatMsg>(DBManager.path + new_post_name + "/" + response.postID.ToString() + ".json", new_post);

                    Likes new_like = new Likes(
                            DBManager.username,
                            "other",
                            post_id,
                            DBManager.user_id,
                            0,
                            number_of_likes,
                            time_stamp,
                            post_time_stamp,
                            like,
                            unix_time,
                            DBManager.prolific,
                            DBManager.order1[DBManager.prompt_id],
                            DBManager.order2[DBManager.prompt_id],
                            DBManager.prompt_id);

                    RestClient.Post<Likes>(DBManager.path + "likes/" + DBManager.prompt_id.ToString() + ".json", new_like);
                }
            }
        });
        like_changed = false;
    }

    /// <summary>
    /// On Space only the like copy posts a record under space/{prompt_id}, with zeros for direction
    /// and count, so there is one record per press per post.
    /// </summary>
    private void update_space(float time_stamp)
    {
        if (like == true)
        {
            Likes new_like = new Likes(
                            DBManager.username,
                            "other",
                            post_id,
                            DBManager.user_id,
                            0,
                            0,
                            time_stamp,
                            post_time_stamp,
                            like,
                            unix_time,
                            DBManager.prolific,
                            DBManager.order1[DBManager.prompt_id],
                            DBManager.order2[DBManager.prompt_id],
                            DBManager.prompt_id);

            RestClient.Post<Likes>(DBManager.path + "space/" + DBManager.prompt_id.ToString() + ".json", new_like);
        }
    }


    /// <summary>
    /// Requests the server time; on success the reply text is kept in unix_time, and on failure
    /// unix_time keeps its earlier value.
    /// </summary>
    public IEnumerator GetServerTime()
    {

        string url = "https://servertime.example/unity_webgl/servertime.php" + "?action=getservertime";               // the URL of the Server APP. We also send a parameter (?action=getservertime) that is a mandatory signal to create the Unix timestamp

        //With Two Lines of Code we send the request to the server and wait an answer
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();
            if (www.result == UnityWebRequest.Result.Success)
            {                                                  // if the communication is succesful           
                unix_time = www.downloadHandler.text;   // we save the server answer in our public variable

                yield return www.downloadHandler.text;
            }
        }
    }
}
