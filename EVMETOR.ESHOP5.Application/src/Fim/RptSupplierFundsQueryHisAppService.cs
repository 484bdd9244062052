/*
 * Builds the supplier payment history report from t_fm_recpay_flow_his joined to
 * t_bd_supcust_info. GetSqlString produces the detail query and writes each optional filter as a
 * named placeholder. GetParams builds a SqlParameter for each placeholder from the same condition
 * keys, so both methods must test a key the same way or the query would name a parameter that was
 * never supplied. GetSumSqlString sets the totals columns, GetDefaultSort orders rows by supplier
 * code, and RptSupplierFundsQueryHisDTO holds one result row by column name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Holds no state: every override builds its output only from its arguments and fixed text.
    /// </summary>
    public class RptSupplierFundsQueryHisAppService : BaseReportAppService<RptSupplierFundsQueryHisDTO>
    {
        /// <summary>
        /// 供应商资金往来（历史）报表，查询明细SQL语句
        /// </summary>
        /// <param name="conditions"></param>供应商资金往来 报表，查询明细条件(开始时间，结束时间，仓库号码，职员号码，文本框说明)
        /// <param name="currentOperId"></param>当前操作员编码
        /// <param name="currentBranchNo"></param>当前仓库编码
        /// <param name="currentBranchTradeType"></param>当前仓库类型
        /// <param name="isAreaLogin"></param>是否为门店登录
        /// <param name="currentAreaNo"></param>当前门店编码
        /// <returns></returns>

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The {0} marker receives the WHERE clause built below through string.Format, and the
            // two tables are joined in that clause rather than with JOIN syntax. no_pay_amt counts
            // a null already_amt2 as zero, so should 100, already 60 and a null discount give 40.
            // stock_amt sums quantity times average cost over the items whose main supplier is
            // this row's supplier.
            string sqlStr = @" 
                             SELECT supcust.supcust_no, --编码  
                                 supcust.sup_name,  --名称 
                                 recpay.should_amt,   ---应付
                                 recpay.already_amt, --已付  
                                 recpay.sheet_amt,   
                                 isnull(recpay.should_amt2,0) should_amt2, ---  
                                 isnull(recpay.already_amt2,0) already_amt2,  ---优惠  
                                 supcust.region_no,   
                                 recpay.voucher_no, ---单号  
                                 recpay.oper_date,   
                                 recpay.acc_date, ---结算日期  
                                 recpay.pay_date,--最后付款日期
                                 recpay.memo,
                               ( recpay.should_amt- recpay.already_amt-isnull(recpay.already_amt2,0)) as no_pay_amt,
                                 stock_amt=(select sum(stock_qty*avg_cost) from t_im_branch_stock 
                                             where item_no in (select item_no from t_bd_item_info where main_supcust=supcust.supcust_no))  ---库存金额
                            FROM t_fm_recpay_flow_his as recpay,   
                                 t_bd_supcust_info as supcust   
                      {0}";
            StringBuilder sqlWhereBuilder = new StringBuilder();
            //表关系
            sqlWhereBuilder.Append(@" AND  recpay.supcust_no = supcust.supcust_no");


            /**付款**/
            sqlWhereBuilder.Append(@" AND recpay.pay_type = -1");

            /** 供应商全部并且单据状态为有效**/
            sqlWhereBuilder.Append(@" AND supcust.supcust_flag = 'S'");

            // A placeholder is added only when its key is present and its text is not blank, and
            // GetParams repeats exactly this test, so each name written here gets a matching
            // parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhereBuilder.Append(" AND recpay.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhereBuilder.Append(" AND recpay.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams adds a trailing % to @branch_no, so this is a prefix match on the
                // branch number or on the four voucher characters starting at position 3. A null
                // branch_no is compared as empty, so such a row can match only through its voucher
                // number.
                sqlWhereBuilder.Append(" AND (isnull(recpay.branch_no,'') like @branch_no or SUBSTRING(recpay.voucher_no,3,4) like @branch_no)");
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sqlWhereBuilder.Append(" AND recpay.supcust_no = @sup_no");
            }
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                // GetParams adds a trailing % to @memo, so this matches memos that start with the
                // entered text.
                sqlWhereBuilder.Append(" AND recpay.memo LIKE @memo");
            }
            // The fixed conditions above always leave the builder non-empty, so a WHERE clause is
            // always produced, and 1=1 lets every appended condition begin with AND.
            string whereSql = sqlWhereBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhereBuilder.ToString()) : "";
            string sql = string.Format(sqlStr, whereSql);
            return sql;
        }

        /// <summary>
        /// 返回合计字段的Sql语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Each summed name is an output column of the detail select, so renaming one of those
            // aliases needs the same change here.
            return "SUM(should_amt) AS should_amt,SUM(already_amt) AS already_amt,SUM(already_amt2) AS already_amt2,\r\n" +
                           "                     SUM(no_pay_amt) AS no_pay_amt";
        }

        protected override string GetDefaultSort()
        {
            return "supcust_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Mirrors the condition tests in GetSqlString, so only keys that produced a
            // placeholder get a parameter.
            List<SqlParameter> paraList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = (conditions["beginDate"].ToObject<DateTime?>());
                // When the value converts to null, the fixed early default is used instead of
                // dropping the parameter, because the placeholder is already in the SQL.
                DateTime dBeginDate = new DateTime(1900, 1, 1, 00, 00, 00);
                if (beginDate != null)
                {
                    dBeginDate = beginDate.Value;
                }
                paraList.Add(new SqlParameter("@beginDate", dBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = (conditions["endDate"].ToObject<DateTime?>());
                DateTime dEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later uses the supplied time, when there is one, as
                    // the upper bound. Otherwise the bound moves to 23:59:59 of the end day so the
                    // whole day is included, so day D becomes D 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        dEndDate = time.Value;
                    else
                        dEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                paraList.Add(new SqlParameter("@endDate", dEndDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The appended % turns the trimmed branch number into a prefix pattern for the
                // LIKE tests.
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@memo", conditions["memo"].ToObject<string>().Trim() + "%"));
            }
            return paraList;
        }
    }
    /// <summary>
    /// One report row: property names match the select's column aliases, and the three date
    /// properties are written through EvmetorDateTimeConverter when Json.NET serializes them.
    /// </summary>
    public class RptSupplierFundsQueryHisDTO : BaseReportDTO
    {
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string voucher_no { get; set; }

        public decimal? should_amt { get; set; }
        public decimal? already_amt { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal? already_amt2 { get; set; }
        /// <summary>
        /// 未付余额
        /// </summary>
        public decimal? no_pay_amt { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? acc_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }
        public string memo { get; set; }
    }
}
