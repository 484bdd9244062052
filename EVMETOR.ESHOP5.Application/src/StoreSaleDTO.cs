/*
 * Pairs a store name with a decimal amount, null and 0 by default.
 */
namespace EVMETOR.ESHOP5.Application
{
    public class StoreSaleDTO
    {
        public string StoreName { get; set; }

        public decimal Amount { get; set; }
    }
}
