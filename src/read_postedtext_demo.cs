/*
 * Drives a prompt-text version of the chat tour. addToFeed posts the typed message to the feed if
 * it contains a letter, and the prompt then asks the user to like it. Once check_if_liked sees the
 * first tagged post's like limit reached, it describes the online users window and starts
 * feelings_demo. feelings_demo hides the prompt after 2 seconds and chains to feelings_pop, which
 * opens the popup 2 seconds later through its feelings_demo component.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Proyecto26;

public class read_postedtext_demo : MonoBehaviour
{
	public TMP_Text UserPostText;

	public TMP_InputField UserField;

	public GameObject chat_post;
	public RectTransform feedPanel;
	
	public int new_post_id;

	public GameObject prompt;
	
	public TMP_Text promptText;
	public TMP_Text promptTitle;
	public Button next_button;

	public Image icon;

	public Sprite right_icon;

	public GameObject feelings_popup;

    public void addToFeed()
    {
		Vector3 pos = new Vector3(0,0,0);

		GameObject new_chat_post = GameObject.Instantiate(chat_post, pos, transform.rotation);

		new_chat_post.transform.SetParent(feedPanel.transform, false);

		TMP_Text[] texts = new_chat_post.GetComponentsInChildren<TextMeshProUGUI>();

		// Accepts only text with at least one Latin letter in either case; otherwise the prompt
		// asks for a word and the field is cleared.
		if (Regex.IsMatch(UserPostText.text, "[a-z]", RegexOptions.IgnoreCase) == true)
        {

			texts[0].text = DBManager.username;

			texts[1].text = UserPostText.text;

			new_chat_post.gameObject.SetActive(true);

			new_chat_post.GetComponentInChildren<like_demo>().like_number_text.text = "0";

			new_chat_post.GetComponentInChildren<like_demo>().number_of_likes = 0;

			new_chat_post.GetComponentInChildren<like_demo>().post_id = 0;

			new_chat_post.tag = "post";

            UserField.text = "";

			prompts();
		}

        else
        {
			promptText.text = "Please type a word.";
			UserField.text = ""; 
			Destroy(new_chat_post);
		}

    }

	// Prompts Layout
	private void prompts()
	{
		UserField.text = "";

		// The icon is set green and then white in the same call, so only white is shown.
		icon.GetComponent<Image>().color = Color.green;

		promptTitle.text = "Like a message";

		promptText.text = "Great! Now click the Like button. You can Like a message up to 5 times. Please click it at least 6 times to see how it works. You can also read how many times a message has been liked " +
			"by other users.";

		icon.GetComponent<Image>().color = Color.white;

	}

	public void check_if_liked()
    {
		// Checks whether the user's clicks on the first tagged post have reached the like limit;
		// this throws if no post is tagged.
		if (GameObject.FindGameObjectsWithTag("post")[0].GetComponentInChildren<like_demo>().did_it_reach_5)
        {
			icon.GetComponent<Image>().color = Color.green;
			promptTitle.text = "Online users window";
			// promptText is written twice here, and only the second text is shown.
			promptText.text = "Great! Now let us take a look at the window on the right.";
			icon.sprite = right_icon;
			promptText.text = "The window will show all the users in this chat session. The green dot on the end will turn red when they logout.";

			// The coroutine chain is started rather than yielded on, so this returns at once, and
			// a repeated call starts another chain.
			StartCoroutine(feelings_demo());

        }
    }

	// Open up the feelings
	private IEnumerator feelings_demo()
    {
		yield return new WaitForSeconds(2);
        promptTitle.text = "Select how you feel";
		promptText.text = "Finally, during the task, every few minutes you will be asked to respond to a popup and select how you are feeling. A demo popup will show up in a few seconds..";

		// The prompt is hidden through its CanvasGroup but stays active, so the texts set above
		// remain in place.
		prompt.GetComponent<CanvasGroup>().alpha = 0f; 
        prompt.GetComponent<CanvasGroup>().interactable = false; 
        prompt.GetComponent<CanvasGroup>().blocksRaycasts = false;

		StartCoroutine(feelings_pop());

	}

	private IEnumerator feelings_pop()
    {
		yield return new WaitForSeconds(2);

		// Needs a feelings_demo component on feelings_popup.
		feelings_popup.GetComponent<feelings_demo>().open_feelings();

	}


}
