/*
 * Fades an Image back toward its starting colour after flashColor sets it to another colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIColor : MonoBehaviour
{
    public Color targetColor;
    public RectTransform rt;
    public float COLOR_SPEED;

    private Image img;
    public Color nativeColor;

    // Use this for initialization
    void Start()
    {
        // Set here, so any value set in the Inspector is replaced by 20.
        COLOR_SPEED = 20f;

        img = gameObject.GetComponent<Image>();
        targetColor = nativeColor = img.color;
    }

    public void flashColor(Color c)
    {
        img.color = c;
        targetColor = nativeColor;
    }

    // Update is called once per frame
    void Update()
    {
        if (targetColor != img.color)
        {
            // Each frame closes 1/COLOR_SPEED of the gap, e.g. red going from 1 to 0 moves 1 →
            // 0.95 → 0.9025.
            float r = img.color.r + ((targetColor.r - img.color.r) / COLOR_SPEED);
            float g = img.color.g + ((targetColor.g - img.color.g) / COLOR_SPEED);
            float b = img.color.b + ((targetColor.b - img.color.b) / COLOR_SPEED);

            // Once a step is under 0.001, the channel snaps to the target so the inequality check
            // can end.
            if (Mathf.Abs(r - img.color.r) < 0.001)
                r = targetColor.r;
            if (Mathf.Abs(g - img.color.g) < 0.001)
                g = targetColor.g;
            if (Mathf.Abs(b - img.color.b) < 0.001)
                b = targetColor.b;

            // Alpha is not eased; it takes the target's value at once.
            img.color = new Color(r, g, b, targetColor.a);
        }

    }
}
