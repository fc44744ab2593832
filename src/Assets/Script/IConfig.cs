/*
 * Requires every config type to expose a read-only integer Id.
 */
namespace Assets.Script
{
    public interface IConfig
    {
        int Id { get; }
    }
}
