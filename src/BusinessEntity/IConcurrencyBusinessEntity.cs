/*
 * Contract pairing a record's ID, of any type T, with a processing timestamp.
 */
using System;

namespace BRIMEBEX.BusinessEntity
{
    public interface IConcurrencyBusinessEntity<T>
    {
        DateTime ProcessDateTime { get; set; }
        T ID { get; set; }
    }
}
