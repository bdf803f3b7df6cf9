/*
 * Business process controller that returns every configured directory domain by passing the
 * request to the security data access layer.
 */
using BRIMEBEX.Security.DataAccessLogic;
using BRIMEBEX.Security.BusinessEntities;
using BRIMEBEX.Security.ActiveDirectory;

namespace BRIMEBEX.Security.BusinessProcessControllers
{
    /// <summary>
    /// This class decides the next action that can be performed on the Entity using the DataModel Layer(DAL)
    /// </summary>
    internal class SecurityBPC : BRIMEBEX.BusinessProcessController.BusinessProcessControllerBase
    {
        /// <summary>
        ///  May only be created by BusinessProcessControllerFactory class
        /// </summary>
        internal SecurityBPC() { }
        
        /// <summary>
        /// Gets all the domains of type BRIMEBEX.Security.ActiveDirectory.DomainDictionary from the database
        /// </summary>
        internal DomainDictionary GetAllDomains()
        {
            // Each call creates and disposes its own data access instance; the returned dictionary
            // outlives it.
            using (SecurityDAL securityDAL = new SecurityDAL())
            {
                return securityDAL.GetAllDomains();

            }
        }

    }
}
