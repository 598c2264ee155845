/// <summary>
/// Which target kind, golem or villager, a monster prefers.
/// </summary>
public enum MonsterTargetPreference {
    Golem,
    Villager
}
