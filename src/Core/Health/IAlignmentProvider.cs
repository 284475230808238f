/*
 * Sides in the battle: a unit may harm another only when its alignment names the other's as an
 * opponent.
 */
namespace Core.Health
{
    public interface IAlignmentProvider
    {
        bool CanHarm(IAlignmentProvider other);
    }
}
