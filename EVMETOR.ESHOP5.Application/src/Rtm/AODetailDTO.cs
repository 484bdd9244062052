/*
 * Detail row of an AO cash sheet, holding a fee code, fee amount and memo; the constructor sets
 * isValid to true.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm{
    public class AODetailDTO : BaseSheetDetailDTO
    {
            public string fee_code { get; set; }
            public string dfgdfg { get; set; }
            public decimal? fee_amount { get; set; }
            public string memo { get; set; }

            public AODetailDTO()
            {
                isValid = true;
            }

            public bool isValid { get; set; }
    }
}
