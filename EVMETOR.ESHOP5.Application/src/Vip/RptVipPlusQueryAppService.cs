/*
 * Lists each card's renewal record from t_rm_vip_plusinfo with holder, card type, a derived
 * status, validity dates and renewal name, and can stop a card's renewal. GetSqlString fills three
 * slots: {0} takes user filters inside the inner query, {1} takes branch restrictions inside the
 * join to t_bd_branch_info, and {2} filters the derived card_status in the outer query. GetParams
 * supplies the @ values those filters use. HandleExportDatas turns status codes into labels for
 * exported rows. StopPlus sets the stop flag, which the status expression then reports as code
 * '2'.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 二期新增加-会员卡续费
    /// </summary>
    public class RptVipPlusQueryAppService : BaseReportAppService<RptVipPlusQueryDTO>
    {
        /// <summary>
        /// Gives the card-type list used to restrict which cards the operator may see.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipPlusQueryAppService()
            : base()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Access rules here are checked against the card's home branch, because the branch table
        /// is joined on v.branch_no.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // card_status is '2' when stop_flag is '1', else '1' when end_date has passed, else
            // '0'. A stopped card stays '2' after expiry, and a null end_date gives '0'.
            // card_status exists only as an alias of the derived table, so its filter goes in the
            // outer WHERE {2}. {1} follows the INNER JOIN's ON clause, so cards whose home branch
            // fails it are dropped.
            string tempSql = @"SELECT * FROM (
                                SELECT t.[type_name] as card_type, v.card_id, v.card_no, dbo.fn_getName_Tel_Show('0',v.vip_name) as vip_name, dbo.fn_getName_Tel_Show('1',v.mobile) as mobile, 
	                                CASE WHEN ISNULL(p.stop_flag,'0')='1' THEN '2' WHEN p.end_date<GETDATE() THEN '1' ELSE '0' END AS card_status, 
	                                p.[start_date], p.end_date,p.plus_no,p.limit_consume,
                                    plus_name=case when isnull(p.plus_no,'')='' then '' else (select top 1 plus_name from t_rm_vip_plus where plus_no=p.plus_no) end
                                FROM t_rm_vip_plusinfo p
                                INNER JOIN t_rm_vip_info v ON v.card_id = p.card_id
		                        INNER JOIN t_bd_branch_info b with(nolock) ON v.branch_no = b.branch_no {1}
                                LEFT JOIN t_rm_vip_type t ON v.card_type = t.[type_id]
                                WHERE 1=1 {0}
                            ) a WHERE 1=1 {2}";
            StringBuilder sbWheresql = new StringBuilder();
            StringBuilder sbAreasql = new StringBuilder();
            StringBuilder sbCardStatus = new StringBuilder();
            //会员卡号
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbWheresql.Append(" AND v.card_id LIKE @card_id");
            }
            //IC卡号
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbWheresql.Append(" AND v.card_no LIKE @card_no");
            }
            //会员卡类型
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbWheresql.Append(" AND v.card_type LIKE @card_type");
            }
            //会员卡状态
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                // Removes double quotes, then keeps only digits, commas and single quotes before
                // the text goes into IN. For example, the text "0","2" becomes 0,2.
                string cardStatus = new string(conditions["card_status"].ToObject<string>().Trim().Replace("\"", "").Where(ch => "0123456789,'".IndexOf(ch) >= 0).ToArray());
                sbCardStatus.AppendFormat(" AND card_status IN ({0})", cardStatus);
            }
            //手机号
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sbWheresql.Append(" AND v.mobile LIKE @mobile");
            }
            //只有管理员由可以看到此品牌会员卡消费记录
            if (currentOperId!= "1001")
            {      
                //连锁店
                string grantBranchSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                //营业员只能查询自己发展的客户档案
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // Without a sale_id key, only cards with an empty sale_id match.
                    sbWheresql.Append(conditions.ContainsKey("sale_id") ? " and( v.sale_id = @sale_id ) " : " and( v.sale_id = '' ) ");
                }
                else
                {
                    //取得当前操作员角色对应的可操作会员卡类别
                    string temp = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    //总部
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        //当前登陆帐号角色已经被定义了卡类型管理
                        if (!string.IsNullOrEmpty(temp))
                        {
                            sbWheresql.Append(" and v.card_type in (" + temp + ") ");
                        }
                        else if (!string.IsNullOrEmpty(grantBranchSql))
                        {
                            // Restricts by the card's home branch v.branch_no to the granted
                            // branches.
                            sbAreasql.Append(" AND v.branch_no IN(" + grantBranchSql + ")");
                        }
                        else
                        {
                            // No card types and no granted branches: 1=2 gives an empty result.
                            sbAreasql.Append(" AND 1=2");
                        }
                    }
                    //门店
                    else if (currentBranchNo != "0000")
                    {
                        //当前登陆帐号角色已经被定义了卡类型管理
                        if (!string.IsNullOrEmpty(temp))
                        {
                            sbWheresql.Append(" and v.card_type in (" + temp + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // Needs an IsVipOnly key in the conditions; the indexer throws if the
                            // key is missing.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // grantBranchSql is used as one value with =. The first four
                                // characters of the card's home branch number are checked against
                                // the branches it selects.
                                sbAreasql.Append(" AND ( b.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchSql + " or (trade_type = '1' and branch_no =" + grantBranchSql + ") ) )");
                            }
                            else
                            {//非总部非独立会员店 连锁总部管理所有连锁会员店
                                sbAreasql.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchSql + " or (trade_type = '1' and branch_no =" + grantBranchSql + ") )");
                            }
                        }
                        else
                        {
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                sbAreasql.Append(" AND b.isviponly='0'");
                            }
                            else
                            {
                                sbAreasql.Append(" AND b.isviponly='1'");
                                sbAreasql.Append(" AND b.branch_no IN(" + grantBranchSql + ")");
                            }
                        }
                    }
                }
            }
            // The argument order must stay as filters, then join conditions, then status filter,
            // to match the slot numbers in tempSql.
            string sql = string.Format(tempSql, sbWheresql.ToString(), sbAreasql.ToString(), sbCardStatus.ToString());
            return sql;
        }

        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "card_type,card_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Builds only the parameters the SQL can refer to; card_status goes into the SQL as
            // literal text and needs no parameter.
            System.Collections.Generic.List<SqlParameter> lst = new System.Collections.Generic.List<SqlParameter>();
            //会员卡号
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            //IC卡号
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() +"%"));
            }
            //会员卡类型
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            //手机号
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            //营业员
            if (conditions.ContainsKey("sale_id"))
            {
                // Added whenever the key exists; the SQL uses it only when sale_flag is true for
                // an operator other than "1001".
                lst.Add(new SqlParameter("@sale_id", Convert.ToString(conditions["sale_id"]) ?? ""));
            }
            return lst;
        }

        /// <summary>
        /// 处理导出的数据
        /// </summary>
        /// <param name="lst"></param>
        protected override void HandleExportDatas(List<RptVipPlusQueryDTO> lst)
        {
            // A null or empty list is left alone, and codes other than '0', '1' and '2' keep their
            // value. Only the DTO values change; the query still works with the codes.
            if (lst != null && lst.Count > 0)
            {
                foreach (var item in lst)
                {
                    if ("0".Equals(item.card_status))
                    {
                        item.card_status = "正常";
                    }
                    else if ("1".Equals(item.card_status))
                    {
                        item.card_status = "过期";
                    }
                    else if ("2".Equals(item.card_status))
                    {
                        item.card_status = "终止";
                    }
                }
            }
        }


        /// <summary>
        /// 处理导出Excel的样式字典
        /// </summary>
        /// <param name="dic"></param>
        protected override void HandleExcelColumnStyleDic(Dictionary<string, string> dic)
        {
            // Dictionary.Add throws ArgumentException if cardStatus is already a key.
            dic.Add("cardStatus", string.Empty);
        }

        /// <summary>
        /// 终止续费
        /// </summary>
        /// <param name="cardId"></param>
        /// <returns></returns>
        public bool StopPlus(string cardId)
        {
            // Updates every renewal row of the card. Afterwards the status expression returns '2'
            // for those rows whatever their end_date.
            string sql = @"UPDATE t_rm_vip_plusinfo SET stop_flag = '1', stop_date = GETDATE() WHERE card_id = @card_id";
            // Repository must be a DbContext or the cast throws InvalidCastException. Returns true
            // when at least one row was updated, and false for a card id with no renewal row.
            return ((DbContext)Repository).Database.ExecuteSqlCommand(sql, new SqlParameter("@card_id", cardId)) > 0;
        }
    }

    /// <summary>
    /// Property names match the column aliases of the SELECT. card_status holds a code from the
    /// query, and a label after HandleExportDatas.
    /// </summary>
    public class RptVipPlusQueryDTO : BaseReportDTO
    {
        public string card_type { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string mobile { get; set; }
        public string card_status { get; set; }
        public DateTime? start_date { get; set; }
        public DateTime? end_date { get; set; }
        public string plus_name { get; set; }
        /// <summary>
        /// Read straight from t_rm_vip_plusinfo without conversion.
        /// </summary>
        public decimal? limit_consume { get; set; }

    }

}
