/*
 * Contract that marks a directory user entity, beside IGroupBE and IADLookup.
 */
namespace BRIMEBEX.Security.BusinessEntities
{
    #region IUserBE
    public interface IUserBE
    {
    }
    #endregion
}
