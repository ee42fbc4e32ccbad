/// <summary>
/// Cooldown group of an utterance source: sources in one category share one cooldown. Each
/// source's data gives its category by value; no script names one.
/// </summary>
public enum UtteranceCategory
{
}
