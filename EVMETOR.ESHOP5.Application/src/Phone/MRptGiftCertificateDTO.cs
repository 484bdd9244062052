/*
 * Carries one gift certificate row of that report; dates arrive as yyyy-mm-dd text.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MRptGiftCertificateDTO : BasePhoneReportDTO
    {
        public string giftcert_no { get; set; }
        public string giftcert_name { get; set; }

        public string gift_type { get; set; }
        public decimal? gift_money { get; set; }
        /// <summary>
        /// Holds the computed status code, not the stored one.
        /// </summary>
        public string status { get; set; }


        public string card_id { get; set; }
        public string begin_date { get; set; }
        public string end_date { get; set; }
        
    }
}
