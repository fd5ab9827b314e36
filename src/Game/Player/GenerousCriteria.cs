namespace Game.Player {

	/// <summary>
	/// How strictly a sale is judged profitable; Generous relaxes the test.
	/// </summary>
	public enum GenerousCriteria {
		Strict,
		Generous,
	}
}
