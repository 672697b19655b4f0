/*
 * Keeps a friend link in step with the Toggle on the same GameObject. When the toggle is on, it
 * posts the user id and friend id to the add endpoint; when it is off, it posts them to the remove
 * endpoint. In both cases it logs the server's reply text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Networking;

public class add_friend : MonoBehaviour
{
    public int friend_id;

    /// <summary>
    /// Reads isOn when called, so the request matches the toggle's current state; rapid toggles
    /// start independent coroutines with no ordering between their requests.
    /// </summary>
    public void toggled_friend()
    {
        if (gameObject.GetComponent<Toggle>().isOn)
        {
            StartCoroutine(add_friends());
        } else
        {
            StartCoroutine(remove_friends());
        }
    }

    IEnumerator add_friends()
    {
        WWWForm form = new WWWForm();
        form.AddField("user_id", DBManager.user_id);
        form.AddField("friend_id", friend_id);

        UnityWebRequest www = UnityWebRequest.Post("http://localhost/sqlconnect/add_friends.php", form);
        yield return www.SendWebRequest();

        Debug.Log(www.downloadHandler.text);
        www.Dispose();
    }

    IEnumerator remove_friends()
    {
        WWWForm form = new WWWForm();
        form.AddField("user_id", DBManager.user_id);
        form.AddField("friend_id", friend_id);

        UnityWebRequest www = UnityWebRequest.Post("http://localhost/sqlconnect/remove_friends.php", form);
        yield return www.SendWebRequest();

        Debug.Log(www.downloadHandler.text);
        www.Dispose();
    }
}
