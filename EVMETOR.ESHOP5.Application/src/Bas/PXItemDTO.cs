/*
 * Extends BaseItemDTO with nullable current prices only: sale, scheme, base with eight numbered
 * tiers, and vip with tiers 2 to 5. Unlike PXDetailDTO, it has no old_ or _dif counterparts and no
 * Precision attributes.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Attributes;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class PXItemDTO : BaseItemDTO
    {
        public decimal? sale_price { get; set; }
        public decimal? scheme_price { get; set; }
        public decimal? base_price { get; set; }
        public decimal? base_price1 { get; set; }
        public decimal? base_price2 { get; set; }
        public decimal? base_price3 { get; set; }
        public decimal? base_price4 { get; set; }
        public decimal? base_price5 { get; set; }

        public decimal? base_price6 { get; set; }
        
        public decimal? base_price7 { get; set; }

        public decimal? base_price8 { get; set; }

        /// <summary>
        /// As in PXDetailDTO, vip_price stands unnumbered and the numbered vip fields start at 2.
        /// </summary>
        public decimal? vip_price { get; set; }

        public decimal? vip_price2 { get; set; }

        public decimal? vip_price3 { get; set; }

        public decimal? vip_price4 { get; set; }

        public decimal? vip_price5 { get; set; }
    }
}
