/*
 * Exposes a settable integer LocalId for types that carry an auto-increment value.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public interface IHasAutoIncrementValue
    {
        int LocalId { get; set; }
    }
}
