/*
 * Holds one payment method's code, name, memo, rate and flag.
 */
namespace EVMETOR.ESHOP5.Application.Common
{
    public class PayWayDTO
    {
        public string pay_way { get; set; }

        public string pay_name { get; set; }

        public string pay_memo { get; set; }

        /// <summary>
        /// Nullable, so a missing rate differs from zero.
        /// </summary>
        public decimal? rate { get; set; }

        public string jf_flag { get; set; }
    }
}
