/*
 * An immutable value holding a placement's name, scale and 2D offset, with a ToString for logging.
 */
using UnityEngine;

namespace GameResources
{
	public struct ImagePlacementInfo
	{
		string _name;
		float _scale;
		Vector2 _offset;

		public ImagePlacementInfo (string name, float scale, Vector2 offset)
		{
			_name = name;
			_scale = scale;
			_offset = offset;
		}

		public string name {
			get { return _name; }
		}

		public float scale {
			get { return _scale; }
		}

		public Vector2 offset {
			get { return _offset; }
		}

		public override string ToString ()
		{
			return string.Format (
				"Name: {0}, Scale: {1}, Offset: {2}",
				name, scale, offset
			);
		}
	}
}
