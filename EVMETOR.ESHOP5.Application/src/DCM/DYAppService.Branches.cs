/*
 * Lists branches for selection and checks whether a branch has stopped selling an item.
 * QueryBranches takes the filters from CreateBranchWhereExpression and adds trade-type and
 * login-branch filters. It then left-joins each branch to its apply branch to get that branch's
 * number and name, and can page the result by id. IsOutOfGoods reads the price record for one
 * branch and item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DYAppService : BaseFSBusinessAppService<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        public List<BranchDTO> QueryBranches(bool isArea, string areaNo, Dictionary<string, object> queryParams, int? pageIndex, int? pageSize, out int total)
        {
            total = 1;
            var expList = this.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            // A missing key gives an empty string. This value is cast straight to string, while
            // paramType below must offer ToObject<string>(), as a JSON token does.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";
            string paramType = queryParams.ContainsKey("paramType") ? ((dynamic)queryParams["paramType"]).ToObject<string>() : "";
            if (!string.IsNullOrEmpty(paramType))
            {
                // A branch matches when its trade_type appears anywhere inside paramType as a
                // substring, so paramType can hold several codes.
                expList.Add(e => paramType.Contains(e.trade_type));
                var useBranchHierarchy = _sysSetSrv.GetSystemValByVarId("hbranch_for_goods", "0") == "1";
                // The login branch is left out only when a trade type is given, the query is not
                // by area, and the hbranch_for_goods setting is not "1" (its default is "0").
                if (!isArea && !useBranchHierarchy)
                {
                    expList.Add(e => e.branch_no != loginBranchNo);
                }
            }
            var dataSource0 = this.Repository.Query<t_bd_branch_info, string>(expList, e => e.branch_clsno, true);
            var dataSource = this.Repository.t_bd_branch_info;
            // The left join keeps branches that have no matching apply branch instead of dropping
            // them.
            var queryResult = from t in dataSource0
                              join l1 in dataSource on t.apply_branch_no equals l1.branch_no into left1 
                              from l1 in left1.DefaultIfEmpty()
                              select new BranchDTO
                              {
                                  id = t.branch_no,
                                  name = t.branch_name,
                                  man = t.branch_man,
                                  tel = t.branch_tel,
                                  apply_branch_no = l1.branch_no,
                                  apply_branch_name = l1.branch_name
                              };
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Pages start at 1: pageIndex 3 with pageSize 20 skips 40 rows and takes the next
                // 20, sorted by branch number.
                queryResult = queryResult.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            return queryResult.ToList();
        }


        /// <summary>
        /// 验证门店是否停售该商品
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public bool IsOutOfGoods(string itemNo, string branchNo)
        {
            var branchPrice = this.Repository.t_pc_branch_price.FirstOrDefault(u => u.branch_no == branchNo && u.item_no == itemNo);
            // If there is no price record for this branch and item, the item counts as still on
            // sale. Only sale_flag "2" means it has stopped.
            if (branchPrice != null && branchPrice.sale_flag == "2")
                return true;
            return false;
        }
    }
}
