/// <summary>
/// Single-method contract; implementers do their setup inside Install, as the village spawner does.
/// </summary>
public interface IStoneBridge {
    void Install();
}
