using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Common
{
    public class PosPreviewDTO
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public PosPreviewDTO()
        {
            // Both lists start empty and the totals start at zero, so a preview with no lines
            // serializes as empty arrays and zeros, not nulls.
            sale_items = new List<PosSaleItemDTO>();
            pay_items = new List<PosPayItemDTO>();
            pos_qty = 0;
            pos_amt = 0;
            discount_amt = 0;
        }
        /// <summary>
        /// 流水号
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 分店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 分店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 营业员编号
        /// </summary>
        public string sale_man { get; set; }
        /// <summary>
        /// 经办人
        /// </summary>
        public string oper_man { get; set; }
        /// <summary>
        /// 日期
        /// </summary>
        public string sale_date { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 卡积分
        /// </summary>
        public decimal vip_acc_num { get; set; }
        /// <summary>
        /// 本次积分
        /// </summary>
        public decimal now_acc_num { get; set; }
        /// <summary>
        /// 合计数量
        /// </summary>
        public decimal pos_qty { get; set; }

        /// <summary>
        /// 合计金额
        /// </summary>
        public decimal pos_amt { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal discount_amt { get; set; }

        /// <summary>
        /// POSITEM
        /// </summary>
        public List<PosSaleItemDTO> sale_items { get; set; }
        /// <summary>
        /// PAYITEM
        /// </summary>
        public List<PosPayItemDTO> pay_items { get; set; }
    }

    /// <summary>
    /// One sale line of a POS preview; flow_id is the line number within the flow, while flow_no on
    /// the preview is the flow itself.
    /// </summary>
    public class PosSaleItemDTO
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public int flow_id { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 吊牌价
        /// </summary>
        public decimal source_price { get; set; }
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal sale_price { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal sale_qty { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal sale_money { get; set; }
        /// <summary>
        /// 销售方式
        /// </summary>
        public string sell_way { get; set; }
        /// <summary>
        /// 营业员
        /// </summary>
        public string sale_man { get; set; }
    }

    /// <summary>
    /// One payment line of a POS preview. A sale may have several, one for each payment method.
    /// </summary>
    public class PosPayItemDTO
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public int flow_id { get; set; }
        /// <summary>
        /// 销售方式
        /// </summary>
        public string sell_way { get; set; }
        /// <summary>
        /// 支付卡号
        /// </summary>
        public string pay_card { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string pay_way { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string pay_way1 { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public decimal pay_money { get; set; }
    }

    /// <summary>
    /// 业务员下拉框
    /// </summary>
    public class SaleManDTO
    {
        /// <summary>
        /// 员工号
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 分店号
        /// </summary>
        public string branch_no { get; set; }
    }

    /// <summary>
    /// 销售方式下拉框
    /// </summary>
    public class PromotionTypeDTO
    {
        /// <summary>
        /// 编号
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }
    }

    /// <summary>
    /// 供应商
    /// </summary>
    public class SupplierAppService : EVMETOR.ESHOP5.Application.Core.BaseAppService
    {
    }
}
