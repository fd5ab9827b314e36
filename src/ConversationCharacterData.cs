using UnityEngine;

/// <summary>
/// A character's portrait for conversations. Kept as an asset under
/// Resources/Character Placements.
/// </summary>
public class ConversationCharacterData : ScriptableObject {
	public Sprite sprite;
}
