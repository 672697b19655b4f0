using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class feeling_slider: MonoBehaviour
{
    public Button happy;
    public Button vhappy;
    public Button sad;
    public Button angry;
    public Button skull;
    public Button pressed_button;
    public Button done;
    public Sprite onsprite;
    public Sprite offsprite;
    public string unix_time;

    private float t0;
    private float t1;
    private float t0_time;
    private float t1_time;
    
    private double timestamp_popup;
    private double timestamp_clicked;

    // public variable for each emoji
    public int happy_click = 0;
    public int vhappy_click = 0;
    public int sad_click = 0;
    public int skull_click = 0;
    public int angry_click = 0;

    public GameObject feelings_panel;

    public List<string> emos_selected = new List<string>();
    public Button[] buttons;
    private int currentIndex = 0;
    
    void Awake()
    {
        // add a listener for when each button is pressed
        happy.onClick.AddListener(()=>StartCoroutine(buttonCallBack(happy)));
        vhappy.onClick.AddListener(()=>StartCoroutine(buttonCallBack(vhappy)));
        sad.onClick.AddListener(()=>StartCoroutine(buttonCallBack(sad)));
        angry.onClick.AddListener(()=>StartCoroutine(buttonCallBack(angry)));
        skull.onClick.AddListener(()=>StartCoroutine(buttonCallBack(skull)));
        done.onClick.AddListener(()=>StartCoroutine(buttonCallBack(done)));

        done.interactable = false;
        
        buttons = new Button[]{happy, vhappy, sad, angry, skull};
    }

    void Start()
    {
        // turn the feelings panel off 
        feelings_panel.SetActive(false);
        feelings_panel.GetComponent<CanvasGroup>().alpha = 0;
        feelings_panel.GetComponent<CanvasGroup>().interactable = false;
        feelings_panel.GetComponent<CanvasGroup>().blocksRaycasts = false;

        emos_selected.Add("happy");


    }

    void Update()
    {
        if(gameObject.GetComponent<time_mod>().task == "feels" && feelings_panel.GetComponent<CanvasGroup>().interactable)
        {
            if(emos_selected.Count > 0)
            {
                activate_done();
            }

            //turn on the default sprite on first button
            buttons[currentIndex].gameObject.GetComponent<Image>().sprite = onsprite;
            if (Input.GetKeyDown("right"))
            {
                //deactivate which ever button is active
                buttons[currentIndex].gameObject.GetComponent<Image>().sprite = offsprite;

                //activate the next one (if they are at the end of the list, loops over)
                currentIndex = (currentIndex + 1) % buttons.Length;

                //make the next button light up
                buttons[currentIndex].gameObject.GetComponent<Image>().sprite = onsprite;
            }

            if (Input.GetKeyDown("left"))
            {
                //deactivate which ever button is active
                buttons[currentIndex].gameObject.GetComponent<Image>().sprite = offsprite;

                //activate the previous one (if they are at the start of the list, loops over)
                currentIndex = (currentIndex - 1) % buttons.Length;

                if (currentIndex < 0)
                {
                    currentIndex = buttons.Length-1;
                } 

                //make the previous button light up
                buttons[currentIndex].gameObject.GetComponent<Image>().sprite = onsprite;
            }

            if (Input.GetKeyDown("return"))
            {
                //get the button that is currently highlighted and invoke it
                buttons[currentIndex].onClick.Invoke();
                //turn off the button
                buttons[currentIndex].gameObject.GetComponent<Image>().sprite = offsprite;

                //then click done
                done.onClick.Invoke();
            }
        }

    }

    private IEnumerator pause(float t)
    {
        yield return new WaitForSeconds(t);
    }

    // function that opens up the feelings box
    public IEnumerator open_feelings()
    {
        // generate a random time to pause
        float t = Random.Range(3f, 5f);
        yield return StartCoroutine(pause(t));
        
        // record the time the feelings panel popsup 
        t0 = TimeManager.Instance.GlobalTime;
        t0_time = Time.realtimeSinceStartup;

        // record the timestamp 
        timestamp_popup = Time.realtimeSinceStartupAsDouble;
         
        // turn the feelings panel on :)
        feelings_panel.SetActive(true);
        feelings_panel.GetComponent<CanvasGroup>().alpha = 1;
        feelings_panel.GetComponent<CanvasGroup>().interactable = true;
        feelings_panel.GetComponent<CanvasGroup>().blocksRaycasts = true;
        
        //reset current index and the selection
        currentIndex = 0;
        emos_selected.Clear();
        emos_selected.Add("happy");
        happy_click = vhappy_click = sad_click = skull_click = angry_click = 0;
        
    }

    // function that closes the feelings box
    public void close_feelings()
    {
        // record the time the feelings panel closes  
        t1 = TimeManager.Instance.GlobalTime;

        // turn the feelings panel off :( 
        feelings_panel.SetActive(false);
        feelings_panel.GetComponent<CanvasGroup>().alpha = 0;
        feelings_panel.GetComponent<CanvasGroup>().interactable = false;
        feelings_panel.GetComponent<CanvasGroup>().blocksRaycasts = true;
        currentIndex = 0;
        // deactivate the emoji that was clicked
        pressed_button.gameObject.GetComponent<Image>().sprite = offsprite;
        
        if(DBManager.user_id != DBManager.subj_id)
        {
            gameObject.GetComponent<time_mod>().next_prompt();
        }
        else
        {
            gameObject.GetComponent<time_mod>().open_slider();
        }
    }

    // function that gets the server time
    public IEnumerator GetServerTime()
    {
        string url = "https://www.research.example/unity_webgl/servertime.php" + "?action=getservertime";

        // query for the server time
        using (UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();
            if (www.result != UnityEngine.Networking.UnityWebRequest.Result.Success)
            {
                yield return null;
            }
            else
            {
                unix_time = www.downloadHandler.text;
                yield return www.downloadHandler.text;
            }
        }
    }

    public void activate_done()
    {
        done.interactable = true;
    }
    public void send_feelings_todb(string emoji, double timestamp_clicked)
    {
        double reaction = (timestamp_clicked - timestamp_popup);

        Feelings feelingsjson = new Feelings(emoji,timestamp_clicked, timestamp_popup, reaction, DBManager.user_id, DBManager.prompt_id, DBManager.prolific,
                                          DBManager.order1[DBManager.prompt_id-1], DBManager.order2[DBManager.prompt_id-1]);
        
        Proyecto26.RestClient.Post<Feelings>(DBManager.path + "feelings/" +DBManager.prompt_id+ "/"+ DBManager.username + "/.json", feelingsjson);
    }

    // function that handles when each button is called
    public IEnumerator buttonCallBack(Button buttonPressed)
    {
        // for each button, if the button was pressed on, its sprite is turned on
        // if the button was pressed off, its sprite is turned off

        // if button is happy
        if (buttonPressed == happy)
        {
            timestamp_clicked = Time.realtimeSinceStartupAsDouble;
            happy_click++;
            // if happy button is pressed on, make the sprite image on
            if (happy_click % 2 != 0)
            {
                happy.gameObject.GetComponent<Image>().sprite = onsprite;
                pressed_button = happy;
                // store the emoji that was clicked
                emos_selected.Add("happy");

                
            }
            // if  happy button is pressed off, make the sprite image off
            else
            {
                happy.gameObject.GetComponent<Image>().sprite = offsprite;
                emos_selected.Remove("happy");
             }
        }
        // if button is sad
        if (buttonPressed == sad)
        {
            timestamp_clicked = Time.realtimeSinceStartupAsDouble;
            sad_click++;
            // if the button was pressed on, make the sprite image on
            if (sad_click % 2 != 0)
            {
                sad.gameObject.GetComponent<Image>().sprite = onsprite;       
                pressed_button = sad;
                // store the emoji that was clicked
                emos_selected.Add("sad");
            }
            // if  the button was pressed off, make the sprite image off
            else
            {
                sad.gameObject.GetComponent<Image>().sprite = offsprite;
                emos_selected.Remove("sad");

            }
        }

        // if button is angry
        if (buttonPressed == angry)
        {
            timestamp_clicked = Time.realtimeSinceStartupAsDouble;
            angry_click++;
            // if the button is pressed on, make the sprite image on
            if (angry_click % 2 != 0)
            {
                angry.gameObject.GetComponent<Image>().sprite = onsprite;
                pressed_button = angry;  
                // store the emoji that was clicked
                emos_selected.Add("angry");
            }
            // if  button is pressed off, make the sprite image off
            else
            {
                angry.gameObject.GetComponent<Image>().sprite = offsprite;
                emos_selected.Remove("angry");

            }
        }

        // if button is very happy
        if (buttonPressed == vhappy)
        {
            timestamp_clicked = Time.realtimeSinceStartupAsDouble;
            vhappy_click++;
            // if button is pressed on, make the sprite image on
            if (vhappy_click % 2 != 0)
            {
                vhappy.gameObject.GetComponent<Image>().sprite = onsprite;
                pressed_button = vhappy;
                // store the emoji that was clicked
                emos_selected.Add("vhappy");

                

            }
            // if  button is pressed off, make the sprite image off
            else
            {
                vhappy.gameObject.GetComponent<Image>().sprite = offsprite;
                emos_selected.Remove("vhappy");


            }
        }

        // if button is skull (displeasure)
        if (buttonPressed == skull)
        {
            timestamp_clicked = Time.realtimeSinceStartupAsDouble;
            skull_click++;
            // if button is pressed on, make the sprite image on
            if (skull_click % 2 != 0)
            {
                skull.gameObject.GetComponent<Image>().sprite = onsprite;         
                pressed_button = skull;
                // store the emoji that was clicked
                emos_selected.Add("displeasure");
               
            }
            // if  button is pressed off, make the sprite image off
            else
            {
                skull.gameObject.GetComponent<Image>().sprite = offsprite;
                emos_selected.Remove("displeasure");
            }
        }

        if (buttonPressed == done)
        {
            feelings_panel.GetComponent<CanvasGroup>().interactable = false;
            t1 = TimeManager.Instance.GlobalTime;
            t1_time = Time.realtimeSinceStartup;

            var last = emos_selected[emos_selected.Count-1];

            EventManager.Instance.LogEvent(DBManager.prompt_id-1, "feelings", last, t0, t1, t0_time, t1_time);
            timestamp_clicked = Time.realtimeSinceStartupAsDouble;
            yield return new WaitForSeconds(.5f);
            emos_selected.Add("done");
            if(DBManager.user_id == DBManager.subj_id)
            {
                foreach(string emoji in emos_selected)
                {
                    send_feelings_todb(emoji, timestamp_clicked);
                } 
            }
            close_feelings();
        }
    }
}
