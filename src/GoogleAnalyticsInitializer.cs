/*
 * Instantiates the analytics prefab once per run and keeps it across scene loads; a static flag
 * stops later initializers from spawning duplicates.
 */
using UnityEngine;

public class GoogleAnalyticsInitializer : MonoBehaviour
{
    [SerializeField]
    GameObject _googleAnalyticsPrefab;

    static bool _createdAnalyticsInstance = false;

    void Awake()
    {
        if ( !_createdAnalyticsInstance )
        {
            var analyticsObject = Instantiate( _googleAnalyticsPrefab );
            DontDestroyOnLoad( analyticsObject );
            _createdAnalyticsInstance = true;
        }
    }
}
