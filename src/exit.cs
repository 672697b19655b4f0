/*
 * Ends the session when the survey button is clicked. It first fetches the server time, then
 * writes a logout record holding the user id, the prolific id and that time. After two seconds it
 * opens the external survey page. If the time request fails, nothing is written and nothing is
 * opened.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Proyecto26;
using TMPro;
using UnityEngine.Networking;

public class exit : MonoBehaviour
{
	public Button submit_button;
	public Button survey_button;
    public string unix_time;

    // Start is called before the first frame update
    void Start()
    {
        survey_button.onClick.AddListener(() => {
            gotosurvey();
        });
    }

   public void add_prolific()
    {
        StartCoroutine(GetServerTime());
    }

	public IEnumerator update_db()
    {
        // The user clicks take survey button 

        Exitclass new_end = new Exitclass(DBManager.user_id, DBManager.prolific, unix_time);
        // The record goes to a per-user logout path built from DBManager.path and og_user_id; the
        // Put is not awaited, and the page opens after a fixed 2-second real-time wait rather than
        // when the Put completes.
        RestClient.Put<Exitclass>(DBManager.path + "logout/" + DBManager.og_user_id + ".json", new_end);

        yield return new WaitForSecondsRealtime(2);

        Application.OpenURL("https://survey.example/jfe/form/SV_PLACEHOLDER");

    }
    public void gotosurvey()
    {
        add_prolific();
    }

    public IEnumerator GetServerTime()
    {
        string serverUrl = "https://www.chatstudy.example/unity_webgl/servertime.php" + "?action=getservertime";

        using (UnityWebRequest www = UnityWebRequest.Get(serverUrl))
        {
            // Request and wait for the desired page.
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                // The raw response body becomes the Unix time string that update_db reads, so it
                // has to be set before that coroutine starts.
                unix_time = www.downloadHandler.text; //C# specifically handles a download of raw data
                yield return StartCoroutine(update_db());
            }
        }
    }
    
}
