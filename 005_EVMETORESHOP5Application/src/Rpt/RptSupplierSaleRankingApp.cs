using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core.Contract;
using EVMETOR.ESHOP5.Domain.Core.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSupplierSaleRankingSumAppService : BaseReportAppService<RptSupplierSaleRankingSumDTO>
    {
        public override void DtbHanddler(List<RptSupplierSaleRankingSumDTO> ret, Dictionary<string, JToken> conditions
            , string currentOperId, string currentBranchNo
            , string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            if (ret != null && ret.Count > 0)
            {
                var dt = QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
                int qty = 0;
                decimal amt = 0;
                if (dt != null && dt.Rows.Count > 0)
                {
                    var dr = dt.Rows[0];
                    qty = SIConverter.TryInt(dr["sale_qty"]);
                    amt = SIConverter.TryDec(dr["sale_amt"]);
                }
                foreach (var rec in ret)
                {
                    rec.qty_rate = qty!=0 ? rec.sale_qty / qty : 0;
                    rec.sale_amt_rate = amt != 0 ? rec.sale_amt / amt : 0;
                }
            }
        }

        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profitamt) AS avg_profitamt,(case SUM(sale_amt) when 0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end) as avg_rate";
        }

        protected override string GetDefaultSort()
        {
            return "main_supcust";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            List<SqlParameter> ll = new List<SqlParameter>();

            var beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? fixedbeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (fixedbeginDate.HasValue)
                    beginDate = fixedbeginDate.Value;
            }
            ll.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? fixedEndDate = conditions["endDate"].ToObject<DateTime?>();
                if (fixedEndDate.HasValue)
                {
                    if (DateTime.Compare(fixedEndDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        endDate = time.Value;
                    else
                        endDate = fixedEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
            }
            ll.Add(new SqlParameter("@endDate", endDate));


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                ll.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
                ll.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                ll.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
                ll.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
                ll.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
                ll.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));

            return ll;
        }
    }
    public class RptSupplierSaleRankingSumDTO : BaseReportDTO
    {
        public string main_supcust { get; set; }
        public string sup_name { get; set; }
        public string sale_wayname { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? avg_cost_amt { get; set; }
        public decimal? avg_profitamt { get; set; }
        public decimal? avg_rate { get; set; }
        public decimal? qty_rate { get; set; }
        public decimal? sale_amt_rate { get; set; }
        
    }

    public class RptSupplierSaleRankingGridColumnCtrl : EVMETOR.ESHOP5.Application.BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            var service = new Domain.Admin.Implement.OperGrantService();
             
            var sale_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "sale_amt",
                title = "销售金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };
            var sale_amt_rate = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "sale_amt_rate",
                title = "金额占比",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };

            var avg_cost_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "avg_cost_amt",
                title = "销售成本",
                width = 79,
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

            var avg_profitamt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "avg_profitamt",
                title = "毛利",
                width = 79,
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

            var avg_rate = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "avg_rate",
                title = "毛利率",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };

            var rights = service.GetPriceRights(operId);
            if (rights.Contains(PriceGrantType.ShowAll))//看全部
            {
                cols.Add(sale_amt);
                cols.Add(sale_amt_rate);
                if (cols[0].flag == "RptSupplierSaleRankingSum")
                    cols.Add(avg_cost_amt);
                cols.Add(avg_profitamt);
                cols.Add(avg_rate); 
                return;
            }
            if(rights.Contains(PriceGrantType.ShowSaleOnly))//只看销售
            {
                cols.Add(sale_amt);
                cols.Add(sale_amt_rate);
            }
            if (rights.Contains(PriceGrantType.ShowCostOnly))//只看成本
            { 
                if (cols[0].flag == "RptSupplierSaleRankingSum")
                    cols.Add(avg_cost_amt); 
                cols.Add(avg_profitamt);
                cols.Add(avg_rate); 
            }
        }
    }
}
