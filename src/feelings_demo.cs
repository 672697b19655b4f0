/*
 * A mood check-in panel that starts hidden and is shown by open_feelings. It records the real time
 * it appeared and the real time of the latest mood-button press. The done button stays disabled
 * until activate_done is called. Pressing done hides the panel, reveals the prompt panel with a
 * message, and leads on to the chat scene. Visibility is set both by SetActive and by the
 * CanvasGroup alpha, interactable and raycast flags.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System.Collections.Generic;
using Proyecto26;
using Newtonsoft.Json;

public class feelings_demo: MonoBehaviour
{
    public Button happy;

    public Button vhappy;

    public Button sad;

    public Button angry;

    public Button skull;
    
    public Button done;

    

    

    /// <summary>
    /// Real time since startup, in seconds, when the panel was last opened.
    /// </summary>
    double timestamp_popup;

    /// <summary>
    /// Real time of the most recent mood-button press; a later press overwrites an earlier one.
    /// </summary>
    double timestamp_clicked;

    public GameObject prompt;

    public TMP_Text promptText;

    /// <summary>
    /// Each listener passes its own button into buttonCallBack, which tells the buttons apart by
    /// reference.
    /// </summary>
    void Awake()
    {
        //Register the button callback function
        happy.onClick.AddListener(() => {buttonCallBack(happy);});
        vhappy.onClick.AddListener(() => {buttonCallBack(vhappy);});
        sad.onClick.AddListener(() => {buttonCallBack(sad);});
        angry.onClick.AddListener(() => {buttonCallBack(angry);});
        skull.onClick.AddListener(() => {buttonCallBack(skull);});
        done.onClick.AddListener(() => {buttonCallBack(done);});

        

        // Done starts disabled, so the panel cannot be closed until activate_done enables it.
        done.interactable = false;

    }

    // Start is called before the first frame update
    void Start()
    {   
        gameObject.SetActive(false);
        
        gameObject.GetComponent<CanvasGroup>().alpha = 0f;
        gameObject.GetComponent<CanvasGroup>().interactable = false;
        gameObject.GetComponent<CanvasGroup>().blocksRaycasts = false;

    }
    
    public void open_feelings()
    {   Debug.Log ("activate");
        // This clock ignores Time.timeScale, so the popup time can be compared with the click
        // time.
        timestamp_popup = Time.realtimeSinceStartupAsDouble;
        
        gameObject.SetActive(true);

        gameObject.GetComponent<CanvasGroup>().alpha = 1f;
        gameObject.GetComponent<CanvasGroup>().interactable = true;
        gameObject.GetComponent<CanvasGroup>().blocksRaycasts = true;

    }
    
    public void close_feelings()
    {
        gameObject.SetActive(false);

        gameObject.GetComponent<CanvasGroup>().alpha = 0f;
        gameObject.GetComponent<CanvasGroup>().interactable = false;
        gameObject.GetComponent<CanvasGroup>().blocksRaycasts = true;


        // Reveals the prompt panel that carries the message set below.
        prompt.GetComponent<CanvasGroup>().alpha = 1f;
        prompt.GetComponent<CanvasGroup>().interactable = true;
        prompt.GetComponent<CanvasGroup>().blocksRaycasts = true;

         promptText.text = "Perfect! You will now be taken to the chat! ";

        StartCoroutine(actions_after_login());
    }

     IEnumerator actions_after_login()
    {
        

           

            // One second of scaled time lets the message be read before the chat scene replaces
            // this one.
            yield return new WaitForSeconds(1f);

           SceneManager.LoadScene("new_chat_ui");

        

    }

    public void activate_done()
    {

        done.interactable = true;
    }

    public void buttonCallBack(Button buttonPressed)
    {
        

        // Every mood button only stamps the click time; which mood was chosen is not stored here.
        if (buttonPressed == happy)
        {
            timestamp_clicked = Time.realtimeSinceStartupAsDouble;
        }
            
        if (buttonPressed == sad)
        {
            timestamp_clicked = Time.realtimeSinceStartupAsDouble;
        }
        
        if (buttonPressed == angry)
        {
            timestamp_clicked =Time.realtimeSinceStartupAsDouble;
        }

        if (buttonPressed == vhappy)
        {
            timestamp_clicked =Time.realtimeSinceStartupAsDouble;
        }

        if (buttonPressed == skull)
        {
            timestamp_clicked =Time.realtimeSinceStartupAsDouble;
           
        }

         if (buttonPressed == done)
        {
            close_feelings();
        }


    }

    


}
