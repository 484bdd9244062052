using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract.Service;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Sys.Contract.Service;
using EVMETOR.ESHOP5.Domain.Sys.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RmCounterItemSetAppService : BaseReportAppService<RmCounterItemSetDTO>
    {
        /// <summary>
        /// Builds the base query and a WHERE made of " AND ..." fragments. Branch rights and
        /// price-data rights are added after the user filters, so they always narrow the result.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var _branchSrv = new BranchService();
            StringBuilder sb = new StringBuilder();
            sb.Append(GetQueryStr());
            StringBuilder stringBuilderWhere = new StringBuilder();
            stringBuilderWhere.Append(GetWhereArg(conditions));

            //2020-09-17 除管理员角色外，其他角色登录，根据角色的门店授权信息进行权限校验
            //2021.01.11 新增门店管理查看代销门店的商品作业
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch restriction. Every other operator is limited by the
            // granted branches below.
            if (currentOperId != "1001")
            {
                // grantBranch goes into the SQL text as is. Here it is compared with "=", so it
                // must be a single value already in SQL literal form.
                if (currentBranchNo != "0000")//门店登录
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        //当前门店是前置仓
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // For a header branch, rows belong either to branches under this
                            // header or to a trade type '1' branch with the granted number.
                            stringBuilderWhere.Append($" AND (bi.branch_header = {grantBranch} or (bi.trade_type = '1' and bi.branch_no ={grantBranch}) )");
                        }
                        else
                        {
                            //把当前门店下的代销门店也查出来
                            stringBuilderWhere.Append($" AND left(bi.branch_no,4)={grantBranch}");
                        }

                    }
                    else
                    {
                        // With no granted branch, "1=2" keeps the query valid but returns no rows.
                        stringBuilderWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)//区域管理员
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Here grantBranch is used inside IN(...), so it must be a comma-separated
                        // list of SQL literals.
                        stringBuilderWhere.Append($" AND left(bi.branch_no,4) IN({grantBranch})");
                        //排除代销门店
                        stringBuilderWhere.Append(" AND left(bi.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                     
                    }
                    else
                        stringBuilderWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000") //门店管理员-总部选择了具体门店
                {
                    // A non-empty grant is required. Branches with a header other than "0000" and
                    // trade type '1' branches are then excluded.
                    if (!string.IsNullOrEmpty(grantBranch))
                        stringBuilderWhere.Append($" AND left(bi.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");//排除前置仓和代销门店
                    else
                        stringBuilderWhere.Append(" AND 1=2");
                }
            }


            //当前登录用户的角色有商品的价格数据权限
            DataRightType dataRightType;
            string grantValue;
            var usePriceGrant = UsePriceDataAuthorization();
            var blDataPriceGrant = CheckDataGrant(currentOperId, out dataRightType, out grantValue);
            // Price-data rights only apply when the system uses them. When they are on and the
            // user has no grant, "1=2" empties the result.
            if (usePriceGrant)
            {
                if (blDataPriceGrant)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        var is6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (is6bit == "1")
                        {
                            // With the six-character brand setting on, brands must match a granted
                            // value exactly.
                            stringBuilderWhere.AppendFormat(" AND (t.item_brand  IN({0})) ", grantValue);
                        }
                        else
                        {
                            // Otherwise a brand matches when its first two or first one characters
                            // are granted, e.g. brand "A3x" passes with grant 'A3' or 'A'.
                            // grantValue is read as an IN list.
                            stringBuilderWhere.AppendFormat(" AND (left(t.item_brand ,2) IN({0}) OR  left(t.item_brand ,1) IN({0})) ", grantValue);
                        }
                    }
                    else if (dataRightType == DataRightType.Class)
                    {
                        // Class rights use the same two-or-one character prefix match on the class
                        // number.
                        stringBuilderWhere.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", grantValue);
                    }
                }
                else
                {
                    stringBuilderWhere.Append(" AND 1=2");
                }
            }

            // "1=1" lets every fragment start with AND. With no fragments at all, the query has no
            // WHERE.
            string whereString = stringBuilderWhere.Length > 0
                   ? string.Format("Where 1=1 {0}", stringBuilderWhere.ToString())
                   : "";
            sb.Append(whereString);
            var sql = sb.ToString();
            return sql;
        }
        private static string GetQueryStr()
        {
            StringBuilder sb = new StringBuilder();
            string defaultCounterID, defaultCounterName;
            defaultCounterID = ((int)EConstVal.DEFAULT_NULL).ToString();
            defaultCounterName = EConstVal.DEFAULT_NULL.GetDescription();
            // A counter id equal to DEFAULT_NULL's number shows that value's description instead
            // of the counter table's name. The column names here must match the
            // RmCounterItemSetDTO properties.
            sb.Append($@" SELECT tb.branch_no,bi.branch_name,t.item_no,t.item_name,t.item_clsno,c.item_clsname,
                     t.item_brand,b.item_brandname,tb.counter_id,
                     (CASE WHEN tb.counter_id='{defaultCounterID}' THEN '{defaultCounterName}' ELSE  rm.counter_name END ) AS counter_name
                     FROM  t_pc_branch_price tb
                     LEFT JOIN t_im_branch_stock s with(nolock) on tb.item_no=s.item_no and tb.branch_no=left(s.branch_no,4)
                     LEFT JOIN t_bd_item_info t ON t.item_no=tb.item_no
                     LEFT JOIN t_bd_branch_info bi ON bi.branch_no=tb.branch_no
                     LEFT JOIN t_bd_item_cls c ON c.item_clsno=t.item_clsno
                     LEFT JOIN dbo.t_bd_item_brand b ON b.item_brand=t.item_brand
                     LEFT JOIN t_rm_counter rm ON rm.counter_id=tb.counter_id  
				      ");
            return sb.ToString();
        }
        private string GetWhereArg(Dictionary<string, JToken> conditions)
        {
            StringBuilder sb = new StringBuilder();
            //1 条件
            // counter_id item_clsno item_brand branch_no
            if (conditions.ContainsKey("counter_id") && !string.IsNullOrEmpty(conditions["counter_id"].ToObject<string>().Trim()))
            {
                // The DEFAULT_SELECT value means "all" and adds no filter. slt_season below
                // follows the same rule.
                if (conditions["counter_id"].ToObject<string>().Trim() != ((int)(EConstVal.DEFAULT_SELECT)).ToString())
                {
                    sb.Append(" and tb.counter_id =@counter_id");
                }
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" and t.item_clsno =@item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" and t.item_brand =@item_brand");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" and tb.branch_no =@branch_no");
            }
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                // Because stock is LEFT JOINed, this also drops products with no stock row, since
                // NULL <> 0 is not true.
                sb.Append(" AND s.stock_qty <> 0");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // A prefix match: GetParams adds the trailing '%'.
                sb.Append(" AND t.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("slt_year") && !string.IsNullOrEmpty(conditions["slt_year"].ToObject<string>().Trim()))
            {
                sb.Append(" and t.year_no =@slt_year");
            }
            if (conditions.ContainsKey("slt_season") && !string.IsNullOrEmpty(conditions["slt_season"].ToObject<string>().Trim()))
            {
                if (conditions["slt_season"].ToObject<string>().Trim() != ((int)(EConstVal.DEFAULT_SELECT)).ToString())
                {
                    sb.Append(" and t.season_no =@slt_season");
                }
            }

            return sb.ToString();
        }

        protected override string GetSumSqlString()
        {
            return "";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        /// <summary>
        /// 把参数传进来，在上面的查询语句中，做了动态拼接
        /// sql语句的动态拼接，一定要用此方法传进去，方法内部做了防sql注入
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parms = new List<SqlParameter>();
            string piValue = "";//条件的值
            #region 获取查询条件

            if (conditions.ContainsKey("counter_id") && !string.IsNullOrEmpty(conditions["counter_id"].ToObject<string>().Trim()))
            {
                if (conditions["counter_id"].ToObject<string>().Trim() != ((int)(EConstVal.DEFAULT_SELECT)).ToString())
                {
                    piValue = conditions["counter_id"].ToObject<string>().Trim();
                    parms.Add(new SqlParameter("@counter_id", piValue));
                }
            }
            piValue = "";
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                piValue = conditions["item_clsno"].ToObject<string>().Trim();
                parms.Add(new SqlParameter("@item_clsno", piValue));
            }
            piValue = "";
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                piValue = conditions["item_brand"].ToObject<string>().Trim();
                parms.Add(new SqlParameter("@item_brand", piValue));
            }
            piValue = "";
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                piValue = conditions["branch_no"].ToObject<string>().Trim();
                parms.Add(new SqlParameter("@branch_no", piValue));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // For example, "1234" becomes "1234%".
                piValue = conditions["item_no"].ToObject<string>().Trim() + "%";
                parms.Add(new SqlParameter("@item_no", piValue));
            }
            piValue = "";
            if (conditions.ContainsKey("slt_year") && !string.IsNullOrEmpty(conditions["slt_year"].ToObject<string>().Trim()))
            {
                piValue = conditions["slt_year"].ToObject<string>().Trim();
                parms.Add(new SqlParameter("@slt_year", piValue));
            }
            piValue = "";
            if (conditions.ContainsKey("slt_season") && !string.IsNullOrEmpty(conditions["slt_season"].ToObject<string>().Trim()))
            {
                if (conditions["slt_season"].ToObject<string>().Trim() != ((int)(EConstVal.DEFAULT_SELECT)).ToString())
                {
                    piValue = conditions["slt_season"].ToObject<string>().Trim();
                    parms.Add(new SqlParameter("@slt_season", piValue));
                }
            }
            #endregion
            return parms;
        }

        /// <summary>
        /// Each entry is "branch|item". An entry without '|' throws on arr[1]. Pairs with no branch
        /// price row are skipped. All changes are saved at once.
        /// </summary>
        public bool SaveCounterItemSet(SaveCounterItemSetModel model)
        {
            bool bresult = true;
            var branch_item_list = new List<t_pc_branch_price>();
            foreach (var item in model.branch_item_list)
            {
                var arr = item.Split('|');
                var itemNo = arr[1].Trim();
                var branchNo = arr[0].Trim();
                var existsList = this.Repository.t_pc_branch_price.Where(a => a.branch_no == branchNo && a.item_no == itemNo).ToList();
                var item_p = this.Repository.t_pc_branch_price.Where(a => a.branch_no == branchNo && a.item_no == itemNo).FirstOrDefault();
                if (item_p != null)
                {
                    item_p.counter_id = model.new_counter_id;
                    this.Repository.Update(item_p);
                }
            }
            var result = this.Repository.SaveChanges();
            // The method never returns false. When the save reports no affected rows, including
            // for an empty or fully unmatched list, it throws instead.
            if (result < 1)
            {
                bresult = false;
                throw new Exception("影响记录数为0");
            }
            else
            {
                return bresult;
            }
        }
    }
    public class RmCounterItemSetDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string counter_id { get; set; }
        public string counter_name { get; set; }
    }
    public class SaveCounterItemSetModel
    {
        public string new_counter_id { get; set; }
        public List<string> branch_item_list { get; set; }
    }
    public class BranchItemArray
    {
        public string branch_no { get; set; }
        public string item_no { get; set; }
    }
}
