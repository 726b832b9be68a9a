// Stand-in for MonoMod's method hook, done with Harmony: calls to `from` (an instance method) run
// `to`, whose first parameter is a delegate to the original, followed by the instance and the
// arguments. Dispose undoes it.
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour
{
    public class Hook : IDisposable
    {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.Hook");
        private static readonly Dictionary<RuntimeMethodHandle, Hook> active = new Dictionary<RuntimeMethodHandle, Hook>();

        // While a hook's target runs, calls of the hooked method (its orig delegate) reach the
        // original body.
        [ThreadStatic]
        private static bool inHook;

        private readonly MethodBase from;
        private readonly MethodInfo to;
        private readonly Delegate orig;

        public Hook(MethodBase from, MethodInfo to)
        {
            this.from = from;
            this.to = to;
            orig = Delegate.CreateDelegate(to.GetParameters()[0].ParameterType, (MethodInfo)from);
            active.Add(from.MethodHandle, this);
            harmony.Patch(from, prefix: new HarmonyMethod(typeof(Hook).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic)));
        }

        public void Dispose()
        {
            active.Remove(from.MethodHandle);
            harmony.Unpatch(from, HarmonyPatchType.Prefix, harmony.Id);
        }

        // Answers false (skip the original body) when it ran the hook's target instead.
        private static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args, ref object __result)
        {
            if (inHook)
            {
                return true;
            }
            Hook hook = active[__originalMethod.MethodHandle];
            var arguments = new List<object> { hook.orig, __instance };
            arguments.AddRange(__args);
            inHook = true;
            __result = hook.to.Invoke(null, arguments.ToArray());
            inHook = false;
            return false;
        }
    }
}
