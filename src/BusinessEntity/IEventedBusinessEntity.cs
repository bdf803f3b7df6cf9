/*
 * Contract for a record that raises an event carrying the property name and its old and new
 * values.
 */
namespace BRIMEBEX.BusinessEntity

{
    public interface IEventedBusinessEntity
    {
        event PropertyChangedDelegate OnPropertyChanged;
    }
}
