/// <summary>
/// Analytics subclass that forces enabledByDefault off before the base Awake runs.
/// </summary>
public class GoogleAnalytics : Strobotnik.GUA.Analytics
{
    bool calcIsEnabledByDefault => false;

    protected override void Awake()
    {
        enabledByDefault = calcIsEnabledByDefault;
        base.Awake();
    }
}
