using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Proyecto26;
using System.Linq;

// This script ensures that images on the scene flash with a certain period, t, for tau.
// It plays given a list of sprites (called avtarSprites )


public class flashing : MonoBehaviour
{
    public List<Sprite> avtarSprites;
    public Image avtar_box;
    public GameObject exit;
    public GameObject image_obj;
    private float tau = .005f; // the time for which the sprite is shown
    private float t = 1.0f; // off time

    public bool cont = true;


    public List<string> imgs; // stores names of sprites
    public List<float> ts; // time of each image onset rel to start
    private string task; // task that image flash precedes

    // flash serves as the coroutine to sequentially "flash" the images in avatarSprites in the addOn scene
    IEnumerator flash()
    {
        // while there are sprites that need to be flashed
        while(cont)
        {
            yield return new WaitForSeconds(tau); // wait for tau seconds 
            ts.Add(Time.realtimeSinceStartup);

            avtar_box.sprite = avtarSprites[0];//make the next sprite in the list the avatar box (flash)
            imgs.Add(avtarSprites[0].name); // update the image name 
            avtarSprites.RemoveAt(0); // remove the sprite
 
            if(avtarSprites.Count == 0)//if we are done with the flashes, remove image obj from being in front of flashing 
            {
                cont = false;

                //make the image object off until the chat is done
                turn_off(this.image_obj);

                // start the timer 
                StartCoroutine(postflash());

            }
            else // else repeat the process with offtimes in between
            {
                yield return new WaitForSeconds(t);

                
            }
        }

    }

    IEnumerator postflash()
    {
        // find the scene we are on 
        int scene = SceneManager.GetActiveScene().buildIndex;

        yield return null;

        todb(scene);

        if (scene == 1) // if this is prechat flash then load the chat
        {
            task = "prechat";

            if(DBManager.user_id == DBManager.subj_id)
            {
                SceneManager.LoadScene("chat_fmri");
            }
            else
            {
                SceneManager.LoadScene("chat_exp");
            }
        }

        else // if its the postchat flash then just exit the game
        {
            task = "postchat";

            // open up the exit panel 
            turn_on(this.exit);

            Application.Quit();
        }
    }

    public void todb(int scene)
    {
        int ind = 0;
        // for each frame store it as an entry in the database
        foreach (string img in imgs)
        {
            float timestamp = ts[ind];

            Flash flashjson = new Flash(img, DBManager.prolific, timestamp, scene);
            RestClient.Post<Flash>(DBManager.og_path + "flash/" + ".json", flashjson);
            ind += 1;
        }        
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Alpha5))
        {

            StartCoroutine(Sync5(Time.time, Time.realtimeSinceStartup));
        }
    }

    IEnumerator Sync5(float t1, float t2)
    {
        // sync data to the database
        Sync syncjson = new Sync(t1, t2, DBManager.prompt_id + 1, "nan", DBManager.prolific, DBManager.order1[DBManager.prompt_id],
                                 DBManager.order2[DBManager.prompt_id], task);

        RestClient.Post<Sync>(DBManager.og_path + "sync5/" + ".json", syncjson);

        yield return null;
    }
    // Start is called before the first frame update
    void Start()
    {
        
        StartCoroutine(flash());
    }


    private void turn_off(GameObject go)
    {
        // turn the object off 
        go.SetActive(false);
        go.GetComponent<CanvasGroup>().alpha = 0;
        go.GetComponent<CanvasGroup>().interactable = false;
        go.GetComponent<CanvasGroup>().blocksRaycasts = true;
    }

    private void turn_on(GameObject go)
    {
        // turn the object on 
        go.SetActive(true);
        go.GetComponent<CanvasGroup>().alpha = 1;
        go.GetComponent<CanvasGroup>().interactable = true;
        go.GetComponent<CanvasGroup>().blocksRaycasts = true;
    }

}
