/*
 * Moves a RectTransform's local Y from startY to endY over scrollTime seconds, then jumps back and
 * repeats.
 */
using UnityEngine;

public class TextScroller : MonoBehaviour
{
    public RectTransform textPos;
    public float startY = -1800f;
    public float endY;
    public float scrollTime = 10f;
    private float elapsedTime;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        elapsedTime += Time.deltaTime;
        if (elapsedTime > scrollTime)
        {
            // Subtracting keeps the overshoot: with scrollTime 10, a frame at 10.02 s restarts at
            // 0.02 s.
            elapsedTime -= scrollTime;
        }
        float percent = elapsedTime / scrollTime;
        float newY = Mathf.Lerp(startY, endY, percent);
        var temp = textPos.localPosition;
        temp.y = newY;
        textPos.localPosition = temp;
    }
}
