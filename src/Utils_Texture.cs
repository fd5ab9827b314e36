/*
 * Blends a stack of textures into one by blitting each layer onto a render texture through a
 * shared combine material, with each layer's blend weight as the alpha of the material's _Color.
 * The Texture2D overloads take their size from the first input, render into a temporary render
 * texture, and then read its pixels back. Each method that changes RenderTexture.active restores
 * the previous value before returning.
 */
using UnityEngine; 

public static partial class Utils {
	public static partial class Texture {
		public struct InputBlendTexture {
			public float blendWeight;
			public Texture2D texture;
		}
		
		public static Texture2D LayerTextures( InputBlendTexture[] inputBlendTextures ) {
			// The first layer sets the output size, and an empty array throws.
			var outputTexture = new Texture2D( inputBlendTextures[ 0 ].texture.width, inputBlendTextures[ 0 ].texture.height );
			LayerTextures( inputBlendTextures, outputTexture );
			return outputTexture;
		}
		
		public static void LayerTextures( InputBlendTexture[] inputBlendTextures, Texture2D outputTexture ) {
			var firstTexture = inputBlendTextures[ 0 ].texture;
			var width = firstTexture.width;
			var height = firstTexture.height;
			
			// Temporary render textures come from Unity's pool and must be released, which happens
			// straight after the read-back.
			var rtArbitraryTemp = RenderTexture.GetTemporary( width, height );
			LayerTextures( inputBlendTextures, rtArbitraryTemp );
			Texture.GetRTPixels( rtArbitraryTemp, outputTexture );
			RenderTexture.ReleaseTemporary( rtArbitraryTemp );
		}
		
		public static void LayerTextures( InputBlendTexture[] inputBlendTextures, RenderTexture outputTexture ) {
			var rtPrev = RenderTexture.active;
			RenderTexture.active = outputTexture;
			
			var combineMat = combineMaterial;
			foreach( var blendTexture in inputBlendTextures ) {
				var alpha = blendTexture.blendWeight;
				var overlay = blendTexture.texture;
				
				var blendCol = new Color( 1, 1, 1, alpha );
				// The one material is reused for every layer, so its colour is set again before
				// each blit; layers are applied in array order.
				combineMat.SetColor( _colorShaderPropertyId, blendCol );
				
				Graphics.Blit( overlay, outputTexture, combineMat );
			}
			
			RenderTexture.active = rtPrev;
		}
		
		public static Texture2D GetRTPixels( RenderTexture rt ) {
			var tempTex = new Texture2D( rt.width, rt.height );
			Texture.GetRTPixels( rt, tempTex );
			
			return tempTex;
		}
		
		public static void GetRTPixels( RenderTexture rt, Texture2D outputTexture ) {
			var rtPrev = RenderTexture.active;
			
			RenderTexture.active = rt;
			
			// ReadPixels copies from the active render texture, which is why rt is made active
			// first. Apply then uploads the read pixels to the texture.
			outputTexture.ReadPixels( new Rect( 0, 0, outputTexture.width, outputTexture.height ), 0, 0 );
			outputTexture.Apply();
			
			RenderTexture.active = rtPrev;
		}
		
		private static Material combineMaterial {
			get {
				if( _combineMaterial == null ) {
					// The shader is looked up by name on first use, and it must be included in the
					// build for Shader.Find to succeed at run time.
					var combineShader = Shader.Find( "Utils/Static/Render/TextureCombine" );
					_combineMaterial = new Material( combineShader );
				}
				
				return _combineMaterial;
			}
		}
		
		static Material _combineMaterial;		
		
		/// <summary>
		/// The property id is resolved once, so each SetColor skips a string lookup.
		/// </summary>
		private static readonly int _colorShaderPropertyId = Shader.PropertyToID( "_Color" );
	}
}
