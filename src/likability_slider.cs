/*
 * Each frame, writes the attached Slider's current value as text into its child TextMeshPro label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class likability_slider: MonoBehaviour
{
    private Slider lik_slider;

    void Update()
    {
        lik_slider = gameObject.GetComponent<Slider>();

        var v = lik_slider.value;
        lik_slider.GetComponentInChildren<TextMeshProUGUI>().text = v.ToString();
            
    }


}
