/*
 * Greets the logged-in user by name and, on request, swaps the avatar button for the avatar panel:
 * the button hides at once and the panel appears one second later.
 */
using System.Collections;
using System.Collections.Generic;
using Proyecto26;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;


public class select_avtar : MonoBehaviour
{
    public TMP_Text welcometext;
    public Sprite userAvtar;
    public CanvasGroup avtarpanel;
    public CanvasGroup avtarbutton;
    public CanvasGroup main_menubutton;

    // Start is called before the first frame update
    public void Start()
    {
        //panels are disabled until login is finished
        avtarpanel.interactable = false;
        avtarpanel.alpha = 0f;
        avtarpanel.blocksRaycasts = false;
        // The main menu button starts hidden, and nothing in this class reveals it.
        main_menubutton.interactable = false;
        main_menubutton.alpha = 0f;
        main_menubutton.blocksRaycasts = false;
        welcometext.text = "Welcome, " + DBManager.username + "!";

  
    }

    public void displayavtar_func()
    {
        StartCoroutine(displayavtar());
    }
    
    IEnumerator displayavtar()
   {
        avtarbutton.interactable = false;
        avtarbutton.alpha = 0f;
        avtarbutton.blocksRaycasts = false;

        // For this one second, neither the avatar button nor the panel is visible or clickable.
        yield return new WaitForSeconds(1);

        avtarpanel.interactable = true;
        avtarpanel.alpha = 1f;
        avtarpanel.blocksRaycasts = true;
    }
}
