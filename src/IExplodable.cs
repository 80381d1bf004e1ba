/// <summary>
/// Anything an explosion or a shell can set off. playerNum is the owner of the blast, -1 when it
/// has none.
/// </summary>
public interface IExplodable
{
    void Trigger(ExplosionScript.ExplosionType type, int playerNum);
}
