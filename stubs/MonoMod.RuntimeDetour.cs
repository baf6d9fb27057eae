// Replacement for the MonoMod.RuntimeDetour detour library, which is not served here: only what
// the plug-in calls, handing the patching on to Lib.Harmony.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour;

/// <summary>
/// Once applied, sends each call of an instance method to a static method to(orig, self), where
/// orig is an Action of the hooked type that runs the original body. Hooks on one method chain:
/// the last applied runs first, and its orig runs the one applied before it.
/// </summary>
public class Hook
{
    private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.Hook");
    private static readonly Dictionary<MethodBase, List<Hook>> appliedHooks = new Dictionary<MethodBase, List<Hook>>();

    /// <summary>
    /// Set just before the original body is called, so that the prefix lets that one call through.
    /// </summary>
    [ThreadStatic]
    private static bool runOriginal;

    private readonly MethodBase from;
    private readonly MethodInfo to;

    public Hook(MethodBase from, MethodInfo to)
    {
        this.from = from;
        this.to = to;
    }

    public void Apply()
    {
        if (!appliedHooks.TryGetValue(from, out List<Hook> hooks))
        {
            hooks = new List<Hook>();
            appliedHooks[from] = hooks;
            harmony.Patch(from, prefix: new HarmonyMethod(typeof(Hook).GetMethod(nameof(Prefix), BindingFlags.NonPublic | BindingFlags.Static)));
        }
        if (!hooks.Contains(this))
        {
            hooks.Add(this);
        }
    }

    public void Undo()
    {
        if (appliedHooks.TryGetValue(from, out List<Hook> hooks) && hooks.Remove(this) && hooks.Count == 0)
        {
            appliedHooks.Remove(from);
            harmony.Unpatch(from, HarmonyPatchType.Prefix, harmony.Id);
        }
    }

    private static bool Prefix(MethodBase __originalMethod, object __instance)
    {
        if (runOriginal)
        {
            runOriginal = false;
            return true;
        }
        Hook[] chain = appliedHooks[__originalMethod].ToArray();
        CallChain(__originalMethod, chain, chain.Length - 1, __instance);
        return false;
    }

    /// <summary>
    /// Runs hook number index of the chain, or the original body below the first hook.
    /// </summary>
    private static void CallChain(MethodBase original, Hook[] chain, int index, object self)
    {
        if (index < 0)
        {
            runOriginal = true;
            original.Invoke(self, null);
            return;
        }
        Action<object> next = nextSelf => CallChain(original, chain, index - 1, nextSelf);
        MethodInfo to = chain[index].to;
        Delegate orig = Delegate.CreateDelegate(to.GetParameters()[0].ParameterType, next.Target, next.Method);
        to.Invoke(null, new object[] { orig, self });
    }
}
