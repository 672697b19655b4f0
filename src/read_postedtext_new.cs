/*
 * Turns the chat input field into posted messages. Update watches for Return while the field was
 * focused. A user whose user_id equals subj_id must press Return twice within one second; other
 * users send with a single press. Submit logs the send, then addToFeed builds the feed object and
 * starts the like-button setup, the database PUT and, for that user, the keystroke upload, and
 * finally clears the input. blocktext locks the field after each send until enableInput hides it,
 * and the message id shared by these steps comes from DBManager.last_post_id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random=System.Random;
using Proyecto26;
using Newtonsoft.Json;
using UnityEngine.Networking;
using System ;

#pragma warning disable CS1061

//This script is resposible for turning the text input from user into a post, preserving real time stamp, tagging it to the user, 
//sending it to the database, and rendering the new post in the feed. 

public class read_postedtext_new : MonoBehaviour

{

	/// <summary>
	/// Time string stored with each message. Submit fills it from the local clock, and
	/// GetServerTime can replace it with the server's reply.
	/// </summary>
	private string unix_time;
	private string type;

	public TMPro.TMP_Text UserPostText;

	public TMPro.TMP_InputField UserField;

	public GameObject chat_post;

	public GameObject likebuttons;
    public RectTransform feedPanel;
    public int new_post_id;

    /// <summary>
    /// Focus of the input field as of the end of the previous Update, so the Return check uses the
    /// state from before this frame's key press.
    /// </summary>
    public bool wasFocused;

    public GameObject blocktext;

    public bool typing;

    float time_enter1;

	/// <summary>
	/// Parallel lists: letters[i] is a key code name and times[i] is the real time it was pressed.
	/// Both lists are cleared together after each message.
	/// </summary>
	public List<string> letters = new List<string>();
    public List<float> times = new List<float>();

	KeyCode keyCode;

    public bool submitted;

    string task;
    bool ready_enter;
    bool enter_pressed;

     public GameObject right_arrow;

     public GameObject last_post;

     public float t0;

     public float t0_time;

    private bool isFirstActivation = true;


    void Start () 
	{	
        UserField.ActivateInputField();

        if (DBManager.user_id != DBManager.subj_id)
        {
            ready_enter = true;
        }
        
        
	}

	void OnGUI()
    {   
        Event e = Event.current;

        if (e.type == EventType.KeyDown)
        {
            
            // Any key press marks typing and clears submitted, which re-enables the Return
            // handling in Update.
            typing = true;
            submitted = false;
           
            // Keystrokes are recorded only for the user whose id equals subj_id, and a press of
            // the 5 key in the same frame is left out.
            if(!Input.GetKeyDown(KeyCode.Alpha5) & DBManager.user_id == DBManager.subj_id)
            {
                times.Add(Time.realtimeSinceStartup);
                letters.Add(e.keyCode.ToString());
                
            }

        }
    }

    /// <summary>
    /// Removes every '5' from the field, so 'a55b' becomes 'ab'; checkforpercent does the same for
    /// '%'.
    /// </summary>
    public void checkfor5()
    {   
        typing = true;

        string text = UserField.text;

        text = text.Replace("5", "");

        UserField.text = text;
    }

     public void checkforpercent()
    {   
        typing = true;

        string text = UserField.text;

        text = text.Replace("%", "");

        UserField.text = text;
    }

     

    /// <summary>
    /// Unlocks input one second after it starts. It hides blocktext and stores the global and real
    /// start times (t0, t0_time) that Submit logs against the send time.
    /// </summary>
    public IEnumerator enableInput()
     {
         yield return new WaitForSeconds(1);

         blocktext.SetActive(false);
        
         UserField.ActivateInputField();
         t0 = TimeManager.Instance.GlobalTime;
         t0_time = Time.realtimeSinceStartup;
        
     }
   
	void Update () 
    {   
        
        // While blocktext is shown, the field is emptied and deactivated every frame, so nothing
        // typed during the lock survives.
        if(blocktext.activeSelf)
        {   
            UserField.text    = "";
            UserField.DeactivateInputField();
            return;
        }

        if(!blocktext.activeSelf)
        {
            UserField.ActivateInputField();
            
        }

        if(!submitted)
        {      

            // The task comes from time_mod on the same object and is re-read every frame; Return
            // is handled only for the chat task.
            task = gameObject.GetComponent<time_mod>().task;
        
            if (task == "chat")
            {
              
                if(wasFocused && UserField.text.Length>0 && Input.GetKeyDown(KeyCode.Return))
                {   
                    if(DBManager.user_id == DBManager.subj_id)
                    
                    {
                        
                        // The first Return only arms the double press, and a second press within 1
                        // s of scaled time sends. A later press restarts the window: presses at
                        // 0.0 s and 1.4 s send nothing, and a third at 2.0 s sends.
                        if(!enter_pressed)
                        {   
                            
                            enter_pressed = true;
                            time_enter1 = Time.time;
                      
                        }

                        else if(Time.time - time_enter1 <= 1.0f)
                        {   
                            Submit(UserField.text);

                            enter_pressed = false;
                        }

                        else
                        {
                            time_enter1 = Time.time;

                        }
                    }

                    else
                    {
                        Submit(UserField.text);

                        // Sends from other users also clear load_chat_msgs.new_gen.
                        GetComponent<load_chat_msgs>().new_gen = false;

                    }

                    
                }
            }
        }    
           
        wasFocused = UserField.isFocused;
    }



    public void Submit(string text)
   {  

    float t1 = TimeManager.Instance.GlobalTime;
    float t1_time = Time.realtimeSinceStartup;

    // The id logged is the one the message is about to receive, because finally_todb increments
    // last_post_id later, inside addToFeed.
    EventManager.Instance.LogEvent(DBManager.last_post_id+1, "msgSent", text, t0, t1, t0_time, t1_time );

       //This function converts the user input into the corresponding data types, 
       //and sends it along with user specifications compliant with the "post" data structure
       //via a PUT request to Firebase.

       unix_time = Time.realtimeSinceStartup.ToString();

       // addToFeed reads UserPostText, not the text argument, for both the on-screen post and the
       // stored message.
       addToFeed();
       
       isFirstActivation = true;

    	// Locks input until enableInput hides the overlay again.
    	blocktext.SetActive(true);

    }

   /// <summary>
   /// Claims the next post id by incrementing DBManager.last_post_id before its first yield. Code
   /// that runs after StartCoroutine returns therefore already sees the new id. The incoming
   /// new_post_id argument is replaced.
   /// </summary>
   public IEnumerator finally_todb(int new_post_id, string input,GameObject new_chat_post)
   {   
       
       string curr_prompt_id = DBManager.prompt_id.ToString();

       new_post_id = DBManager.last_post_id+1;
       
       DBManager.last_post_id = DBManager.last_post_id + 1;
    
       ChatMsg newMsg = new ChatMsg(DBManager.username,input,0 , 0, DBManager.user_id, new_post_id, DBManager.prompt_id, unix_time, DBManager.prolific, DBManager.order1[DBManager.prompt_id], DBManager.order2[DBManager.prompt_id]);
       
     

       // Stores the message under posts/<prompt id>/<post id>.json, together with the current
       // prompt's order1 and order2 values.
       RestClient.Put<ChatMsg>(DBManager.path + "posts/" + curr_prompt_id + "/" + new_post_id.ToString() + ".json",newMsg);
       
       // Waits five seconds before asking load_new_msgs to refresh the feed.
       yield return StartCoroutine(pause());

        GetComponent<load_new_msgs>().read_posts_fromdb_update2();
             
     
    }


    IEnumerator pause()
    {
        
        yield return new WaitForSeconds(5f);

    }

     /// <summary>
     /// On success the server's response text goes into unix_time. On failure it yields once and
     /// ends, leaving unix_time as it was.
     /// </summary>
     public IEnumerator GetServerTime()
    {
        string actionUrl = "https://www.server.example/unity_webgl/servertime.php" + "?action=getservertime"; 

        using (UnityWebRequest www = UnityWebRequest.Get(actionUrl))
        {

            yield return www.SendWebRequest();

            if(www.result != UnityWebRequest.Result.Success){
               
                yield return null;
            }
            else
            {
                unix_time = www.downloadHandler.text;
                yield return www.downloadHandler.text;
            }


        }
    }

    public void letters_todb(int new_post_id)
    {
       StartCoroutine(LettersToDBCoroutine(new_post_id));
    }

    /// <summary>
    /// All keystrokes are sent in one pass before the first yield, each as a separate POST under
    /// letters/&lt;prompt id&gt;.json tagged with the post id. The wait afterwards is already
    /// satisfied when it is reached.
    /// </summary>
    IEnumerator LettersToDBCoroutine(int new_post_id)
    {   
        
        string curr_prompt_id = DBManager.prompt_id.ToString();
        
        int ind = 0;

        // By this point finally_todb has incremented last_post_id, so this is the id of the
        // message just sent.
        new_post_id = DBManager.last_post_id;
        
        foreach (string letter in letters)
        {   

            float t1 = times[ind];

            Letters letset = new Letters(letter,DBManager.prolific, new_post_id, DBManager.prompt_id, t1, DBManager.order1[DBManager.prompt_id], DBManager.order2[DBManager.prompt_id]);

            RestClient.Post<Letters>(DBManager.og_path + "letters/" + curr_prompt_id + ".json",letset);
            
            ind++;
            
        }
        
        yield return new WaitUntil(()=>ind >= letters.Count);
        

    }

    public void addToFeed()
   {
       Vector3 pos1 = new Vector3(0.0f,0.0f, 0.0f);
       
       GameObject new_chat_post = Instantiate(chat_post, pos1, transform.rotation);      
       new_chat_post.transform.SetParent(feedPanel.transform, false);

       TMPro.TMP_Text[] complete_text = new_chat_post.GetComponentsInChildren<TMPro.TextMeshProUGUI>();

       string checkText = UserPostText.text;

       // A message with no ASCII letter, such as '123 !!', is discarded: its feed object is
       // destroyed and nothing is stored. The field and keystroke lists are still cleared below.
       if (System.Text.RegularExpressions.Regex.IsMatch(checkText, "[a-z]", System.Text.RegularExpressions.RegexOptions.IgnoreCase) == false)
       {
            Destroy(new_chat_post);
        }
        else{
        
       complete_text[0].text = DBManager.username;
       complete_text[1].text = UserPostText.text;
       
       Image[] new_avtar = new_chat_post.GetComponentsInChildren<Image>();
       
       // User id 100 uses the first avatar sprite; any other id indexes avtarSprites directly.
       if(DBManager.user_id == 100)
       {
       new_avtar[0].sprite = GetComponent<load_chat_msgs>().avtarSprites[0];
       }
       
       else{
       new_avtar[0].sprite = GetComponent<load_chat_msgs>().avtarSprites[DBManager.user_id];

       }
       new_chat_post.gameObject.SetActive(true);
        
        last_post = new_chat_post;

       
        if(DBManager.user_id == DBManager.subj_id)
        {
            // This starts before finally_todb, so activate_likebuttons computes last_post_id+1
            // while that value still names the upcoming message. Both coroutines therefore assign
            // the same id.
            StartCoroutine(activate_likebuttons(new_post_id, new_chat_post));
        }

        new_chat_post.tag = "post";
        

       StartCoroutine(finally_todb(new_post_id, checkText, new_chat_post));

       // letters_todb runs after finally_todb's increment. Its loop finishes synchronously, so
       // clearing the lists below does not cut the upload short.
       if(DBManager.user_id == DBManager.subj_id)
       {
        letters_todb(new_post_id);
       }

       else if(DBManager.user_id != 100 )
       {
        // For other users except id 100, the text is handed to the ChatGPTConversation component
        // and every object tagged 'options' is removed.
        GetComponent<ChatGPTWrapper.ChatGPTConversation>().addGPT(checkText);
        
            GameObject[] prevoptions = GameObject.FindGameObjectsWithTag("options");

            foreach (GameObject prevoption in prevoptions)
            {
            Destroy(prevoption);
            }

       }

       }

       UserField.text = "";

       letters.Clear();
       times.Clear();
       
       typing = false;
       
       
   }

    /// <summary>
    /// Marks each like button in the new post as the user's own, with a zero count, the current
    /// real time and the id last_post_id+1.
    /// </summary>
    public IEnumerator activate_likebuttons(int postID, GameObject new_chat_post)
    {
       like_button_multi_clicks[] liker = new_chat_post.GetComponentsInChildren<like_button_multi_clicks>();

       
       new_post_id = DBManager.last_post_id+1;

       foreach (like_button_multi_clicks like in liker)
       {
            like.post_time_stamp = Time.realtimeSinceStartup;
            like.post_id = new_post_id;
            like.like_number_text.text = "0";
            like.number_of_likes = 0;
            like.self = true ;
       }
       
       yield return null;
   }

   

    
}
