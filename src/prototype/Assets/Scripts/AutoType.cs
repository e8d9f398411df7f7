using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Types the attached Text's content out a few letters per step, wrapping every typed letter in its
/// own color tag blended between G.WHITE and G.SKY_NORMAL. Update does nothing until Type has been
/// called, because textField stays null until then.
/// </summary>
public class AutoType : MonoBehaviour {

    public int framePause = 1; //Delay between frames of typing
    public int lettersPerFrame = 2; //Number of letters to show for each frame
    public int trailLength = 10; //How long the visible end of the text will be
    public int trailChaser; //How long the actually displayed text is
    int frameCounter; //This is the counter used to trigger frame delays

    string message;
    string unformattedMessage;
    Text textField;

    public void Type()
    {
        // The text must be read before it is cleared two lines below, or the message would be
        // empty.
        message = GetComponent<Text>().text; //Get the attached UI text's text
        textField = GetComponent<Text>();
        textField.text = string.Empty; //Empty it out
        frameCounter = framePause; //Start out with the frame delay
        unformattedMessage = string.Empty;
        trailChaser = 0;
    }

    void Update()
    {
        //Not interested in it processing every frame like frame rate processing, so subtract one tick
        if (frameCounter > 0)
        {
            frameCounter--;
        }

        //Finally, are we allowed to display another character?
        if (textField != null && frameCounter == 0 && trailChaser < message.Length + trailLength)
        {
            //Check how many characters we need to print out for this frame (based on the number of letters option)
            frameCounter = framePause;
            // The loop stops at the message end, so the last step may add fewer than
            // lettersPerFrame letters.
            for (int i = 0; i < lettersPerFrame && unformattedMessage.Length < message.Length; i++)
            {
                //Get the character we're interested in, based on the sring index
                char f = message[unformattedMessage.Length];
                unformattedMessage += f;
            }
            // trailChaser keeps rising past message.Length for trailLength more, so the trail can
            // finish. With 5 letters, 2 per step and a trail of 10, it takes 8 steps and ends at
            // 16.
            trailChaser += lettersPerFrame;

            string result = string.Empty;
            float offset = 0f;
            // offset stays 0 until every letter has been typed.
            if (trailChaser > unformattedMessage.Length)
            {
                offset = G.map(trailChaser, unformattedMessage.Length, unformattedMessage.Length + trailLength, 0f, trailLength);
                Debug.Log(offset);
            }
            for(int j = 0; j < unformattedMessage.Length; j++)
            {
                char c = unformattedMessage[j];

                float f = G.map(j-offset, unformattedMessage.Length - trailLength, unformattedMessage.Length, 0f, 1f);
                Color col = Color.Lerp(G.WHITE, G.SKY_NORMAL, f);
                string hex = G.ColorToHexAlpha(col);
                result += "<color=#" + hex + ">" + c + "</color>";
            }

            //Output the resulting formatted string to the UI text field
            textField.text = result;
        }
    }
}
