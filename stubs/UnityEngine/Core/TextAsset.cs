// Stand-in for the Unity engine's TextAsset (a text or binary file loaded from Resources).
using System.Text;

namespace UnityEngine {
	public class TextAsset : Object {
		internal byte[] m_Bytes;

		public TextAsset( string text ) {
			m_Bytes = Encoding.UTF8.GetBytes( text );
		}

		internal TextAsset( byte[] bytes ) {
			m_Bytes = bytes;
		}

		public byte[] bytes { get { return m_Bytes; } }

		/// The bytes read as UTF-8 (a leading byte order mark dropped).
		public string text {
			get {
				var hasBom = m_Bytes.Length >= 3 && m_Bytes[ 0 ] == 0xEF && m_Bytes[ 1 ] == 0xBB && m_Bytes[ 2 ] == 0xBF;
				return hasBom ? Encoding.UTF8.GetString( m_Bytes, 3, m_Bytes.Length - 3 ) : Encoding.UTF8.GetString( m_Bytes );
			}
		}

		public override string ToString() { return text; }
	}
}
