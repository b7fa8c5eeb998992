using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays the slider's value as text with a fixed number of decimals.
/// </summary>
public class sliderText : MonoBehaviour
{
    public Slider slider;
    public int decimalPlaces;
    private TMPro.TextMeshProUGUI textMeshPro;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        textMeshPro = GetComponent<TMPro.TextMeshProUGUI>();
        if (slider == null)
        {
            // Searches from the parent upward, skipping this object.
            slider = gameObject.transform.parent.GetComponentInParent<Slider>();
            
        }
        if (slider == null)
        {
            Debug.LogError("No Slider component found in the parent hierarchy.");
        }
    }

    // Update is called once per frame
    void Update()
    {
        // With decimalPlaces 2 and value 3.14159, the format "F2" shows "3.14".
        textMeshPro.text = slider.value.ToString("F" + decimalPlaces.ToString());
    }
}
