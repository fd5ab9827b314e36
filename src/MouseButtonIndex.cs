/// <summary>
/// Mouse button numbers as the engine's Input.GetMouseButton takes them.
/// </summary>
public static class MouseButtonIndex {
	public const int lmb = 0;
}
