using UnityEngine;

public class EasingFunctions
{
    //----------------------------------------------
    // Easing Core Math

    // t = current time
    // b = start value
    // c = change in value
    // d = duration

    public static float EaseInQuad(float t, float b, float c, float d)
    {
	    // Normalises t to 0..1 of the duration; d of zero gives a non-finite result.
	    t /= d;
	    // Example: t=1, b=0, c=10, d=2 gives 10*0.25 = 2.5.
	    return c * (t) * t + b;
    }
}
