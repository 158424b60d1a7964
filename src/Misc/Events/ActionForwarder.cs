/*
 * Builds a small dynamic method for a given method and caches it, so that the method can be called
 * on an object held only through a WeakReference. The emitted code reads the reference's Target.
 * If the target is null it returns true without calling anything; otherwise it calls the method on
 * the target and returns false. A static method is called directly, with no target. The dictionary
 * is locked separately for the lookup and for the store, so two threads may both build a forwarder
 * for the same method, and the last one stored stays.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using Lib.NetExtension.Extensions;

namespace Lib.NetExtension.Misc.Events
{
    internal static class ActionForwarder
    {
        #region Internal Delegate(s)

        /// <summary>
        /// The result is true when the weak target was already collected and nothing was called,
        /// and false after a call.
        /// </summary>
        internal delegate bool ForwarderDelegate(WeakReference wr);

        #endregion

        #region Private Field(s)

        /// <summary>
        /// Getter of WeakReference.Target, which the emitted code calls on its argument.
        /// </summary>
        private static readonly MethodInfo _getTarget = typeof(WeakReference).GetMethod("get_Target");
        private static readonly Type[] _forwarderParameters = {typeof(WeakReference)};

        private static readonly Dictionary<MethodInfo, ForwarderDelegate> _forwarders = new Dictionary<MethodInfo, ForwarderDelegate>();

        #endregion

        #region Internal Method(s)

        internal static ForwarderDelegate GetForwarder(MethodInfo method)
        {
            lock (_forwarders)
            {
                if (_forwarders.TryGetValue(method, out var result))
                {
                    result.AssertNoNull();
                    return result;
                }
            }

            var type = method.DeclaringType.GetValueOrThrow();
            type.AssertNoNull();

            // A compiler-generated declaring type, such as a closure's display class, is refused
            // with an ArgumentException before any code is emitted.
            if (type.GetCustomAttributes(typeof(CompilerGeneratedAttribute), false).Length > 0)
                throw new ArgumentException("Cannot create weak event to anonymous method with closure. Either remove closure or make method named");

            _getTarget.AssertNoNull();
            // The owner is the method's declaring type, which gives the dynamic method access to
            // that type's non-public members.
            var dynamic = new DynamicMethod("WeakReferencedEvent", typeof(bool), _forwarderParameters, type);
            var iLGenerator = dynamic.GetILGenerator();

            if (!method.IsStatic)
            {
                iLGenerator.Emit(OpCodes.Ldarg_0);
                // Dup keeps a second copy of the target: Brtrue consumes one copy, and the other
                // becomes the instance for the call.
                iLGenerator.EmitCall(OpCodes.Callvirt, _getTarget, null);

                // var target = target reference.Target
                iLGenerator.Emit(OpCodes.Dup);

                // if (target != null)
                var targetAlive = iLGenerator.DefineLabel();
                iLGenerator.Emit(OpCodes.Brtrue, targetAlive);
                // On a null target the leftover copy is popped, so the stack is empty before true
                // is returned.
                iLGenerator.Emit(OpCodes.Pop);

                // return true;
                iLGenerator.Emit(OpCodes.Ldc_I4_1);
                iLGenerator.Emit(OpCodes.Ret);

                // declare target.method();
                iLGenerator.MarkLabel(targetAlive);
            }

            // call method
            iLGenerator.EmitCall(OpCodes.Call, method, null);
            // Reached only after the call was made, so false reports that the target was alive.
            iLGenerator.Emit(OpCodes.Ldc_I4_0);
            iLGenerator.Emit(OpCodes.Ret);

            var delegateForwarder = (ForwarderDelegate)dynamic.CreateDelegate(typeof(ForwarderDelegate));

            lock (_forwarders)
            {
                _forwarders[method] = delegateForwarder;
            }

            return delegateForwarder;
        }
        #endregion
    }
}
