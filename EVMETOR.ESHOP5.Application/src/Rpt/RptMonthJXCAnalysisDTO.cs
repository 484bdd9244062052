using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One row of the monthly stock-movement report grouped by product category, also used as the
    /// row type of the big-class report service. Property names must match the column aliases
    /// produced by the report query, because the aliases are what bind to these properties.
    /// </summary>
    public class RptMonthJXCAnalysisDTO:BaseReportDTO
    {
        ///<summary>
        ///int
        ///</summary>
        public string branch_no  {get;set;} 
        ///<summary>
        ///nvarchar
        ///</summary>
        public string branch_name  {get;set;} 
        ///<summary>
        ///nvarchar
        ///</summary>
        public string item_clsno  {get;set;} 
        ///<summary>
        ///nvarchar
        ///</summary>
        public string item_clsname  {get;set;} 
        ///<summary>
        ///nvarchar
        ///</summary>
        public string item_no  {get;set;} 
        ///<summary>
        ///nvarchar
        ///</summary>
        public string item_name  {get;set;} 
        ///<summary>
        ///money
        ///</summary>
        public decimal ? init_qty  {get;set;} 
        ///<summary>
        ///金额
        ///</summary>
        public decimal ? init_amt  {get;set;} 
        ///<summary>
        ///收货成本金额
        ///</summary>
        public decimal ? init_amt2  {get;set;} 
        ///<summary>
        ///money
        ///</summary>
        public decimal ? pi_qty  {get;set;} 
        ///<summary>
        ///金额
        ///</summary>
        public decimal ? pi_amt  {get;set;} 
        ///<summary>
        ///money
        ///</summary>
        public decimal ? so_qty  {get;set;} 
        ///<summary>
        ///金额
        ///</summary>
        public decimal ? so_amt  {get;set;} 
        ///<summary>
        ///money
        ///</summary>
        public decimal ? pos_qty  {get;set;} 
        ///<summary>
        ///金额
        ///</summary>
        public decimal ? pos_amt  {get;set;} 
        ///<summary>
        ///money
        ///</summary>
        public decimal ? avg_cost_amt  {get;set;} 
        ///<summary>
        ///money
        ///</summary>
        public decimal ? mi_qty  {get;set;} 
        ///<summary>
        ///金额
        ///</summary>
        public decimal ? mi_amt  {get;set;} 
        ///<summary>
        ///money
        ///</summary>
        public decimal ? mo_qty  {get;set;} 
        ///<summary>
        ///金额
        ///</summary>
        public decimal ? mo_amt  {get;set;} 
        ///<summary>
        ///money
        ///</summary>
        public decimal ? oo_qty  {get;set;} 
        ///<summary>
        ///金额
        ///</summary>
        public decimal ? oo_amt  {get;set;} 
        ///<summary>
        ///money
        ///</summary>
        public decimal ? settle_qty  {get;set;} 
        ///<summary>
        ///金额
        ///</summary>
        public decimal ? settle_amt  {get;set;} 
        ///<summary>
        ///零售成本金额
        ///</summary>
        public decimal ? settle_amt2  {get;set;} 
        ///<summary>
        ///money
        ///</summary>
        public decimal ? cost_change_amt  {get;set;} 
        ///<summary>
        ///money
        ///</summary>
        public decimal ? avg_profit_amt  {get;set;} 
        ///<summary>
        ///varchar
        ///</summary>
        public string item_sup_flag  {get;set;} 
        ///<summary>
        ///varchar
        ///</summary>
        public string branch_clsno  {get;set;} 
        ///<summary>
        ///nvarchar
        ///</summary>
        public string branch_clsname  {get;set;} 
        ///<summary>
        ///nvarchar
        ///</summary>
        public string pro_code1  {get;set;} 
        ///<summary>
        ///nvarchar
        ///</summary>
        public string pro_code2  {get;set;} 
        ///<summary>
        ///nvarchar
        ///</summary>
        public string pro_code3  {get;set;} 
        ///<summary>
        ///nvarchar
        ///</summary>
        public string pro_code4  {get;set;} 
        ///<summary>
        ///nvarchar
        ///</summary>
        public string pro_code5  {get;set;} 
        ///<summary>
        ///nvarchar
        ///</summary>
        public string pro_code6  {get;set;} 
        ///<summary>
        ///varchar
        ///</summary>
        public string year_no  {get;set;} 
        ///<summary>
        ///nvarchar
        ///</summary>
        public string season_name  {get;set;} 
        ///<summary>
        ///nvarchar
        ///</summary>
        public string brand  {get;set;} 
        ///<summary>
        ///nvarchar
        ///</summary>
        public string brandname  {get;set;} 
        ///<summary>
        ///nvarchar
        ///</summary>
        public string main_supcust  {get;set;} 
        ///<summary>
        ///nvarchar
        ///</summary>
        public string sup_name  {get;set;} 
        ///<summary>
        ///money
        ///</summary>
        public decimal ? nottax_amt  {get;set;}
        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? pi_nottax_amt { get; set; }
        /// <summary>
        /// 调出成本金额
        /// </summary>
        public decimal? mo_cost_amt { get; set; }
        /// <summary>
        /// 其他成本金额
        /// </summary>
        public decimal? oo_cost_amt { get; set; }
        /// <summary>
        /// 进销差价金额
        /// </summary>
        public decimal? diff_cost_amt { get; set; }
        /// <summary>
        /// Nothing in the sum list fills this, so it is only set when the query itself selects an
        /// item_size column; otherwise it stays null.
        /// </summary>
        public string item_size { get; set; }
        public string unit_no { get; set; }

        /// <summary>
        /// Filled from the SUM(mi_cost_amt) alias. Like every amount here it is nullable, so a
        /// group with no matching rows comes back null rather than zero.
        /// </summary>
        public decimal? mi_cost_amt { get; set; }
        /// <summary>
        /// The aggregate list does not sum this column, so it holds a value only when the query
        /// selects it directly.
        /// </summary>
        public string item_subno { get; set; }
    }
}
