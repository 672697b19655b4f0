/*
 * Drives the login screen: it checks the typed ID and username, picks a role and database from
 * substrings of the ID, finds or joins a chat room, stores the user record and moves to the next
 * scene. check_username starts check_id and then register_todb. The user whose id equals subj_id
 * probes rooms through Loop_rooms, while other roles wait in read_room for the room and seed that
 * updatedb publishes. Registration then waits for the server time and PUTs the user until a reply
 * arrives. After that, actions_after_login syncs, shuffles the prompts with the shared seed and
 * loads the next scene, and presses of the 5 key post timing records through Sync at each stage.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Proyecto26;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using System;

//This script creates a new user, assigns user id, and shuffles the prompts.
public class register_new : MonoBehaviour
{
    public TMP_InputField name_input;
    
    /// <summary>
    /// Server time text from GetServerTime, stored in the user record and in each Sync record.
    /// </summary>
    string unixtime;

    public TMP_InputField prolific_input;

    public string prolific;

    public Button submit_button;

    public int new_user_id;

    public TMP_Text prompt;

    public Image unregistered_icon;
    
    public Sprite registered_icon;

    /// <summary>
    /// Set by GetServerTime only after a successful reply; register_todb waits on it.
    /// </summary>
    bool servertime;

    bool registered;

    /// <summary>
    /// Set when the 5 key is pressed after registration; actions_after_login waits for it before
    /// going on.
    /// </summary>
    public bool five;

    public GameObject real_register;

    public GameObject other_avtars;

    /// <summary>
    /// clicked blocks a second registration from Enter or the button once a valid username is
    /// taken. rand marks the post-registration stage for Sync tagging. t is the local real time at
    /// which the server time arrived.
    /// </summary>
    bool clicked;
    bool rand;
    float t;

    public UnityEngine.InputSystem.Keyboard[] KeyboardPool;

    void Start()
    {   
        
        roomfound = false;

        name_input.ActivateInputField();
        
        // This button path skips the ID length check that the Enter path applies.
        submit_button.onClick.AddListener(() => {if(!clicked) check_username();});
    }

    public void checkfor5_prolific()
    {

        string text = prolific_input.text;

        text = text.Replace("5", "");

        prolific_input.text = text;
    }

    public void checkfor5_username()
    {
        string text = name_input.text;

        text = text.Replace("5", "");

        name_input.text = text;
    }

    void Update()
    {
       
       // Enter submits only when the ID field has at least 3 characters; otherwise it only shows a
       // prompt.
       if(Input.GetKeyUp(KeyCode.Return) && !clicked)
       {   

           if(prolific_input.text.Length < 3)
           {
               prompt.text = "Please type the ID provided.";

           }

           else
           {
               
           check_username();
           }
           
       }

       // The first 5 press of the session (while first5 is still 0) records its real and scaled
       // times, resets the TimeManager clock and logs an event.
       if (Input.GetKeyDown(KeyCode.Alpha5))
       {   
        if(DBManager.first5 == 0f)
        {
            DBManager.first5 = Time.realtimeSinceStartup;
            DBManager.first5_t1 = Time.time;
            TimeManager.Instance.ResetTime();
            float t1 = TimeManager.Instance.GlobalTime;
            float t1_time = Time.realtimeSinceStartup;
            float t2 = TimeManager.Instance.GlobalTime;
            float t2_time = Time.realtimeSinceStartup;
            EventManager.Instance.LogEvent(0, "5", "nan", t1, t2, t1_time, t2_time );

        }

           // Each 5 press is also posted as a Sync record whose task names the stage: 'register'
           // once registered, 'postreg' as well after rand is set, or 'prereg' while not yet
           // registered.
           if (registered)
           {
              
              five = true;

              StartCoroutine(Sync(Time.time, Time.realtimeSinceStartup, "register"));
           }

           if (rand)
           {

              StartCoroutine(Sync(Time.time, Time.realtimeSinceStartup, "postreg"));
           }

           else
           {
               if(!registered)
               {
              StartCoroutine(Sync(Time.time, Time.realtimeSinceStartup, "prereg"));
               }
           
              
           }

       }

        // Tab moves focus between the username and ID fields.
        if (Input.GetKeyDown(KeyCode.Tab))
        {   
            if(name_input.isFocused)
            {
                prolific_input.ActivateInputField();
            }

            else if (prolific_input.isFocused)
                name_input.ActivateInputField();
        }
    }

    /// <summary>
    /// After a failed request it waits a second and starts itself anew, so register_todb's wait
    /// ends only once a reply arrives.
    /// </summary>
    private IEnumerator GetServerTime()
    
    {    
        servertime  = false;
        string actionUrl = "https://www.server.example/unity_webgl/servertime.php" + "?action=getservertime"; 

        using (UnityWebRequest www = UnityWebRequest.Get(actionUrl))
        {

            yield return www.SendWebRequest();

            if(www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
                yield return new WaitForSeconds(1f);
                StartCoroutine(GetServerTime());
            }
            else
            
            {
                unixtime = www.downloadHandler.text;
                t = Time.realtimeSinceStartup;
                servertime  = true;
            }


        }
    }
     
     bool servertimedone()
     {
         if(servertime)
         {
             return true;
         }

         else
         {
              return false;
         }
     }

     /// <summary>
     /// Picks the role and database from the first matching substring, tested in order. Because
     /// 'alphapar' contains 'par', an ID like 'x_alphapar' takes the first branch and never the
     /// 'par' one. 'par' IDs get subj_id and 'exp' IDs get user id 1; an ID matching none keeps the
     /// existing settings.
     /// </summary>
     IEnumerator check_id()
     {   
         prolific = prolific_input.text;

         DBManager.prolific = prolific;

         // Assign conditions

         if (prolific.Contains("alphapar"))
         {
             DBManager.user_id = DBManager.subj_id;
             DBManager.path = "https://your-project-default-rtdb.firebaseio.com/";
             DBManager.og_path = "https://your-project-default-rtdb.firebaseio.com/";
         }
         else if (prolific.Contains("alphaexp"))
         {
             DBManager.user_id = 1;
             DBManager.path = "https://your-project-default-rtdb.firebaseio.com/";
             DBManager.og_path = "https://your-project-default-rtdb.firebaseio.com/";
         }
        
         else if (prolific.Contains("betapar"))
         {
             DBManager.user_id = DBManager.subj_id;
             DBManager.path = "https://your-project-1.firebaseio.com/";
             DBManager.og_path = "https://your-project-1.firebaseio.com/";
         }
         else if (prolific.Contains("betaexp"))
         {
             DBManager.user_id = 1;
             DBManager.path = "https://your-project-1.firebaseio.com/";
             DBManager.og_path = "https://your-project-1.firebaseio.com/";
         }
         else if (prolific.Contains("par"))
         {
             // The 'par' branch also sends a DELETE on main_path before continuing.
             RestClient.Delete(DBManager.main_path + ".json");
             DBManager.user_id = DBManager.subj_id;
             DBManager.path = "https://your-project-test.firebaseio.com/";
             DBManager.og_path = "https://your-project-test.firebaseio.com/";
         }
         else if (prolific.Contains("exp"))
         {
             DBManager.user_id = 1;
             DBManager.path = "https://your-project-test.firebaseio.com/";
             DBManager.og_path = "https://your-project-test.firebaseio.com/";
         } 

         else if (prolific.Contains("demo"))
         {
             // Demo switches DBManager to its demo tables and sets the demo flag, which later
             // skips the room search and the avatar display.
             DBManager.user_id = DBManager.subj_id;
             DBManager.demo = true;
             DBManager.prompts = DBManager.prompts_demo;
             DBManager.order1 = DBManager.order1_demo;
             DBManager.order2 = DBManager.order1_demo;
             DBManager.chat_time = DBManager.chat_time_demo;
             DBManager.path = "https://your-project-demo.firebaseio.com/";
             DBManager.og_path = "https://your-project-demo.firebaseio.com/";
         }
         // check_username runs this coroutine synchronously up to this wait, so the role and paths
         // are set before the username is checked.
         yield return new WaitForSeconds(3);  
         
        
     }

     public void check_username()
    {      
        
        StartCoroutine(check_id());

        string Username = name_input.text;

        // These checks run after check_id. A username with a space or with fewer than 3 characters
        // returns with a prompt and leaves clicked false, so the user can retry.
        if (Username.Contains(" "))
        {
            prompt.text = "Please select a username without any space.";
            return;
        }

        if (name_input.text.Length<3)
        {
            prompt.text = "Please select a username with at least 3 characters.";
            return;
        }

        DBManager.username = Username;
        
        clicked = true;
        
        // user_id is read here, after check_id has set it.
        StartCoroutine(register_todb(Username, DBManager.user_id));
      
    }

    /// <summary>
    /// roomfound is set by a room probe or by read_room; room_sent releases the wait in
    /// register_todb.
    /// </summary>
    bool roomfound;
    bool room_sent;

    public IEnumerator register_todb(string username, int new_user_id)
    {   
    //Wait until room is found for the subject feed

       if(DBManager.user_id == DBManager.subj_id && !DBManager.demo)
       {
        // Participant role: keep scanning rooms, 2 s between passes, until one is claimed.
        while(!roomfound && !room_sent)
        {
          yield return StartCoroutine(Loop_rooms());

        yield return new WaitForSeconds(2f);

        } 
       }

        else if(DBManager.user_id != DBManager.subj_id && !DBManager.demo)
        {   
            prompt.text = "Please wait while the subject is registered.";
            // Other roles poll for the room the participant chose.
            StartCoroutine(read_room());

        }   
        
       else if(DBManager.demo)
        {
          roomfound = true;
          room_sent = true;
          
        }
        
       // All three branches meet here once room_sent is set.
       yield return new WaitUntil(()=> room_sent);
     
     //use servertime here
      StartCoroutine(GetServerTime());
      yield return new WaitUntil(servertimedone);
      string gender =  "nan";
        
      if(!DBManager.demo)
      {  
      // Outside demo, every later path points at the chosen room's database, built from
      // path_prefix and the room number.
      DBManager.og_path = DBManager.path_prefix +  DBManager.chatroom.ToString() + ".firebaseio.com/";
      DBManager.path = DBManager.og_path;
      }

      User newUser = new User(username, gender, new_user_id, true, DBManager.chatroom, new_user_id, prolific,unixtime, 100,t);

      bool stored = false;
      // Re-sends the user record every 1.5 s with a 1 s timeout until a success callback sets
      // stored. Each attempt PUTs the same body to the same key, so repeats overwrite rather than
      // add.
      while(!stored)
      {
      RestClient.Put<User>(new RequestHelper
         {
              Uri = DBManager.og_path + "users/" + new_user_id.ToString() + ".json",
              Body = newUser,
              Timeout = 1
         }).Then(response => stored = true);
      yield return new WaitForSeconds(1.5f);
      }

      unregistered_icon.sprite = registered_icon;

      // Only the participant is marked registered, which changes how later 5 presses are tagged.
      if(DBManager.user_id == DBManager.subj_id)
      {
          prompt.text = "You have succesfully registered. ";
          registered = true;
      }
      else
      {
        prompt.text = "You have succesfully registered. You will now be taken to the chat.";
      }

      StartCoroutine(actions_after_login());

    }

    /// <summary>
    /// Posts one timing record to sync5 with the two given times, the server time string and the
    /// current prompt's order values.
    /// </summary>
    IEnumerator Sync(float t1, float t2, string task)
    {   
       Sync sync_time = new Sync(t1, t2, 0, unixtime, DBManager.prolific, DBManager.order1[DBManager.prompt_id], DBManager.order2[DBManager.prompt_id], task);
       RestClient.Post<Sync>(DBManager.og_path + "sync5/.json", sync_time);
       yield return null;
    }

    IEnumerator updatedb()
    {   
       // The seed runs from 1 to 999, because Range excludes the upper int bound. It is published
       // with the room in done so other roles can pick both up.
       DBManager.seed = UnityEngine.Random.Range(1,1000);
       Chatdone chat = new Chatdone(DBManager.prompt_id, DBManager.chatroom, DBManager.seed, 0, 0);
       RestClient.Put<Chatdone>(DBManager.main_path + "done/.json", chat);
       yield return null;
    }

    /// <summary>
    /// Tries rooms 1 to total_rooms in order, giving each probe 2 s for its callback. The first
    /// room that sets roomfound becomes the chatroom, and room_sent ends the outer wait.
    /// </summary>
    IEnumerator Loop_rooms()
    {
       prompt.text = "Connecting you to the online server...";
        
       
        for (int i = 1; i < DBManager.total_rooms+1; i++)
        {   

            yield return StartCoroutine(check_room(i));
            yield return new WaitForSeconds(2);
            if(roomfound)
            {   

                DBManager.chatroom = i;
                DBManager.og_path = DBManager.path_prefix + DBManager.chatroom.ToString() + ".firebaseio.com/";
                DBManager.path  = DBManager.og_path;
                room_sent = true;
                break;

            } 

     }

    yield return null;
    }

    IEnumerator send_room(int i)
    {   
        Room r = new Room(i);
        // Writes the room number to main_path under room.
        RestClient.Put<Room>(DBManager.main_path + "room/.json", r);
        yield return null;
    }

    IEnumerator read_room()
    {   
       
       // Polls done every 3 s. It accepts the record only when both room and seed differ from this
       // client's current values, then copies them in.
       while(!roomfound)
       {
           RestClient.Get<Chatdone>(DBManager.main_path+"done.json").Then(response =>
     {  
       
         if(response.room != DBManager.chatroom && response.seed != DBManager.seed)
         {   
             Debug.Log(response.room.ToString() +", " + response.seed.ToString());
             DBManager.chatroom = response.room;
             DBManager.seed = response.seed;
             roomfound = true;
             room_sent = true;
         }

     }
   ).Catch(err =>
            {  
             return;
            }
        );
           yield return new WaitForSeconds(3f);
       }

       
       
       yield return null;
    }

    /// <summary>
    /// A room counts as found when the GET on its root fails and the Catch runs; a successful
    /// response leaves roomfound unchanged. The probe returns at once and relies on the caller's 2
    /// s wait.
    /// </summary>
    IEnumerator check_room(int i)  
    {  
      
      string path = DBManager.path_prefix + i.ToString() + ".firebaseio.com/";

      Debug.Log(path);
       
       RestClient.Get<Chatdone>(path+".json").Then(response =>
     {  

     }
   ).Catch(err =>
            {   
                roomfound = true;
                return; 
            }
        );
        
        yield return null;
    
    }

    /// <summary>
    /// Shuffles each prompt row with a Random seeded by DBManager.seed, so clients holding the same
    /// seed get identical orders.
    /// </summary>
    IEnumerator shuffle_prompts()

    {    
         System.Random rand = new System.Random(DBManager.seed);
            
         for (int c = 0; c < DBManager.prompts.GetLength(0); c++)
         {   

             yield return StartCoroutine(shuffle_row(rand, c));

             yield return new WaitUntil(()=>d);
             
         }
         yield return null;
    }

    bool d;
    /// <summary>
    /// Fisher–Yates from the last column down: with 3 columns, index 2 swaps with a random 0–2,
    /// index 1 with 0–1, and index 0 with itself. Each swap waits 0.01 s, and d is set after the
    /// index 0 step.
    /// </summary>
    IEnumerator shuffle_row(System.Random rand, int c)

    {   
        for (int index = DBManager.prompts.GetLength(1) - 1; index > -1; index--)

        {
            int rdm = rand.Next(0, index + 1);

            string val = DBManager.prompts[c,index];

            DBManager.prompts[c,index] = DBManager.prompts[c,rdm];

            DBManager.prompts[c,rdm] = val;       

            yield return new WaitForSeconds(0.01f);

            if(index == 0)
            {
                d = true;
            }        
        }
    }

    IEnumerator actions_after_login()
    {   
        // Removing the listeners and hiding the form stops further submissions.
        submit_button.onClick.RemoveAllListeners();

        real_register.SetActive(false);

        yield return new WaitForSecondsRealtime(2);

        

        
        // Participant path: publish room and seed, then wait for the 5 press (demo sets it after 2
        // s). Next it syncs, shows the other avatars for 5 s outside demo, syncs the first-5
        // times, shuffles and loads flashing_imgs.
        if(DBManager.user_id == DBManager.subj_id)
        {   
            yield return StartCoroutine(updatedb());

            if(!five)
            {
              prompt.text = "Waiting to connect you to online participants...";

              if(DBManager.demo)
              {
                   yield return new WaitForSeconds(2);
                  five = true;
              }
            }    

            while(!five)
            {
                yield return new WaitForSeconds(1);
            }
            

            
            //sloppy condition - if sync 

            if(five)
            {   
                yield return StartCoroutine(Sync(Time.time, Time.realtimeSinceStartup, "register"));

                yield return new WaitForSeconds(1f);

                prompt.text = "Connected.";

                // From here on, 5 presses are also tagged 'postreg'.
                rand = true;

                yield return new WaitForSeconds(5f);

              

                if(!DBManager.demo)
                {
                  float t0 = TimeManager.Instance.GlobalTime;
                  float t0_time = Time.realtimeSinceStartup;     

                prompt.text = "You will be chatting with these two users one at a time.";
                other_avtars.SetActive(true);
               
                yield return new WaitForSeconds(5f);
                other_avtars.SetActive(false);

                   float t1 = TimeManager.Instance.GlobalTime;
                   float t1_time = Time.realtimeSinceStartup;
                EventManager.Instance.LogEvent(0, "avtars", "nan", t0, t1, t0_time, t1_time );
                }

                prompt.text = "Confirming server connection.. Please wait..";
                
                // Sends the times captured at the very first 5 press, under task 'first5'.
                yield return StartCoroutine(Sync(DBManager.first5_t1, DBManager.first5, "first5"));
                
                yield return StartCoroutine(shuffle_prompts());

                yield return new WaitForSeconds(5f);

                SceneManager.LoadScene("flashing_imgs");
            } 
        }

        else if (!DBManager.demo && DBManager.user_id != DBManager.subj_id)
        {   
            // Non-participant path: shuffle with the seed read from done, then load chat_exp.
            yield return StartCoroutine(shuffle_prompts());

            yield return new WaitForSeconds(3f);

            SceneManager.LoadScene("chat_exp");
        }

        else if(DBManager.demo)
        {
            SceneManager.LoadScene("chat_exp");
        }

    }
    
}
