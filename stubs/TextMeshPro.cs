// Stand-in for TextMeshPro (TMPro): a text label. Nothing is drawn.
using UnityEngine;

namespace TMPro;

public class TMP_Text : MonoBehaviour
{
    public string text = "";
    public Color color = Color.white;
}
