using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class PanelPulser : MonoBehaviour
{
    public float pulseTime = 5f; // time in seconds for one fade between the colors
    public Color startColor;
    public Color endColor;

    private float elapsedTime;
    private bool startToEnd = true;
    private Image image;

    // Use this for initialization
    void Start()
    {
        image = GetComponent<Image>();
        image.color = startColor;
    }

    // Update is called once per frame
    void Update()
    {
        elapsedTime += Time.deltaTime;
        if (elapsedTime > pulseTime)
        {
            startToEnd = !startToEnd;
            elapsedTime -= pulseTime;
        }
        float percent = elapsedTime / pulseTime;
        image.color = Color.Lerp(startToEnd ? startColor : endColor, startToEnd ? endColor : startColor, percent);
    }
}
