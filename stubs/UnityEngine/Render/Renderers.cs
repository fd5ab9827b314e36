// Stand-in for the Unity engine's renderer components (Renderer, MeshRenderer, SpriteRenderer, MeshFilter, Skybox, ParticleSystem): they hold what they would draw.
using System;

namespace UnityEngine {
	public class Renderer : Component {
		Material _material;
		[NonSerialized] bool _ownsMaterial;

		public bool enabled { get; set; } = true;
		public string sortingLayerName { get; set; } = "Default";

		public Material sharedMaterial {
			get { return _material; }
			set {
				_material = value;
				_ownsMaterial = false;
			}
		}

		// The first read gives this renderer its own copy of the shared material, as in the engine.
		public Material material {
			get {
				if( !_ownsMaterial && _material != null ) {
					_material = new Material( _material );
					_ownsMaterial = true;
				}
				return _material;
			}
			set {
				_material = value;
				_ownsMaterial = true;
			}
		}
	}

	public class MeshRenderer : Renderer {}

	public class SpriteRenderer : Renderer {
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class MeshFilter : Component {
		public Mesh mesh { get; set; }
	}

	public class Skybox : Behaviour {
		public Material material { get; set; }
	}

	// Nothing simulates or emits particles; the system keeps the particles it is given.
	public class ParticleSystem : Component {
		Particle[] _particles = new Particle[0];
		int _maxParticles = 1000;

		public struct Particle {
			public Vector3 position { get; set; }
			public Color32 startColor { get; set; }
		}

		public struct MainModule {
			readonly ParticleSystem _system;

			internal MainModule( ParticleSystem system ) { _system = system; }

			public int maxParticles {
				get { return _system._maxParticles; }
				set { _system._maxParticles = value; }
			}
		}

		public MainModule main { get { return new MainModule( this ); } }

		public int GetParticles( Particle[] particles ) {
			int count = Math.Min( particles.Length, _particles.Length );
			Array.Copy( _particles, particles, count );
			return count;
		}

		public void SetParticles( Particle[] particles, int size ) {
			_particles = new Particle[ Math.Min( Math.Min( size, particles.Length ), _maxParticles ) ];
			Array.Copy( particles, _particles, _particles.Length );
		}
	}
}
