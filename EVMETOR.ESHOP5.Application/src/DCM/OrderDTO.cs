/*
 * Holds the request and response shapes for three order kinds (TC, TA, TN): detail rows, item
 * pop-up entries, master headers and query rows. Their price, amount and date properties are
 * serialized by Newtonsoft.Json through custom converters. Each kind has a grid column controller
 * that first runs the base handling. It then appends retail-price and retail-amount column
 * settings to the caller's list, but only when OperGrantService reports that the operator holds
 * the Sale or PriceGrant right. The query-grid controllers apply the same rights test to a single
 * document-amount column. Each column's field string names the DTO property the grid reads
 * (sale_price, sale_total, sheet_amt), so renaming one side means renaming the other.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    #region 订单明细项信息
    /// <summary>
    /// Equality rule for TN detail rows, for use with LINQ Distinct, HashSet or Dictionary, where
    /// rows are matched by flow_id alone.
    /// </summary>
    public class TNDetailsDTOComparer : IEqualityComparer<TNDetailDTO>
    {
        /// <summary>
        /// Only flow_id is compared. Two rows with the same flow_id but different quantities,
        /// prices or dates count as the same row, and a set keeps whichever it saw first.
        /// </summary>
        public bool Equals(TNDetailDTO x, TNDetailDTO y)
        {
            return x.flow_id == y.flow_id;
        }

        /// <summary>
        /// The hash comes from the object's ToString text, not from flow_id. Hash-based collections
        /// call Equals only for rows whose hash codes collide. So two rows with the same flow_id
        /// are merged only when their string forms also hash alike.
        /// </summary>
        public int GetHashCode(TNDetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }

    /// <summary>
    /// 进价调整明细
    /// </summary>
    public class TCDetailDTO : BaseBusinessDetailDTO
    {
        /// <summary>
        /// 零售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 零售金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }

        /// <summary>
        /// 毛利率:0~100
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }

        /// <summary>
        /// 有效期至
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }

        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_barcode { get; set; }

        /// <summary>
        /// 库存类型
        /// </summary>
        public string stock_type { get; set; }

        /// <summary>
        /// 货位
        /// </summary>
        public string product_area { get; set; }

        /// <summary>
        /// 会员价
        /// </summary>
        public decimal? vip_price { get; set; }
    }

    /// <summary>
    /// 配送退货明细项信息
    /// </summary>
    public class TADetailDTO : BaseBusinessDetailDTO
    {
        /// <summary>
        /// 零售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 零售金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }

        /// <summary>
        /// 毛利率:0~100
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }

        /// <summary>
        /// 有效期至
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }

        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_barcode { get; set; }

        /// <summary>
        /// 库存类型
        /// </summary>
        public string stock_type { get; set; }

        /// <summary>
        /// 货位
        /// </summary>
        public string product_area { get; set; }

        /// <summary>
        /// 会员价
        /// </summary>
        public decimal? vip_price { get; set; }
    }

    /// <summary>
    /// 采购入库明细项信息
    /// </summary>
    public class TNDetailDTO : BaseBusinessDetailDTO
    {
        /// <summary>
        /// 零售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 零售金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }

        /// <summary>
        /// 毛利率:0~100
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }

        /// <summary>
        /// 有效期至
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }

        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_barcode { get; set; }

        /// <summary>
        /// 库存类型
        /// </summary>
        public string stock_type { get; set; }

        /// <summary>
        /// 货位
        /// </summary>
        public string product_area { get; set; }

        /// <summary>
        /// 会员价
        /// </summary>
        public decimal? vip_price { get; set; }

        /// <summary>
        /// 效期天数
        /// </summary>
        public decimal? valid_days { get; set; }
    }
    #endregion

    #region 列定制器
    /// <summary>
    /// 进价调整grid列定制
    /// </summary>
    public class TCGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Extends the base column handling for the TC detail grid. It mutates cols in place and
        /// returns nothing. The retail columns are appended only for operators whose price rights
        /// include Sale or PriceGrant; for everyone else cols is left as the base call leaves it.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs first, so the retail columns are appended after it has acted
            // on cols, and they end up at the tail of the list.
            base.DealColumnsWithOperRights(operId, cols);

            //价格列
            t_sys_grid_column_setting price = new t_sys_grid_column_setting()
            {
                flag = "TCGrid",
                field = "price",
                title = "单价",
                width = 75,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edPriceNumber",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            t_sys_grid_column_setting sub_amt = new t_sys_grid_column_setting()
            {
                flag = "TCGrid",
                field = "sub_amt",
                title = "金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            // The field must stay equal to the sale_price property on TCDetailDTO, or the grid
            // column shows nothing. The "price" formatter and the edSalePriceNumber editor are
            // names resolved on the grid side.
            t_sys_grid_column_setting sale_price = new t_sys_grid_column_setting()
            {
                flag = "TCGrid",
                field = "sale_price",
                title = "零售价",
                width = 69,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edSalePriceNumber",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            // This binds to TCDetailDTO.sale_total and uses the "amount" formatter rather than
            // "price", so totals and unit prices can be formatted differently. orderIndex 13 sits
            // one after sale_price's 12.
            t_sys_grid_column_setting sale_total = new t_sys_grid_column_setting()
            {
                flag = "TCGrid",
                field = "sale_total",
                title = "零售金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };

            // A new grant service is created on every call, so rights are looked up each time
            // columns are built for this grid.
            OperGrantService oper_serv = new OperGrantService();
            DOSetting doSetting = new DOSetting();

            // Contains is called on the result without a null check, so this relies on
            // GetPriceRights returning a list, even an empty one.
            List<PriceGrantType> listTypeCur = oper_serv.GetPriceRights(operId);

            // Both rights lead to the same two columns. Because the second test is an else-if, an
            // operator with both rights gets them once, not twice. For example, {Sale, PriceGrant}
            // takes the first branch and cols grows by 2; {PriceGrant} alone takes the second and
            // grows by 2; an empty list adds nothing.
            if (listTypeCur.Contains(PriceGrantType.Sale))
            {
                // sale_price is added before sale_total, so that is their order in the list.
                cols.Add(sale_price);
                cols.Add(sale_total);
            }
            else if (listTypeCur.Contains(PriceGrantType.PriceGrant))
            {
                // These are the same two setting objects as in the Sale branch, reached only when
                // Sale is absent.
                cols.Add(sale_price);
                cols.Add(sale_total);
            }
        }
    }

    /// <summary>
    /// 配送预收grid列定制
    /// </summary>
    public class TAGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// This is the TA counterpart of the TC controller, with flag "TAGrid". It uses the same
        /// rights rule and mutates cols in place.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs before the rights-dependent columns, so those columns land
            // after whatever the base leaves in cols.
            base.DealColumnsWithOperRights(operId, cols);

            //价格列
            t_sys_grid_column_setting price = new t_sys_grid_column_setting()
            {
                flag = "TAGrid",
                field = "price",
                title = "配送价",
                width = 75,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edPriceNumber",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            t_sys_grid_column_setting sub_amt = new t_sys_grid_column_setting()
            {
                flag = "TAGrid",
                field = "sub_amt",
                title = "金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            // The field binds to TADetailDTO.sale_price, so both names must change together.
            t_sys_grid_column_setting sale_price = new t_sys_grid_column_setting()
            {
                flag = "TAGrid",
                field = "sale_price",
                title = "零售价",
                width = 69,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edSalePriceNumber",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            // The field binds to TADetailDTO.sale_total. orderIndex 13 follows the retail price's
            // 12.
            t_sys_grid_column_setting sale_total = new t_sys_grid_column_setting()
            {
                flag = "TAGrid",
                field = "sale_total",
                title = "零售金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };

            // A fresh service is created per call, with nothing shared between calls or between
            // controllers.
            OperGrantService oper_serv = new OperGrantService();
            DOSetting doSetting = new DOSetting();

            // The list is read without a null check, so the service must return a list, possibly
            // empty.
            List<PriceGrantType> listTypeCur = oper_serv.GetPriceRights(operId);

            // Sale and PriceGrant add the same pair. The else-if keeps an operator who holds both
            // from getting the pair twice.
            if (listTypeCur.Contains(PriceGrantType.Sale))
            {
                // Retail price goes in ahead of retail amount.
                cols.Add(sale_price);
                cols.Add(sale_total);
            }
            else if (listTypeCur.Contains(PriceGrantType.PriceGrant))
            {
                // This branch is reached only when Sale is missing but PriceGrant is present.
                cols.Add(sale_price);
                cols.Add(sale_total);
            }
        }
    }

    /// <summary>
    /// 采购入库grid列定制
    /// </summary>
    public class TNGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// This is the TN version, flag "TNGrid", for the grid whose rows are TNDetailDTO. It
        /// follows the same base-then-rights sequence as the TC and TA controllers.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base runs first, so any appended retail columns follow its handling of cols.
            base.DealColumnsWithOperRights(operId, cols);

            //价格列
            t_sys_grid_column_setting price = new t_sys_grid_column_setting()
            {
                flag = "TNGrid",
                field = "price",
                title = "单价",
                width = 75,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edPriceNumber",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            t_sys_grid_column_setting sub_amt = new t_sys_grid_column_setting()
            {
                flag = "TNGrid",
                field = "sub_amt",
                title = "金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            // The field must match TNDetailDTO.sale_price for the value to appear.
            t_sys_grid_column_setting sale_price = new t_sys_grid_column_setting()
            {
                flag = "TNGrid",
                field = "sale_price",
                title = "零售价",
                width = 69,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edSalePriceNumber",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            // The field must match TNDetailDTO.sale_total. It uses the "amount" formatter, like
            // the other total columns.
            t_sys_grid_column_setting sale_total = new t_sys_grid_column_setting()
            {
                flag = "TNGrid",
                field = "sale_total",
                title = "零售金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };

            // The service is built per call, so each column build asks for the operator's rights
            // again.
            OperGrantService oper_serv = new OperGrantService();
            DOSetting doSetting = new DOSetting();

            // A null list here would fail on the Contains calls below, so the service is expected
            // to return at least an empty list.
            List<PriceGrantType> listTypeCur = oper_serv.GetPriceRights(operId);

            // Holding either right adds the retail pair exactly once. For example, {Sale} adds 2
            // columns, {PriceGrant} adds 2, {Sale, PriceGrant} adds 2, and no rights adds 0.
            if (listTypeCur.Contains(PriceGrantType.Sale))
            {
                // The list order is sale_price, then sale_total.
                cols.Add(sale_price);
                cols.Add(sale_total);
            }
            else if (listTypeCur.Contains(PriceGrantType.PriceGrant))
            {
                // This path is taken only when PriceGrant is held without Sale.
                cols.Add(sale_price);
                cols.Add(sale_total);
            }
        }
    }
    #endregion

    #region 商品项
    /// <summary>
    /// 进价调整商品弹窗项
    /// </summary>
    public class TCItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 货位
        /// </summary>
        public string product_area { get; set; }

    }

    /// <summary>
    /// 配送预收商品弹窗项
    /// </summary>
    public class TAItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 货位
        /// </summary>
        public string product_area { get; set; }

    }

    /// <summary>
    /// 采购入库商品弹窗项
    /// </summary>
    public class TNItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 货位
        /// </summary>
        public string product_area { get; set; }

    }
    #endregion

    #region 订单master信息
    /// <summary>
    /// 进价调整主信息
    /// </summary>
    public class TCMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 停用
        /// </summary>
        public bool? isStop { get; set; }

        /// <summary>
        /// 供应商编码
        /// </summary>
        public string sup_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 配送中心编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 配送分公司编码
        /// </summary>
        public string d_branch_no { get; set; }
        /// <summary>
        /// 配送分公司名称
        /// </summary>
        public string d_branch_name { get; set; }

        /// <summary>
        /// 配送中心名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 提货员
        /// </summary>
        public string order_man { get; set; }

        /// <summary>
        /// 提货员名称
        /// </summary>
        public string order_manName { get; set; }

        /// <summary>
        /// 总公司审核标志
        /// </summary>
        public string other_appr_flag { get; set; }

        /// <summary>
        /// 总公司审核人员
        /// </summary>
        public string other_appr_man { get; set; }

        /// <summary>
        /// 总公司审核人员名称
        /// </summary>
        public string other_appr_manName { get; set; }

        /// <summary>
        /// 总公司审核时间
        /// </summary>
        public DateTime? other_appr_date { get; set; }

        /// <summary>
        /// 配送中心审核标志
        /// </summary>
        public string area_appr_flag { get; set; }

        /// <summary>
        /// 配送中心审核人员
        /// </summary>
        public string area_appr_man { get; set; }

        /// <summary>
        /// 配送中心审核人员名称
        /// </summary>
        public string area_appr_manName { get; set; }

        /// <summary>
        /// 配送中心审核时间
        /// </summary>
        public DateTime? area_appr_date { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { get; set; }
    }

    /// <summary>
    /// 配送退货主信息
    /// </summary>
    public class TAMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 停用
        /// </summary>
        public bool? isStop { get; set; }

        /// <summary>
        /// 供应商编码
        /// </summary>
        public string sup_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 配送中心编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 配送分公司编码
        /// </summary>
        public string d_branch_no { get; set; }
        /// <summary>
        /// 配送分公司名称
        /// </summary>
        public string d_branch_name { get; set; }

        /// <summary>
        /// 配送中心名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 提货员
        /// </summary>
        public string order_man { get; set; }

        /// <summary>
        /// 提货员名称
        /// </summary>
        public string order_manName { get; set; }

        /// <summary>
        /// 总公司审核标志
        /// </summary>
        public string other_appr_flag { get; set; }

        /// <summary>
        /// 总公司审核人员
        /// </summary>
        public string other_appr_man { get; set; }

        /// <summary>
        /// 总公司审核人员名称
        /// </summary>
        public string other_appr_manName { get; set; }

        /// <summary>
        /// 总公司审核时间
        /// </summary>
        public DateTime? other_appr_date { get; set; }

        /// <summary>
        /// 配送中心审核标志
        /// </summary>
        public string area_appr_flag { get; set; }

        /// <summary>
        /// 配送中心审核人员
        /// </summary>
        public string area_appr_man { get; set; }

        /// <summary>
        /// 配送中心审核人员名称
        /// </summary>
        public string area_appr_manName { get; set; }

        /// <summary>
        /// 配送中心审核时间
        /// </summary>
        public DateTime? area_appr_date { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 订货状态
        /// </summary>
        public string order_status { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { get; set; }
    }

    /// <summary>
    /// 采购入库主信息
    /// </summary>
    public class TNMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 停用
        /// </summary>
        public bool? isStop { get; set; }

        /// <summary>
        /// 供应商编码
        /// </summary>
        public string sup_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 配送中心编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 配送分公司编码
        /// </summary>
        public string d_branch_no { get; set; }
        /// <summary>
        /// 配送分公司名称
        /// </summary>
        public string d_branch_name { get; set; }

        /// <summary>
        /// 配送中心名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 提货员
        /// </summary>
        public string order_man { get; set; }

        /// <summary>
        /// 提货员名称
        /// </summary>
        public string order_manName { get; set; }

        /// <summary>
        /// 总公司审核标志
        /// </summary>
        public string other_appr_flag { get; set; }

        /// <summary>
        /// 总公司审核人员
        /// </summary>
        public string other_appr_man { get; set; }

        /// <summary>
        /// 总公司审核人员名称
        /// </summary>
        public string other_appr_manName { get; set; }

        /// <summary>
        /// 总公司审核时间
        /// </summary>
        public DateTime? other_appr_date { get; set; }

        /// <summary>
        /// 配送中心审核标志
        /// </summary>
        public string area_appr_flag { get; set; }

        /// <summary>
        /// 配送中心审核人员
        /// </summary>
        public string area_appr_man { get; set; }

        /// <summary>
        /// 配送中心审核人员名称
        /// </summary>
        public string area_appr_manName { get; set; }

        /// <summary>
        /// 配送中心审核时间
        /// </summary>
        public DateTime? area_appr_date { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { get; set; }
    }
    #endregion

    #region 查询order信息
    /// <summary>
    /// 进价调整查询DTO
    /// </summary>
    public class TCOrderDTO
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 审核标志
        /// </summary>
        public bool approved { get; set; }

        /// <summary>
        /// 配送中心编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 配送中心名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 配送分公司名称
        /// </summary>
        public string d_branch_name { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 单据金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// 操作员编码
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 操作员名称
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 订货状态
        /// </summary>
        public string order_status { get; set; }

        /// <summary>
        /// 确认人员名称
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }

    /// <summary>
    /// 配送退货查询DTO
    /// </summary>
    public class TAOrderDTO
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 审核标志
        /// </summary>
        public bool approved { get; set; }

        /// <summary>
        /// 配送中心名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 配送分公司名称
        /// </summary>
        public string d_branch_name { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 单据金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// 操作员名称
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 订货状态
        /// </summary>
        public string order_status { get; set; }

        /// <summary>
        /// 确认人员名称
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 总公司审核标志
        /// </summary>
        public string other_appr_flag { get; set; }

        /// <summary>
        /// 配送中心审核标志
        /// </summary>
        public string area_appr_flag { get; set; }
    }

    /// <summary>
    /// 采购入库查询DTO
    /// </summary>
    public class TNOrderDTO
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 审核标志
        /// </summary>
        public bool approved { get; set; }

        /// <summary>
        /// 配送中心名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 配送分公司名称
        /// </summary>
        public string d_branch_name { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 单据金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// 操作员名称
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 订货状态
        /// </summary>
        public string order_status { get; set; }

        /// <summary>
        /// 确认人员名称
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
    #endregion

    #region 查询grid列定制器
    /// <summary>
    /// 进价调整查询定制器
    /// </summary>
    public class TCQueryGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// This query controller implements the interface directly and calls no base handling. Its
        /// whole effect is to append one document-amount column, and only for operators with Sale
        /// or PriceGrant. The field sheet_amt binds to TCOrderDTO.sheet_amt, and the column uses
        /// orderIndex 8, where the TA and TN query columns use 5.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //价格组授权
            t_sys_grid_column_setting price = new t_sys_grid_column_setting()
            {
                flag = "TCQueryGrid",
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
                orderIndex = 8,
                operId = ""
            };

            // The rights are fetched per call from a newly created service.
            OperGrantService oper_serv = new OperGrantService();
            List<PriceGrantType> listTypeCur = oper_serv.GetPriceRights(operId);

            // As in the detail grids, either right is enough. The else-if adds the column once
            // even when both rights are present.
            if (listTypeCur.Contains(PriceGrantType.Sale))
            {
                // This is the one column this controller can add. Without either right, cols comes
                // back unchanged.
                cols.Add(price);
            }
            else if (listTypeCur.Contains(PriceGrantType.PriceGrant))
            {
                // The same setting object is added, reached only when Sale is absent.
                cols.Add(price);
            }
        }
    }

    /// <summary>
    /// 配送预收查询定制器
    /// </summary>
    public class TAQueryGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// This is the TA query-grid controller. It has no base call and conditionally appends a
        /// sortable sheet_amt column bound to TAOrderDTO.sheet_amt, at orderIndex 5.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //价格组授权
            t_sys_grid_column_setting price = new t_sys_grid_column_setting()
            {
                flag = "TAQueryGrid",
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

            // A new service is created and the operator's price rights are read each time the
            // query grid is set up.
            OperGrantService oper_serv = new OperGrantService();
            List<PriceGrantType> listTypeCur = oper_serv.GetPriceRights(operId);

            // Sale or PriceGrant alone is enough to show the amount. Holding both still adds it
            // only once.
            if (listTypeCur.Contains(PriceGrantType.Sale))
            {
                // When neither right is held, this line is skipped and the amount column is absent
                // from cols.
                cols.Add(price);
            }
            else if (listTypeCur.Contains(PriceGrantType.PriceGrant))
            {
                // This is reached only with PriceGrant and no Sale, and it adds the identical
                // column.
                cols.Add(price);
            }
        }
    }

    /// <summary>
    /// 采购入库查询定制器
    /// </summary>
    public class TNQueryGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// This is the TN query-grid controller. It conditionally appends a sheet_amt column bound
        /// to TNOrderDTO.sheet_amt, at orderIndex 5, and calls no base handling first.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //价格组授权
            t_sys_grid_column_setting price = new t_sys_grid_column_setting()
            {
                flag = "TNQueryGrid",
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

            // The rights lookup happens per call, with a service created on the spot.
            OperGrantService oper_serv = new OperGrantService();
            List<PriceGrantType> listTypeCur = oper_serv.GetPriceRights(operId);

            // The same either-right rule applies. For example, {Sale} or {PriceGrant} adds one
            // column, and an empty list adds none.
            if (listTypeCur.Contains(PriceGrantType.Sale))
            {
                // This is the only mutation of cols in this method.
                cols.Add(price);
            }
            else if (listTypeCur.Contains(PriceGrantType.PriceGrant))
            {
                // This is the fallback branch for operators with PriceGrant but not Sale.
                cols.Add(price);
            }
        }
    }

    #endregion
}
