/*
 * Defines the data carriers for DC documents: a detail-row DTO, an item DTO, a master DTO and an
 * order-list DTO. It also holds a comparer that treats detail rows as equal by flow_id, and two
 * grid column controllers. Each controller looks up the operator's price rights through
 * OperGrantService and appends price or amount column definitions to the caller's column list in
 * place. DCGridColumnCtrl first lets its base class apply its own column rights and only then
 * appends; DCQueryGridColumnCtrl works alone. JSON converter attributes on some decimal and date
 * properties control how those values are serialized.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// DC详情比较器
    /// </summary>
    public class DCDetailsDTOComparer : System.Collections.Generic.IEqualityComparer<DCDetailDTO>
    {
        /// <summary>
        /// Two rows count as the same only when their flow_id matches; no other field is compared,
        /// and a null x throws when flow_id is read.
        /// </summary>
        public bool Equals(DCDetailDTO x, DCDetailDTO y)
        {
            return x.flow_id == y.flow_id;
        }

        /// <summary>
        /// The hash comes from the object's ToString text, not from flow_id; hash-based callers
        /// such as Distinct or HashSet only call Equals for items whose hashes already match.
        /// </summary>
        public int GetHashCode(DCDetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }

    /// <summary>
    /// DC详情DTO对象
    /// </summary>
    public class DCDetailDTO : BaseBusinessDetailDTO
    {
        /// <summary>
        /// 零售价（除税价）
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 零售含税金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }

        /// <summary>
        /// 扣率(参考:供应商品项)
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]//使用转换器SissDateTimeYMDConverter进行转换,作出限制，只保留年月日
        public DateTime? produce_date { get; set; }

        /// <summary>
        /// 有效期至
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }

        /// <summary>
        /// 库存类型（A正常、B临货、C待摊）
        /// </summary>
        public string stock_type { get; set; }

        /// <summary>
        /// 我方库存
        /// </summary>
        public decimal? my_stock { get; set; }

        /// <summary>
        /// 对方库存
        /// </summary>
        public decimal? other_stock { get; set; }

        /// <summary>
        /// 所属商圈ID
        /// </summary>
        public string product_area { get; set; }

        /// <summary>
        /// 会员价（含税价）
        /// </summary>
        public decimal? vip_price { get; set; }

        /// <summary>
        /// 有效天数
        /// </summary>
        public decimal? valid_days { get; set; }

        /// <summary>
        /// 库存库存
        /// </summary>
        public decimal? stock_qty { get; set; }
    }

    /// <summary>
    /// DCgrid列控制
    /// </summary>
    public class DCGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Runs the base column-rights handling first, then builds three "DCGrid" column
        /// definitions (price, amount, retail price) and appends those the operator may see. For
        /// example, an operator with only SellingPriceAccess gets just sale_price appended, while
        /// one with PrimeCostAccess alone gets price and sub_amt.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);//列操作权限

            // A new service instance is created on every call; nothing is cached between calls.
            OperGrantService priceGrantService = new OperGrantService();
            //单价列权限
            t_sys_grid_column_setting priceCol = new t_sys_grid_column_setting()
            {
                flag = "DCGrid",
                field = "price",
                title = "单价",
                width = 75,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edInPriceNumber",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            //金额列权限
            t_sys_grid_column_setting amtCol = new t_sys_grid_column_setting()
            {
                flag = "DCGrid",
                field = "sub_amt",
                title = "金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edSubAmtNumber",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            //零售价权限
            t_sys_grid_column_setting salePriceCol = new t_sys_grid_column_setting()
            {
                flag = "DCGrid",
                field = "sale_price",
                title = "零售价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edSubAmtNumber",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };

            //根据权限获取列设置
            var priceType = priceGrantService.GetPriceRights(operId);
            // The combined right adds all three columns and returns at once. Without the return, a
            // rights list that also held the single rights would add the same columns a second
            // time.
            if (priceType.Contains(Domain.Admin.Contract.PriceGrantType.PrimeCostAndSellingPriceAccess))
            {
                cols.Add(priceCol);
                cols.Add(amtCol);
                cols.Add(salePriceCol);
                return;
            }
            // This check and the next are separate ifs, not else-if. An operator holding both
            // single rights gets all three columns, the same result as the combined right.
            if (priceType.Contains(Domain.Admin.Contract.PriceGrantType.PrimeCostAccess))
            {
                cols.Add(priceCol);
                cols.Add(amtCol);
            }
            // Only the retail price column depends on this right. The cost-side price and amount
            // columns are never added through it.
            if (priceType.Contains(Domain.Admin.Contract.PriceGrantType.SellingPriceAccess))
            {
                cols.Add(salePriceCol);
            }
        }
    }
    /// <summary>
    /// Item data extended with the retail price and business-area ID, the same two fields that
    /// DCDetailDTO carries for a detail row.
    /// </summary>
    public class DCItemDTO : BaseItemDTO
    {
        public decimal? sale_price { get; set; }

        public string product_area { get; set; }
    }

    /// <summary>
    /// Header of a DC document. It holds supplier and branch identity, the orderer, and two
    /// approval stages, each with a flag, a person, a name and a date. isStop is a nullable bool,
    /// so its three states are true, false and null.
    /// </summary>
    public class DCMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 是否停单   Y停单 N非停单 空未确认停单
        /// </summary>
        public bool? isStop { get; set; }

        /// <summary>
        /// 供应商编号
        /// </summary>
        public string sup_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 供货机构
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 配送中心编号
        /// </summary>
        public string d_branch_no { get; set; }

        /// <summary>
        /// 配送中心名称
        /// </summary>
        public string d_branch_name { get; set; }

        /// <summary>
        /// 门店
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 订货人
        /// </summary>
        public string order_man { get; set; }

        /// <summary>
        /// Stored beside order_man as a separate string; nothing in this type fills or checks it.
        /// </summary>
        public string order_manName { get; set; }

        /// <summary>
        /// 业管审核标志
        /// </summary>
        public string other_appr_flag { get; set; }

        /// <summary>
        /// 业管确认人
        /// </summary>
        public string other_appr_man { get; set; }

        /// <summary>
        /// Stored beside other_appr_man as a separate string; nothing in this type links the two.
        /// </summary>
        public string other_appr_manName { get; set; }

        /// <summary>
        /// 业管确认日期
        /// </summary>
        public DateTime? other_appr_date { get; set; }

        /// <summary>
        /// 分管领导审核
        /// </summary>
        public string area_appr_flag { get; set; }

        /// <summary>
        /// 分管领导审核人
        /// </summary>
        public string area_appr_man { get; set; }

        /// <summary>
        /// Stored beside area_appr_man as a separate string; nothing in this type links the two.
        /// </summary>
        public string area_appr_manName { get; set; }

        /// <summary>
        /// 分管领导审核日期
        /// </summary>
        public DateTime? area_appr_date { get; set; }

        /// <summary>
        /// 目标单号，与调配单有关，表示该调配单是由目标单号派生而来
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 源单号，与调配单有关，表示该调配单是由目标单号派生而来
        /// </summary>
        public string db_no { get; set; }

        /// <summary>
        /// BD原因
        /// </summary>
        public string reason_no { get; set; }

        /// <summary>
        /// BD原因名称
        /// </summary>
        public string reason_name { get; set; }

        /// <summary>
        /// 审核订单状态
        /// </summary>
        public string audit_status { get; set; }
    }


    /// <summary>
    /// One row of an order list. sheet_amt uses the same decimal converter as the detail prices.
    /// oper_date uses the full date-time converter, unlike the detail dates, which are cut to year,
    /// month and day.
    /// </summary>
    public class DCOrderDTO
    {
        /// <summary>
        /// 单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 审核标志
        /// </summary>
        public bool approved { get; set; }

        /// <summary>
        /// 供货机构
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 供货机构名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 配送中心名称
        /// </summary>
        public string d_branch_name { get; set; }

        /// <summary>
        /// 供货单位
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// 请求人工号
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 请求人姓名
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 请求日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// A free string; this type keeps no list of allowed values, and audit_status below is a
        /// separate field.
        /// </summary>
        public string order_status { get; set; }

        public string confirm_manName { get; set; }

        public string memo { get; set; }

        /// <summary>
        /// BD原因
        /// </summary>
        public string reason_no { get; set; }

        /// <summary>
        /// BD原因名称
        /// </summary>
        public string reason_name { get; set; }

        /// <summary>
        /// 审核订单状态
        /// </summary>
        public string audit_status { get; set; }
    }
    /// <summary>
    /// DC查询grid列控制
    /// </summary>
    public class DCQueryGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Implements the interface directly with no base call, so the only change it makes to the
        /// list is appending the "DCQueryGrid" sheet_amt column.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //金额列
            t_sys_grid_column_setting amtCol = new t_sys_grid_column_setting()
            {
                flag = "DCQueryGrid",
                field = "sheet_amt",
                title = "单据金额",
                width = 93,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };

            //根据权限获取列设置
            OperGrantService priceGrantService = new OperGrantService();
            // The rights come back as a collection, and the checks below only test whether a given
            // right is in it.
            var priceType = priceGrantService.GetPriceRights(operId);
            // Either cost-side right exposes the sheet amount, so both branches add the same
            // column. An operator holding only SellingPriceAccess, or no price rights at all, gets
            // nothing appended.
            if (priceType.Contains(Domain.Admin.Contract.PriceGrantType.PrimeCostAndSellingPriceAccess))
            {
                cols.Add(amtCol);
            }
            else if (priceType.Contains(Domain.Admin.Contract.PriceGrantType.PrimeCostAccess))
            {
                cols.Add(amtCol);
            }
        }
    }
}
