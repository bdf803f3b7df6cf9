/*
 * Plain data holder for an address: its type, four free-text lines and a code, with no behaviour.
 */
namespace BRIMEBEX.BusinessEntity
{
    public class AddressEntity
    {
        public string AddressType { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string AddressLine4 { get; set; }
        public string Code { get; set; }
    }
}
