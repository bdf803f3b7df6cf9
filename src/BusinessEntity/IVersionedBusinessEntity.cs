/*
 * Contract for dated versions of a record: ID, MasterID, a start date and an optional end date.
 */
using System;

namespace BRIMEBEX.BusinessEntity
{
    public interface IVersionedBusinessEntity
    {
        int ID { get; set; }
        int MasterID { get; set; }
        DateTime EffectiveFromDate { get; set; }
        DateTime? EffectiveToDate { get; set; }
    }
}
