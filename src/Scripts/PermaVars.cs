/*
 * A component with two settings: a title string and a tutorial flag.
 */
using UnityEngine;

public class PermaVars : MonoBehaviour
{
    public string TITLE = "logo";
    public bool TUTORIAL = true;
}
