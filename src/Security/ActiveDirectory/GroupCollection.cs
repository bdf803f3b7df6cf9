namespace BRIMEBEX.Security.ActiveDirectory
{
  using System.Collections.Generic;

    /// <summary>
    /// Collection of Active Directory groups.
    /// </summary>
    public class GroupCollection : List<Group>
    {
        public GroupCollection() : base() {}
    }
}
