/*
 * Vendor status result: a message plus rule file and vendor flags.
 */
namespace MelraDex.InternalApi.DTO
{
    public class VendorStatusModel
    {
        public string Message { get; set; }
        public bool ruleFileStatus { get; set; }
        public bool isVendorOk { get; set; }
    }
}
