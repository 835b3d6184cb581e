// Stand-in for the NGUI toolkit's widgets that the game uses: plain behaviours that hold what the
// game sets (a label's text, a progress bar's value) and draw nothing.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text;
}

public class UISprite : MonoBehaviour
{
}

public class UIProgressBar : MonoBehaviour
{
    public float value = 1;
}
