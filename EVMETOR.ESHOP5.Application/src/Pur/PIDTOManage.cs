/*
 * Holds the data shapes for purchase receipts (PI) and purchase orders (PO): detail lines, picker
 * items, master headers, list rows and a per-item summary. It also holds the column-control
 * classes that decide which money and stock columns an operator's grid gets. Decimal and date
 * properties carry Newtonsoft JsonConverter attributes, so the Evmetor converters set their JSON
 * form rather than the default handling. Each column-control class builds fresh
 * t_sys_grid_column_setting objects, reads the operator's price rights from
 * OperGrantService.GetPriceRights, and appends columns to the caller's list in place, returning
 * nothing. The PI receipt grid also appends production and expiry date columns when item batch
 * management is off and PIAppService.IgnoreItemBatch is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进货单明细业务实体，表现逻辑的非持久化数据
    /// </summary>
    public class PIDetailDTO : BaseFSBusinessDetailDTO
    {
        /// <summary>
        /// 库存数量
        /// </summary>
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public decimal? stock_qty { get; set; }
        /// <summary>
        /// sale_price and sale_total hold the values for the 零售价 and 零售金额 columns, which
        /// PIGridColumnCtrl adds only under the hidden or saleout right. The column definitions
        /// refer to them by these exact field names.
        /// </summary>
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public decimal? send_qty { get; set; }
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public decimal? send_amt { get; set; }
        /// <summary>
        /// avg_rate holds the value for the 毛利率 column. PIGridColumnCtrl adds that column with the
        /// rate formatter under the hidden or purchase right.
        /// </summary>
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public decimal? avg_rate { get; set; }
        /// <summary>
        /// Receipt dates use the year-month-day converter, while PODetailDTO.produce_date uses
        /// EvmetorDateTimeConverter. The same field can therefore serialize differently on the two
        /// lines.
        /// </summary>
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }
        /// <summary>
        /// valid_date holds the value for the 有效日期 column, which is added with the outOfDate
        /// formatter when batch management is off. Like produce_date on this class, it goes through
        /// the year-month-day converter.
        /// </summary>
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// The po_ quantities and price also use the decimal converter. None of the column-control
        /// classes below add a column for them.
        /// </summary>
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public decimal? po_large_qty { get; set; }
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public decimal? po_real_qty { get; set; }
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public decimal? po_price { get; set; }
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public decimal? po_send_qty { get; set; }

        /// <summary>
        /// 库存类别
        /// </summary>
        public string stock_type { get; set; }
        /// <summary>
        /// 有效期天数
        /// </summary>
        public decimal? valid_days { get; set; }
        /// <summary>
        /// 货位编码
        /// </summary>
        public string place_no { get; set; }
        /// <summary>
        /// 货位名称
        /// </summary>
        public string place_name { get; set; }
        /// <summary>
        /// 产地
        /// </summary>
        public string product_area { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 品类名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 计算方式
        /// </summary>
        public int? package_ratio { get; set; }
        /// <summary>
        /// 审批文号
        /// </summary>
        public string licence { get; set; }
        /// <summary>
        /// 审核文号类别
        /// </summary>
        public string licenceType { get; set; }

        /// <summary>
        /// 进销价差额
        /// </summary>
        public decimal? difference_price { get; set; }
        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? untaxed_income { get; set; }
        /// <summary>
        /// pf_price has no JsonConverter attribute, so unlike the amounts above it is written with
        /// Newtonsoft's default decimal handling.
        /// </summary>
        public decimal? pf_price { get; set; }

        #region 收银重写
        /// <summary>
        /// isValid is a plain bool, so it would default to false if the constructor did not set it.
        /// </summary>
        public bool isValid { get; set; }
        #endregion

        /// <summary>
        /// Newtonsoft also calls this parameterless constructor when it deserializes a line, so a
        /// JSON body that omits isValid still yields true.
        /// </summary>
        public PIDetailDTO()
            : base()
        {
            this.isValid = true;
        }
    }
    /// <summary>
    /// 采购单明细业务实体，表现逻辑的非持久化数据
    /// </summary>
    public class PODetailDTO : BaseFSBusinessDetailDTO
    {
        /// <summary>
        /// 平均成本价
        /// </summary>
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public decimal? prior_cost_price { get; set; }
        /// <summary>
        /// PO lines carry sale_price and sale_total with the decimal converter. They hold the
        /// values for the 零售价 and 零售金额 columns that POGridColumnCtrl adds.
        /// </summary>
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public decimal? send_qty { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? produce_date { get; set; }
        /// <summary>
        /// 库存类别
        /// </summary>
        public string stock_type { get; set; }
        /// <summary>
        /// 货位编码
        /// </summary>
        public string place_no { get; set; }
        /// <summary>
        /// 货位名称
        /// </summary>
        public string place_name { get; set; }
        /// <summary>
        /// 产地
        /// </summary>
        public string product_area { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 品类名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 计算方式
        /// </summary>
        public int? package_ratio { get; set; }
        /// <summary>
        /// 采购规格
        /// </summary>
        public decimal? purchase_spec { get; set; }
        /// <summary>
        /// 前库存
        /// </summary>
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// As on the receipt line, pf_price has no converter attribute and uses the default decimal
        /// format.
        /// </summary>
        public decimal? pf_price { get; set; }
        /// <summary>
        /// 不压货代销进货时直接扣库存，增加isValid字段，默认都填充true，可以使用代码将isValid赋为false并保存。
        /// </summary>
        public PODetailDTO()
            : base()
        {
            // Because this is set in the constructor, a line deserialized from JSON without
            // isValid keeps true; only an explicit false overrides it.
            this.isValid = true;
        }
        /// <summary>
        /// 可删除行。
        /// </summary>
        public bool isValid { get; set; }
        /// <summary>
        /// 有效期进价
        /// </summary>
        public decimal? valid_price { get; set; }

        #region 收银使用

        /// <summary>
        /// The constructor leaves ItemBarcodes null, so readers must expect null until a caller
        /// assigns a list.
        /// </summary>
        public List<POItemDTO> ItemBarcodes { get; set; }

        #endregion
    }
    /// <summary>
    /// Column policy for the purchase-receipt editing grid (flag PIGrid). The price, amount, tax,
    /// margin and retail columns depend on the operator's price rights, and the batch date columns
    /// depend on a system setting.
    /// </summary>
    public class PIGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Mutates cols in a fixed order: base handling, then the batch date columns, then the
        /// money columns chosen from the rights. Worked cases: rights {purchase} add price,
        /// sub_amt, tax_amt, untaxed_income and avg_rate. {saleout} adds sale_price and sale_total.
        /// Both rights together add those seven plus difference_price. An empty list adds no money
        /// column.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base handling runs before anything here is appended, so it sees cols without the
            // PIGrid date and money columns.
            base.DealColumnsWithOperRights(operId, cols);
            // The date columns are decided before, and independently of, the operator's price
            // rights.
            dealColumnsWithHiddenParameter(cols);
            OperGrantService service = new OperGrantService();
            // Every call builds new setting objects, so a column added to one list is never the
            // same instance as one in another call's list.
            t_sys_grid_column_setting jcstBase = new t_sys_grid_column_setting() { flag = "PIGrid", field = "price", title = "进价", width = 75, align = "right", halign = "center", formatter = "price", editor = "edNumberFormatSpan", editable = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            t_sys_grid_column_setting je = new t_sys_grid_column_setting() { flag = "PIGrid", field = "sub_amt", title = "金额", width = 86, align = "right", halign = "center", formatter = "amount", editor = "edSubAmtNumber", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            t_sys_grid_column_setting se = new t_sys_grid_column_setting() { flag = "PIGrid", field = "tax_amt", title = "税额", width = 67, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 14, operId = "" };
            t_sys_grid_column_setting lsj = new t_sys_grid_column_setting() { flag = "PIGrid", field = "sale_price", title = "零售价", width = 69, align = "right", halign = "center", formatter = "price", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            t_sys_grid_column_setting lsje = new t_sys_grid_column_setting() { flag = "PIGrid", field = "sale_total", title = "零售金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 16, operId = "" };
            // untaxed_income is set with hidden "1" and isPrint "0", so even when the rights add
            // it, the column is marked hidden and left off printouts.
            t_sys_grid_column_setting bhse = new t_sys_grid_column_setting() { flag = "PIGrid", field = "untaxed_income", title = "不含税金额", width = 67, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", sortable = "", hidden = "1", checkbox = "", isPrint = "0", styler = "", orderIndex = 27, operId = "" };
            t_sys_grid_column_setting jxce = new t_sys_grid_column_setting() { flag = "PIGrid", field = "difference_price", title = "进销价差额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            t_sys_grid_column_setting sale_rate = new t_sys_grid_column_setting() { flag = "PIGrid", field = "avg_rate", title = "毛利率", width = 120, align = "left", halign = "center", formatter = "rate", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 22, operId = "" };
            // The rights list is fetched once and only tested with Contains, so a right listed
            // twice has no extra effect.
            List<PriceGrantType> rights = service.GetPriceRights(operId);
            // The hidden right skips the other checks and appends all eight columns, whatever else
            // the list holds.
            if (rights.Contains(PriceGrantType.hidden))
            {
                cols.Add(jcstBase);
                cols.Add(je);
                cols.Add(lsj);
                cols.Add(lsje);
                cols.Add(jxce);
                cols.Add(se);
                cols.Add(bhse);
                cols.Add(sale_rate);
            }
            else
            {
                // The purchase right alone gives the cost-side group: price, amount, tax, untaxed
                // amount and margin rate.
                if (rights.Contains(PriceGrantType.purchase))
                {
                    cols.Add(jcstBase);
                    cols.Add(je);
                    cols.Add(se);
                    cols.Add(bhse);
                    cols.Add(sale_rate);
                }

                // The saleout right gives only the retail price and retail amount.
                if (rights.Contains(PriceGrantType.saleout))
                {
                    cols.Add(lsj);
                    cols.Add(lsje);
                }

                // difference_price compares purchase and retail figures, so it is added only when
                // both rights are present; either right alone leaves it out.
                if (rights.Contains(PriceGrantType.purchase) && rights.Contains(PriceGrantType.saleout))
                {
                    cols.Add(jxce);
                }
            }
        }

        #region 有效日期和生产日期列
        /// <summary>
        ///  系统参数中启用商品批次带批次管理用户无此权限（不包括收银管理中的进货）
        /// </summary>
        /// <param name="cols"></param>
        private void dealColumnsWithHiddenParameter(List<t_sys_grid_column_setting> cols)
        {
            // This instance is used only to read IgnoreItemBatch below.
            PIAppService piApp = new PIAppService();
            //如果系统启用不带批次管理
            SysSettingService sysSetting = new SysSettingService();
            // noBatchIn is the negation of SysSettingService.ItemBatch(), so the date columns can
            // appear only when that call returns false.
            var noBatchIn = !sysSetting.ItemBatch();
            if (noBatchIn)
            {
                //如果用户不具有“不带批次商品销售”、“不带批次商品进货”及所有“不带进货”权限 
                if (piApp.IgnoreItemBatch)
                {
                    // List.Contains compares with t_sys_grid_column_setting's Equals, and the
                    // probe sets only flag and field, so an existing date column is found only if
                    // that Equals compares on those properties. Only produce_date is probed;
                    // valid_date is added in the same branch, so the two columns are added
                    // together or not at all.
                    if (!cols.Contains(new t_sys_grid_column_setting { flag = "PIGrid", field = "produce_date" }))
                    {

                        //表格结构
                        t_sys_grid_column_setting produce
                        = new t_sys_grid_column_setting() { flag = "PIGrid", field = "produce_date", title = "生产日期", width = 120, align = "left", halign = "center", formatter = "", editor = "edProduceDate", editable = "1", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 17, operId = "" };

                        // produce_date is editable through edProduceDate and is printed.
                        cols.Add(produce);
                        //表格结构
                        t_sys_grid_column_setting valid
                        = new t_sys_grid_column_setting() { flag = "PIGrid", field = "valid_date", title = "有效日期", width = 103, align = "left", halign = "center", formatter = "outOfDate", editor = "edValidDate", editable = "1", sortable = "", hidden = "0", checkbox = "", isPrint = "0", styler = "", orderIndex = 18, operId = "" };

                        // valid_date is editable but has isPrint "0", so it is visible in the grid
                        // and left off printouts.
                        cols.Add(valid);
                    }

                }
            }

        }
        #endregion
    }
    /// <summary>
    /// Column policy for the purchase-order grid (flag POGrid). It follows the PI rules but has no
    /// batch date, untaxed amount, margin or price-gap columns.
    /// </summary>
    public class POGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Rights {purchase} add price, sub_amt and tax_amt. {saleout} adds sale_price and
        /// sale_total. Both rights add all five. The hidden right also adds all five, appended in a
        /// different order.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base handling runs first; unlike PIGridColumnCtrl, no batch-setting step follows.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService service = new OperGrantService();
            // Same fields as the PI grid, with flag POGrid and orderIndex values 13 to 17.
            t_sys_grid_column_setting jcstBase = new t_sys_grid_column_setting() { flag = "POGrid", field = "price", title = "进价", width = 75, align = "right", halign = "center", formatter = "price", editor = "edNumberFormatSpan", editable = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 13, operId = "" };
            t_sys_grid_column_setting je = new t_sys_grid_column_setting() { flag = "POGrid", field = "sub_amt", title = "金额", width = 86, align = "right", halign = "center", formatter = "amount", editor = "edSubAmtNumber", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 14, operId = "" };
            t_sys_grid_column_setting lsj = new t_sys_grid_column_setting() { flag = "POGrid", field = "sale_price", title = "零售价", width = 69, align = "right", halign = "center", formatter = "price", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            t_sys_grid_column_setting lsje = new t_sys_grid_column_setting() { flag = "POGrid", field = "sale_total", title = "零售金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 16, operId = "" };
            t_sys_grid_column_setting se = new t_sys_grid_column_setting() { flag = "POGrid", field = "tax_amt", title = "税额", width = 67, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            List<PriceGrantType> rights = service.GetPriceRights(operId);
            // 权限=“含进价销”    列表显示：进价、金额、零售价、零售金额
            if (rights.Contains(PriceGrantType.hidden))
            {
                cols.Add(jcstBase);
                cols.Add(je);
                cols.Add(lsj);
                cols.Add(lsje);
                cols.Add(se);
            }
            else
            {
                // Without the hidden right, purchase and saleout are checked independently, so
                // holding both gives the same five columns as hidden.
                if (rights.Contains(PriceGrantType.purchase))
                {
                    cols.Add(jcstBase);
                    cols.Add(je);
                    cols.Add(se);
                }
                if (rights.Contains(PriceGrantType.saleout))
                {
                    cols.Add(lsj);
                    cols.Add(lsje);
                }
            }
        }
    }
    /// <summary>
    /// 采购进货单明细里的商品实体
    /// </summary>
    public class PIItemDTO : BaseItemDTO
    {
        /// <summary>
        /// Unlike the detail DTOs, these item properties carry no JsonConverter attributes.
        /// </summary>
        public decimal? sale_price { get; set; }
        public int? package_ratio { get; set; }


        /// <summary>
        /// 对应字段 difference_price  原来的sale_price
        /// </summary>
        public decimal? difference_price { get; set; }
        /// <summary>
        /// 对应字段 untaxed_income  原来的package_ratio
        /// </summary>
        public decimal? untaxed_income { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname
        {
            get;
            set;
        }
        /// <summary>
        /// 品类名称
        /// </summary>
        public string item_clsname
        {
            get;
            set;
        }
    }
    /// <summary>
    /// 采购进货订单单明细里的商品实体
    /// </summary>
    public class POItemDTO : BaseItemDTO
    {
        /// <summary>
        /// POItemDTO is the element type of PODetailDTO.ItemBarcodes and adds only these two fields
        /// to BaseItemDTO.
        /// </summary>
        public decimal? sale_price { get; set; }
        public int? package_ratio { get; set; }
    }
    /// <summary>
    /// 进货单主单业务实体，表现逻辑的非持久化数据
    /// </summary>
    public class PIMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string sup_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 部门编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 部门名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 付款日期
        /// </summary>
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }
        /// <summary>
        /// 订货人编码
        /// </summary>
        public string order_man { get; set; }
        /// <summary>
        /// 订货人名称
        /// </summary>
        public string order_manName { get; set; }
        /// <summary>
        /// 订货人联系方式
        /// </summary>
        public string order_manMobile { get; set; }
        /// <summary>
        /// 结算方式
        /// </summary>
        public string sale_way { get; set; }
        /// <summary>
        /// 结算方式
        /// </summary>
        public string sale_way_name { get; set; }
        /// <summary>
        /// 业务凭证编码
        /// </summary>
        public string voucher_no { get; set; }
        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { get; set; }
        /// <summary>
        /// 供货商类别
        /// </summary>
        public string supcust_clsno { get; set; }
    }
    /// <summary>
    /// 采购订单单主单业务实体，表现逻辑的非持久化数据
    /// </summary>
    public class POMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 是否终止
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
        /// 部门编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 部门名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 有效日期
        /// </summary>
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// 订货人编码
        /// </summary>
        public string order_man { get; set; }
        /// <summary>
        /// 订货人名称
        /// </summary>
        public string order_manName { get; set; }
        /// <summary>
        /// 业务凭证编码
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
        /// <summary>
        /// 供货商类别
        /// </summary>
        public string supcust_clsno { get; set; }

    }
    /// <summary>
    /// 进货单单DTO
    /// </summary>
    public class PIOrderDTO
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 是否审核
        /// </summary>
        public bool approved { get; set; }
        /// <summary>
        /// 机构名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get;set; }
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string sup_no { get; set; }
        /// <summary>
        /// 单据金额
        /// </summary>
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        /// <summary>
        /// 操作员姓名
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 制单日期
        /// </summary>
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_manName { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 结算状态
        /// </summary>
        public string settlement_status { get; set; }
        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { get; set; }
    }
    /// <summary>
    /// 采购订单单DTO
    /// </summary>
    public class POOrderDTO
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 是否审核
        /// </summary>
        public bool approved { get; set; }
        /// <summary>
        /// 机构名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string sup_no { get; set; }
        /// <summary>
        /// 单据金额
        /// </summary>
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        /// <summary>
        /// 操作员姓名
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 制单日期
        /// </summary>
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_manName { get; set; }
        /// <summary>
        /// 订货状态
        /// </summary>
        public string order_status { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { get; set; }
    }
    /// <summary>
    /// 采购进货单查询列定义策略类
    /// </summary>
    public class PIQueryGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Adds the single sheet_amt column when the operator holds hidden, purchase or saleout.
        /// The PO query grid is stricter and ignores saleout.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // This is the only column the class adds, with orderIndex 4 and sortable "1".
            t_sys_grid_column_setting sheet_amt = new t_sys_grid_column_setting() { flag = "PIQueryGrid", field = "sheet_amt", title = "单据金额", width = 93, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" };

            OperGrantService service = new OperGrantService();
            List<PriceGrantType> rights = service.GetPriceRights(operId);
            if (rights.Contains(PriceGrantType.hidden))
            {
                cols.Add(sheet_amt);
            }
            else
            {
                // Either right alone is enough. For example, rights {saleout} show receipt totals
                // here even though PIGridColumnCtrl withholds the purchase-price columns for that
                // operator.
                if (rights.Contains(PriceGrantType.purchase) || rights.Contains(PriceGrantType.saleout))
                {
                    cols.Add(sheet_amt);
                }
            }
        }
    }
    /// <summary>
    /// 采购进货订单查询列定义策略类
    /// </summary>
    public class POQueryGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Same single sheet_amt column under flag POQueryGrid, but only hidden or purchase add it;
        /// rights {saleout} leave order totals off.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            t_sys_grid_column_setting sheet_amt = new t_sys_grid_column_setting() { flag = "POQueryGrid", field = "sheet_amt", title = "单据金额", width = 93, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" };

            OperGrantService service = new OperGrantService();
            List<PriceGrantType> rights = service.GetPriceRights(operId);
            if (rights.Contains(PriceGrantType.hidden))
            {
                cols.Add(sheet_amt);
            }
            else
            {
                if (rights.Contains(PriceGrantType.purchase))
                {
                    cols.Add(sheet_amt);
                }
            }
        }
    }
    /// <summary>
    /// 采购订单选择商品的列表对象定义
    /// </summary>
    public class PISelectItemGridColumnCtrl : IGridColumnCtrl
    {

        /// <summary>
        /// Price columns follow the rights, while the stock column follows HasStockRight
        /// independently. So an operator with no price rights but with the stock right sees only 库存
        /// among these three.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            OperGrantService service = new OperGrantService();
            List<PriceGrantType> rights = service.GetPriceRights(operId);
            // The PI and PO pickers both use flag SelectItemGrid with identical columns, so a
            // change to one class's settings makes the pickers differ unless mirrored.
            t_sys_grid_column_setting jhj
            = new t_sys_grid_column_setting() { flag = "SelectItemGrid", field = "price", title = "进货价", width = 80, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 3, operId = "" };

            t_sys_grid_column_setting lsj
            = new t_sys_grid_column_setting() { flag = "SelectItemGrid", field = "sale_price", title = "零售价", width = 80, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 5, operId = "" };

            // The hidden right adds both prices. Otherwise purchase adds the purchase price and
            // saleout adds the retail price, each on its own.
            if (rights.Contains(PriceGrantType.hidden))
            {
                cols.Add(jhj);
                cols.Add(lsj);
            }
            else
            {
                if (rights.Contains(PriceGrantType.purchase))
                {
                    cols.Add(jhj);
                }
                if (rights.Contains(PriceGrantType.saleout))
                {
                    cols.Add(lsj);
                }

            }
            t_sys_grid_column_setting stock_qty
            = new t_sys_grid_column_setting() { flag = "SelectItemGrid", field = "stock_qty", title = "库存", width = 60, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" };
            // The stock check is a separate call made after the price columns. stock_qty has
            // orderIndex 4, between the purchase price (3) and the retail price (5).
            bool hasStockRight = service.HasStockRight(operId);
            if (hasStockRight)
            {
                cols.Add(stock_qty);
            }
        }
    }
    /// <summary>
    /// 采购订单选择商品的列表对象定义
    /// </summary>
    public class POSelectItemGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Same logic as PISelectItemGridColumnCtrl line for line, including flag SelectItemGrid
        /// and orderIndex values 3, 4 and 5.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            OperGrantService service = new OperGrantService();
            List<PriceGrantType> rights = service.GetPriceRights(operId);
            t_sys_grid_column_setting jhj
            = new t_sys_grid_column_setting() { flag = "SelectItemGrid", field = "price", title = "进货价", width = 80, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 3, operId = "" };
            t_sys_grid_column_setting lsj
            = new t_sys_grid_column_setting() { flag = "SelectItemGrid", field = "sale_price", title = "零售价", width = 80, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 5, operId = "" };

            if (rights.Contains(PriceGrantType.hidden))
            {
                cols.Add(jhj);
                cols.Add(lsj);
            }
            else
            {
                if (rights.Contains(PriceGrantType.purchase))
                {
                    cols.Add(jhj);
                }
                if (rights.Contains(PriceGrantType.saleout))
                {
                    cols.Add(lsj);
                }

            }
            t_sys_grid_column_setting stock_qty
            = new t_sys_grid_column_setting() { flag = "SelectItemGrid", field = "stock_qty", title = "库存", width = 60, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" };
            // As in the PI picker, stock visibility does not depend on any price right.
            bool hasStockRight = service.HasStockRight(operId);
            if (hasStockRight)
            {
                cols.Add(stock_qty);
            }
        }
    }

    /// <summary>
    /// 统计对象PurItemSummaryDTO
    /// </summary>
    public class PurItemSummaryDTO
    {
        /// <summary>
        /// 品类编码
        /// </summary>
        public string clsNo { get; set; }


        /// <summary>
        /// 品类大小
        /// </summary>
        public int level { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public int temp_order_id { get; set; }

        /// <summary>
        /// 品名
        /// </summary>
        public string item_name { get; set; }



        /// <summary>
        /// 货号
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 货品所对应的品类
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 售价
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 进货数量
        /// </summary>
        public decimal? pi_qty { get; set; }

        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? return_qty { get; set; }

        /// <summary>
        /// 进货金额
        /// </summary>
        public decimal? pi_amt { get; set; }

        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? return_amt { get; set; }
        /// <summary>
        /// 赠品数量
        /// </summary>
        public decimal? give_qty { get; set; }
        /// <summary>
        /// 含税金额 SUM(sub_amt_tax)
        /// </summary>
        public decimal? sub_amt_tax { get; set; }

        /// <summary>
        /// 税额 SUM(plus_amt)
        /// </summary>
        public decimal? plus_amt { get; set; }
        /// <summary>
        /// 净数量
        /// </summary>
        public decimal? sub_qty { get; set; }
        /// <summary>
        /// 净金额
        /// </summary>
        public decimal? sub_amt { get; set; }
        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
    }


}
