// Stand-in for MonoMod's method hook, done with Harmony: calls to `from` run `to`, whose first
// parameter is a delegate to the original, followed by the instance and the arguments. Dispose
// undoes it.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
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
            if (active.Remove(from.MethodHandle))
            {
                harmony.Unpatch(from, HarmonyPatchType.Prefix, harmony.Id);
            }
        }

        // Answers false (skip the original body) when it ran the hook's target instead.
        private static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args, ref object __result)
        {
            if (inHook || !active.TryGetValue(__originalMethod.MethodHandle, out Hook hook))
            {
                return true;
            }
            var arguments = new List<object> { hook.orig };
            if (!hook.from.IsStatic)
            {
                arguments.Add(__instance);
            }
            arguments.AddRange(__args);
            inHook = true;
            try
            {
                __result = hook.to.Invoke(null, arguments.ToArray());
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            finally
            {
                inHook = false;
            }
            return false;
        }
    }
}
