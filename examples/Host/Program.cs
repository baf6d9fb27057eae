using System;
using System.Linq;
using AltThiccHuntress;
using RoR2;
using UnityEngine;

namespace Host;

/// <summary>
/// Plays the host's part, which the game and the mod loader take in play: builds the HuntressBody
/// prefab, loads the plug-in, registers the body with the catalog, loads the strings of two
/// languages, and prints what came of it.
/// </summary>
public static class Program
{
    private const string SkinNameToken = "ALRIVIA_SKIN_HUNTRESSSKINDEF_NAME";

    public static void Main()
    {
        GameObject body = BuildHuntressBody(12);
        new GameObject("BepInEx_Manager").AddComponent<AltThiccHuntressPlugin>();
        BodyCatalog.SetBodyPrefabs(new[] { body });

        Renderer[] renderers = body.GetComponent<ModelLocator>().modelTransform.gameObject.GetComponentsInChildren<Renderer>(true);
        Console.WriteLine("HuntressBody's skins in the catalog:");
        foreach (SkinDef skin in BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)])
        {
            string baseSkins = skin.baseSkins?.Length > 0 ? string.Join(", ", skin.baseSkins.Select(baseSkin => baseSkin.name)) : "none";
            Console.WriteLine($"  {skin.name}, shown as \"{skin.nameToken}\", icon {skin.icon?.name ?? "none"}, base skins: {baseSkins}");
            foreach (SkinDef.MeshReplacement replacement in skin.meshReplacements ?? Array.Empty<SkinDef.MeshReplacement>())
            {
                Console.WriteLine($"    renderer {Array.IndexOf(renderers, replacement.renderer)}: {replacement.mesh?.name ?? "none"}");
            }
        }

        foreach (string languageName in new[] { "en", "fr" })
        {
            var language = new Language(languageName);
            language.LoadStrings();
            Console.WriteLine($"{SkinNameToken} in \"{languageName}\": {language.GetStringByToken(SkinNameToken)}");
        }
    }

    /// <summary>
    /// Builds the body prefab the way the game holds it: a body whose ModelLocator points at a
    /// model with a ModelSkinController holding two vanilla skins, and rendererCount renderers
    /// below that model.
    /// </summary>
    public static GameObject BuildHuntressBody(int rendererCount)
    {
        var body = new GameObject("HuntressBody");
        var model = new GameObject("HuntressModel");
        model.transform.parent = body.transform;
        body.AddComponent<ModelLocator>().modelTransform = model.transform;
        model.AddComponent<ModelSkinController>().skins = new[] { VanillaSkin("VanillaSkin0", "Default", model), VanillaSkin("VanillaSkin1", "Alternate", model) };
        for (int index = 0; index < rendererCount; index++)
        {
            var part = new GameObject($"Part{index}");
            part.transform.parent = model.transform;
            part.AddComponent<Renderer>();
        }
        return body;
    }

    private static SkinDef VanillaSkin(string name, string nameToken, GameObject model)
    {
        SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
        skin.name = name;
        skin.nameToken = nameToken;
        skin.rootObject = model;
        return skin;
    }
}
