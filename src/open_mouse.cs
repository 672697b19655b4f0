/*
 * Shows the mouse panel faded to 30% and non-interactive behind the directions at start; clicking
 * OK hides the directions and brings the mouse panel to full opacity and input.
 */
using UnityEngine;
using UnityEngine.UI;

public class open_mouse : MonoBehaviour
{
	public GameObject directions;
	public Button ok;
	public GameObject mouse;

	// Start is called before the first frame update
	void Start()
	{
		mouse.SetActive(true);
		mouse.GetComponent<CanvasGroup>().alpha = 0.3f; 
        mouse.GetComponent<CanvasGroup>().interactable = false; 
        mouse.GetComponent<CanvasGroup>().blocksRaycasts = false;
		
		ok.onClick.AddListener(() => {
            openmouse();
        });
	}
	
	private void openmouse()
	{
		// The alpha argument is stored on a deactivated object, so 0 only matters if the
		// directions are later reactivated without turn_on, which resets alpha.
		turn_off(directions, 0);
		turn_on(mouse);
	}
	
	private void turn_off(GameObject go, float alpha)
    {
        go.SetActive(false);
        go.GetComponent<CanvasGroup>().alpha = alpha; 
        go.GetComponent<CanvasGroup>().interactable = false; 
        go.GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    private void turn_on(GameObject go)
    {
        go.SetActive(true);
        go.GetComponent<CanvasGroup>().alpha = 1f; 
        go.GetComponent<CanvasGroup>().interactable = true; 
        go.GetComponent<CanvasGroup>().blocksRaycasts = true;
    }
}
