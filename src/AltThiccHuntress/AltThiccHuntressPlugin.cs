/*
 * Adds alternative Huntress skins to the game's body catalog from an asset bundle embedded in this
 * assembly. Awake binds the helmet-variant setting and stores the logger. Start then loads the
 * bundle, defers BodyCatalogInit until the body catalog is available, and hooks
 * Language.LoadStrings. BodyCatalogInit uses the setting to pick one pair of skin builders; each
 * builder appends a SkinDef to the Huntress model's ModelSkinController and republishes the
 * enlarged array to BodyCatalog.skins. The static assetBundle and InstanceLogger are shared by
 * every builder, so both must be set before the catalog callback runs.
 */
using BepInEx;
using BepInEx.Configuration;
using EnigmaticThunder.Util;
using MonoMod.RuntimeDetour;
using R2API.Utils;
using RoR2;
using System;
using System.Reflection;
using UnityEngine;

namespace AltThiccHuntress;

[BepInPlugin("com.alriVia.AltThiccHuntress", "Alt Thicc Huntress", "1.3.3")]
public class AltThiccHuntressPlugin : BaseUnityPlugin
{
    /// <summary>
    /// Filled once in Start. Every skin builder and LoadMaterialWithReplacedShader read icons,
    /// meshes and materials from it, so they depend on Start having run first.
    /// </summary>
    private static AssetBundle assetBundle;

    /// <summary>
    /// BodyCatalogInit reads this to pick a skin pair. A value of 2 adds the HuntressSkinDef pair,
    /// 1 adds the HuntressEyesSkinDef pair, and any other value adds no skin at all.
    /// </summary>
    public static ConfigEntry<int> setVariation { get; set; }
    internal static AltThiccHuntressPlugin Instance { get; private set; }
    /// <summary>
    /// Used only by the builders' catch blocks. It is set in Awake, which Unity runs before Start
    /// schedules the catalog callback.
    /// </summary>
    internal static BepInEx.Logging.ManualLogSource InstanceLogger { get; private set; }

    private void Start()
    {
        // The resource name must match the embedded resource exactly, including the default
        // namespace prefix.
        using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("AltThiccHuntress.alriviaaltthicchuntress"))
        {
            assetBundle = AssetBundle.LoadFromStream(assetStream);
        }
        // The builders need the Huntress prefab, its ModelSkinController and BodyCatalog.skins, so
        // the work waits for the catalog instead of running here.
        BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

        // Hooked rather than set once so the skin names are reapplied every time a language
        // reloads its strings.
        // The hook object is never stored; it stays applied for the rest of the session.
        Hook hookLoadStrings = new Hook(typeof(Language).GetMethod("LoadStrings"), typeof(AltThiccHuntressPlugin).GetMethod(nameof(LanguageLoadStrings), BindingFlags.NonPublic | BindingFlags.Static));
        hookLoadStrings.Apply();

