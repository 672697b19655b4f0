/*
 * Keeps one EventManager across scenes. Instance finds an existing one or creates one on a new
 * object, and Awake keeps the first, marks its object to survive scene loads and destroys any
 * later copy. Events pile up in memory until ClearEvents empties the list, each stamped by
 * LogEvent with the current prompt_id, block and order values from DBManager. SerializeEventsToCsv
 * turns them into CSV text, and SendDataToFirebase posts each one to the database under og_path.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Proyecto26;

// Collects the events of the current chat, writes them as CSV and posts them to the database.
public class EventManager : MonoBehaviour
{
    private static EventManager _instance;
    public static EventManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<EventManager>();

                // Create a new GameObject if no instance exists
                if (_instance == null)
                {
                    GameObject obj = new GameObject("EventManager");
                    _instance = obj.AddComponent<EventManager>();
                }
            }
            return _instance;
        }
    }

    private List<Clean> events = new List<Clean>();

    void Awake()
    {
        // Ensure only one instance of the EventManager
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }
    }

    public void LogEvent(int eventID, string eventType, string value, float t0, float t1, float t0_time, float t1_time)
    {
        bool inOrder = DBManager.prompt_id < DBManager.order1.Length;
        int order1 = inOrder ? DBManager.order1[DBManager.prompt_id] : -1;
        int order2 = inOrder ? DBManager.order2[DBManager.prompt_id] : -1;

        events.Add(new Clean(DBManager.prompt_id, DBManager.block, order1, order2, eventID, eventType, value, t0, t1, t0_time, t1_time));
    }

    public string SerializeEventsToCsv()
    {
        FieldInfo[] fields = typeof(Clean).GetFields();
        // The header and the rows both take the public fields of Clean in the order GetFields
        // returns them, so the columns always line up.
        List<string> lines = new List<string> { string.Join(",", fields.Select(f => f.Name)) };

        foreach (Clean e in events)
        {
            lines.Add(string.Join(",", fields.Select(f => CsvField(f.GetValue(e)))));
        }
        return string.Join("\n", lines) + "\n";
    }

    private static string CsvField(object value)
    {
        // Values are formatted with the invariant culture, so floats always use a dot. A value
        // containing a comma or a quote is wrapped in quotes with inner quotes doubled, so a"b,c
        // becomes "a""b,c".
        string text = System.Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        if (text.Contains(",") || text.Contains("\""))
        {
            text = "\"" + text.Replace("\"", "\"\"") + "\"";
        }
        return text;
    }

    public IEnumerator SendDataToFirebase()
    {
        foreach (Clean e in events)
        {
            // Every event goes to the same path, built from the current prompt_id, and the posts
            // are started one after another without waiting for answers.
            RestClient.Post<Clean>(DBManager.og_path + "events/" + DBManager.prompt_id + ".json", e);
        }
        yield return null;
    }

    public void ClearEvents()
    {
        events.Clear();
    }
}
