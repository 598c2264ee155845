/// <summary>
/// Game state in three values: still playing, won or lost.
/// </summary>
public enum GameOutcome {
    Playing,
    Won,
    Lost
}
