/*
 * Turns generated suggestions into clickable buttons for a user who is not the subject. Once
 * load_new_msgs sets new_gen after a subject post, each frame hides the blocking text and drains
 * the suggestion list held by the ChatGPT conversation component. Each suggestion becomes a button
 * under profilepanel and is posted to the gpt store, and clicking a button copies its text into
 * the user's input field.
 */
using Proyecto26;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using ChatGPTWrapper;
using UnityEngine.UI;
using UnityEngine.Events;

public class load_chat_msgs : MonoBehaviour
{
    public GameObject profile_post;
    public RectTransform profilepanel;
    public TMP_Text username;
    public TMP_InputField UserField;
    /// <summary>
    /// Avatars indexed by a post's userID in load_new_msgs.
    /// </summary>
    public List<Sprite> avtarSprites;
    public List<string> options;
    public bool new_gen;
    public string otherUserID; //id_history
    public int post_id;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

        //if user not runner, turn off blocking text and generate new prompts
        if (DBManager.user_id != DBManager.subj_id && new_gen)
        {
            //turn off blocking text
            gameObject.GetComponent<load_new_msgs>().blocktext.SetActive(false);
            // The list is shared by reference, so RemoveAt empties the conversation component's
            // own list and each suggestion is turned into a button only once.
            options = GetComponent<ChatGPTWrapper.ChatGPTConversation>().options;
            while (options.Count > 0)
            {
                make_new_prompts(options[0]);
                options.RemoveAt(0);
            }
        }
    }

    public void make_new_prompts(string input)
    {
        //make a first prompt
        Vector3 temp = new Vector3(0, 0, 0);
        GameObject new_post = Instantiate(profile_post, temp, transform.rotation);
        new_post.transform.SetParent(profilepanel.transform, false);
        TextMeshProUGUI display = new_post.GetComponentInChildren<TextMeshProUGUI>();
        display.text = input;
        new_post.tag = "options";
        // The delegate captures this new_post, so each button passes itself to the callback.
        new_post.gameObject.GetComponent<Button>().onClick.AddListener(delegate { buttonCallBack(new_post.gameObject); });
        new_post.gameObject.SetActive(true);

        StartCoroutine(send_to_db(input));
    }
    private IEnumerator send_to_db(string text)
    {
        GPTmsg new_uniq = new GPTmsg(text, DBManager.neg_stance, DBManager.prolific,post_id,DBManager.prompt_id,DBManager.order1[DBManager.prompt_id],DBManager.order2[DBManager.prompt_id]);
        // The POST is not awaited; the short wait below does not wait for the reply.
        RestClient.Post<GPTmsg>(DBManager.og_path + "gpt/.json", new_uniq);
        yield return new WaitForSeconds(0.1f);
    }
    public void buttonCallBack(GameObject g)
    {
        TextMeshProUGUI tmp = g.GetComponentInChildren<TextMeshProUGUI>();
        // The TMP lowercase tag makes the field render the text in lower case, and the caret is
        // moved to the end of the text.
        string msg = "<lowercase>" + tmp.text + "</lowercase>";
        UserField.text = msg;
        UserField.caretPosition = UserField.text.Length;
    }
}
