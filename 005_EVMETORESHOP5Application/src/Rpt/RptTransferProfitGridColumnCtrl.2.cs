namespace EVMETOR.ESHOP5.Application.Rpt
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;
    using System.Collections.Generic;

    /// <summary>
    ///     表格列控制器
    /// </summary>
    public class RptTransferProfitGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Adds the reduction, original-value and sales-amount columns only when the operator's
        /// price rights include Buyin or Without. Otherwise none of the three appear. cols must
        /// hold at least one entry, because each new column copies cols[0].flag.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<Entity.t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService _grantSrv = new OperGrantService();
            // The field values match the SQL aliases and DTO properties profit_amt, source_amt and
            // sale_amt.
            Entity.t_sys_grid_column_setting t = new Entity.t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "profit_amt",
                title = "让利金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };

            Entity.t_sys_grid_column_setting t1 = new Entity.t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "source_amt",
                title = "原价金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };

            Entity.t_sys_grid_column_setting t2 = new Entity.t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "sale_amt",
                title = "销售金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            var priceRights = _grantSrv.GetPriceRights(operId);//获取单价权限
            if (priceRights.Contains(PriceGrantType.Buyin)) //采购价
            {
                cols.Add(t);
                cols.Add(t1);
                cols.Add(t2);
            }
            else if (priceRights.Contains(PriceGrantType.Without)) //进销差价  不做处理
            {
                cols.Add(t);
                cols.Add(t1);
                cols.Add(t2);
            }
        }
    }
}
