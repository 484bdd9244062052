namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// Holds UI state for the supplier sale flag; every field is a string, including the checked
    /// and enabled flags, so the consumer parses them.
    /// </summary>
    public class SupplierSaleFalgInfo
    {
        /// <summary>
        /// 供应商标志位
        /// </summary>
        public string supflag { get; set; }
        /// <summary>
        /// 扣库存
        /// </summary>
        public string ckStock_Checked { get; set; }
        /// <summary>
        /// 扣库存是由选择
        /// </summary>
        public string ckStock_enabled { get; set; }
        /// <summary>
        /// 文本
        /// </summary>
        public string lbl_combRate_text { get; set; }
        /// <summary>
        /// combRate_enabled and combRate_text follow the same string convention as the stock flags
        /// above.
        /// </summary>
        public string combRate_enabled { get; set; }
        public string combRate_text { get; set; }
    }
}
