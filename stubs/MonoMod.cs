// Stand-in for MonoMod's HookGen (MonoMod.RuntimeDetour.HookGen). It patches no code: the game
// stand-in's hookable methods run through Chain, which wraps them in the hooks added for them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();

        /// <summary>Later calls of method run hookDelegate with the original as its first argument.</summary>
        public static void Add(MethodBase method, Delegate hookDelegate)
        {
            if (!hooks.TryGetValue(method, out var list))
            {
                hooks[method] = list = new List<Delegate>();
            }
            list.Add(hookDelegate);
        }

        /// <summary>The original wrapped in method's hooks, the last added outermost.</summary>
        internal static T Chain<T>(MethodBase method, T orig) where T : Delegate
        {
            foreach (var hook in hooks.TryGetValue(method, out var list) ? list : Enumerable.Empty<Delegate>())
            {
                var parameters = typeof(T).GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
                var arguments = new Expression[] { Expression.Constant(orig) }.Concat(parameters);
                orig = Expression.Lambda<T>(Expression.Invoke(Expression.Constant(hook, hook.GetType()), arguments), parameters).Compile();
            }
            return orig;
        }
    }
}
