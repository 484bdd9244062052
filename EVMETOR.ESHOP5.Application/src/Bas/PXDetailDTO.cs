/*
 * Holds one detail row as a plain data carrier with nullable price values grouped as current, old_
 * and _dif sets, numbered tiers, old/new pairs and a few item descriptors. The constructor
 * defaulting isValid to true is its only logic, so nothing here fills the _dif fields from their
 * old and current values; they stay null until something assigns them.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Attributes;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class PXDetailDTO : BaseBusinessDetailDTO
    {
        /// <summary>
        /// A freshly constructed row counts as valid until some caller sets isValid to false.
        /// </summary>
        public PXDetailDTO()
        {
            isValid = true;
        }

        public bool isValid
        {
            set;
            get;
        }

        /// <summary>
        /// 行状态：导入的明细为新增(Added)
        /// </summary>
        public System.Data.DataRowState _state { get; set; }

        /// <summary>
        /// There is no plain price property beside old_price and price_dif; new_price further down
        /// is the only unprefixed-style counterpart.
        /// </summary>
        public decimal? old_price { get; set; }

        public decimal? price_dif { get; set; }

        /// <summary>
        /// The current, old_ and _dif layout repeats for vip, sale and scheme prices, while
        /// sale_min_price at the end has only current and old values.
        /// </summary>
        public decimal? base_price { get; set; }

        public decimal? old_base_price { get; set; }

        public decimal? base_price_dif { get; set; }

        public decimal? vip_price { get; set; }

        public decimal? old_vip_price { get; set; }
        public decimal? vip_price_dif { get; set; }

        public decimal? sale_price { get; set; }

        public decimal? old_sale_price { get; set; }

        public decimal? sale_price_dif { get; set; }

        public decimal? scheme_price { get; set; }

        public decimal? old_scheme_price { get; set; }

        public decimal? scheme_price_dif { get; set; }

        /// <summary>
        /// This is a nullable decimal rather than an integer, so fractional quantities fit.
        /// </summary>
        public decimal? stock_qty { get; set; }

        public string item_size { get; set; }

        public string item_rem { get; set; }

        public string item_supcust { get; set; }

        public string unit_no { get; set; }

        /// <summary>
        /// The numbered base tiers run from 1 to 8 and have no _dif fields; any unset tier stays
        /// null.
        /// </summary>
        public decimal? base_price1 { get; set; }

        public decimal? base_price2 { get; set; }

        public decimal? base_price3 { get; set; }

        public decimal? base_price4 { get; set; }

        public decimal? base_price5 { get; set; }

        public decimal? base_price6 { get; set; }

        public decimal? base_price7 { get; set; }

        public decimal? base_price8 { get; set; }

        /// <summary>
        /// The vip tiers are numbered from 2 to 5, alongside the unnumbered vip_price.
        /// </summary>
        public decimal? vip_price2 { get; set; }

        public decimal? vip_price3 { get; set; }

        public decimal? vip_price4 { get; set; }

        public decimal? vip_price5 { get; set; }

        /// <summary>
        /// old_base_price1 to old_base_price8 mirror base_price1 to base_price8 one for one.
        /// </summary>
        public decimal? old_base_price1 { get; set; }

        public decimal? old_base_price2 { get; set; }

        public decimal? old_base_price3 { get; set; }

        public decimal? old_base_price4 { get; set; }

        public decimal? old_base_price5 { get; set; }
        public decimal? old_base_price6 { get; set; }

        public decimal? old_base_price7 { get; set; }

        public decimal? old_base_price8 { get; set; }

        /// <summary>
        /// These mirror vip_price2 to vip_price5, again starting at 2.
        /// </summary>
        public decimal? old_vip_price2 { get; set; }

        public decimal? old_vip_price3 { get; set; }

        public decimal? old_vip_price4 { get; set; }

        public decimal? old_vip_price5 { get; set; }

        /// <summary>
        /// Only the properties from here on carry Precision(16, 4); the earlier price fields have
        /// no such attribute.
        /// </summary>
        [Precision(16, 4)]
        public decimal? new_price { get; set; }

        /// <summary>
        /// The old/new price pairs go from 1 to 4, fewer than the eight base tiers.
        /// </summary>
        [Precision(16, 4)]
        public decimal? old_price1 { get; set; }

        [Precision(16, 4)]
        public decimal? new_price1 { get; set; }

        [Precision(16, 4)]
        public decimal? old_price2 { get; set; }

        [Precision(16, 4)]
        public decimal? new_price2 { get; set; }

        [Precision(16, 4)]
        public decimal? old_price3 { get; set; }

        [Precision(16, 4)]
        public decimal? new_price3 { get; set; }

        [Precision(16, 4)]
        public decimal? old_price4 { get; set; }

        [Precision(16, 4)]
        public decimal? new_price4 { get; set; }

        /// <summary>
        /// The old/new vip pairs are numbered from 1 to 5, unlike vip_price2 to vip_price5 above.
        /// </summary>
        [Precision(16, 4)]
        public decimal? old_vip1 { get; set; }

        [Precision(16, 4)]
        public decimal? new_vip1 { get; set; }
        
        [Precision(16, 4)]
        public decimal? old_vip2 { get; set; }

        [Precision(16, 4)]
        public decimal? new_vip2 { get; set; }

        [Precision(16, 4)]
        public decimal? old_vip3 { get; set; }

        [Precision(16, 4)]
        public decimal? new_vip3 { get; set; }

        [Precision(16, 4)]
        public decimal? old_vip4 { get; set; }

        [Precision(16, 4)]
        public decimal? new_vip4 { get; set; }

        [Precision(16, 4)]
        public decimal? old_vip5 { get; set; }

        [Precision(16, 4)]
        public decimal? new_vip5 { get; set; }

        public string group_no { get; set; }

        /// <summary>
        /// There are eight old/new base pairs, matching base_price1 to base_price8 in count.
        /// </summary>
        [Precision(16, 4)]
        public decimal? old_base1 { get; set; }

        [Precision(16, 4)]
        public decimal? new_base1 { get; set; }

        [Precision(16, 4)]
        public decimal? old_base2 { get; set; }

        [Precision(16, 4)]
        public decimal? new_base2 { get; set; }

        [Precision(16, 4)]
        public decimal? old_base3 { get; set; }

        [Precision(16, 4)]
        public decimal? new_base3 { get; set; }

        [Precision(16, 4)]
        public decimal? old_base4 { get; set; }

        [Precision(16, 4)]
        public decimal? new_base4 { get; set; }

        [Precision(16, 4)]
        public decimal? old_base5 { get; set; }

        [Precision(16, 4)]
        public decimal? new_base5 { get; set; }

        [Precision(16, 4)]
        public decimal? old_base6 { get; set; }
        [Precision(16, 4)]
        public decimal? new_base6 { get; set; }

        [Precision(16, 4)]
        public decimal? old_base7 { get; set; }
        [Precision(16, 4)]
        public decimal? new_base7 { get; set; }
        /// <summary>
        /// The blank line after this attribute does not detach it, so it still applies to
        /// old_base8.
        /// </summary>
        [Precision(16, 4)]

        public decimal? old_base8 { get; set; }
        [Precision(16, 4)]
        public decimal? new_base8 { get; set; }

        /// <summary>
        /// avg_rate is a string, not a decimal, so any arithmetic on it needs a parse first.
        /// </summary>
        public string avg_rate { get; set; }
        /// <summary>
        /// The sale minimum price has a current and an old value but no _dif field.
        /// </summary>
        public decimal? sale_min_price { get; set; }
        public decimal? old_sale_min_price { get; set; }
    }
}
