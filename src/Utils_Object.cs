/*
 * Reflection helpers that read and write public instance properties by name. The plain Get and Set
 * methods let exceptions surface for a missing property, a wrong type or a null target. The Try
 * variants check that the property exists and is readable or writable, and otherwise fall back to
 * null, a default value or false. AsOrDefault is a checked cast with a fallback.
 */
using System;
using System.Reflection;

public static partial class Utils {
	public static partial class Object {
		public static object GetPropValue( object src, string propName ) {
			// GetProperty returns null for a missing name, so this throws NullReferenceException
			// rather than a reflection error.
			return src.GetType().GetProperty( propName ).GetValue( src, null );
		}

		public static object TryGetPropValue( object src, string propName ) {
			var property = src.GetType().GetProperty( propName );
			if( property != null && property.CanRead ) {
				return property.GetValue( src, null );
			}

			return null;
		}

		public static void SetPropertyValue( object tgt, string propName, object value ) {
			tgt.GetType().GetProperty( propName ).SetValue( tgt, value, null );
		}

		public static bool TrySetPropertyValue( object tgt, string propName, object value ) {
			var property = tgt.GetType().GetProperty( propName );
			// A null value is only set on reference-type or Nullable<T> properties. Otherwise the
			// value's runtime type must equal the property type exactly, so a derived type, or an
			// int for a long property, is refused.
			if( property != null && property.CanWrite && ( value == null ? ( !property.PropertyType.IsValueType || Nullable.GetUnderlyingType( property.PropertyType ) != null ) : property.PropertyType == value.GetType() ) ) {
				property.SetValue( tgt, value, null );
				return true;
			}
			return false;
		}

		public static T GetTypedPropValue< T >( object src, string propName ) {
			return ( T ) GetPropValue( src, propName );
		}

		public static T TryGetTypedPropValue< T >( object src, string propName ) {
			return TryGetTypedPropValue< T >( src, propName, default( T ) );
		}

		public static T TryGetTypedPropValue< T >( object src, string propName, T defaultValue ) {
			var value = TryGetPropValue( src, propName );
			// A null property value and a wrongly typed one both give defaultValue.
			if( ( value != null ) && ( value is T ) ) {
				return ( T ) value;
			}
			return defaultValue;
		}
		
		public static void SetTypedPropValue< T >( object tgt, string propName, T value ) {
			tgt.GetType().GetProperty( propName ).SetValue( tgt, ( object ) value, null );
		}

		public static bool TrySetTypedPropValue< T >( object tgt, string propName, T value ) {
			var property = tgt.GetType().GetProperty( propName );
			// Unlike TrySetPropertyValue, this checks assignability from the static type T, so a T
			// derived from the property type is accepted; the runtime type of value is never
			// consulted.
			if( property != null && property.CanWrite && ( property.PropertyType.IsAssignableFrom( typeof( T ) ) ) ) {
				property.SetValue( tgt, ( object ) value, null );
				return true;
			}
			return false;
		}

		public static AsT AsOrDefault< AsT >( object value ) {
			return AsOrDefault< AsT >( value, default( AsT ) );
		}

		public static AsT AsOrDefault< AsT >( object value, AsT defaultValue ) {
			if( value != null && value is AsT ) {
				return ( AsT ) value;
			}

			return defaultValue;
		}

		public static string ToString( object value ) {
			// Throws NullReferenceException when value is null.
			return value.ToString();
		}
	}
}
