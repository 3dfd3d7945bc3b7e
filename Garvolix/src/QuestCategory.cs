/// <summary>
/// Advisor and quest categories. The names are used as keys (advisor data, icon names), so they
/// must match the data.
/// </summary>
public enum QuestCategory {
	Construction,
	Entertainment,
	Finance,
	Business,
}
