/*
 * Builds accessors that read and write a property, given its PropertyInfo or its name, through
 * untyped, object-typed and fully typed interfaces. Create(PropertyInfo) picks the implementation:
 * a property declared on a struct goes through reflection on every call, while one declared on a
 * class gets getter and setter delegates bound once at construction. The generic overloads check
 * the declaring and property types, then cast the result of that same method. The name-based
 * overloads look the property up first. One accessor object implements all three interfaces, so
 * any view can be cast from the same instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using JetBrains.Annotations;
using Lib.NetExtension.Extensions;

namespace Lib.NetExtension.Misc;

[PublicAPI]
public static class PropertyValueAccessor
{
    public static IPropertyValueAccessor Create(PropertyInfo propertyInfo)
    {
        ArgumentValidation.NotNull(propertyInfo, "propertyInfo");
        // An open delegate over a struct's instance accessor needs the struct by reference, which
        // Func<TObject, TValue> cannot express, so struct-declared properties take the reflection
        // path.
        if (propertyInfo.DeclaringType!.IsValueType)
        {
            return (IPropertyValueAccessor)Activator.CreateInstance(typeof(SlowPropertyValueAccessorImpl<,>).MakeGenericType(propertyInfo.DeclaringType, propertyInfo.PropertyType), propertyInfo)!;
        }

        // The type arguments are the declaring type and the property type, so the instance
        // implements the typed interfaces for exactly those types, which the casts in the generic
        // overloads depend on.
        object? accessor = Activator.CreateInstance(typeof(PropertyValueAccessorImpl<,>).MakeGenericType(propertyInfo.DeclaringType, propertyInfo.PropertyType), propertyInfo);
        if (accessor == null)
        {
            throw new InvalidOperationException("PropertyValueAccessor.Create() - failed to create instance");
        }

        return (IPropertyValueAccessor)accessor;
    }

    public static IPropertyValueAccessor<TObject> Create<TObject>(PropertyInfo propertyInfo)
    {
        ArgumentValidation.NotNull(propertyInfo, "propertyInfo");
        // Only an exact match passes: a property declared in a base class has that base as
        // DeclaringType, so Create<Derived> on it throws.
        if (propertyInfo.DeclaringType != typeof(TObject))
        {
            throw new ArgumentException("Property info is not of '" + typeof(TObject).Name + "' type", "propertyInfo");
        }

        return (IPropertyValueAccessor<TObject>)Create(propertyInfo);
    }

    public static IPropertyValueAccessor<TObject> Create<TObject>(string propertyName, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public)
    {
        // Properties declared on a base type are filtered out, and if several share the name, as
        // overloaded indexers can, the first one returned is used.
        PropertyInfo? propertyInfo = typeof(TObject).GetProperties(bindingFlags).FirstOrDefault(x => x.DeclaringType == typeof(TObject) && x.Name == propertyName);
        if (propertyInfo == null)
        {
            throw new ArgumentException("Property '" + propertyName + "' not found");
        }

        return Create<TObject>(propertyInfo);
    }

    public static IPropertyValueAccessor<TObject, TValue> Create<TObject, TValue>(PropertyInfo propertyInfo)
    {
        ArgumentValidation.NotNull(propertyInfo, "propertyInfo");
        // The check is exact: an int property requested as long or object throws rather than
        // converting.
        if (propertyInfo.PropertyType != typeof(TValue))
        {
            throw new ArgumentException("Property type is not '" + typeof(TValue).Name + "' type", "propertyInfo");
        }

        return (IPropertyValueAccessor<TObject, TValue>)Create<TObject>(propertyInfo);
    }

    public static IPropertyValueAccessor<TObject, TValue> Create<TObject, TValue>(string propertyName, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public)
    {
        // Unlike the untyped lookup, a same-named property of another type is skipped here, so the
        // name alone does not decide the match.
        PropertyInfo? propertyInfo = typeof(TObject).GetProperties(bindingFlags).FirstOrDefault(x => x.DeclaringType == typeof(TObject) && x.Name == propertyName && x.PropertyType == typeof(TValue));
        if (propertyInfo == null)
        {
            throw new ArgumentException("Property '" + propertyName + "' not found");
        }

        return Create<TObject, TValue>(propertyInfo);
    }

    /// <summary>
    /// Delegate-based accessor for class-declared properties. Getter and setter, non-public ones
    /// included, are bound once in the constructor. A missing one leaves its delegate null, which
    /// makes IsGetAvailable or IsSetAvailable false and makes the matching GetValue or SetValue
    /// throw InvalidOperationException.
    /// </summary>
    private sealed class PropertyValueAccessorImpl<TObject, TValue> : IPropertyValueAccessor<TObject, TValue>, IPropertyValueAccessor<TObject>, IPropertyValueAccessor
    {
        private const string PropertyDoesNotHaveGetterError = "Property does not have getter";

        private const string PropertyDoesNotHaveSetterError = "Property does not have setter";

        private readonly Func<TObject, TValue>? _getterInvocation;

        private readonly Action<TObject, TValue>? _setterInvocation;

        public PropertyInfo SourcePropertyInfo { get; }

        public bool IsGetAvailable => _getterInvocation != null;

        public bool IsSetAvailable => _setterInvocation != null;

        [UsedImplicitly]
        public PropertyValueAccessorImpl(PropertyInfo propertyInfo)
        {
            ArgumentValidation.NotNull(propertyInfo, "propertyInfo");
            SourcePropertyInfo = propertyInfo;
            MethodInfo? getMethod = propertyInfo.GetGetMethod(nonPublic: true);
            Delegate? getter = null;
            if (getMethod != null && getMethod.IsStatic)
            {
                // A static getter takes no object, so the object passed is ignored.
                var staticGetter = getMethod.CreateDelegate<Func<TValue>>();
                getter = new Func<TObject, TValue>(_ => staticGetter());
            }
            else if (getMethod != null)
            {
                // The delegate type has one more parameter than the getter, so with a null first
                // argument it is an open delegate whose first argument becomes the instance, and
                // one delegate serves every object; the built type equals Func<TObject, TValue>
                // because Create passes PropertyType as TValue.
                getter = Delegate.CreateDelegate(typeof(Func<,>).MakeGenericType(typeof(TObject), propertyInfo.PropertyType), null, getMethod);
            }

            MethodInfo? setMethod = propertyInfo.GetSetMethod(nonPublic: true);
            Delegate? setter = null;
            if (setMethod != null && setMethod.IsStatic)
            {
                var staticSetter = setMethod.CreateDelegate<Action<TValue>>();
                setter = new Action<TObject, TValue>((_, value) => staticSetter(value));
            }
            else if (setMethod != null)
            {
                setter = Delegate.CreateDelegate(typeof(Action<,>).MakeGenericType(typeof(TObject), propertyInfo.PropertyType), null, setMethod);
            }

            _getterInvocation = (Func<TObject, TValue>?)getter;
            _setterInvocation = (Action<TObject, TValue>?)setter;
        }

        public override string ToString()
        {
            return SourcePropertyInfo.ToString()!;
        }

        object? IPropertyValueAccessor.GetValue(object obj)
        {
            if (_getterInvocation == null)
            {
                throw new InvalidOperationException(PropertyDoesNotHaveGetterError);
            }

            return _getterInvocation((TObject)obj);
        }

        void IPropertyValueAccessor.SetValue(object obj, object? value)
        {
            if (_setterInvocation == null)
            {
                throw new InvalidOperationException(PropertyDoesNotHaveSetterError);
            }

            // Both casts run before the setter: an obj of another type, or a null value for a
            // value-type property, throws and nothing is set.
            _setterInvocation((TObject)obj, (TValue)value!);
        }

        object? IPropertyValueAccessor<TObject>.GetValue(TObject obj)
        {
            if (_getterInvocation == null)
            {
                throw new InvalidOperationException(PropertyDoesNotHaveGetterError);
            }

            return _getterInvocation(obj);
        }

        void IPropertyValueAccessor<TObject>.SetValue(TObject obj, object value)
        {
            if (_setterInvocation == null)
            {
                throw new InvalidOperationException(PropertyDoesNotHaveSetterError);
            }

            _setterInvocation(obj, (TValue)value);
        }

        TValue IPropertyValueAccessor<TObject, TValue>.GetValue(TObject obj)
        {
            if (_getterInvocation == null)
            {
                throw new InvalidOperationException(PropertyDoesNotHaveGetterError);
            }

            return _getterInvocation(obj);
        }

        void IPropertyValueAccessor<TObject, TValue>.SetValue(TObject obj, TValue value)
        {
            if (_setterInvocation == null)
            {
                throw new InvalidOperationException(PropertyDoesNotHaveSetterError);
            }

            _setterInvocation(obj, value);
        }
    }

    /// <summary>
    /// Reflection path for struct-declared properties. Each call goes through PropertyInfo and
    /// boxes values, and the availability checks query the accessors on every read. The typed
    /// views pass a copy of the struct, so a set through them does not reach the caller's value.
    /// </summary>
    private sealed class SlowPropertyValueAccessorImpl<TObject, TValue> : IPropertyValueAccessor<TObject, TValue>, IPropertyValueAccessor<TObject>, IPropertyValueAccessor
    {
        public PropertyInfo SourcePropertyInfo { get; }

        public bool IsGetAvailable => SourcePropertyInfo.GetGetMethod(nonPublic: true) != null;

        public bool IsSetAvailable => SourcePropertyInfo.GetSetMethod(nonPublic: true) != null;

        public SlowPropertyValueAccessorImpl(PropertyInfo sourcePropertyInfo)
        {
            SourcePropertyInfo = sourcePropertyInfo;
        }

        public object? GetValue(object obj)
        {
            return SourcePropertyInfo.GetValue(obj);
        }

        /// <summary>
        /// Works on the object it is given, so a struct passed in boxed is changed inside that box,
        /// and a caller who keeps the boxed reference sees the new value.
        /// </summary>
        public void SetValue(object obj, object? value)
        {
            SourcePropertyInfo.SetValue(obj, value);
        }

        /// <summary>
        /// For a static property PropertyInfo ignores the object passed.
        /// </summary>
        object? IPropertyValueAccessor<TObject>.GetValue(TObject obj) => GetValue(obj!);

        void IPropertyValueAccessor<TObject>.SetValue(TObject obj, object value) => SetValue(obj!, value);

        TValue IPropertyValueAccessor<TObject, TValue>.GetValue(TObject obj) => (TValue)GetValue(obj!)!;

        void IPropertyValueAccessor<TObject, TValue>.SetValue(TObject obj, TValue value) => SetValue(obj!, value);
    }
}
