/*
 * Reveals a Text field's message a few letters at a time. Type() must be called first: it stores
 * the current text and shows all of it in the hexNoColor tint.
 */
using UnityEngine;
using UnityEngine.UI;

public class TypingText : MonoBehaviour
{
    private int frameCounter;
    private Text field;

    public int cursor;
    public int framePause = 1;
    public int lettersPerFrame = 2;
    public string stateId = string.Empty;

    private string message;
    private string unformattedMessage;

    private string hexColor;
    private string hexNoColor;

    public void Type()
    {
        message = GetComponent<Text>().text;
        field = GetComponent<Text>();

        field.text = "<color=#" + G.ColorToHexAlpha(G.WHITE_TRANSPARENT) + ">" + message + "</color>";
        frameCounter = 0;
        unformattedMessage = string.Empty;
        cursor = 0;
        this.hexColor = G.ColorToHexAlpha(G.WHITE);
        this.hexNoColor = G.ColorToHexAlpha(G.WHITE_TRANSPARENT);
    }

    void Update()
    {
        // Nothing runs until Type() has set field.
        if (field != null)
        {
            if (frameCounter == 0)
            {
                if (cursor < message.Length)
                {
                    // The counter is decremented later in this same frame, so the cursor advances
                    // every framePause frames. With 1 it advances every frame, with 2 every other
                    // frame.
                    frameCounter = framePause;
                    cursor += lettersPerFrame;
                    // The cursor is clamped to the end, e.g. a 5-letter message with 2 letters per
                    // step gives 2, 4, then 5.
                    if (cursor > message.Length)
                        cursor = message.Length;

                    if (cursor == message.Length)
                    {
                        // When the message is complete, the final text comes from checkHighlight
                        // on the component found on the object named "Main".
                        GameObject mainGo = GameObject.Find("Main");
                        main m = mainGo.GetComponent<main>();
                        field.text = m.checkHighlight(message, stateId);
                    }
                    else
                    {
                        string a = message.Substring(0, cursor);
                        string b = message.Substring(cursor);

                        field.text = "<color=#" + hexColor + ">" + a + "</color>" + "<color=#" + hexNoColor + ">" + b + "</color>";
                    }
                }
            }
        }
        if (frameCounter > 0)
            frameCounter--;
    }
}
