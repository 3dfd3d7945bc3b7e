/// <summary>
/// Implementations mark a collectible, given by its integer id, via MarkCollectible.
/// </summary>
public interface ICollectibleGenerator
{
    void MarkCollectible(int collectibleId);
}