        ReplaceShaders();
    }

    private void Awake()
    {
        // Bound in Awake so the value exists before BodyCatalogInit reads it. The default of 1
        // selects the HuntressEyesSkinDef pair.
        setVariation = Config.Bind("Set Variation", "Set Huntress Helmet Variant", 1, "1) New Helmet / 2) Default Helmet");

        Instance = this;
        InstanceLogger = Logger;
    }

    private static void ReplaceShaders()
    {
    }

    /// <summary>
    /// Loads the material from the bundle by path and replaces its shader with whatever Shader.Find
    /// returns for shaderName. The loaded material object itself is returned with the new shader.
    /// </summary>
    private static Material LoadMaterialWithReplacedShader(string materialPath, string shaderName)
    {
        Material material = assetBundle.LoadAsset<Material>(materialPath);
        material.shader = Shader.Find(shaderName);
        return material;
    }

    /// <summary>
    /// Detour target. Calling orig first lets the game load its own strings, so the values set
    /// afterwards overwrite any token of the same name. The language name is lowercased, so "EN"
    /// and "en" both take the first branch, while every other language falls to the default.
    /// </summary>
    private static void LanguageLoadStrings(Action<Language> orig, Language self)
    {
        orig(self);
        switch (self.name.ToLower())
        {
            case "en":
                self.SetStringByToken("ALRIVIA_SKIN_HUNTRESSSKINDEF_NAME", "Bounty Hunter");
                self.SetStringByToken("ALRIVIA_SKIN_HUNTRESSSKINDEF_NAME", "Ice Strider");
                self.SetStringByToken("ALRIVIA_SKIN_HUNTRESSSKINDEF_NAME", "Bounty Hunter");
                self.SetStringByToken("ALRIVIA_SKIN_HUNTRESSSKINDEF_NAME", "Ice Strider");
                break;
            default:
                self.SetStringByToken("ALRIVIA_SKIN_HUNTRESSSKINDEF_NAME", "Bounty Hunter");
                break;
        }
    }

    /// <summary>
    /// Replacement for SkinDef.Awake. It never calls orig, so SkinDef.Awake does nothing while the
    /// hook is applied.
    /// </summary>
    private static void Nothing(Action<SkinDef> orig, SkinDef self)
    {

    }

    private static void BodyCatalogInit()
    {
        // ScriptableObject.CreateInstance runs Awake immediately, before the builders fill in the
        // skin's fields. This hook makes SkinDef.Awake a no-op for the whole time the builders
        // run.
        Hook hookAwake = new Hook(typeof(SkinDef).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance), typeof(AltThiccHuntressPlugin).GetMethod(nameof(Nothing), BindingFlags.NonPublic | BindingFlags.Static));
        hookAwake.Apply();
        // Within each pair, the plain skin is added before the Monsoon skin. Both append to the
        // end of the skins array, so indices 0 and 1, which the Monsoon skin uses as bases, still
        // point at the game's original skins.
        if (setVariation.Value == 2)
        {
            AddHuntressBodyHuntressSkinDefSkin();
            AddHuntressBodyHuntressSkinDefMonsoonSkin();
        }
        if (setVariation.Value == 1)
        {
            AddHuntressBodyHuntressEyesSkinDefSkin();
            AddHuntressBodyHuntressEyesSkinDefMonsoonSkin();
        }
        // Restores the original SkinDef.Awake, so SkinDef instances created later run it normally.
        hookAwake.Undo();
    }

    /// <summary>
    /// Builds one SkinDef over base skin 0 with three mesh replacements and appends it to the
    /// model's skins. Any exception is caught and logged, for example a missing body, a missing
    /// component or a renderer index out of range. An exception thrown before the resize leaves the
    /// skins unchanged, and the other builders still run because each has its own try.
    /// </summary>
    private static void AddHuntressBodyHuntressSkinDefSkin()
    {
        string bodyName = "HuntressBody";
        string skinName = "HuntressSkinDef";
        try
        {
            GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);

            GameObject model = bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject;
            ModelSkinController skinController = model.GetComponent<ModelSkinController>();
            // Passing true includes inactive renderers. The indices used below (1, 10 and 11)
            // depend on the order this call returns, so any change to the model's hierarchy shifts
            // which renderer each one hits.
            Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);

            SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\AltThiccHuntress\\Icons\\HuntressSkinDefIcon.png");
            skin.name = skinName;
            // This is shown as-is, not looked up as a language token; the ALRIVIA_ token set in
            // LanguageLoadStrings is not used here.
            skin.nameToken = "Bounty Hunter";
            skin.rootObject = model;
            skin.baseSkins = new SkinDef[]
            {
                skinController.skins[0]
            };
            skin.unlockableDef = null;
            skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
            skin.rendererInfos = Array.Empty<CharacterModel.RendererInfo>();

            // Each entry pairs a renderer with the mesh to put on it. The entry with a null mesh
            // assigns no mesh to renderers[11].
            skin.meshReplacements = new SkinDef.MeshReplacement[]
            {
                    new SkinDef.MeshReplacement()
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\AltThiccHuntress\\Meshes\\AltHuntressMesh.mesh"),
                        renderer = renderers[10]
                    },
                    new SkinDef.MeshReplacement()
                    {
                        mesh = null,
                        renderer = renderers[11]
                    },
                    new SkinDef.MeshReplacement()
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\AltThiccHuntress\\Meshes\\BowNewMesh.mesh"),
                        renderer = renderers[1]
                    }
            };
            skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
            skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();

            // Array.Resize allocates a new, larger array and copies the old entries into it,
            // leaving the last slot for the new skin. For example, 4 skins become 5 and the new
            // skin goes to index 4.
            Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
            skinController.skins[skinController.skins.Length - 1] = skin;

            // After the resize, the controller holds a new array, while the catalog entry still
            // points at the old one. Reassigning it makes the catalog list the new skin too.
            BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
        }
        catch (Exception e)
        {
            InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
            InstanceLogger.LogError(e);
        }
    }

    /// <summary>
    /// Same construction as AddHuntressBodyHuntressSkinDefSkin, but with its own name, icon and
    /// name token, and with skins 0 and 1 as bases.
    /// </summary>
    private static void AddHuntressBodyHuntressSkinDefMonsoonSkin()
    {
        string bodyName = "HuntressBody";
        string skinName = "HuntressSkinDefMonsoon";
        try
        {
            GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);

            GameObject model = bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject;
            ModelSkinController skinController = model.GetComponent<ModelSkinController>();
            Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);

            SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\AltThiccHuntress\\Icons\\HuntressSkinDefMonsoonIcon.png");
            skin.name = skinName;
            skin.nameToken = "Ice Strider";
            skin.rootObject = model;
            // Indexing skins[1] throws if the model has only one skin, and the catch then logs the
            // failure and skips this skin.
            skin.baseSkins = new SkinDef[]
            {
                skinController.skins[0],
                    skinController.skins[1]
            };
            skin.unlockableDef = null;
            skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
            skin.rendererInfos = Array.Empty<CharacterModel.RendererInfo>();

            skin.meshReplacements = new SkinDef.MeshReplacement[]
            {
                    new SkinDef.MeshReplacement()
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\AltThiccHuntress\\Meshes\\AltHuntressMesh.mesh"),
                        renderer = renderers[10]
                    },
                    new SkinDef.MeshReplacement()
                    {
                        mesh = null,
                        renderer = renderers[11]
                    },
                    new SkinDef.MeshReplacement()
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\AltThiccHuntress\\Meshes\\BowNewMesh.mesh"),
                        renderer = renderers[1]
                    }
            };
            skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
            skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();

            Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
            skinController.skins[skinController.skins.Length - 1] = skin;

            BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
        }
        catch (Exception e)
        {
            InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
            InstanceLogger.LogError(e);
        }
    }

    /// <summary>
    /// Same construction as AddHuntressBodyHuntressSkinDefSkin. Only the name, the icon and the
    /// AltHuntressMeshEyes mesh on renderers[10] differ.
    /// </summary>
    private static void AddHuntressBodyHuntressEyesSkinDefSkin()
    {
        string bodyName = "HuntressBody";
        string skinName = "HuntressEyesSkinDef";
        try
        {
            GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);

            GameObject model = bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject;
            ModelSkinController skinController = model.GetComponent<ModelSkinController>();
            Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);

            SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\AltThiccHuntress\\Icons\\HuntressEyesSkinDefIcon.png");
            skin.name = skinName;
            skin.nameToken = "Bounty Hunter";
            skin.rootObject = model;
            skin.baseSkins = new SkinDef[]
            {
                skinController.skins[0]
            };
            skin.unlockableDef = null;
            skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
            skin.rendererInfos = Array.Empty<CharacterModel.RendererInfo>();

            skin.meshReplacements = new SkinDef.MeshReplacement[]
            {
                    new SkinDef.MeshReplacement()
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\AltThiccHuntress\\Meshes\\AltHuntressMeshEyes.mesh"),
                        renderer = renderers[10]
                    },
                    new SkinDef.MeshReplacement()
                    {
                        mesh = null,
                        renderer = renderers[11]
                    },
                    new SkinDef.MeshReplacement()
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\AltThiccHuntress\\Meshes\\BowNewMesh.mesh"),
                        renderer = renderers[1]
                    }
            };
            skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
            skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();

            Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
            skinController.skins[skinController.skins.Length - 1] = skin;

            BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;

        }
        catch (Exception e)
        {
            InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
            InstanceLogger.LogError(e);
        }
    }

    /// <summary>
    /// Same construction as AddHuntressBodyHuntressSkinDefMonsoonSkin, with base skins 0 and 1.
    /// Only the name, the icon and the AltHuntressMeshEyes mesh on renderers[10] differ.
    /// </summary>
    private static void AddHuntressBodyHuntressEyesSkinDefMonsoonSkin()
    {
        string bodyName = "HuntressBody";
        string skinName = "HuntressEyesSkinDefMonsoon";
        try
        {
            GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);

            GameObject model = bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject;
            ModelSkinController skinController = model.GetComponent<ModelSkinController>();
            Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);

            SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\AltThiccHuntress\\Icons\\HuntressEyesSkinDefMonsoonIcon.png");
            skin.name = skinName;
            skin.nameToken = "Ice Strider";
            skin.rootObject = model;
            skin.baseSkins = new SkinDef[]
            {
                skinController.skins[0],
                skinController.skins[1]
            };
            skin.unlockableDef = null;
            skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
            skin.rendererInfos = Array.Empty<CharacterModel.RendererInfo>();

            skin.meshReplacements = new SkinDef.MeshReplacement[]
            {
                    new SkinDef.MeshReplacement()
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\AltThiccHuntress\\Meshes\\AltHuntressMeshEyes.mesh"),
                        renderer = renderers[10]
                    },
                    new SkinDef.MeshReplacement()
                    {
                        mesh = null,
                        renderer = renderers[11]
                    },
                    new SkinDef.MeshReplacement()
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\AltThiccHuntress\\Meshes\\BowNewMesh.mesh"),
                        renderer = renderers[1]
                    }
            };
            skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
            skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();

            Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
            skinController.skins[skinController.skins.Length - 1] = skin;

            // The catalog entry is reassigned after the resize, as in the other builders, so it
            // lists the newly appended skin.
            BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;

        }
        catch (Exception e)
        {
            InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
            InstanceLogger.LogError(e);
        }
    }
}
