// Stand-in for the NGUI widgets that Main uses: components, nothing more.
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public string value = string.Empty;
}

public class UILabel : MonoBehaviour
{
    public string text = string.Empty;
    public Color color = Color.white;
}

public class UISlider : MonoBehaviour
{
    public float value;
}

public class UISprite : MonoBehaviour
{
    public enum FillDirection
    {
        Horizontal,
        Radial360
    }

    public FillDirection fillDirection;
}

public class UIToggle : MonoBehaviour
{
    public static UIToggle current;

    /// <summary>
    /// This is a plain field; NGUI's value setter also fires onChange.
    /// </summary>
    public bool value;
}
