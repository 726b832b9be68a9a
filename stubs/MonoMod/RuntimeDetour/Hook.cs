// Stand-in for MonoMod's method hook, done with Harmony: calls to `from` run `to`, whose first
// parameter is a delegate to the original, followed by the instance (if any) and the arguments.
// Dispose undoes it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour
{
    public class Hook : IDisposable
    {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.Hook");
        private static readonly Dictionary<RuntimeMethodHandle, Hook> active = new Dictionary<RuntimeMethodHandle, Hook>();

        // Set by the original's delegate just before it calls the hooked method, so the Harmony
        // prefix lets that one call through to the original body.
        [ThreadStatic]
        private static MethodBase callingOriginal;

        private readonly MethodBase from;
        private readonly Func<object, object[], object> callTo;

        public Hook(MethodBase from, MethodInfo to)
        {
            if (!(from is MethodInfo method))
            {
                throw new ArgumentException("Only methods can be hooked.", nameof(from));
            }
            if (!to.IsStatic)
            {
                throw new ArgumentException("The hook's target must be a static method.", nameof(to));
            }
            if (active.ContainsKey(from.MethodHandle))
            {
                throw new InvalidOperationException(from + " is already hooked.");
            }
            this.from = from;
            callTo = BuildCallTo(from, to);
            active.Add(from.MethodHandle, this);
            try
            {
                // Harmony hands a void method's prefix no result to set.
                string prefix = method.ReturnType == typeof(void) ? nameof(VoidPrefix) : nameof(Prefix);
                harmony.Patch(from, prefix: new HarmonyMethod(typeof(Hook).GetMethod(prefix, BindingFlags.Static | BindingFlags.NonPublic)));
            }
            catch
            {
                active.Remove(from.MethodHandle);
                throw;
            }
        }

        public void Dispose()
        {
            if (active.TryGetValue(from.MethodHandle, out Hook hook) && hook == this)
            {
                harmony.Unpatch(from, HarmonyPatchType.Prefix, harmony.Id);
                active.Remove(from.MethodHandle);
            }
        }

        // Both prefixes answer false (skip the original body) when they ran the hook's target.
        // __result is left alone otherwise: Harmony unboxes it into the original's result.
        private static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args, ref object __result)
        {
            Hook hook = Find(__originalMethod);
            if (hook == null)
            {
                return true;
            }
            __result = hook.callTo(__instance, __args);
            return false;
        }

        private static bool VoidPrefix(MethodBase __originalMethod, object __instance, object[] __args)
        {
            Hook hook = Find(__originalMethod);
            hook?.callTo(__instance, __args);
            return hook == null;
        }

        // The hook to run, or null when this call is the original's delegate passing through.
        private static Hook Find(MethodBase original)
        {
            if (callingOriginal != null && callingOriginal.MethodHandle == original.MethodHandle)
            {
                callingOriginal = null;
                return null;
            }
            active.TryGetValue(original.MethodHandle, out Hook hook);
            return hook;
        }

        private static void CallingOriginal(MethodBase method)
        {
            callingOriginal = method;
        }

        // Compiles (instance, args) => to(orig, (Self)instance, (A1)args[0], ...), where orig is a
        // delegate of to's first parameter type that calls the original method.
        private static Func<object, object[], object> BuildCallTo(MethodBase from, MethodInfo to)
        {
            ParameterInfo[] toParameters = to.GetParameters();
            Type[] fromTypes = from.GetParameters().Select(p => p.ParameterType).ToArray();
            if (!from.IsStatic)
            {
                fromTypes = new[] { from.DeclaringType }.Concat(fromTypes).ToArray();
            }
            if (toParameters.Length != fromTypes.Length + 1 || !typeof(Delegate).IsAssignableFrom(toParameters[0].ParameterType))
            {
                throw new ArgumentException($"{to} must take a delegate to the original and then the parameters of {from}.", nameof(to));
            }

            // The delegate to the original.
            ParameterExpression[] origParameters = toParameters.Skip(1).Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            Expression[] fromArguments = origParameters.Select((p, i) => Convert(p, fromTypes[i])).ToArray();
            Expression callFrom = from.IsStatic
                ? Expression.Call((MethodInfo)from, fromArguments)
                : Expression.Call(fromArguments[0], (MethodInfo)from, fromArguments.Skip(1));
            Type origType = toParameters[0].ParameterType;
            Type origReturn = origType.GetMethod("Invoke").ReturnType;
            Expression origBody = Expression.Block(
                Expression.Call(typeof(Hook).GetMethod(nameof(CallingOriginal), BindingFlags.Static | BindingFlags.NonPublic), Expression.Constant(from, typeof(MethodBase))),
                origReturn == typeof(void) ? callFrom : Convert(callFrom, origReturn));
            Delegate orig = Expression.Lambda(origType, origBody, origParameters).Compile();

            // The call of the hook's target.
            ParameterExpression instance = Expression.Parameter(typeof(object));
            ParameterExpression args = Expression.Parameter(typeof(object[]));
            var toArguments = new List<Expression> { Expression.Constant(orig, origType) };
            int offset = from.IsStatic ? 0 : 1;
            if (!from.IsStatic)
            {
                toArguments.Add(Convert(instance, toParameters[1].ParameterType));
            }
            for (int i = offset; i < fromTypes.Length; i++)
            {
                toArguments.Add(Convert(Expression.ArrayIndex(args, Expression.Constant(i - offset)), toParameters[i + 1].ParameterType));
            }
            Expression callToBody = Expression.Call(to, toArguments);
            callToBody = to.ReturnType == typeof(void)
                ? Expression.Block(callToBody, Expression.Constant(null))
                : Convert(callToBody, typeof(object));
            return Expression.Lambda<Func<object, object[], object>>(callToBody, instance, args).Compile();
        }

        private static Expression Convert(Expression value, Type type)
        {
            return value.Type == type ? value : Expression.Convert(value, type);
        }
    }
}
