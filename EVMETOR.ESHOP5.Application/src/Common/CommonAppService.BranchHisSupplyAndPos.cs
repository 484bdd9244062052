/*
 * Provides query helpers for branch history, supplier and customer lookup, POS sale previews,
 * supplier authorization flags and default item settings. Most methods read through
 * this.Repository, either with LINQ or with raw SQL. QueryPos builds one parameterized batch and
 * hands the filled DataSet to CreatePosPreviewDTO. SupCustGrant changes the DTOs it is given in
 * place before it filters them. The private helpers copy or relabel entity values into DTOs.
 */
using Quartz.Util;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Data.Common;
namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// The result is filtered and paged in memory after loading the whole history table.
        /// </summary>
        public List<BranchHisDTO> QueryBranchHises(string query, int? pageIndex, int? pageSize, out int total)
        {
            // query must be non-null, because it is trimmed before any check; a blank query leaves
            // the list unfiltered.
            total = 1;
            List<t_bd_branch_info_his> list = this.Repository.t_bd_branch_info_his.ToList();
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
                list = list.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim())).ToList();

            // Only the branch number and name are carried into the DTO, as id and name.
            IEnumerable<BranchHisDTO> dtos = list.Select(t => new BranchHisDTO() { id = t.branch_no, name = t.branch_name });

            // total is the count after filtering and before paging, so callers can work out how
            // many pages there are.
            total = dtos.Count();
            // Paging happens only when both values are supplied, and pageIndex is 1-based. For
            // example, pageIndex 3 with pageSize 20 skips 40 rows and takes 20. Without paging the
            // order is whatever the table returned.
            if (pageIndex.HasValue && pageSize.HasValue)
                dtos = dtos.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            return dtos.ToList();
        }

        /// <summary>
        /// Returns 0 when the id is blank or nothing is found, and 1 when a single record is
        /// resolved into supDTO. Otherwise it returns the number of ambiguous records, and supDTO
        /// is left as an empty, non-null DTO.
        /// </summary>
        public int QuerySupplyCustomerById(string id, out SupplyCustomerDTO supDTO, ref string msg)
        {
            List<t_bd_supcust_info> supCusts;
            supDTO = null;
            if (string.IsNullOrEmpty(id.Trim()))
                return 0;
            SupplyService suppSrv = new SupplyService();
            supCusts = suppSrv.GetSuppliesCustomers(id);
            if (supCusts == null || supCusts.Count == 0)
            {
                // The message reads "supplier or customer {0} does not exist"; msg is changed only
                // on this path.
                msg = string.Format("供应商或客户【{0}】不存在！",id);
                return 0;
            }
            else
            {
                supDTO = new SupplyCustomerDTO();
                // A single result is accepted whether or not its supcust_no equals id exactly.
                if (supCusts.Count == 1)
                {
                    var supCust = supCusts.First();
                    supDTO.id = supCust.supcust_no;
                    supDTO.name = supCust.sup_name;
                    // Flag "S" becomes the supplier label, and every other flag becomes the
                    // customer label.
                    supDTO.flag = supCust.supcust_flag == "S" ? "供应商" : "客户";
                    return 1;
                }
                else
                {
                    // When several records come back, an exact match on supcust_no wins over the
                    // others.
                    var supCust_SO = supCusts.FirstOrDefault(p => p.supcust_no == id);
                    if (supCust_SO != null)
                    {
                        supDTO.id = supCust_SO.supcust_no;
                        supDTO.name = supCust_SO.sup_name;
                        supDTO.flag = supCust_SO.supcust_flag == "S" ? "供应商" : "客户";
                        return 1;
                    }
                    else
                    {
                        // The caller sees a count above 1 and can ask the user to narrow the
                        // search.
                        return supCusts.Count;
                    }
                }
            }
        }


        private void DealRelativeSupplyInfo(t_bd_supcust_info sup, SupplyDTO supDTO)
        {
            // Operator fields are filled only for a non-blank oper_id, and only when
            // CheckIsBlockUp returns false for that operator; otherwise they stay as they were.
            if (sup.oper_id != null && !string.IsNullOrEmpty(sup.oper_id.Trim()))
            {
                t_sys_operator oper = _operSrv.GetOperator(sup.oper_id);
                if (!_operSrv.CheckIsBlockUp(oper))
                {
                    supDTO.oper_id = oper.oper_id;
                    supDTO.oper_name = oper.oper_name;
                }
            }
            if (!string.IsNullOrEmpty(sup.sale_way))
            {
                supDTO.sale_way = sup.sale_way;
                // The display name is found by comparing the trimmed code_id with sale_way, which
                // is not trimmed. A sale_way with padding keeps its code but gets no name.
                IList<t_bd_base_code> distRoutines = _bcSrv.GetSupplyDistModes();
                var distRoutine = distRoutines.FirstOrDefault(e => e.code_id.Trim() == sup.sale_way);
                if (distRoutine != null)
                {
                    supDTO.sale_way_name = distRoutine.code_name;
                }
            }
        }
        private string PromotionRangeConvert(string name)
        {
            // Maps single-letter promotion range codes to Chinese labels: whole store, brand,
            // category, item, category plus brand, and category or brand. Any other code, null
            // included, becomes "other".
            switch (name)
            {
                case "A": return "全场";
                case "B": return "品牌";
                case "C": return "类别";
                case "I": return "商品";
                case "W": return "类别+品牌";
                case "O": return "类别或品牌"; 

                default: return "其他";
            }
        }

        public virtual PosPreviewDTO QueryPos(string flow_no, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string error)
        {
            try
            {
                // The batch returns three result sets. The first holds sale lines from both the
                // regular and the order sale flow tables, joined by UNION ALL. The second holds
                // payments. The third holds VIP point entries. Sale lines with sell_way B or D
                // have price, quantity and money negated, and sell ways other than A to D come out
                // as NULL.
                string sql = @"
SELECT  a.flow_no,
        a.branch_no ,
        br.branch_name AS branch_name ,
        a.oper_date ,
        a.card_id ,
        a.card_no ,
        a.flow_id ,
        b.item_name ,
        a.item_no ,
        a.source_price ,
        a.sell_way ,
        a.oper_id ,
        o.oper_name AS oper_man ,
        ISNULL(sm.sale_name, '') AS sale_man ,
        sale_price = ( CASE a.sell_way WHEN 'A' THEN a.sale_price WHEN 'B' THEN -( a.sale_price ) WHEN 'C' THEN a.sale_price WHEN 'D' THEN -( a.sale_price ) END),
        sale_qty = ( CASE a.sell_way WHEN 'A' THEN a.sale_qnty WHEN 'B' THEN -( a.sale_qnty ) WHEN 'C' THEN a.sale_qnty WHEN 'D' THEN -( a.sale_qnty ) END ),
        sale_money = ( CASE a.sell_way WHEN 'A' THEN a.sale_money WHEN 'B' THEN -( a.sale_money ) WHEN 'C' THEN a.sale_money WHEN 'D' THEN -( a.sale_money ) END )
FROM    t_rm_saleflow a
        inner JOIN t_bd_item_info b ON a.item_no = b.item_no
        LEFT JOIN t_rm_saleman sm ON a.sale_man=sm.sale_id
        LEFT JOIN t_sys_operator o ON a.oper_id=o.oper_id
        LEFT JOIN t_bd_branch_info br ON a.branch_no = br.branch_no
WHERE   flow_no = @flow_no 

UNION ALL

SELECT  a.flow_no,
        a.branch_no ,
        br.branch_name AS branch_name ,
        a.oper_date ,
        a.card_id ,
        a.card_no ,
        a.flow_id ,
        b.item_name ,
        a.item_no ,
        a.source_price ,
        a.sell_way ,
        a.oper_id ,
        o.oper_name AS oper_man ,
        ISNULL(sm.sale_name, '') AS sale_man ,
        sale_price = ( CASE a.sell_way WHEN 'A' THEN a.sale_price WHEN 'B' THEN -( a.sale_price ) WHEN 'C' THEN a.sale_price WHEN 'D' THEN -( a.sale_price ) END),
        sale_qty = ( CASE a.sell_way WHEN 'A' THEN a.sale_qnty WHEN 'B' THEN -( a.sale_qnty ) WHEN 'C' THEN a.sale_qnty WHEN 'D' THEN -( a.sale_qnty ) END ),
        sale_money = ( CASE a.sell_way WHEN 'A' THEN a.sale_money WHEN 'B' THEN -( a.sale_money ) WHEN 'C' THEN a.sale_money WHEN 'D' THEN -( a.sale_money ) END )
FROM    t_rm_order_saleflow a
        inner JOIN t_bd_item_info b ON a.item_no = b.item_no
        LEFT JOIN t_rm_saleman sm ON a.sale_man=sm.sale_id
        LEFT JOIN t_sys_operator o ON a.oper_id=o.oper_id
        LEFT JOIN t_bd_branch_info br ON a.branch_no = br.branch_no
WHERE   flow_no = @flow_no 


SELECT  flow_id ,
        pay_card ,
        ( CASE t_rm_payflow.sell_way
            WHEN 'D' THEN ( SELECT pay_name FROM t_bd_payment_info WHERE pay_way = t_rm_payflow.pay_way AND pay_flag = '0') + '[找零]' 
            ELSE ( SELECT   pay_name FROM t_bd_payment_info WHERE ( pay_way = t_rm_payflow.pay_way AND pay_flag = '0') OR ( pay_way = t_rm_payflow.pay_way AND pay_flag = '1' AND pay_way = 'LEV')
                 )
          END ) AS pay_name ,
        ( CASE t_rm_payflow.sell_way WHEN 'B' THEN -t_rm_payflow.sale_amount
            ELSE t_rm_payflow.sale_amount
          END ) AS sale_amount ,
        sell_way ,
        pay_way ,
        pay_amount
FROM    t_rm_payflow
WHERE   flow_no = @flow_no OR ( flow_no = @flow_no + 'A' AND pay_way = 'LEV') 
        
SELECT  a.card_id ,
        a.acc_num ,
        ISNULL(b.acc_num,0) - ISNULL(b.dec_num,0) as  now_acc_num ,
        dbo.fn_getName_Tel_Show('0',b.vip_name) as vip_name,
        a.db_flag,a.oper_des,
        ISNULL(a.remain_acc, a.acc_num) AS remain_acc
FROM    t_rm_vip_acclist a
        LEFT JOIN t_rm_vip_info b ON a.card_id = b.card_id
WHERE   flow_no = @flow_no ";

                // The connection is created unopened; SqlDataAdapter.Fill opens it for the query
                // and closes it again.
                SqlCommand queryForPosPreviewCommand = new SqlCommand(sql, new SqlConnection(this.Repository.Database.Connection.ConnectionString));
                // The timeout is 360 seconds, to allow for large flow tables.
                queryForPosPreviewCommand.CommandTimeout = 360;
                // flow_no is passed as a parameter, including in the payment filter that appends
                // 'A' to it in SQL.
                queryForPosPreviewCommand.Parameters.Add(new SqlParameter("@flow_no", flow_no));
                DataSet ds = new DataSet();
                SqlDataAdapter sda = new SqlDataAdapter(queryForPosPreviewCommand);
                sda.Fill(ds);
                PosPreviewDTO posPreviewDto = CreatePosPreviewDTO(ds);
                return posPreviewDto;
            }
            catch (Exception e)
            {
                // Any failure, whether in SQL or in building the DTO, is reported through error,
                // and the method returns null instead of throwing.
                error = e.Message;
                return null; 
            }
        }

        private ItemBrandDTO Convert(t_bd_item_brand b)
        {
            // The display name is "[brand code]brand name" with both parts trimmed, while id keeps
            // the untrimmed brand code.
            ItemBrandDTO dto = new ItemBrandDTO() { id = b.item_brand, name = "[" + b.item_brand.Trim() + "]" + b.item_brandname.Trim(), pid = b.brand_parent };
            return dto;
        }

        #region  专门给供应商授权使用
        /// <summary>
        /// 供应商授权
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public List<SupplyDTO> SupCustGrant(Dictionary<string, string> conditions, List<SupplyDTO> list)
        {
            // Missing keys fall back to defaults: an empty operator, trade type "0", not a league,
            // an empty branch, header "0000" and names hidden. The boolean entries must hold text
            // that bool.Parse accepts, or an exception is thrown.
            string OperId = conditions.ContainsKey("OperId") ? SIConverter.TryStr(conditions["OperId"]) : "";
            string TradeType = conditions.ContainsKey("TradeType") ? SIConverter.TryStr(conditions["TradeType"]) : "0";
            bool IsBranchLeague = conditions.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(conditions["IsBranchLeague"], "false")) : false;
            var currentBranchNo = conditions.ContainsKey("branch_no") ? SIConverter.TryStr(conditions["branch_no"]) : "";
            string BranchHeader = conditions.ContainsKey("BranchHeader") ? SIConverter.TryStr(conditions["BranchHeader"]) : "0000";
            bool blShowSupName = conditions.ContainsKey("IsSupVisible") ? bool.Parse(SIConverter.TryStr(conditions["IsSupVisible"], "false")) : false;
            // Nothing is flagged or filtered for an empty list, a blank OperId or operator "1001";
            // the list is returned as given.
            if (list != null && list.Any() && OperId != "" && OperId != "1001")
            {
                // With trade type "1" authorization is looked up against the current branch,
                // otherwise against the configured header branch.
                string _branchHeader = TradeType == "1" ? currentBranchNo : BranchHeader;

                // Every DTO in the caller's list is changed in place, even the ones the filter
                // below then drops.
                list.ForEach(x =>
                {
                    BranchSupplierAuthDTO tmp;
                    x.blShowSupName = blShowSupName;
                    x.a = TradeSchemeSupplyConst.TryGetAuthorized(_branchHeader, x.id, out tmp);
                    // authorized becomes "0" when the lookup yields NoGranted, and "1" with the
                    // matching auth record otherwise.
                    if (x.a == TradeSchemeSupplyConst.NoGranted)
                    {
                        x.authorized = "0";
                    }
                    else
                    {
                        x.authorized = "1";
                        x.auth = tmp;
                    } 
                });
                // A league branch sees its own suppliers, those of branch "0000" and any it is
                // authorized for. A non-header branch outside a league sees only suppliers of
                // branch "0000".
                if (IsBranchLeague)
                {
                    list = list.Where(x => x.branch_no == currentBranchNo || x.branch_no == "0000" || x.authorized=="1").ToList();
                }
                else if (currentBranchNo != "0000")
                {
                    list = list.Where(x => x.branch_no == "0000").ToList();
                }
               
            }
            return list;
        }

        #endregion

        /// <summary>
        /// 商品默认信息
        /// </summary>
        /// <returns></returns>
        public List<t_bd_item_setup> GetDefaultItemValue()
        {
            List<t_bd_item_setup> results = new List<t_bd_item_setup>();
            // Each lookup subquery takes the first match, or NULL when there is none. unit_name is
            // filled with the base code id whose name equals unit_no, under type DW.
            string sql = @"select a.*,
                                (select top(1) item_brandname from t_bd_item_brand where item_brand=a.item_brand) as item_brandname,
                                (select top(1) item_clsname from t_bd_item_cls where item_clsno=a.item_clsno) as item_clsname,
                                (select top(1) season_name from t_bd_season_code where season_id=a.season_no) as season_name,
                                (select top(1) code_id from t_bd_base_code  where type_no='DW' AND code_name=unit_no) as unit_name, 
                                (select top(1) sup_name from t_bd_supcust_info where supcust_no=a.main_supcust) as main_supcustname 
                                 from t_bd_item_setup a";
            // SqlQuery maps result columns onto t_bd_item_setup properties by name, so the extra
            // name columns need matching properties.
            results = Repository.Database.SqlQuery<t_bd_item_setup>(sql).ToList();
            return results;
        }

    }
}
