using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Common.Implement
{
    /// <summary>
    /// 商品价格服务：门店价格 t_pc_branch_price，商品档案 t_bd_item_info，库存成本 t_im_branch_stock
    /// </summary>
    public class PriceService : IPriceService
    {
        private static readonly Dictionary<string, string> PriceColumns = new Dictionary<string, string>
        {
            { "0", "price" }, { "1", "base_price" }, { "2", "sale_price" }, { "3", "scheme_price" }, { "4", "vip_price" }
        };

        public List<PriceDTO> GetItemPriceBase(List<string> itemNos, string branchNo, string priceType)
        {
            string col;
            if (!PriceColumns.TryGetValue(priceType ?? string.Empty, out col))
            {
                col = "price";
            }
            // 配送价在商品档案中没有单独的列，取批发价
            string itemCol = col == "scheme_price" ? "base_price" : col;
            string sql = string.Format("select i.item_no, isnull(bp.{0}, i.{1}) as price from t_bd_item_info i"
                + " left join t_pc_branch_price bp on bp.item_no=i.item_no and bp.branch_no=@branch_no"
                + " where i.item_no in ({{0}})", col, itemCol);
            return QueryPrices(sql, itemNos, new SqlParameter("@branch_no", branchNo ?? string.Empty));
        }

        public List<PriceDTO> GetAvgCost(List<string> itemNos, string stockNo)
        {
            return QueryPrices("select s.item_no, s.avg_cost as price from t_im_branch_stock s"
                + " where s.branch_no=@branch_no and s.item_no in ({0})",
                itemNos, new SqlParameter("@branch_no", stockNo ?? string.Empty));
        }

        public List<PriceDTO> GetSchemePriceList(List<string> itemNos, string inBranchNo, string outBranchNo, string currBranchNo)
        {
            return QueryPrices("select i.item_no, isnull(nullif(bp.scheme_price,0), i.base_price) as price from t_bd_item_info i"
                + " left join t_pc_branch_price bp on bp.item_no=i.item_no and bp.branch_no=@branch_no"
                + " where i.item_no in ({0})",
                itemNos, new SqlParameter("@branch_no", inBranchNo ?? string.Empty));
        }

        public List<ProCodeDTO> GetProcodeName(List<string> itemNos)
        {
            string sql = "select i.item_no, s1.code_name as pro_code1, s2.code_name as pro_code2, s3.code_name as pro_code3,"
                + " s4.code_name as pro_code4, s5.code_name as pro_code5, s6.code_name as pro_code6 from t_bd_item_info i"
                + " left join t_bd_base_code s1 on s1.type_no='S1' and s1.code_id=i.pro_code1"
                + " left join t_bd_base_code s2 on s2.type_no='S2' and s2.code_id=i.pro_code2"
                + " left join t_bd_base_code s3 on s3.type_no='S3' and s3.code_id=i.pro_code3"
                + " left join t_bd_base_code s4 on s4.type_no='S4' and s4.code_id=i.pro_code4"
                + " left join t_bd_base_code s5 on s5.type_no='S5' and s5.code_id=i.pro_code5"
                + " left join t_bd_base_code s6 on s6.type_no='S6' and s6.code_id=i.pro_code6"
                + " where i.item_no in ({0})";
            return Query<ProCodeDTO>(sql, itemNos);
        }

        private static List<PriceDTO> QueryPrices(string sql, List<string> itemNos, params SqlParameter[] ps)
        {
            return Query<PriceDTO>(sql, itemNos, ps);
        }

        /// <summary>
        /// 以 item_no in (@item0, @item1 ...) 查询，{0} 处放参数列表
        /// </summary>
        internal static List<T> Query<T>(string sql, List<string> itemNos, params SqlParameter[] ps)
        {
            List<string> nos = (itemNos ?? new List<string>()).Where(n => n != null).Distinct().ToList();
            if (nos.Count == 0)
            {
                return new List<T>();
            }
            List<SqlParameter> all = new List<SqlParameter>(ps);
            List<string> names = new List<string>();
            for (int i = 0; i < nos.Count; i++)
            {
                names.Add("@item" + i);
                all.Add(new SqlParameter("@item" + i, nos[i]));
            }
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.Database.SqlQuery<T>(string.Format(sql, string.Join(",", names)), all.ToArray()).ToList();
            }
        }
    }
}
