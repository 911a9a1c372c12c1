/*
 * Wraps late-bound reflection calls that read, write or invoke instance members by name, including
 * non-public ones, either on an object's own runtime type or on that type's direct parent. The
 * member helpers all go through Type.InvokeMember and throw when no member matches, while
 * invokeConstructor returns null when no constructor matches. The base-type variants exist because
 * a lookup on a derived type does not return private members declared on its parent, and BaseType
 * lets those be reached.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace IxviVex
{
    public class Reflection
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object invokeConstructor(Type objectType, Type[] argumentTypes, object[] argumentValues)
        {
            // Only non-public instance constructors are searched, so a type whose matching
            // constructor is public also yields null here.
            ConstructorInfo constructorInfo = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null,
                argumentTypes, null);
            if (constructorInfo == null)
            {
                objectType.GetConstructors();
                return null;
            }

            // argumentValues must match argumentTypes in count and order; an exception thrown
            // inside the constructor comes back wrapped in a TargetInvocationException.
            return constructorInfo.Invoke(argumentValues);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object getBaseMember(object instance, string MemberName)
        {
            // BaseType comes from the runtime type, so for an object of a deeper subclass the
            // search starts at that subclass's parent. GetField returns the field's current value
            // and takes an empty argument array.
            return instance.GetType().BaseType.InvokeMember(MemberName,
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.GetField, null,
                instance, new object[0]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object getBaseProperty(object instance, string MemberName)
        {
            return instance.GetType().BaseType.InvokeMember(MemberName,
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.GetProperty, null,
                instance, new object[0]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object getMember(object instance, string MemberName)
        {
            // Public and protected fields inherited from base classes are found here, but private
            // fields declared on a base are not, which is what getBaseMember reaches.
            return instance.GetType().InvokeMember(MemberName,
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.GetField |
                BindingFlags.FlattenHierarchy, null, instance, new object[0]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object getProperty(object instance, string PropertyName)
        {
            return instance.GetType().InvokeMember(PropertyName,
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.GetProperty, null,
                instance, new object[0]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object invokeBaseMethod(object instance, string MemberName, object[] arguments)
        {
            return instance.GetType().BaseType.InvokeMember(MemberName,
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.InvokeMethod, null,
                instance, arguments);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object invokeMethod(object instance, string MemberName, object[] arguments)
        {
            // InvokeMember chooses among overloads by the runtime types of the arguments, and an
            // exception thrown by the target method arrives wrapped in a
            // TargetInvocationException.
            return instance.GetType().InvokeMember(MemberName,
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy |
                BindingFlags.InvokeMethod, null, instance, arguments);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object setMember(object instance, string MemberName, object value)
        {
            // value goes in a one-element array because SetField takes the new value as its single
            // argument, and it must be assignable to the field's type.
            return instance.GetType().InvokeMember(MemberName,
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy |
                BindingFlags.SetField, null, instance, new[] {value});
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object setBaseMember(object instance, string MemberName, object value)
        {
            return instance.GetType().BaseType.InvokeMember(MemberName,
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.SetField, null,
                instance, new[] {value});
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object setProperty(object instance, string PropertyName, object value)
        {
            // Unlike SetField, this runs the property's setter, so any code in that setter
            // executes as part of the call.
            return instance.GetType().InvokeMember(PropertyName,
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.SetProperty, null,
                instance, new[] {value});
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object setBaseProperty(object instance, string MemberName, object value)
        {
            return instance.GetType().BaseType.InvokeMember(MemberName,
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.SetProperty, null,
                instance, new[] {value});
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Reflection()
        {
        }
    }
}
