/*
 * Records where and when a participant clicks on a body image. The start button enables the body
 * and sets the time origin. Each body click appends world x, world y and the seconds since start
 * to three lists. The first body click reveals the done button, and done hides both the body and
 * itself and stores one Embody record per click. Start must be pressed before body clicks for the times to be measured from it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Proyecto26;

public class click_body : MonoBehaviour
{
	public GameObject uiImageObject;
    public Button start;
    public Button done;
    public Button body;
    public bool started;
    public bool body_clicked;
    /// <summary>
    /// posx, posy and time are parallel lists: index i in each comes from the same click.
    /// </summary>
    public List<float> posx;
    public List<float> posy;
    public List<float> time;
    public float start_time;

    // Start is called before the first frame update
    void Start()
    {
        body = uiImageObject.GetComponent<Button>();

        start.onClick.AddListener(() => {
            start_clicked();
        });

        body.onClick.AddListener(() => {
            bodyclicked();
        });

        done.onClick.AddListener(() => {
            sendpos();
        });
    }

    void start_clicked()
    {
        started = true;
        start_time = Time.time;

        start.GetComponent<CanvasGroup>().alpha = 0f;
        start.GetComponent<CanvasGroup>().interactable = false;
        start.GetComponent<CanvasGroup>().blocksRaycasts = false;

        body.GetComponent<CanvasGroup>().interactable = true;
        body.GetComponent<CanvasGroup>().blocksRaycasts = true;
    }

    void bodyclicked()
    {
        // Only the first body click swaps the controls; later clicks just add more positions.
        if (!body_clicked)
        {
            start.GetComponent<CanvasGroup>().alpha = 0f;
            start.GetComponent<CanvasGroup>().interactable = false;
            start.GetComponent<CanvasGroup>().blocksRaycasts = false;

            done.GetComponent<CanvasGroup>().alpha = 1f;
            done.GetComponent<CanvasGroup>().interactable = true;
            done.GetComponent<CanvasGroup>().blocksRaycasts = true;
        }

        body_clicked = true;

        getpos();
    }

    void sendpos()
    {
        body = uiImageObject.GetComponent<Button>();
        body.GetComponent<CanvasGroup>().alpha = 0f;
        body.GetComponent<CanvasGroup>().interactable = false;
        body.GetComponent<CanvasGroup>().blocksRaycasts = false;

        done.GetComponent<CanvasGroup>().alpha = 0f;
        done.GetComponent<CanvasGroup>().interactable = false;
        done.GetComponent<CanvasGroup>().blocksRaycasts = false;

        for(int i = 0; i < posx.Count; i++)
        {
            Embody click = new Embody(DBManager.user_id, DBManager.username, time[i], posx[i], posy[i], "nan", 0, 0, "body", "nan");
            RestClient.Post<Embody>(DBManager.og_path + "embody/.json", click);
        }
    }

	void getpos() 
	{
        // Time.time counts seconds since the game started, so if start was never pressed,
        // start_time is 0 and this is the absolute game time.
        float delta_time = Time.time - start_time;

        Vector3 mousePos = Input.mousePosition;
        mousePos.z = Camera.main.nearClipPlane; // Set the Z coordinate appropriately.
        // Converts pixels to world units at the main camera's near-plane depth; Camera.main needs
        // a camera tagged MainCamera.
        Vector3 worldPos = Camera.main.ScreenToWorldPoint(mousePos);

        posx.Add(worldPos.x);
        posy.Add(worldPos.y);
        time.Add(delta_time);
	}
}
