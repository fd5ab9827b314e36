// Stand-in for the Unity engine's script attributes (inspector hints; RequireComponent is honoured by AddComponent).
using System;

namespace UnityEngine {
	[AttributeUsage( AttributeTargets.Field, Inherited = true, AllowMultiple = false )]
	public abstract class PropertyAttribute : Attribute {
	}

	[AttributeUsage( AttributeTargets.Field )]
	public sealed class SerializeField : Attribute {
	}

	[AttributeUsage( AttributeTargets.Field )]
	public sealed class HideInInspector : Attribute {
	}

	[AttributeUsage( AttributeTargets.Class, AllowMultiple = true, Inherited = true )]
	public sealed class RequireComponent : Attribute {
		internal readonly Type[] types;

		public RequireComponent( Type requiredComponent ) {
			types = new[] { requiredComponent };
		}
	}

	[AttributeUsage( AttributeTargets.Method, AllowMultiple = true )]
	public sealed class ContextMenu : Attribute {
		public ContextMenu( string itemName ) {
		}
	}

	[AttributeUsage( AttributeTargets.Field, Inherited = true, AllowMultiple = true )]
	public class HeaderAttribute : PropertyAttribute {
		/// <summary>
		/// Header, Range and Tooltip drop their arguments in this stub, while Unity keeps them in
		/// the attribute's public fields (header, min and max, tooltip).
		/// </summary>
		public HeaderAttribute( string header ) {
		}
	}

	[AttributeUsage( AttributeTargets.Field, Inherited = true, AllowMultiple = false )]
	public sealed class RangeAttribute : PropertyAttribute {
		public RangeAttribute( float min, float max ) {
		}
	}

	[AttributeUsage( AttributeTargets.Field, Inherited = true, AllowMultiple = false )]
	public sealed class MultilineAttribute : PropertyAttribute {
		public MultilineAttribute() {
		}
	}

	[AttributeUsage( AttributeTargets.Field, Inherited = true, AllowMultiple = false )]
	public class TooltipAttribute : PropertyAttribute {
		public TooltipAttribute( string tooltip ) {
		}
	}

	[AttributeUsage( AttributeTargets.Class )]
	public sealed class ExecuteInEditMode : Attribute {
	}
}
