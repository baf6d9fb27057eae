// Stand-in for the Unity engine, which cannot run here: plain objects in memory, with only the
// members that the plug-in and the example host call. There is no frame loop and no renderer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name { get; set; }

    /// <summary>
    /// Calls the object's own message method (such as a private Awake), as the engine does.
    /// </summary>
    internal static void SendMessage(object target, string methodName)
    {
        target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
    }
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject
    {
        var instance = (T)Activator.CreateInstance(typeof(T), true);
        SendMessage(instance, "Awake");
        return instance;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
}

public class Behaviour : Component
{
}

public class MonoBehaviour : Behaviour
{
}

public class Transform : Component
{
    private readonly List<Transform> children = new List<Transform>();
    private Transform parentTransform;

    internal IReadOnlyList<Transform> Children => children;

    public Transform parent
    {
        get => parentTransform;
        set
        {
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
        }
    }
}

/// <summary>
/// Every object here is active, so includeInactive changes nothing.
/// </summary>
public class GameObject : Object
{
    private readonly List<Component> components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
    }

    public Transform transform { get; }

    /// <summary>
    /// Adds the component, then calls its Awake and, with no frame loop here, its Start at once.
    /// </summary>
    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        SendMessage(component, "Awake");
        SendMessage(component, "Start");
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    /// <summary>
    /// Depth first, this object first, as the engine orders them.
    /// </summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
        var found = new List<T>();
        CollectComponents(found);
        return found.ToArray();
    }

    private void CollectComponents<T>(List<T> found)
    {
        found.AddRange(components.OfType<T>());
        foreach (Transform child in transform.Children)
        {
            child.gameObject.CollectComponents(found);
        }
    }
}

public class Renderer : Component
{
}

public class Mesh : Object
{
}

public class Sprite : Object
{
}

public class Shader : Object
{
    /// <summary>
    /// No shaders are loaded without the engine, so every name is unknown.
    /// </summary>
    public static Shader Find(string name) => null;
}

public class Material : Object
{
    public Shader shader { get; set; }
}

/// <summary>
/// The bundle this stand-in reads is plain text: one asset name a line, "#" lines aside. Each
/// listed asset loads as a blank asset of the asked type with that name.
/// </summary>
public class AssetBundle : Object
{
    private readonly HashSet<string> assetNames = new HashSet<string>();

    public static AssetBundle LoadFromStream(Stream stream)
    {
        var bundle = new AssetBundle();
        using (var reader = new StreamReader(stream))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string assetName = line.Trim();
                if (assetName.Length > 0 && !assetName.StartsWith("#"))
                {
                    bundle.assetNames.Add(assetName);
                }
            }
        }
        return bundle;
    }

    public T LoadAsset<T>(string name) where T : Object
    {
        if (!assetNames.Contains(name))
        {
            return null;
        }
        var asset = (T)Activator.CreateInstance(typeof(T), true);
        asset.name = name;
        return asset;
    }
}
