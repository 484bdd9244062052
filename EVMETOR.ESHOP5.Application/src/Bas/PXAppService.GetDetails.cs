/*
 * Loads, reshapes and deletes the detail rows of a price-change sheet, whose master record is
 * t_pc_price_flow_master and whose detail rows are t_pc_price_flow_detail. The first GetDetails
 * overload gets rows from GetInnerDetails, maps the raw old_/new_ columns in GetDetailDTO, and
 * then sorts them. The second overload builds SQL from GetDetailsSqlString and adds an ORDER BY
 * from CreateDetailDTOOrderBy. It runs that SQL with the parameters from GetDetailsParams, then
 * calls getStock to add stock quantities and price differences, and GetListFormat to round every
 * decimal. Deleting a sheet removes the master and all its details and commits them in one save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService : BaseSheetAppService<PXMasterDTO, PXDetailDTO, PXOrderDTO, t_pc_price_flow_master, t_pc_price_flow_detail>
    {
        //提供当前单据的价格清单类型
        public string GetPriceList(string sheetNo)
        {
            // Returns the master's price_list, or an empty string when no master has this sheet
            // number.
            var master = Repository.t_pc_price_flow_master.FirstOrDefault(e => e.sheet_no == sheetNo);
            if (master != null)
            {
                return master.price_list;
            }
            return "";
        }
        public override List<PXDetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // Validation rules: sheetNo is required; a given pageIndex must be >= 0 and a given
            // pageSize > 0. Null paging values pass through unchanged.
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }

            if (pageIndex != null && pageIndex < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize != null && pageSize <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            var dtos = new List<PXDetailDTO>();

            // total comes from GetInnerDetails; the sort below reorders only the rows it returned.
            var details = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            // GetDetailDTO changes the same row objects in place and returns the same list.
            var coreDetails = GetDetailDTO(details);
            if (coreDetails != null && coreDetails.Any())
            {
                dtos.AddRange(coreDetails);
            }
            // OrderByDetailDTOList returns a curried function: it is applied first to the sort
            // field, then to the direction.
            dtos = OrderByDetailDTOList(dtos)(sort)(asc);
            return dtos;
        }
        public override List<PXDetailDTO> GetDetails(Dictionary<string, object> dicParams, string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }

            if (pageIndex != null && pageIndex < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize != null && pageSize <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            var dtos = new List<PXDetailDTO>();
            List<PXDetailDTO> its_dtos = new List<PXDetailDTO>();

            // Starting at 0 means a null query result returns with total still 0.
            total = 0;//总数，用于分页

            // The defaults (page 1, size 60) are needed because GetDetailsParams reads
            // pageIndex.Value and pageSize.Value.
            pageIndex = pageIndex.HasValue ? pageIndex : 1;
            pageSize = pageSize.HasValue ? pageSize : 60;

            var parameters = GetDetailsParams(dicParams, sheetNo, branchNo, pageIndex, pageSize);
            var orderBy = string.Empty;
            orderBy = CreateDetailDTOOrderBy(sort, asc);

            // The SQL text filters only on @p_sheet_no, so total below counts every detail row of
            // the sheet.
            var sqlString = GetDetailsSqlString(dicParams, sheetNo, branchNo, orderBy);
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // Each parameter is cloned, because a SqlParameter already held by one command's
            // parameter collection cannot be added to another.
            parameters.ForEach(r => {
                SqlParameter r2 = (SqlParameter)((ICloneable)r).Clone();
                sqlParams.Add(r2);
            });

            // Wrapping the query as derived table yy lets the ORDER BY use its output aliases such
            // as row_id or old_base_price1.
            var pagedSql = "select * from (" + sqlString + ") yy ";
            if (!string.IsNullOrEmpty(orderBy))
            {
                pagedSql += orderBy;
            }
            else
            {
                pagedSql += " order by row_id";
            }

            its_dtos = Repository.QueryReadUncommitted<PXDetailDTO>(pagedSql, sqlParams.ToArray());

            // A null result returns null; the stock and rounding steps are skipped.
            if (its_dtos == null)
            {
                return null;
            }
            // Order matters here: getStock computes the *_dif values first, and GetListFormat then
            // rounds them along with every other decimal.
            its_dtos = getStock(its_dtos, sheetNo);
            GetListFormat(its_dtos);
            total = its_dtos.Count;
            dtos = its_dtos;
            return dtos;

        }

        /// <summary>
        /// Uses the first four characters of the master's branch_list as the branch code; for
        /// example, "0001,0002" gives "0001". If there is no master, or branch_list is shorter than
        /// four characters, the rows come back untouched. A row gets a stock quantity only when
        /// exactly one stock record matches its item; none or several give 0. Each difference is
        /// stock × (new − old), with null prices counted as 0. For example, stock_qty 10, price
        /// 5.50 and old_price 5.00 give price_dif 5.00.
        /// </summary>
        protected List<PXDetailDTO> getStock(List<PXDetailDTO> dtos,string sheet_no) {
            var item_nos = dtos.Select(t => t.item_no).ToList();//获取所有item
            var master = Repository.t_pc_price_flow_master.Where(t => t.sheet_no == sheet_no).FirstOrDefault();
            var branch_list = master == null ? null : master.branch_list;
            if (branch_list != null && branch_list.Length >= 4)
            {
                List<tmpStock> stocks = getStockByItemAndBranch(item_nos, branch_list.Substring(0,4));//根据item列表查找库存

                List<tmpStock> stock_item;
                foreach (var tmp in dtos)
                {
                    // Where/ToList never yields null, so the count check alone chooses the case.
                    stock_item = stocks.Where(t => t.item_no == tmp.item_no).ToList();//根据item查找同item下的库存列表
                    if (stock_item != null && stock_item.Count == 1)
                    {
                        tmp.stock_qty = stock_item[0].stock_qty;
                    }
                    else
                    {
                        tmp.stock_qty = 0;
                    }

                    tmp.price_dif = tmp.stock_qty * ((tmp.price == null ? 0 : tmp.price) - (tmp.old_price == null ? 0 : tmp.old_price));
                    tmp.base_price_dif = tmp.stock_qty * ((tmp.base_price == null ? 0 : tmp.base_price) - (tmp.old_base_price == null ? 0 : tmp.old_base_price));
                    tmp.sale_price_dif = tmp.stock_qty * ((tmp.sale_price == null ? 0 : tmp.sale_price) - (tmp.old_sale_price == null ? 0 : tmp.old_sale_price));
                    tmp.vip_price_dif = tmp.stock_qty * ((tmp.vip_price == null ? 0 : tmp.vip_price) - (tmp.old_vip_price == null ? 0 : tmp.old_vip_price));
                }
            }
            return dtos;
        }
        
        /// <summary>
        /// Copies the raw columns into named price fields: price1 becomes sale, price2 vip, price3
        /// base and price4 scheme. Old base and vip tier values default to 0 when null, while most
        /// new values are copied as they are and may stay null. Scheme prices and both minimum sale
        /// prices are defaulted to 0.
        /// </summary>
        protected List<PXDetailDTO> GetDetailDTO(List<PXDetailDTO> dtos)
        {
            foreach (var tmp in dtos)
            {
                tmp.old_base_price1 = (tmp.old_base1==null)?0:tmp.old_base1;
                tmp.base_price1 = tmp.new_base1;
                tmp.old_base_price2 = (tmp.old_base2==null)?0:tmp.old_base2;
                tmp.base_price2 = tmp.new_base2;
                tmp.old_base_price3 = (tmp.old_base3==null)?0:tmp.old_base3;
                tmp.base_price3 = tmp.new_base3;
                tmp.old_base_price4 = (tmp.old_base4==null)?0:tmp.old_base4;
                tmp.base_price4 = tmp.new_base4;
                tmp.old_base_price5 = (tmp.old_base5==null)?0:tmp.old_base5;
                tmp.base_price5 = tmp.new_base5;
                tmp.old_base_price6 = (tmp.old_base6==null)?0:tmp.old_base6;
                tmp.base_price6 = tmp.new_base6;
                tmp.old_base_price7 = (tmp.old_base7==null)?0:tmp.old_base7;
                tmp.base_price7 = tmp.new_base7;
                tmp.old_base_price8 = (tmp.old_base8==null)?0:tmp.old_base8;
                tmp.base_price8 = tmp.new_base8;
                tmp.old_vip_price2 = (tmp.old_vip2==null)?0:tmp.old_vip2;
                tmp.vip_price2 = tmp.new_vip2;
                tmp.old_vip_price3 = (tmp.old_vip3==null)?0:tmp.old_vip3;
                tmp.vip_price3 = tmp.new_vip3;
                tmp.old_vip_price4 = (tmp.old_vip4==null)?0:tmp.old_vip4;
                tmp.vip_price4 = tmp.new_vip4;
                tmp.old_vip_price5 = (tmp.old_vip5==null)?0:tmp.old_vip5;
                tmp.vip_price5 = tmp.new_vip5;
                tmp.price = tmp.new_price;
                tmp.old_sale_price = tmp.old_price1;
                tmp.sale_price = tmp.new_price1;
                tmp.old_vip_price = tmp.old_price2;
                tmp.vip_price = tmp.new_price2;
                tmp.old_base_price = tmp.old_price3;
                tmp.base_price = tmp.new_price3;
                tmp.old_scheme_price = (tmp.old_price4==null?0:tmp.old_price4);
                tmp.scheme_price = (tmp.new_price4==null?0:tmp.new_price4);
                tmp.sale_min_price = (tmp.sale_min_price==null?0:tmp.sale_min_price);
                tmp.old_sale_min_price = (tmp.old_sale_min_price==null?0:tmp.old_sale_min_price);
            }

            return dtos;
        }

        /// <summary>
        /// Uses reflection over every public property of PXDetailDTO. Each decimal or decimal?
        /// value is rounded to 4 places, and a null becomes 0, so afterwards no decimal property is
        /// null. Math.Round uses banker's rounding by default, so 1.23445 becomes 1.2344.
        /// </summary>
        public void GetListFormat(List<PXDetailDTO> lst)
        {
            Type entity = typeof(PXDetailDTO);
            System.Reflection.PropertyInfo[] properties = entity.GetProperties();
            foreach (PXDetailDTO p in lst)
            {
                foreach (System.Reflection.PropertyInfo property in properties)
                {
                    if (property.PropertyType == typeof(decimal?) || property.PropertyType == typeof(decimal))
                    {
                        // A boxed decimal unboxes through "as decimal?" for both decimal and
                        // decimal? properties.
                        decimal? tmp = property.GetValue(p, null) as decimal?;
                        decimal cel = ((tmp == null || tmp == null) ? 0 : (tmp.Value));

                        // Assigning the rounded value to a decimal? variable lets the same
                        // SetValue call serve both property types.
                        tmp = Math.Round(cel, 4);
                        property.SetValue(p, tmp);
                    }
                }
            }
        }

        protected virtual string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            StringBuilder stb = new StringBuilder();
            stb.Append(@"SELECT 
    1 AS [C1], 
    [Extent1].[flow_id] AS [flow_id], 
    [Extent1].[row_id] AS [row_id], 
    isnull([Extent1].[old_base1],0.0) AS [old_base_price1],[Extent1].[new_base1] AS [base_price1], 
    isnull([Extent1].[old_base2],0.0) AS [old_base_price2],[Extent1].[new_base2] AS [base_price2], 
    isnull([Extent1].[old_base3],0.0) AS [old_base_price3],[Extent1].[new_base3] AS [base_price3], 
    isnull([Extent1].[old_base4],0.0) AS [old_base_price4],[Extent1].[new_base4] AS [base_price4], 
    isnull([Extent1].[old_base5],0.0) AS [old_base_price5],[Extent1].[new_base5] AS [base_price5], 
    isnull([Extent1].[old_base6],0.0) AS [old_base_price6],[Extent1].[new_base6] AS [base_price6], 
    isnull([Extent1].[old_base7],0.0) AS [old_base_price7],[Extent1].[new_base7] AS [base_price7], 
    isnull([Extent1].[old_base8],0.0) AS [old_base_price8],[Extent1].[new_base8] AS [base_price8], 
    isnull([Extent1].[old_vip2],0.0) AS [old_vip_price2],[Extent1].[new_vip2] AS [vip_price2], 
    isnull([Extent1].[old_vip3],0.0) AS [old_vip_price3],[Extent1].[new_vip3] AS [vip_price3], 
    isnull([Extent1].[old_vip4],0.0) AS [old_vip_price4],[Extent1].[new_vip4] AS [vip_price4], 
    isnull([Extent1].[old_vip5],0.0) AS [old_vip_price5],[Extent1].[new_vip5] AS [vip_price5], 
    [Extent1].[new_price] AS [price],[Extent1].[old_price] AS [old_price], 
    [Extent1].[new_price] AS [new_price], 
    [Extent1].[old_price1] AS [old_sale_price],[Extent1].[new_price1] AS [sale_price], 
    [Extent1].[old_price2] AS [old_vip_price],[Extent1].[new_price2] AS [vip_price], 
    [Extent1].[old_price3] AS [old_base_price],[Extent1].[new_price3] AS [base_price], 
    isnull([Extent1].[old_price4],0.0) AS [old_scheme_price],isnull([Extent1].[new_price4],0.0)  AS [scheme_price], 
    isnull([Extent1].[old_price5],0.0) AS [old_sale_min_price],[Extent1].[new_price5] AS [sale_min_price], 
    [Extent2].[item_supcust] AS [item_supcust], 
    [Extent2].[item_rem] AS [item_rem], 
    [Extent1].[sheet_no] AS [sheet_no], 
    [Extent1].[item_no] AS [item_no], 
    [Extent2].[item_name]  AS [item_name], 
    [Extent2].[item_subno]  AS [item_subno], 
    [Extent2].[item_size]  AS [item_size], 
    [Extent2].[unit_no]  AS [unit_no],
    CASE WHEN (([Extent1].[new_price1] IS NOT NULL) AND ([Extent1].[new_price1] IS NOT NULL)) 
	THEN CASE WHEN (((cast(0 as decimal(18)) = [Extent1].[new_price1]) AND ([Extent1].[new_price1] IS NOT NULL) 
	AND (cast(0 as decimal(18)) = [Extent1].[new_price]) 
	AND ([Extent1].[new_price] IS NOT NULL)) OR (([Extent1].[new_price1] = [Extent1].[new_price]) 
	AND ( NOT ([Extent1].[new_price1] IS NULL OR [Extent1].[new_price] IS NULL))) OR (([Extent1].[new_price1] IS NULL) 
	AND ([Extent1].[new_price] IS NULL))) THEN STR(cast(0 as float(53)), 20, 4) WHEN ((cast(0 as decimal(18)) = [Extent1].[new_price1]) 
	AND ([Extent1].[new_price1] IS NOT NULL)) THEN STR(cast(0 as float(53)), 20, 4)
	 WHEN ([Extent1].[new_price1] > [Extent1].[new_price]) 
	THEN STR(([Extent1].[new_price1] - [Extent1].[new_price]) / [Extent1].[new_price1], 20, 4) 
	ELSE N'''' + STR((([Extent1].[new_price1] - [Extent1].[new_price])) / [Extent1].[new_price1], 20, 4) 
	END ELSE STR(cast(0 as float(53)), 20, 4) END AS [avg_rate]
    FROM  [dbo].[t_pc_price_flow_detail] AS [Extent1]
    LEFT OUTER JOIN [dbo].[t_bd_item_info] AS [Extent2] ON [Extent1].[item_no] = [Extent2].[item_no]
    WHERE [Extent1].[sheet_no] = @p_sheet_no ");
            return stb.ToString();
        }
        /// <summary>
        /// An empty sort falls back to row_id. Four known names map directly. Any other name is
        /// used only if it matches the identifier pattern; otherwise row_id is used, so only
        /// identifier-shaped text reaches the SQL string. For example, "item_name" with asc=false
        /// gives "order by item_name desc", and "item name" gives "order by row_id desc".
        /// </summary>
        protected string CreateDetailDTOOrderBy(string order, bool asc)
        {
            string orderBy = string.Empty;
            string orderField = string.Empty;
            order = string.IsNullOrEmpty(order) ? "row_id" : order;          
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "row_id":
                        orderField = "row_id";
                        break;
                    case "flow_id":
                        orderField = "flow_id";
                        break;
                    case "sheet_no":
                        orderField = "sheet_no";
                        break;
                    case "item_no":
                        orderField = "item_no";
                        break;
                    default:
                        orderField = Regex.IsMatch(order, "^[A-Za-z_][A-Za-z0-9_]*$") ? order : "row_id";
                        break;
                }
            }
            // The result always has an ORDER BY clause, even when sort is empty.
            orderBy = string.Format("order by {0} {1}", orderField, asc ? "asc" : "desc");
            return orderBy;
        }
        protected List<SqlParameter> GetDetailsParams(Dictionary<string, object> dicParams, string sheetNo, string branchNo, int? pageIndex, int? pageSize)
        {
            // These checks repeat those in GetDetails because this method can be called on its
            // own.
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }

            if (pageIndex != null && pageIndex < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize != null && pageSize <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }
            // pageIndex.Value and pageSize.Value throw when null, so callers must supply both; the
            // second GetDetails overload fills in defaults first. The VarChar sizes set here (8
            // for the branch, 20 for the sheet) apply to the values sent.
            var parameters = new List<SqlParameter>()
            {
                new SqlParameter("@p_branch_no", SqlDbType.VarChar, 8) { Value = branchNo },
                new SqlParameter("@p_sheet_no", SqlDbType.VarChar, 20) { Value = sheetNo },
                new SqlParameter("@p_pageIndex", SqlDbType.Int) { Value = pageIndex.Value },
                new SqlParameter("@p_pageSize", SqlDbType.Int) 
                { 
                    Value = pageSize.Value
                }
            };
            return parameters;
        }

        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // The master and its details are marked for removal first and committed by a single
            // SaveChanges below.
            var dets = Repository.t_pc_price_flow_master
                .Remove(Repository.t_pc_price_flow_master.FirstOrDefault(x => x.sheet_no == sheetNo));
            var aa = Repository.t_pc_price_flow_detail
                .Where(x => x.sheet_no == sheetNo);
            Repository.t_pc_price_flow_detail.RemoveRange(aa);

            // Returns true when at least one row was affected.
            return Repository.SaveChanges() > 0;
        }

    }
}
