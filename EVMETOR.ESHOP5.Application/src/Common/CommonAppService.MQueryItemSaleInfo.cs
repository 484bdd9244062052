/*
 * Reads one item's stock in each matching store branch together with its net sales over about the
 * last ten days, returning one row per stock record. Query values arrive as dynamic entries in a
 * dictionary, the branch falls back to the caller's current branch, and raw SQL runs through the
 * repository's database.
 */
using Evmetor.Payments;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.MODEL;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Objects;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// 查询商品在门店的库存及近10天销售信息
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <returns></returns>
        public virtual List<MSaleInfoDTO> MQueryItemSaleInfo(Dictionary<string, dynamic> dicQueryParams,string currentOperId, string currentBranchNo)
        {
            List<MSaleInfoDTO> result = new List<MSaleInfoDTO>();
            List<SqlParameter> listParams = new List<SqlParameter>();
            // The item number is trimmed, and a missing or blank value adds no parameter.
            if (dicQueryParams.ContainsKey("item_no") && !string.IsNullOrEmpty(dicQueryParams["item_no"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@item_no", dicQueryParams["item_no"].ToObject<string>().Trim()));
            }
            // A supplied branch number is trimmed and used; otherwise currentBranchNo fills
            // @branch_no.
            if (dicQueryParams.ContainsKey("branch_no") && !string.IsNullOrEmpty(dicQueryParams["branch_no"].ToObject<string>().Trim()))
                listParams.Add(new SqlParameter("@branch_no", dicQueryParams["branch_no"].ToObject<string>().Trim()));
            else
                listParams.Add(new SqlParameter("@branch_no", currentBranchNo));

            // Stock branches are matched on their first four characters, so "0001A" counts as
            // "0001". Net sales are pos_qty minus pos_ret_qty from ten days before today through
            // today, and avgsale_qty divides that sum by 10: 25 units gives 2.5. The left join
            // with isnull gives 0 for stock that has no sales.
            string sql = @"select left(a.branch_no,4) as branch_no, a.stock_qty,isnull(b.avgsale_qty,0) as avgsale_qty,isnull(b.sale_qyt,0) as  sale_qyt
from t_im_branch_stock a
left outer join (
  select branch_no,CONVERT(decimal(16,4),isnull(sum(pos_qty-pos_ret_qty),0)) as sale_qyt,CONVERT(decimal(16,4),isnull(sum(pos_qty-pos_ret_qty),0)/10) as avgsale_qty 
  from t_da_jxc_daysum 
  where item_no=@item_no
  and branch_no=@branch_no
  and oper_date>= CONVERT(varchar(10),DATEADD(D,-10,GETDATE()),121) and oper_date<=CONVERT(varchar(10),GETDATE(),121)
  group by branch_no
) b on left(a.branch_no,4) = b.branch_no
where left(a.branch_no,4)=@branch_no and item_no=@item_no";
            // SqlQuery maps columns to MSaleInfoDTO by name, so the aliases, including sale_qyt,
            // must match its properties.
            List<MSaleInfoDTO> queryList = Repository.Database.SqlQuery<MSaleInfoDTO>(sql, listParams.ToArray()).ToList();
            // When no rows come back, the caller gets an empty list.
            if (queryList != null && queryList.Count > 0)
            {
                result.AddRange(queryList);
            }
            return result;
        }

        #region 查询拼音简码

        #endregion 查询拼音简码
    }
}
