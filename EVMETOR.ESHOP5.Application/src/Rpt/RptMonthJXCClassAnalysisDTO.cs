using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One row of the monthly stock-movement report grouped by category. Its property names must
    /// match the column aliases of the sum query to be filled.
    /// </summary>
    public class RptMonthJXCClassAnalysisDTO:BaseReportDTO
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
        /// <summary>
        /// 变更前的数量
        /// </summary>
        public decimal? init_qty { get; set; }
        ///<summary>
        ///变更前的金额
        ///</summary>
        public decimal ? init_amt  {get;set;} 
        ///<summary>
        ///变更前的成本金额
        ///</summary>
        public decimal ? init_amt2  {get;set;} 
        ///<summary>
        ///采购数量
        ///</summary>
        public decimal ? pi_qty  {get;set;} 
        ///<summary>
        ///采购金额
        ///</summary>
        public decimal ? pi_amt  {get;set;} 
        ///<summary>
        ///批发数量
        ///</summary>
        public decimal ? so_qty  {get;set;} 
        ///<summary>
        ///批发金额
        ///</summary>
        public decimal ? so_amt  {get;set;} 
        ///<summary>
        ///零售数量
        ///</summary>
        public decimal ? pos_qty  {get;set;} 
        ///<summary>
        ///零售金额
        ///</summary>
        public decimal ? pos_amt  {get;set;} 
        ///<summary>
        ///money
        ///</summary>
        public decimal ? avg_cost_amt  {get;set;} 
        ///<summary>
        ///分公司调入数量
        ///</summary>
        public decimal ? mi_qty  {get;set;} 
        ///<summary>
        ///分公司调入金额
        ///</summary>
        public decimal ? mi_amt  {get;set;} 
        ///<summary>
        ///分公司调出数量
        ///</summary>
        public decimal ? mo_qty  {get;set;} 
        ///<summary>
        ///分公司调出金额
        ///</summary>
        public decimal ? mo_amt  {get;set;} 
        ///<summary>
        ///其它出入库数量
        ///</summary>
        public decimal ? oo_qty  {get;set;} 
        ///<summary>
        ///其它出入库金额
        ///</summary>
        public decimal ? oo_amt  {get;set;} 
        ///<summary>
        ///进销差价调整数量
        ///</summary>
        public decimal ? settle_qty  {get;set;} 
        ///<summary>
        ///进销差价调整金额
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
        public string branch_clsno  {get;set;} 
        ///<summary>
        ///nvarchar
        ///</summary>
        public string branch_clsname  {get;set;} 
        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? nottax_amt { get; set; }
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
        /// Filled from the SUM(mi_cost_amt) alias. It stays null when nothing was summed for the
        /// group.
        /// </summary>
        public decimal? mi_cost_amt { get; set; }
    }
}
