// Stand-in for the Unity engine (UnityEngine), which no registry serves: a plain model of GameObjects,
// their components and transforms, with only the members SortHeim calls and its host needs. Nothing is
// rendered; Awake and OnDestroy are called by name, as Unity calls them.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

/// <summary>
/// No == overload here, unlike Unity's Object, so a destroyed object never compares equal to null.
/// </summary>
public class Object
{
    public virtual string name { get; set; }

    // Copies the GameObject with its components and children; references inside the copy point at the
    // copy, as in Unity.
    public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace)
    {
        var copies = new Dictionary<Object, Object>();
        // The copy keeps the original's name and gets no Awake, unlike Unity, which appends
        // (Clone) to the name and calls Awake on the components of an active copy.
        GameObject copy = original.Copy(copies);
        foreach (Component component in copies.Values.OfType<Component>())
            for (Type type = component.GetType(); type != typeof(Object); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.GetValue(component) is Object target && copies.TryGetValue(target, out Object moved))
                        field.SetValue(component, moved);
        copy.transform.SetParent(parent, instantiateInWorldSpace);
        return copy;
    }

    // A component leaves its GameObject, a GameObject its parent; each one destroyed gets OnDestroy.
    public static void Destroy(Object obj)
    {
        // Destruction happens at once, unlike Unity, which defers Object.Destroy until the end of
        // the current frame.
        if (obj is Component component)
        {
            component.gameObject.components.Remove(component);
            SendMessage(component, "OnDestroy");
        }
        else if (obj is GameObject gameObject)
        {
            gameObject.transform.SetParent(null, false);
            foreach (Component destroyed in gameObject.GetComponentsInChildren<Component>(true))
                SendMessage(destroyed, "OnDestroy");
        }
    }

    internal Object Clone(Dictionary<Object, Object> copies) => copies[this] = (Object)MemberwiseClone();

    internal static void SendMessage(Object target, string method) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
}

public class GameObject : Object
{
    internal List<Component> components = new();

    // A RectTransform among the components becomes the transform; otherwise a plain Transform is.
    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
        foreach (Type type in components.Where(t => t != typeof(RectTransform)))
            AddComponent(type);
    }

    public bool activeSelf { get; private set; } = true;

    public Transform transform => (Transform)components[0];

    /// <summary>
    /// Only the flag changes, unlike Unity, which also sends OnEnable or OnDisable to the object's
    /// behaviours.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type, true);
        Attach(component);
        SendMessage(component, "Awake");
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive) =>
        Hierarchy(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();

    private IEnumerable<GameObject> Hierarchy(bool includeInactive) => !includeInactive && !activeSelf
        ? []
        : transform.children.SelectMany(child => child.gameObject.Hierarchy(includeInactive)).Prepend(this);

    private void Attach(Component component)
    {
        component.gameObject = this;
        components.Add(component);
    }

    internal GameObject Copy(Dictionary<Object, Object> copies)
    {
        var copy = (GameObject)Clone(copies);
        copy.components = components.Select(c => (Component)c.Clone(copies)).ToList();
        copy.components.ForEach(c => c.gameObject = copy);
        copy.transform.children = new List<Transform>();
        foreach (Transform child in transform.children)
            child.gameObject.Copy(copies).transform.SetParent(copy.transform, false);
        return copy;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }

    public Transform transform => gameObject.transform;

    public override string name
    {
        get => gameObject.name;
        set => gameObject.name = value;
    }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
}

public class Behaviour : Component { }

public class MonoBehaviour : Behaviour { }

public class Transform : Component
{
    internal Transform parent;
    internal List<Transform> children = new();

    public void SetParent(Transform parent, bool worldPositionStays)
    {
        // worldPositionStays is ignored, as no positions are kept, whereas Unity adjusts the local
        // position to keep the world one.
        this.parent?.children.Remove(this);
        this.parent = parent;
        parent?.children.Add(this);
    }
}

public class RectTransform : Transform
{
    public Vector2 anchorMin, anchorMax, pivot, sizeDelta, anchoredPosition, offsetMin, offsetMax;

    /// <summary>
    /// The size is always sizeDelta, unlike Unity, where that holds only when the anchors coincide.
    /// </summary>
    public Rect rect => new(0f, 0f, sizeDelta.x, sizeDelta.y);
}

public record struct Vector2(float x, float y)
{
    public static Vector2 zero => new(0f, 0f);
    public static Vector2 one => new(1f, 1f);

    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
}

public record struct Color(float r, float g, float b, float a)
{
    public static Color white => new(1f, 1f, 1f, 1f);
}

public record struct Rect(float x, float y, float width, float height);

public static class Mathf
{
    public static float Round(float f) => MathF.Round(f);
}

public class Sprite : Object
{
    public Texture2D texture;

    /// <summary>
    /// The rect and pivot are dropped, whereas Unity's sprite keeps them.
    /// </summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture };
}

public enum TextureFormat { RGBA32 }

public enum FilterMode { Bilinear }

public class Texture2D : Object
{
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
    {
        this.width = width;
        this.height = height;
    }

    public int width { get; internal set; }
    public int height { get; internal set; }
    public FilterMode filterMode;
}

public static class ImageConversion
{
    // Takes the size from the PNG's header; the pixels are not decoded, as nothing is drawn.
    public static bool LoadImage(Texture2D tex, byte[] data)
    {
        if (data.Length < 24 || !data.AsSpan(1, 3).SequenceEqual("PNG"u8)) return false;
        tex.width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
        tex.height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
        return true;
    }
}

// The keys the start and the tests press.
public enum KeyCode { None, N, R, T, W }

// The keyboard as the host reports it: keys held down, and those pressed since the frame began.
public static class Input
{
    private static readonly HashSet<KeyCode> Held = new();
    private static readonly HashSet<KeyCode> Pressed = new();

    public static bool GetKey(KeyCode key) => Held.Contains(key);

    public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);

    public static void Press(KeyCode key)
    {
        Held.Add(key);
        Pressed.Add(key);
    }

    public static void Release(KeyCode key) => Held.Remove(key);

    public static void EndFrame() => Pressed.Clear();
}
