/// <summary>
/// Distinguishes the two attack agent kinds, Monster and Golem, by value.
/// </summary>
public enum AttackAgentType {
    Monster,
    Golem
}
