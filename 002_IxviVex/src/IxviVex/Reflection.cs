/*
 * Static helpers that read, write and call instance fields, properties, methods and constructors
 * by name through reflection, public or not. Each helper searches either the object's runtime type
 * or, in the Base variants, its direct base type, which is how private members declared on that
 * parent are reached. Every lookup passes a null binder, and InvokeMember throws when no member
 * matches.
 */
using System;
using System.Reflection;

namespace IxviVex {
	public class Reflection {
		/// <summary>
		/// Looks only for a non-public instance constructor matching argumentTypes, so a type with
		/// only public constructors yields null.
		/// </summary>
		public static object invokeConstructor ( Type objectType, Type[] argumentTypes, object[] argumentValues ) {
			ConstructorInfo objContstructor;

			objContstructor = objectType.GetConstructor ( BindingFlags.Instance | BindingFlags.NonPublic, null,
			                                              argumentTypes, null );

			if ( objContstructor != null ) {
				// Exceptions thrown by the constructor itself arrive wrapped in
				// TargetInvocationException.
				return objContstructor.Invoke ( argumentValues );
			}

			objectType.GetConstructors ();

			return null;
		}

		public static object getBaseMember ( object instance, string MemberName ) {
			// Reads a field as declared on the direct base type, so it finds the parent's private
			// fields but not those of further ancestors.
			return instance.GetType ().BaseType.InvokeMember ( MemberName,
			                                                   BindingFlags.Instance | BindingFlags.Public |
			                                                   BindingFlags.NonPublic | BindingFlags.GetField, null,
			                                                   instance, new object[ 0 ] );
		}

		/// <summary>
		/// Runs a parameterless property getter as declared on the direct base type.
		/// </summary>
		public static object getBaseProperty ( object instance, string MemberName ) {
			return instance.GetType ().BaseType.InvokeMember ( MemberName,
			                                                   BindingFlags.Instance | BindingFlags.Public |
			                                                   BindingFlags.NonPublic | BindingFlags.GetProperty, null,
			                                                   instance, new object[ 0 ] );
		}

		/// <summary>
		/// FlattenHierarchy only concerns static members, so this search covers instance fields of
		/// the runtime type and the non-private ones it inherits.
		/// </summary>
		public static object getMember ( object instance, string MemberName ) {
			return instance.GetType ().InvokeMember ( MemberName,
			                                          BindingFlags.Instance | BindingFlags.Public |
			                                          BindingFlags.NonPublic | BindingFlags.FlattenHierarchy |
			                                          BindingFlags.GetField, null, instance, new object[ 0 ] );
		}

		public static object getProperty ( object instance, string PropertyName ) {
			return instance.GetType ().InvokeMember ( PropertyName,
			                                          BindingFlags.Instance | BindingFlags.Public |
			                                          BindingFlags.NonPublic | BindingFlags.GetProperty, null, instance,
			                                          new object[ 0 ] );
		}

		/// <summary>
		/// The method is looked up on the direct base type, but invoking a virtual method still
		/// dispatches to the runtime type's override.
		/// </summary>
		public static object invokeBaseMethod ( object instance, string MemberName, object[] arguments ) {
			return instance.GetType ().BaseType.InvokeMember ( MemberName,
			                                                   BindingFlags.Instance | BindingFlags.Public |
			                                                   BindingFlags.NonPublic | BindingFlags.InvokeMethod, null,
			                                                   instance, arguments );
		}

		/// <summary>
		/// The default binder chooses among overloads using the runtime types of the arguments, and
		/// an ambiguous match throws.
		/// </summary>
		public static object invokeMethod ( object instance, string MemberName, object[] arguments ) {
			return instance.GetType ()
			               .InvokeMember ( MemberName,
			                               BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
			                               BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod, null, instance,
			                               arguments );
		}

		/// <summary>
		/// Writes the field found on the runtime type, and value must fit that field's type or the
		/// call throws.
		/// </summary>
		public static object setMember ( object instance, string MemberName, object value ) {
			return instance.GetType ().InvokeMember ( MemberName,
			                                          BindingFlags.Instance | BindingFlags.Public |
			                                          BindingFlags.NonPublic | BindingFlags.FlattenHierarchy |
			                                          BindingFlags.SetField, null, instance, new[] { value } );
		}

		/// <summary>
		/// Writes a field declared on the direct base type, including a private one.
		/// </summary>
		public static object setBaseMember ( object instance, string MemberName, object value ) {
			return instance.GetType ().BaseType.InvokeMember ( MemberName,
			                                                   BindingFlags.Instance | BindingFlags.Public |
			                                                   BindingFlags.NonPublic | BindingFlags.SetField, null,
			                                                   instance, new[] { value } );
		}

		/// <summary>
		/// Runs the property setter found on the runtime type, with value as its only argument.
		/// </summary>
		public static object setProperty ( object instance, string PropertyName, object value ) {
			return instance.GetType ().InvokeMember ( PropertyName,
			                                          BindingFlags.Instance | BindingFlags.Public |
			                                          BindingFlags.NonPublic | BindingFlags.SetProperty, null, instance,
			                                          new[] { value } );
		}

		/// <summary>
		/// Base-type counterpart of setProperty, for properties declared on the direct parent.
		/// </summary>
		public static object setBaseProperty ( object instance, string MemberName, object value ) {
			return instance.GetType ().BaseType.InvokeMember ( MemberName,
			                                                   BindingFlags.Instance | BindingFlags.Public |
			                                                   BindingFlags.NonPublic | BindingFlags.SetProperty, null,
			                                                   instance, new[] { value } );
		}
	}
}
