/*
 * Supplies the SQL parameters and the default sort for an item query report, and also a helper
 * that resolves a branch number and a method that changes an item's picture. GetParams turns the
 * conditions into parameters: a prefix match for branch, a substring match for item number, and
 * exact values for class and brand. GetFirstBranchNo starts from the login branch, replaces it
 * with the first granted branch for area logins, and gives way to an explicit branch_no condition.
 * UpdateItemImage loads the item through Repository, sets its picture, saves, and reports success
 * by the affected row count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.PublicComponent;
using System.Security.Cryptography;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class MRptItemQueryAppservice : BasePhoneReportAppService<MRptItemQueryDTO>
    {
        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> listParams = new List<SqlParameter>();

            #region 参数装载
            // 门店编号 或前缀
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % turns the branch into a prefix, e.g. "01" matches "0101" and
                // "0102".
                listParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            // 商品编号 或 前缀
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Wrapped in % on both sides, so "123" matches any item number that contains 123.
                listParams.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            // 商品大类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Class and brand carry no wildcards and match only the exact trimmed value.
                listParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
            }
            // 商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
            }
            #endregion 参数装载

            return listParams;
        }

        /// <summary>
        /// 获取默认排序列，排序使用
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // item_no is the default sort column.
            string defOrderByColumn = "item_no";
            return defOrderByColumn;
        }

        /// <summary>
        /// 机构代码，未传过来时，使用此规则获取
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        private string GetFirstBranchNo(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The login branch is the fallback when no other rule supplies a branch.
            string branchNo = currentBranchNo;
            if (isAreaLogin)
            {
                IOperGrantService grantServ = new OperGrantService();
                // For area logins, the granted branches of the area are read with "0000" as the
                // branch argument; the first one replaces the login branch, and an empty list
                // leaves the login branch as it is.
                List<string> grantBranches = grantServ.GetGrantBranch(string.Empty, "0000", isAreaLogin, currentAreaNo).GrantBranchNoList();
                if (grantBranches.Count > 0)
                {
                    branchNo = grantBranches.FirstOrDefault();
                }
            }
            StringBuilder sqlWhere = new StringBuilder();

            // 门店编号 或前缀
            if (conditions.Keys.Contains("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.AppendFormat(" and b.branch_no like @branch_no ");
                // An explicit branch_no condition overrides both earlier choices and is returned
                // trimmed and without the % that GetParams adds.
                branchNo = conditions["branch_no"].ToObject<string>().Trim();
            }

            return branchNo;
        }

        public bool UpdateItemImage(string item_no, string item_picture)
        {
            bool bResult = true;
            // Exact match on item_no; FirstOrDefault yields null when no item has that number.
            IQueryable<Entity.t_bd_item_info> query = Repository.t_bd_item_info.Where(T => (T.item_no.Equals(item_no)));
            Entity.t_bd_item_info itemInfo = query.FirstOrDefault();
            if (itemInfo != null)
            {
                itemInfo.item_picture = item_picture;
            }

            Repository.Update(itemInfo);

            // Success depends only on the count returned by Save: zero or fewer affected rows
            // gives false.
            int iAffectCount = Repository.Save();
            if (iAffectCount <= 0)
            {
                bResult = false;
            }

            return bResult;
        }
    }

}
