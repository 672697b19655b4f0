/*
 * Runs one karma rating. start_slider shows the panel and sets the slider to a value drawn without
 * replacement from DBManager.karma_dis. Arrow keys then move it by one, and Return hides the
 * panel, logs the final value with start and end times through EventManager, and sets done. Each
 * step is kept as a (time, value) pair in times and values, with -1000 marking the opening and
 * 1000 the confirmation. db() later posts every pair and sets sent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Proyecto26;

// Karma rating asked during a chat: the arrows move the slider, Return confirms.
public class karmaButton : MonoBehaviour
{
    public GameObject karma;
    public TMP_Text karma_ques;
    public Slider karma_slider;
    public bool done;
    public bool sent;
    public List<float> times;
    public List<float> values;

    private float t0;
    private float t0_time;

    public void start_slider()
    {
        done = false;
        sent = false;
        karma.SetActive(true);
        karma_ques.text = "how much karma do you give the other user?";

        // The int Range excludes Count, so pick is always a valid index. RemoveAt stops a value
        // from being drawn twice, and karma_dis must not be empty here.
        int pick = UnityEngine.Random.Range(0, DBManager.karma_dis.Count);
        karma_slider.value = DBManager.karma_dis[pick];
        DBManager.karma_dis.RemoveAt(pick);

        t0 = TimeManager.Instance.GlobalTime;
        t0_time = Time.realtimeSinceStartup;
        record(-1000f);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            karma_slider.value = karma_slider.value + 1f;
            record(karma_slider.value);
        }
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            karma_slider.value = karma_slider.value - 1f;
            record(karma_slider.value);
        }
        if (Input.GetKeyDown(KeyCode.Return))
        {
            record(1000f);
            karma.SetActive(false);
            float t1 = TimeManager.Instance.GlobalTime;
            float t1_time = Time.realtimeSinceStartup;
            EventManager.Instance.LogEvent(DBManager.prompt_id, "karma", karma_slider.value.ToString(), t0, t1, t0_time, t1_time);
            done = true;
        }
    }

    private void record(float value)
    {
        times.Add(Time.realtimeSinceStartup);
        values.Add(value);
    }

    public void db()
    {
        for (int i = 0; i < times.Count; i++)
        {
            Karma k = new Karma(DBManager.prolific, values[i], times[i], DBManager.num_rewards, DBManager.prompt_id, DBManager.order1[DBManager.prompt_id], DBManager.order2[DBManager.prompt_id], DBManager.last_post_id);
            RestClient.Post<Karma>(DBManager.og_path + "karma/" + DBManager.prompt_id + ".json", k);
        }
        // The lists are cleared as soon as the posts are queued, so a later db() call sends only
        // steps recorded after this one.
        times.Clear();
        values.Clear();
        sent = true;
    }
}
