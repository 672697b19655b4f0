/*
 * A like button that can be pressed up to five times. Each press adds one like, deepens the tint
 * and scales the button up by 5%. Once the count reaches five, each further press removes one like
 * until the count returns to zero. Start rebuilds the same look from number_clicked_by_user, so a
 * button restored with earlier clicks matches one clicked live.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Random=System.Random;
using Newtonsoft.Json;
using Proyecto26;

public class like_demo : MonoBehaviour

{   
    public TMP_Text like_number_text;

    /// <summary>
    /// Total shown for the post; the user's presses add to or subtract from it.
    /// </summary>
    public int number_of_likes;
    public int number_clicked_by_user;

    public int post_id;

    public Sprite img_on_click;

    public Sprite img_off_click;

    /// <summary>
    /// Switches update_likes from adding to removing. It is set when the user's count reaches 5 and
    /// cleared only when the count falls back to 0.
    /// </summary>
    public bool did_it_reach_5;

    public double post_time_stamp;

    private Vector3 minScale = new Vector3(1.0f, 1.0f, 1.0f);

    private Vector3 maxScale = new Vector3(1.25f, 1.25f, 1.25f);

    private Vector3 scaleChange;
    
    void Start()
    {    
        if (number_clicked_by_user > 0)
        {

          gameObject.GetComponent<Image>().sprite = img_on_click;

          // The green channel drops by 26 per click: 1 click gives 181 and 5 clicks give 77, which
          // stays within the byte range for counts 0 to 5.
          int bg = 207 - 26*number_clicked_by_user;

          gameObject.GetComponent<Image>().color = new Color32 (19,(byte) bg, 207, 255);

          // Scale grows 5% per click, so 5 clicks give 1.25.
          float ratio = 1f + 0.05f*number_clicked_by_user;
          
          scaleChange = new Vector3(ratio, ratio , ratio);  
          
          gameObject.transform.localScale = scaleChange;

          if(number_clicked_by_user == 5)
          {
              did_it_reach_5 = true;
          }

        }

        else
        {   

          gameObject.GetComponent<Image>().sprite = img_off_click;

          scaleChange = new Vector3(1f, 1f , 1f);

          gameObject.transform.localScale = scaleChange;

        }

        gameObject.GetComponentInChildren<Button>().onClick.AddListener(update_likes);
    }

    public void update_likes()
    {
        // Rising phase: the count is below five and the button has not yet been flagged.
        if(number_clicked_by_user < 5 & !did_it_reach_5)
        {
            number_of_likes = number_of_likes + 1;

            like_number_text.text = number_of_likes.ToString();

            gameObject.GetComponent<Image>().sprite = img_on_click;

            number_clicked_by_user++;

            if(number_clicked_by_user == 5)
            {
              did_it_reach_5 = true;
            }

            int bg = 207 - 26*number_clicked_by_user;

            gameObject.GetComponent<Image>().color = new Color32 (19,(byte) bg, 207, 255);

            float ratio = 1f + 0.05f*number_clicked_by_user;
          
            scaleChange = new Vector3(ratio, ratio , ratio);  
          
            gameObject.transform.localScale = scaleChange;
        }

        else if(number_clicked_by_user>0 & did_it_reach_5)
        {
            // Falling phase: after reaching five, each press takes one like away and lightens and
            // shrinks the button by the same steps.
            number_of_likes = number_of_likes - 1;

            like_number_text.text = number_of_likes.ToString();

            number_clicked_by_user--;

            gameObject.GetComponent<Image>().sprite = img_on_click;
            
           

            int bg = 207 - 26*number_clicked_by_user;

            gameObject.GetComponent<Image>().color = new Color32 (19,(byte) bg, 207, 255);

            float ratio = 1f + 0.05f*number_clicked_by_user;
          
            scaleChange = new Vector3(ratio, ratio , ratio);  
          
            gameObject.transform.localScale = scaleChange;

            // At zero the button returns to its unclicked sprite with a black tint and the flag
            // clears, so the next press starts rising again.
            if(number_clicked_by_user == 0)
            {
                gameObject.GetComponent<Image>().sprite = img_off_click;
                gameObject.GetComponent<Image>().color = Color.black;
                did_it_reach_5 = false;
            }

        }

    }

}
