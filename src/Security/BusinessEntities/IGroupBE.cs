/*
 * Contract for a directory group: SID and Name are read-only, while DisplayName and Description
 * can be set.
 */
namespace BRIMEBEX.Security.BusinessEntities
{
    #region IGroupBE
    public interface IGroupBE 
    {
        #region Properties
        string SID { get; }
        string Name { get; }
        string DisplayName { get; set; }
        string Description { get; set; }
        #endregion
    }
    #endregion
}
