/*
 * A settable property bag with no logic of its own: codes, names and identifiers as strings,
 * quantities and a spec as decimals, and two optional dates, for one detail line keyed by sheet_no
 * and flow_id.
 */
using System;

namespace EVMETOR.ESHOP5.Application
{
    public class PickingVoucherDetail
    {
        public string sheet_no { get; set; }
        /// <summary>
        /// flow_id is the only non-nullable decimal here, so an unset value reads as 0 rather than
        /// null.
        /// </summary>
        public Decimal flow_id { get; set; }
        public String item_no { get; set; }
        /// <summary>
        /// The three quantity properties are nullable, so a missing quantity stays null and never
        /// turns into 0.
        /// </summary>
        public Decimal? real_qty { get; set; }
        public Decimal? large_qty { get; set; }
        public Decimal? org_real_qty { get; set; }
        public String voucher_no { get; set; }
        public String d_branch_no { get; set; }
        public String branch_no { get; set; }
        public String branch_name { get; set; }
        public String customer_no { get; set; }
        public String customer_name { get; set; }
        public String item_barcode { get; set; }
        public DateTime? produce_date { get; set; }
        public DateTime? valid_date { get; set; }
        public String memo { get; set; }
        public String item_state { get; set; }
        public String item_subno { get; set; }
        public String item_rem { get; set; }
        public String item_name { get; set; }
        public String item_subname { get; set; }
        public String item_clsno { get; set; }
        public String item_brand { get; set; }
        public String unit_no { get; set; }
        public String item_size { get; set; }
        public String measure_flag { get; set; }
        public Decimal? purchase_spec { get; set; }
        /// <summary>
        /// Unlike the other quantities, box_conn_qty is a string, so any arithmetic on it needs
        /// parsing first.
        /// </summary>
        public String box_conn_qty { get; set; }
        public String auto_sheettype { get; set; }
        public String auto_custno { get; set; }
        public String auto_dbranchno { get; set; }
    }
}
