/*
 * Screen resolution helpers. The read-only properties wrap UnityEngine.Screen, and
 * currentResolution combines the window's width and height with the display refresh rate.
 * orderedResolutions sorts the supported modes by width, then height, then refresh rate, and the
 * viable lists filter that order for a settings menu. SetResolution applies a resolution and also
 * saves it to PlayerPrefs. The Next and Previous lookups step through a list by the same ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public static partial class Utils {
	public static partial class Screen {
		public const int kMinViableWidth = 1024;
		public const int kMinViableHeight = 640;

		public static bool fullScreen {
			get { return UnityEngine.Screen.fullScreen; }
		}

		public static int width {
			get { return UnityEngine.Screen.width; }
		}

		public static int height {
			get { return UnityEngine.Screen.height; }
		}

		public static int refreshRate {
			get { return UnityEngine.Screen.currentResolution.refreshRate; }
		}

		public static Resolution currentResolution {
			get {
				// Built from Screen.width and Screen.height rather than from
				// Screen.currentResolution, so in a window it reports the window size, while
				// refreshRate still comes from the display.
				return new Resolution {
					 width = width
					,height = height
					,refreshRate = refreshRate
				};
			}
		}
		
		public static void SetResolution( Resolution resolution, bool fullScreen ) {
			UnityEngine.Screen.SetResolution( resolution.width, resolution.height, fullScreen, resolution.refreshRate );
			PlayerPrefs.SetInt( "Screenmanager Resolution Height", resolution.height );
			PlayerPrefs.SetInt( "Screenmanager Resolution Width", resolution.width );
			PlayerPrefs.SetInt( "Screenmanager Is Fullscreen mode", fullScreen ? 1 : 0 );
			// Saving immediately persists the choice even if the game does not shut down cleanly.
			PlayerPrefs.Save();
		}

		public static IList< Resolution > orderedResolutions {
			get {
				var screenResolutions = UnityEngine.Screen.resolutions.ToList();
				// OrderBy with an identity key and ResolutionOrdering gives a stable ascending
				// sort. ToList makes each access return a fresh list that the caller may change.
				return screenResolutions.OrderBy( res => res, new ComparisonComparer< Resolution >( ResolutionOrdering ) ).ToList();
			}
		}

		public static IList< Resolution > currentViableResolutions {
			get {
				return ViableResolutionsWhenFullscreenIs( Utils.Screen.fullScreen );
			}
		}

		public static IList< Resolution > ViableResolutionsWhenFullscreenIs( bool isFullscreen ) {
			var viableResolutions = Utils.Screen.orderedResolutions;

			// Only show options that are lower or equal resolutions to the current one
			// Unless we're in fullscreen, in which case show all of them
			if( isFullscreen == false ) {
				// In windowed mode, only sizes no larger than the display and with the same
				// refresh rate remain. The display mode comes from
				// UnityEngine.Screen.currentResolution, not from the window.
				var currentScreenRes = UnityEngine.Screen.currentResolution;
				viableResolutions = viableResolutions.Where( res =>
					res.width <= currentScreenRes.width &&
					res.height <= currentScreenRes.height &&
					res.refreshRate == currentScreenRes.refreshRate
				).ToList();
			}

			// And we only want to show options that are above our minimum width and height
			viableResolutions = viableResolutions.Where( res => 
				res.width >= kMinViableWidth && res.height >= kMinViableHeight
			).ToList();

			// Also add current screen res and build our result as an ordered list
			if( isFullscreen == false && viableResolutions.Contains( Utils.Screen.currentResolution, Utils.Screen.resolutionEqualityComparer ) == false ) {
				// Adds the current window size, built by the Utils property, when it is missing,
				// then sorts again. This happens after the minimum-size filter, so a window
				// smaller than 1024 by 640 is still listed.
				viableResolutions.Add( Utils.Screen.currentResolution );
				viableResolutions = viableResolutions.OrderBy( res => res, new ComparisonComparer< Resolution >( ResolutionOrdering ) ).ToList();
			}
			return viableResolutions;
		}

		public static Resolution? NextResolutionThanGivenInList( Resolution resolution, IList< Resolution > resolutionOptions ) {
			// Takes the first option ordered after the given one, which is the immediate next only
			// if the list is already sorted ascending. Returns null at the top.
			var nextScreenOptions = resolutionOptions
				.Where( res => ResolutionOrdering( res, resolution ) > 0 );

			if( !nextScreenOptions.Any() ) {
				return null;
			}
			return nextScreenOptions.First();
		}

		public static Resolution? PreviousResolutionThanGivenInList( Resolution resolution, IList< Resolution > resolutionOptions ) {
			// Takes the last option ordered before the given one and returns null at the bottom;
			// this also relies on an ascending list.
			var nextScreenOptions = resolutionOptions
				.Where( res => ResolutionOrdering( res, resolution ) < 0 );

			if( !nextScreenOptions.Any() ) {
				return null;
			}
			return nextScreenOptions.Last();
		}

		// Provide common ordering method for Utils.Screen implementation
		private static int ResolutionOrdering( Resolution lhs, Resolution rhs ) {
			var result = lhs.width - rhs.width;
			if( result != 0 ) {
				return result;
			}

			// Field differences serve as the comparison result: 1920x1080 against 1920x1200 gives
			// -120, so it sorts first.
			result = lhs.height - rhs.height;
			if( result != 0 ) {
				return result;
			}

			return lhs.refreshRate - rhs.refreshRate;
		}

		private static EqualityComparer< Resolution > resolutionEqualityComparer {
			get {
				return EqualityComparer< Resolution >.Create( ResolutionEquality, ResolutionHashCode );
			}
		}

		public static bool ResolutionEquality( Resolution lhs, Resolution rhs ) {
			return lhs.width == rhs.width &&
				   lhs.height == rhs.height &&
				   lhs.refreshRate == rhs.refreshRate;
		}

		private static int ResolutionHashCode( Resolution obj ) {
			// Hashes the same three fields that ResolutionEquality compares, combining width and
			// height first and then refresh rate.
			return Utils.Hash.Combine( Utils.Hash.Combine( obj.width.GetHashCode(), obj.height.GetHashCode() ), obj.refreshRate.GetHashCode() );
		}
	}
} 
