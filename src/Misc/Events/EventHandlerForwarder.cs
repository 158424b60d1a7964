/*
 * Builds and caches, per handler method, a DynamicMethod that reads the target from a
 * WeakReference and calls the method with (sender, args), so the subscription itself does not keep
 * the target alive. GetForwarder first looks in a lock-guarded dictionary, then emits the IL
 * outside the lock and stores the result. The emitted delegate returns true when the target is
 * gone and false after calling. Static methods skip the target read. Args that do not fit the
 * handler's second parameter arrive as null, or as EventArgs.Empty when the handler takes
 * EventArgs or a base of it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using Lib.NetExtension.Extensions;

namespace Lib.NetExtension.Misc.Events
{
    /// <summary>
    /// Like ActionForwarder, but for handlers taking (sender, args): one cached DynamicMethod per
    /// method, calling it on the target read from a WeakReference.
    /// </summary>
    internal static class EventHandlerForwarder
    {
        #region Internal Delegate(s)

        /// <summary>
        /// Returns true when the target was already collected and nothing was called; returns false
        /// after the call.
        /// </summary>
        internal delegate bool ForwarderDelegate(WeakReference wr, object sender, object args);

        #endregion

        #region Private Field(s)

        private static readonly MethodInfo _getTarget = typeof(WeakReference).GetMethod("get_Target");
        private static readonly FieldInfo _emptyEventArgs = typeof(EventArgs).GetField(nameof(EventArgs.Empty));
        /// <summary>
        /// Matches ForwarderDelegate's (WeakReference, object, object) signature, which
        /// CreateDelegate requires of the DynamicMethod.
        /// </summary>
        private static readonly Type[] _forwarderParameters = {typeof(WeakReference), typeof(object), typeof(object)};

        /// <summary>
        /// Read and written from many threads; every access takes a lock on the dictionary itself.
        /// </summary>
        private static readonly Dictionary<MethodInfo, ForwarderDelegate> _forwarders = new Dictionary<MethodInfo, ForwarderDelegate>();

        #endregion

        #region Internal Method(s)

        internal static ForwarderDelegate GetForwarder(MethodInfo method)
        {
            lock (_forwarders)
            {
                if (_forwarders.TryGetValue(method, out var result))
                    return result.AssertNoNull();
            }

            var type = method.DeclaringType.GetValueOrThrow();

            // Lambdas that capture locals are compiled into compiler-generated classes, so such
            // handlers are refused with ArgumentException before any IL is built.
            if (type.GetCustomAttributes(typeof(CompilerGeneratedAttribute), false).Length > 0)
                throw new ArgumentException("Cannot create weak event to anonymous method with closure. Either remove closure or make method named");

            // Assumes the handler has at least two parameters; the second one's type drives the
            // isinst check below.
            var argsType = method.GetParameters()[1].ParameterType;
            // Owning the DynamicMethod by the declaring type lets the IL call non-public handlers
            // of that type.
            var dynamic = new DynamicMethod("WeakReferencedEvent", typeof(bool), _forwarderParameters, type);
            var iLGenerator = dynamic.GetILGenerator();

            // Instance methods: return true without calling when the target has been collected.
            if (!method.IsStatic)
            {
                // After get_Target and dup the stack holds target, target; a null target is popped
                // and 1 (true) returned, otherwise one copy stays behind as the instance for the
                // call.
                iLGenerator.Emit(OpCodes.Ldarg_0);
                iLGenerator.EmitCall(OpCodes.Callvirt, _getTarget, null);
                iLGenerator.Emit(OpCodes.Dup);
                var targetAlive = iLGenerator.DefineLabel();
                iLGenerator.Emit(OpCodes.Brtrue, targetAlive);
                iLGenerator.Emit(OpCodes.Pop);
                iLGenerator.Emit(OpCodes.Ldc_I4_1);
                iLGenerator.Emit(OpCodes.Ret);
                iLGenerator.MarkLabel(targetAlive);
            }

            iLGenerator.Emit(OpCodes.Ldarg_1);
            iLGenerator.Emit(OpCodes.Ldarg_2);
            // isinst leaves null when args is not of argsType, e.g. a handler taking string that
            // is raised with an int receives null.
            iLGenerator.Emit(OpCodes.Isinst, argsType);
            // A handler taking EventArgs gets EventArgs.Empty when the raised args are not EventArgs.
            if (argsType.IsAssignableFrom(typeof(EventArgs)))
            {
                var argsFit = iLGenerator.DefineLabel();
                iLGenerator.Emit(OpCodes.Dup);
                iLGenerator.Emit(OpCodes.Brtrue, argsFit);
                iLGenerator.Emit(OpCodes.Pop);
                iLGenerator.Emit(OpCodes.Ldsfld, _emptyEventArgs);
                iLGenerator.MarkLabel(argsFit);
            }

            // Call, not Callvirt: the exact method given is invoked without virtual dispatch.
            iLGenerator.EmitCall(OpCodes.Call, method, null);
            iLGenerator.Emit(OpCodes.Ldc_I4_0);
            iLGenerator.Emit(OpCodes.Ret);

            var delegateForwarder = (ForwarderDelegate)dynamic.CreateDelegate(typeof(ForwarderDelegate));

            lock (_forwarders)
            {
                // Indexer assignment, not Add: two threads that missed the cache together each
                // build a forwarder, and the last one stored wins without a duplicate-key
                // exception.
                _forwarders[method] = delegateForwarder;
            }

            return delegateForwarder;
        }

        #endregion
    }
}
