// Stand-in for the Unity engine's LayerMask (a bit mask of layers) and its layer-name lookup.
namespace UnityEngine {
	public struct LayerMask {
		int m_Mask;

		// The engine's built-in layer names; a project's own named layers live in its settings, which are not here.
		static readonly string[] s_LayerNames = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int( LayerMask mask ) { return mask.m_Mask; }
		public static implicit operator LayerMask( int intVal ) { return new LayerMask { m_Mask = intVal }; }

		public static int NameToLayer( string layerName ) {
			for( int i = 0; i < s_LayerNames.Length; i++ ) {
				if( s_LayerNames[i] != null && s_LayerNames[i] == layerName ) return i;
			}
			return -1;
		}
	}
}
