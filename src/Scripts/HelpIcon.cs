/*
 * Shows an animated pointer hint on the canvas. The show methods set the hint, restart the frame
 * count and show the icon. Update then swaps main's sprites for "click" or sways the icon for
 * "drag", while "building" stays still. Awake needs an object named "Main", remembers the start
 * position and hides the icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpIcon : MonoBehaviour
{
    public string hint = string.Empty;
    public int frame;
    public int CLICK_FRAMES = 30;
    public float DRAG_DISTANCE = 20f;

    private Image image;
    private main m;
    private Vector3 origin;

    void Awake()
    {
        image = GetComponent<Image>();
        m = GameObject.Find("Main").GetComponent<main>();
        origin = transform.localPosition;
        image.enabled = false;
    }

    public void Click()
    {
        show("click", m.iconMouseUp);
    }

    public void Drag()
    {
        show("drag", m.iconMouseDown);
    }

    public void Building()
    {
        show("building", m.iconBuilding);
    }

    public void Hide()
    {
        hint = string.Empty;
        image.enabled = false;
        transform.localPosition = origin;
    }

    void show(string newHint, Sprite sprite)
    {
        hint = newHint;
        frame = 0;
        image.sprite = sprite;
        image.enabled = true;
        transform.localPosition = origin;
    }

    void Update()
    {
        if (hint == "click")
        {
            frame++;
            // The sprite flips every CLICK_FRAMES frames. With 30, frames 1 to 29 show the up icon
            // and frames 30 to 59 the down icon.
            image.sprite = (frame / CLICK_FRAMES) % 2 == 0 ? m.iconMouseUp : m.iconMouseDown;
        }

        if (hint == "drag")
        {
            frame++;
            // The icon sways up to DRAG_DISTANCE to each side of origin. One full swing takes
            // twice CLICK_FRAMES frames, which is 60 by default.
            transform.localPosition = origin + new Vector3(Mathf.Sin(frame * Mathf.PI / CLICK_FRAMES) * DRAG_DISTANCE, 0f, 0f);
        }
    }
}
