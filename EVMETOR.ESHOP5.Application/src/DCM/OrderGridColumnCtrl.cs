/*
 * Decides which columns each order grid shows for an operator. Each controller first lets the base
 * class process the configured column list. It then appends or removes columns according to the
 * operator's price rights from OperGrantService.GetPriceRights and to system settings. The
 * caller's list is changed in place and nothing is returned. The TI and TO controllers differ only
 * in their grid flag. The DO controller also handles stock, member-price, base-price, produce-date
 * and supplier-name columns.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    
    /// <summary>
    /// Adds the price and sub_amt columns to the TIGrid list when the operator has allow or
    /// hide_price_sale. With neither right, both columns stay out.
    /// </summary>
    public class TIGridColumnCtrl:BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base pass runs first, so the columns appended below come after whatever it
            // leaves in the list.
            base.DealColumnsWithOperRights(operId, cols);

            DOSetting doSetting = new DOSetting();
            OperGrantService operService = new OperGrantService();
            

            t_sys_grid_column_setting buyPrice = new t_sys_grid_column_setting() ;
            t_sys_grid_column_setting buyAmt = new t_sys_grid_column_setting() ;

            // orderIndex 9 and 10 keep price and amount side by side. editable is set to "1" only
            // on the price column.
            buyPrice = new t_sys_grid_column_setting
            {
                flag = "TIGrid",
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

            buyAmt = new t_sys_grid_column_setting
            {
                flag = "TIGrid",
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

            // Both branches add the same pair, so either right is enough. For example, rights
            // {hide_price_sale} add price and sub_amt, while an empty rights list adds neither.
            List<PriceGrantType> priceCols = operService.GetPriceRights(operId);
            //开启：有进价权限 需要显示进价和进价金额
            if (priceCols.Contains(PriceGrantType.allow))
            {
                cols.Add(buyPrice);
                cols.Add(buyAmt);
            }
            else if (priceCols.Contains(PriceGrantType.hide_price_sale))
            {
                //兼容参数：有进价金额权限
                cols.Add(buyPrice);
                cols.Add(buyAmt);
            }
        }
    }

    /// <summary>
    /// Same as TIGridColumnCtrl except that the two columns carry the TOGrid flag.
    /// </summary>
    public class TOGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            DOSetting doSetting = new DOSetting();
            OperGrantService operService = new OperGrantService();


            t_sys_grid_column_setting buyPrice = new t_sys_grid_column_setting();
            t_sys_grid_column_setting buyAmt = new t_sys_grid_column_setting();

            buyPrice = new t_sys_grid_column_setting
            {
                flag = "TOGrid",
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

            buyAmt = new t_sys_grid_column_setting
            {
                flag = "TOGrid",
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

            List<PriceGrantType> priceCols = operService.GetPriceRights(operId);
            //开启：有进价权限 需要显示进价和进价金额
            if (priceCols.Contains(PriceGrantType.allow))
            {
                cols.Add(buyPrice);
                cols.Add(buyAmt);
            }
            else if (priceCols.Contains(PriceGrantType.hide_price_sale))
            {
                //兼容参数：有进价金额权限
                cols.Add(buyPrice);
                cols.Add(buyAmt);
            }
        }
    }

    public class DOGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base pass runs first. dealColumnsWithHiddenParameter may then add produce_date
            // and sup_name. Only after that are the price, stock and member-price columns
            // appended.
            base.DealColumnsWithOperRights(operId, cols);

            dealColumnsWithHiddenParameter(cols);

            DOSetting doSetting = new DOSetting();
            OperGrantService operService = new OperGrantService();
            // All seven settings are built up front, but each one reaches the list only if its
            // check below passes.
            t_sys_grid_column_setting curStock = new t_sys_grid_column_setting
            {
                flag = "DOGrid",
                field = "my_stock",
                title = "当前库存",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 30,
                operId = ""
            };
            t_sys_grid_column_setting targetStock = new t_sys_grid_column_setting
            {
                flag = "DOGrid",
                field = "other_stock",
                title = "目标库存",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 31,
                operId = ""
            };
            // Unlike the TI and TO price columns, editable is empty here and the editor is
            // edNumberFormatSpan. The amount column uses edSubAmtNumber.
            t_sys_grid_column_setting buyPrice = new t_sys_grid_column_setting
            {
                flag = "DOGrid",
                field = "price",
                title = "单价",
                width = 75,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                editable = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            t_sys_grid_column_setting buyAmt = new t_sys_grid_column_setting
            {
                flag = "DOGrid",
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
                orderIndex = 10,
                operId = ""
            };
            t_sys_grid_column_setting taxAmt = new t_sys_grid_column_setting
            {
                flag = "DOGrid",
                field = "tax_amt",
                title = "税额",
                width = 67,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };
            t_sys_grid_column_setting salePrice = new t_sys_grid_column_setting
            {
                flag = "DOGrid",
                field = "sale_price",
                title = "零售价",
                width = 69,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            t_sys_grid_column_setting saleAmt = new t_sys_grid_column_setting
            {
                flag = "DOGrid",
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

            // vip_price sits at orderIndex 29, between the sale columns at 12 and 13 and the stock
            // columns at 30 and 31.
            t_sys_grid_column_setting vipPrice = new t_sys_grid_column_setting
            {
                flag = "DOGrid",
                field = "vip_price",
                title = "会员价",
                width = 69,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 29,
                operId = ""
            };
            ///按权限加载列
            List<PriceGrantType> priceCols = operService.GetPriceRights(operId);
            //开启：有进价权限 需要显示进价和进价金额以及零售价和零售金额
            if (priceCols.Contains(PriceGrantType.allow))
            {
                // With the full price right, the buy group (price, tax_amt, sub_amt) and the sale
                // group (sale_price, sale_total) are added together.
                cols.Add(buyPrice);
                cols.Add(taxAmt);
                cols.Add(buyAmt);

                cols.Add(salePrice);
                cols.Add(saleAmt);
            }
            // The checks below add their own group of columns only when allow has not already
            // added it.
            else if (priceCols.Contains(PriceGrantType.hide_price_sale))//兼容参数：有进价金额权限
            {
                cols.Add(buyPrice);
                cols.Add(taxAmt);
                cols.Add(buyAmt);
            }
            // hide_qty grants the sale group on its own. For example, rights {hide_price_sale,
            // hide_qty} add all five price columns through the two separate checks.
            if (!priceCols.Contains(PriceGrantType.allow) && priceCols.Contains(PriceGrantType.hide_qty))
            {
                cols.Add(salePrice);
                cols.Add(saleAmt);
            }
            // Without allow and without hide_price_buy, a base_price column already in the list is
            // taken out. With rights {hide_qty} only, base_price is removed while sale_price and
            // sale_total are added.
            if (!priceCols.Contains(PriceGrantType.allow) && !priceCols.Contains(PriceGrantType.hide_price_buy))
            {
                var cc = from t in cols where t.field == "base_price" select t;
                if(cc!=null && cc.Count()>0)
                {
                    t_sys_grid_column_setting base_price_col = cc.FirstOrDefault();
                    // Only the first base_price setting found is removed; any further ones stay.
                    cols.Remove(base_price_col);
                }  
            }
          

            // Each stock column needs both the operator's stock right and its own DOSetting
            // switch, so the two columns can be shown independently.
            if (operService.HasStockRight(operId) && doSetting.CurStockDisplay())
            {
                cols.Add(curStock);
            }
            if (operService.HasStockRight(operId) && doSetting.TargetStockDisplay())
            {
                cols.Add(targetStock);
            }

            //参数支持会员价
            if (doSetting.DoSheetVipprice())
            {
                // vip_price depends only on the DOSetting switch, not on any operator right.
                cols.Add(vipPrice);
            }
           
        }
        /// <summary>
        /// Runs before the price and stock columns are added, so it only sees the list as the base
        /// pass left it.
        /// </summary>
        private void dealColumnsWithHiddenParameter(List<t_sys_grid_column_setting> cols)
        {
            DOAppService doService = new DOAppService();
           // produce_date is added only when the system ItemBatch setting returns false and the DO
           // service reports IgnoreItemBatch.
           if (new SysSettingService().ItemBatch() == false && doService.IgnoreItemBatch)
           {
                // The duplicate check passes a new setting holding only flag and field to
                // List.Contains. Whether an existing produce_date column is found therefore
                // depends on how t_sys_grid_column_setting defines equality.
                if (!cols.Contains(new t_sys_grid_column_setting() { flag = "PIGrid", field = "produce_date" }))
                {
                    // This column carries the PIGrid flag, not DOGrid, and sits at orderIndex 15.
                    t_sys_grid_column_setting produceDate = new t_sys_grid_column_setting
                    {
                        flag = "PIGrid",
                        field = "produce_date",
                        title = "生产日期",
                        width = 120,
                        align = "left",
                        halign = "center",
                        formatter = "",
                        editor = "edProduceDate",
                        editable = "1",
                        sortable = "",
                        hidden = "0",
                        checkbox = "",
                        isPrint = "1",
                        styler = "",
                        orderIndex = 15,
                        operId = ""
                    };
                    cols.Add(produceDate);
                }
            }
           // Called whether or not produce_date was added.
           addColumnSaleRate(cols);
        }

        //增加实施 供应商名称 的栏位
        private void addColumnSaleRate(List<t_sys_grid_column_setting> cols)
        {
            // Adds a sup_name column controlled by the add_do_supname system variable rather than
            // by operator rights.
            ISysSettingService svc = new SysSettingService();
            var isShowSupName = svc.ShowSysVarId("add_do_supname");
            // The grid kind is read from the first column, so the list must hold at least one
            // entry. For any flag other than DOGrid, nothing is added.
            string flag = cols[0].flag;
            switch (flag)
            {
                case "DOGrid":
                    t_sys_grid_column_setting col = new t_sys_grid_column_setting
                    {
                        flag = flag,
                        field = "sup_name",
                        title = "供应商名称",
                        width = 100,
                        align = "left",
                        halign = "center",
                        formatter = "",
                        editor = "span", //新增栏位不需要依附权限，权限由前台业务来控制
                        sortable = "",
                        hidden = "0",
                        checkbox = "",
                        isPrint = "1",
                        styler = "",
                        orderIndex = 0,
                        operId = ""
                    };
                    // Finds the largest orderIndex present so far. A null index never wins,
                    // because the lifted > comparison yields false. For example, indexes 3, 15 and
                    // null give maxIndex 15, so sup_name gets 16. Columns that
                    // DealColumnsWithOperRights appends later, such as my_stock at 30, are not yet
                    // in the list and are not counted.
                    int? maxIndex = 0;
                    foreach (t_sys_grid_column_setting c in cols)
                    {
                        if (c.orderIndex > maxIndex && c.orderIndex.HasValue && maxIndex.HasValue)
                        {
                            maxIndex = c.orderIndex.Value;
                        }
                    }
                    col.orderIndex = maxIndex + 1;//新增栏放在最后一列

                    // The column is always built, but it is added only when ShowSysVarId reports
                    // add_do_supname as on.
                    if (isShowSupName) cols.Add(col);
                    break;

            }
        }
    }
}
