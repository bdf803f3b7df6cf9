/*
 * Serializable data holder with no behaviour: ID and MasterID, Code, Name, the EFD and ETD dates,
 * a time stamp and update user and application.
 */
using System;

namespace BRIMEBEX.BusinessEntity
{
    [Serializable]
    public class SimpleEntity 
    {
        public int ID { get; set; } 
        public int MasterID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public DateTime EFD { get; set; }
        public DateTime ETD { get; set; }
        public DateTime TimeStamp { get; set; } 
        public String UpdateUser { get; set; }
        public String UpdateApplication { get; set; }
    }
}
