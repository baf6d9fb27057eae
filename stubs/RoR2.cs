// Stand-in for the game's own types, which cannot be had here: only the members that the plug-in
// and the example host call, doing the catalog's and the language's work in plain memory.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2;

public enum BodyIndex
{
    None = -1
}

/// <summary>
/// Runs callbacks once something is available: at once when it already is.
/// </summary>
public class ResourceAvailability
{
    private Action onAvailable;
    private bool available;

    public void CallWhenAvailable(Action callback)
    {
        if (available)
        {
            callback();
        }
        else
        {
            onAvailable += callback;
        }
    }

    public void MakeAvailable()
    {
        if (available)
        {
            return;
        }
        available = true;
        Action callbacks = onAvailable;
        onAvailable = null;
        callbacks?.Invoke();
    }
}

public static class BodyCatalog
{
    private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

    public static readonly ResourceAvailability availability = new ResourceAvailability();

    /// <summary>
    /// Each body's skins, indexed by (int)BodyIndex.
    /// </summary>
    public static SkinDef[][] skins = Array.Empty<SkinDef[]>();

    /// <summary>
    /// For the host: registers the body prefabs, takes each one's skins from its model's
    /// ModelSkinController, and makes the catalog available.
    /// </summary>
    public static void SetBodyPrefabs(GameObject[] newBodyPrefabs)
    {
        bodyPrefabs = (GameObject[])newBodyPrefabs.Clone();
        skins = Array.ConvertAll(bodyPrefabs, prefab =>
            prefab.GetComponent<ModelLocator>()?.modelTransform?.gameObject.GetComponent<ModelSkinController>()?.skins ?? Array.Empty<SkinDef>());
        availability.MakeAvailable();
    }

    /// <summary>
    /// Null for an unknown name.
    /// </summary>
    public static GameObject FindBodyPrefab(string bodyName) => Array.Find(bodyPrefabs, prefab => prefab.name == bodyName);

    public static BodyIndex FindBodyIndex(GameObject bodyPrefab) => (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);
}

/// <summary>
/// One language's string table; the game's own strings are not here.
/// </summary>
public class Language
{
    private readonly Dictionary<string, string> stringsByToken = new Dictionary<string, string>();

    public readonly string name;

    public Language(string name)
    {
        this.name = name;
    }

    /// <summary>
    /// Starts the string table afresh. Not inlined, so that a hook on it is always reached.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadStrings()
    {
        stringsByToken.Clear();
    }

    public void SetStringByToken(string token, string localizedString)
    {
        stringsByToken[token] = localizedString;
    }

    /// <summary>
    /// For the host: the token's string, or the token itself where none is set.
    /// </summary>
    public string GetStringByToken(string token) => stringsByToken.TryGetValue(token, out string value) ? value : token;
}

public class SkinDef : ScriptableObject
{
    public Sprite icon;
    public string nameToken;
    public GameObject rootObject;
    public SkinDef[] baseSkins;
    public UnlockableDef unlockableDef;
    public GameObjectActivation[] gameObjectActivations;
    public CharacterModel.RendererInfo[] rendererInfos;
    public MeshReplacement[] meshReplacements;
    public MinionSkinReplacement[] minionSkinReplacements;
    public ProjectileGhostReplacement[] projectileGhostReplacements;

    /// <summary>
    /// Called by CreateInstance; a plain body here, since what the game does in it is not needed.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
    }

    public struct GameObjectActivation
    {
    }

    public struct MeshReplacement
    {
        public Renderer renderer;
        public Mesh mesh;
    }

    public struct MinionSkinReplacement
    {
    }

    public struct ProjectileGhostReplacement
    {
    }
}

public class CharacterModel : MonoBehaviour
{
    public struct RendererInfo
    {
    }
}

public class ModelLocator : MonoBehaviour
{
    public Transform modelTransform;
}

public class ModelSkinController : MonoBehaviour
{
    public SkinDef[] skins;
}

public class UnlockableDef : ScriptableObject
{
}
