/*
 * Builds the report query for counter-item settings and saves new counter ids onto branch price
 * rows. GetSqlString appends the caller's filters, a branch-authorization clause and a price
 * data-grant clause to the base query from GetQueryStr, then joins them behind one WHERE.
 * SaveCounterItemSet reads "branch|item" keys, sets counter_id on the matching t_pc_branch_price
 * rows, and commits them all with a single SaveChanges.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class RmCounterItemSetAppService : BaseReportAppService<RmCounterItemSetDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var _branchSrv = new BranchService();
            StringBuilder sb = new StringBuilder();
            sb.Append(GetQueryStr());
            // Every fragment added to this builder begins with " AND", so the builder can be
            // joined behind "Where 1=1" at the end.
            StringBuilder stringBuilderWhere = new StringBuilder();
            stringBuilderWhere.Append(GetWhereArg(conditions));

            //2020-09-17 除管理员角色外，其他角色登录，根据角色的门店授权信息进行权限校验
            //2021.01.11 新增门店管理查看代销门店的商品作业
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch restriction. Every other operator gets one of three
            // branch clauses, picked by currentBranchNo and isAreaLogin.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")//门店登录
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        //当前门店是前置仓
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // grantBranch is put straight into the SQL, so it must already be a
                            // valid SQL literal. This clause keeps branches whose branch_header
                            // equals it, plus trade_type '1' branches whose own branch_no equals
                            // it.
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
                        // "AND 1=2" is never true, so an operator with no branch grant gets an
                        // empty result instead of every branch.
                        stringBuilderWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)//区域管理员
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Here grantBranch sits inside IN(...), so it may be a comma-separated
                        // list. It is matched against the first four characters of branch_no.
                        stringBuilderWhere.Append($" AND left(bi.branch_no,4) IN({grantBranch})");
                        //排除代销门店
                        stringBuilderWhere.Append(" AND left(bi.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                     
                    }
                    else
                        stringBuilderWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000") //门店管理员-总部选择了具体门店
                {
                    // This case is reached only when isAreaLogin is false. grantBranch only
                    // decides between the exclusion filter and an empty result; its value does not
                    // appear in the SQL.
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
            // CheckDataGrant runs even when price authorization is off, but its outputs are used
            // only inside the usePriceGrant block.
            var blDataPriceGrant = CheckDataGrant(currentOperId, out dataRightType, out grantValue);
            if (usePriceGrant)
            {
                if (blDataPriceGrant)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        // If the setting "brand_one_level_6bit" is "1", the whole item_brand is
                        // compared. Otherwise its first two or first one characters are compared,
                        // so brand "0312" passes with grant '03'.
                        var is6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (is6bit == "1")
                        {
                            stringBuilderWhere.AppendFormat(" AND (t.item_brand  IN({0})) ", grantValue);
                        }
                        else
                        {
                            stringBuilderWhere.AppendFormat(" AND (left(t.item_brand ,2) IN({0}) OR  left(t.item_brand ,1) IN({0})) ", grantValue);
                        }
                    }
                    else if (dataRightType == DataRightType.Class)
                    {
                        // Class grants match on prefixes, so class "1205" passes with grant '12'
                        // or '1'.
                        stringBuilderWhere.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", grantValue);
                    }
                }
                else
                {
                    stringBuilderWhere.Append(" AND 1=2");
                }
            }

            // If no fragment was added, for example operator 1001 with no conditions and price
            // authorization off, no WHERE clause is emitted.
            string whereString = stringBuilderWhere.Length > 0
                   ? string.Format("Where 1=1 {0}", stringBuilderWhere.ToString())
                   : "";
            sb.Append(whereString);
            var sql = sb.ToString();
            return sql;
        }

        public bool SaveCounterItemSet(SaveCounterItemSetModel model)
        {
            bool bresult = true;
            var branch_item_list = new List<t_pc_branch_price>();
            foreach (var item in model.branch_item_list)
            {
                // Each entry must hold '|'. The text before it is the branch and the text after it
                // is the item, both trimmed. An entry without '|' throws on arr[1].
                var arr = item.Split('|');
                var itemNo = arr[1].Trim();
                var branchNo = arr[0].Trim();
                var existsList = this.Repository.t_pc_branch_price.Where(a => a.branch_no == branchNo && a.item_no == itemNo).ToList();
                // Only the first matching row is updated. Entries with no matching row are skipped
                // silently.
                var item_p = this.Repository.t_pc_branch_price.Where(a => a.branch_no == branchNo && a.item_no == itemNo).FirstOrDefault();
                if (item_p != null)
                {
                    item_p.counter_id = model.new_counter_id;
                    this.Repository.Update(item_p);
                }
            }
            var result = this.Repository.SaveChanges();
            // The method returns true when at least one row was saved. If no row was affected, for
            // example when no entry matched, it throws instead.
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
}
