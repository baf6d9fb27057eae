/*
 * Runs the plug-in end to end through the host. Each test first gets a new temporary working
 * folder and a captured console. It then optionally writes a config, registers body prefabs with
 * the catalog and attaches the plug-in to a new game object. Finally it checks the resulting skin
 * list, the logged lines or the language strings. The constructor swaps the current directory and
 * Console.Out, and Dispose puts them back, so the relative config path and the log checks see only
 * the current test's files and output.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AltThiccHuntress.Tests;

/// <summary>
/// Each test plays the host as the example does, in a folder of its own as the game's root, with
/// its own prefab; the plug-in and the stand-ins keep process-wide state, so none run in parallel.
/// </summary>
public class PluginTests : IDisposable
{
    /// <summary>
    /// The path is relative, so it resolves inside the per-test folder that the constructor makes
    /// current.
    /// </summary>
    private const string ConfigPath = "BepInEx/config/com.alriVia.AltThiccHuntress.cfg";
    private const string SkinNameToken = "ALRIVIA_SKIN_HUNTRESSSKINDEF_NAME";
    private const string Assets = @"Assets\SkinMods\AltThiccHuntress\";

    private readonly string previousDirectory = Directory.GetCurrentDirectory();
    private readonly TextWriter previousConsole = Console.Out;
    /// <summary>
    /// Collects everything the plug-in writes to the console; AssertBothSkinsFailed splits it into
    /// lines.
    /// </summary>
    private readonly StringWriter console = new StringWriter();

    public PluginTests()
    {
        // A new GUID-named folder holds no config from an earlier test, so a load with no config
        // sees none and writes the default, which the first test checks.
        string gameRoot = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(gameRoot);
        Directory.SetCurrentDirectory(gameRoot);
        Console.SetOut(console);
    }

    public void Dispose()
    {
        // Restores the writer and directory captured by the field initialisers, so later tests and
        // the runner see the process as it was.
        Console.SetOut(previousConsole);
        Directory.SetCurrentDirectory(previousDirectory);
    }

    /// <summary>
    /// Writes the config file as a user would (none when variant is null), registers the bodies
    /// with the catalog, then adds the plug-in to a game object.
    /// </summary>
    private static void LoadPlugin(int? variant, params GameObject[] bodies)
    {
        if (variant != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, $"[Set Variation]\nSet Huntress Helmet Variant = {variant}\n");
        }
        // Bodies are registered before the component is added, because the tests inspect skins as
        // soon as AddComponent returns, with no further call.
        BodyCatalog.SetBodyPrefabs(bodies);
        new GameObject("BepInEx_Manager").AddComponent<AltThiccHuntressPlugin>();
    }

    private static GameObject Model(GameObject body) => body.GetComponent<ModelLocator>().modelTransform.gameObject;

    private static SkinDef[] Skins(GameObject body) => Model(body).GetComponent<ModelSkinController>().skins;

    [Fact]
    public void LoadingWritesTheDefaultConfigAndAddsTheEyesSkins()
    {
        GameObject body = Program.BuildHuntressBody(12);
        SkinDef[] vanilla = Skins(body);
        LoadPlugin(null, body);

        Assert.Contains("Set Huntress Helmet Variant = 1", File.ReadAllText(ConfigPath));
        SkinDef[] skins = Skins(body);
        // The model's array and the catalog's entry must be the same instance, so both places see
        // the added skins.
        Assert.Same(skins, BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)]);
        Assert.Equal(vanilla, skins.Take(2));
        Assert.Equal(new[] { "HuntressEyesSkinDef", "HuntressEyesSkinDefMonsoon" }, skins.Skip(2).Select(skin => skin.name));
        Assert.Equal(new[] { "Bounty Hunter", "Ice Strider" }, skins.Skip(2).Select(skin => skin.nameToken));
        // The first added skin builds on vanilla[0] alone, while the Monsoon one builds on both
        // vanilla skins.
        Assert.Equal(new[] { vanilla[0] }, skins[2].baseSkins);
        Assert.Equal(vanilla, skins[3].baseSkins);
        Assert.Equal(Assets + @"Icons\HuntressEyesSkinDefIcon.png", skins[2].icon.name);
        Renderer[] renderers = Model(body).GetComponentsInChildren<Renderer>(true);
        foreach (SkinDef skin in skins.Skip(2))
        {
            // Renderers come in GetComponentsInChildren order with inactive ones included; the
            // middle replacement has a null mesh, hence the ?. on the next line.
            Assert.Equal(new[] { renderers[10], renderers[11], renderers[1] }, skin.meshReplacements.Select(replacement => replacement.renderer));
            Assert.Equal(new[] { Assets + @"Meshes\AltHuntressMeshEyes.mesh", null, Assets + @"Meshes\BowNewMesh.mesh" }, skin.meshReplacements.Select(replacement => replacement.mesh?.name));
        }
    }

    [Theory]
    [InlineData(2, "HuntressSkinDef", "HuntressSkinDefMonsoon")]
    [InlineData(3)]
    public void TheConfigValuePicksTheSkins(int variant, params string[] expectedSkins)
    {
        GameObject body = Program.BuildHuntressBody(12);
        LoadPlugin(variant, body);

        SkinDef[] added = Skins(body).Skip(2).ToArray();
        Assert.Equal(expectedSkins, added.Select(skin => skin.name));
        Assert.All(added, skin => Assert.Equal(Assets + @"Meshes\AltHuntressMesh.mesh", skin.meshReplacements[0].mesh.name));
    }

    [Fact]
    public void FailedSkinsAreLoggedAndLeaveTheListAsItWas()
    {
        GameObject body = Program.BuildHuntressBody(11);
        SkinDef[] vanilla = Skins(body);
        // With 11 instead of 12, the test expects both skins to fail and the very same array
        // instance to be kept.
        LoadPlugin(1, body);
        Assert.Same(vanilla, Skins(body));
        AssertBothSkinsFailed();

        // Clearing the buffer makes the second check see only the second load's output.
        console.GetStringBuilder().Clear();
        // A body the catalog knows nothing else about, yet the same two warnings naming
        // HuntressBody are expected.
        LoadPlugin(1, new GameObject("OtherBody"));
        AssertBothSkinsFailed();
    }

    private void AssertBothSkinsFailed()
    {
        string[] lines = console.ToString().Split('\n');
        foreach (string skinName in new[] { "HuntressEyesSkinDef", "HuntressEyesSkinDefMonsoon" })
        {
            int warning = Array.FindIndex(lines, line => line.StartsWith("[Warning") && line.Contains($"Failed to add \"{skinName}\" skin to \"HuntressBody\""));
            Assert.True(warning >= 0, $"no warning for {skinName}");
            // The error line must come directly after its warning.
            Assert.StartsWith("[Error", lines[warning + 1]);
        }
    }

    [Theory]
    [InlineData("en", "Ice Strider")]
    [InlineData("EN", "Ice Strider")]
    [InlineData("fr", "Bounty Hunter")]
    public void TheSkinNameIsSetEachTimeALanguageLoadsItsStrings(string languageName, string expectedName)
    {
        LoadPlugin(1, Program.BuildHuntressBody(12));
        var language = new Language(languageName);

        language.LoadStrings();
        Assert.Equal(expectedName, language.GetStringByToken(SkinNameToken));
        // Overwriting the string and then reloading shows the name is set again on every
        // LoadStrings, not only the first.
        language.SetStringByToken(SkinNameToken, "changed");
        language.LoadStrings();
        Assert.Equal(expectedName, language.GetStringByToken(SkinNameToken));
    }

    /// <summary>
    /// An empty target that only carries both markers for the test below.
    /// </summary>
    [R2API.Utils.ManualNetworkRegistration]
    [EnigmaticThunder.Util.ManualNetworkRegistration]
    private static void RegisteredByHand()
    {
    }

    [Theory]
    [InlineData("R2API.Utils.ManualNetworkRegistrationAttribute")]
    [InlineData("EnigmaticThunder.Util.ManualNetworkRegistrationAttribute")]
    public void MarkersAreFoundOnAMethodByFullName(string fullName)
    {
        // throwOnError makes a missing type fail the test with an exception rather than a null.
        Type marker = typeof(AltThiccHuntressPlugin).Assembly.GetType(fullName, throwOnError: true);
        MethodInfo method = typeof(PluginTests).GetMethod(nameof(RegisteredByHand), BindingFlags.NonPublic | BindingFlags.Static);

        Assert.Contains(method.GetCustomAttributes(), attribute => attribute.GetType().FullName == fullName);
        // Each marker type must be declared usable only on methods.
        Assert.Equal(AttributeTargets.Method, marker.GetCustomAttribute<AttributeUsageAttribute>().ValidOn);
    }
}
