using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades the Text's content in from left to right. Letters behind cursor - trailLength are fully
/// opaque, letters past the cursor stay transparent, and the ones in between blend.
/// </summary>
public class FadingText : MonoBehaviour {

    public int framePause = 1; //Delay between frames of typing
    public int lettersPerFrame = 2; //Number of letters to show for each frame
    public int trailLength = 10; //How long the visible end of the text will be
    public int cursor; //How long the actually displayed text is
    int frameCounter; //This is the counter used to trigger frame delays

    string message;
    string unformattedMessage;
    Text textField;

    public void Type()
    {
        message = GetComponent<Text>().text; //Get the attached UI text's text
        textField = GetComponent<Text>();
        // The whole message is shown transparent at once, so the layout is fixed from the start.
        textField.text = "<color=#" + G.ColorToHexAlpha(G.WHITE_TRANSPARENT) + ">" + message + "</color>"; //Show it fully transparent
        frameCounter = 0;
        unformattedMessage = string.Empty;
        cursor = 0;
    }

    void Update()
    {
        //Finally, are we allowed to display another character?
        if (textField != null && frameCounter == 0 && cursor < message.Length + trailLength)
        {
            //Check how many characters we need to print out for this frame (based on the number of letters option)
            frameCounter = framePause;
            cursor += lettersPerFrame;

            string result = string.Empty;

            for(int j = 0; j < message.Length; j++)
            {
                char c = message[j];

                float f = 0;
                if (j > cursor) {
                    f = 0;
                }else if (j < cursor - trailLength) {
                    f = 1;
                }else {
                    f = G.map(j, cursor - trailLength, cursor, 1, 0);
                }

                Color col = Color.Lerp(G.WHITE_TRANSPARENT, G.WHITE, f);
                string hex = G.ColorToHexAlpha(col);
                result += "<color=#" + hex + ">" + c + "</color>";
            }

            //Output the resulting formatted string to the UI text field
            textField.text = result;
        }
        //Not interested in it processing every frame like frame rate processing, so subtract one tick
        if (frameCounter > 0) {
            frameCounter--;
        }
    }
}
