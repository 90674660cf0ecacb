// Stand-in for Unity's UI (UnityEngine.UI): a button that runs its listeners when clicked, and an image.
// Nothing is drawn.
using System;

namespace UnityEngine.UI;

public class Button : MonoBehaviour
{
    public ButtonClickedEvent onClick = new();
    public bool interactable = true;

    /// <summary>
    /// Unlike Unity's UnityEvent, this event has no RemoveListener or RemoveAllListeners.
    /// </summary>
    public class ButtonClickedEvent
    {
        private Action listeners;

        public void AddListener(Action call) => listeners += call;

        public void Invoke() => listeners?.Invoke();
    }
}

public class Image : MonoBehaviour
{
    public Sprite sprite;
    public Color color = Color.white;
    public bool preserveAspect;
    public bool raycastTarget = true;
}
