/*
 * Looks up purchase suppliers by partial number, name or sub number and resolves them to a single
 * SupplyDTO, and also reads branch visibility flags and seeds system variables.
 * QueryPurchaseSupplyById builds a base supplier query, narrows it through SupCustWhere using the
 * caller's conditions dictionary, drops joint-venture and frozen suppliers, and then uses
 * branchIsSupVisible to decide whether the supplier name is masked. Callers read the int result as
 * 0 for nothing usable (with msg explaining why), 1 for a resolved supplier, or a count greater
 * than one for an ambiguous match.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using System.Transactions;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        public bool branchIsSupVisible(string currentBranchNo)
        {
            // Empty branch numbers and "0000" skip the lookup and keep names visible.
            bool blShowSupName = true;
                if ((currentBranchNo != "") && ((currentBranchNo != "0000")))
                {
                    // Counts branch rows whose number matches and whose isSupVisible is "1". No
                    // such row means the supplier name is masked.
                    int count = this.Repository.t_bd_branch_info.Where(e => (e.isSupVisible == "1") && (e.branch_no == currentBranchNo)).ToList().Count;
                    if (count <= 0)
                    {
                        blShowSupName = false;
                    }
                }
            return blShowSupName;
           
        }

        public bool InsertSysValue(string sysVarId, string sysValue)
        {
            // Inserts only when the variable id is absent. An existing row keeps its old value,
            // and the method returns true either way.
            string strSQL = @" IF NOT EXISTS (SELECT 1 FROM t_sys_system (NOLOCK) WHERE sys_var_id=@sys_var_id)
                            BEGIN
	                            INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES (@sys_var_id, @sys_var_value)
                            END";

            SqlParameter[] sqlParams = new SqlParameter[]{ new SqlParameter("@sys_var_id", sysVarId) ,
                new SqlParameter( "@sys_var_value", sysValue)
            };
            this.Repository.Database.ExecuteSqlCommand(strSQL, sqlParams);
            return true;
        }

        /// <summary>
        /// 按主键查询供应商
        /// </summary>
        /// <param name="id"></param>
        /// <param name="currentBranchNo"></param>
        /// <returns></returns>
        public int QueryPurchaseSupplyById(string id, string currentBranchNo, out SupplyDTO supDTO, ref string msg, Dictionary<string, string> conditions)
        {
            supDTO = null;
            // A blank or whitespace-only id returns 0 without setting msg.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return 0;
            }
            // Each field uses a substring match, so "01" matches both "0012" and a name containing
            // "01". Only rows flagged "S" whose sale_way is not "C" qualify.
            var q = from e in this.Repository.t_bd_supcust_info
                        where (e.supcust_no.Contains(id.Trim())
                        || e.sup_name.Contains(id.Trim())
                        || e.sub_no.Contains(id.Trim())) && e.supcust_flag == "S"
                        && e.sale_way.Equals("C") == false
                        select e;

            q = SupCustWhere(conditions, currentBranchNo, q);

            List<t_bd_supcust_info> supDTOs = new List<t_bd_supcust_info>();
            // Any() runs the filtered query before ToList loads it, and a miss sets the not-found
            // message.
            if (q.Any() == false)
            {
                msg = string.Format("供应商【{0}】不存在！", id);
                return 0;
            }
            supDTOs = q.ToList();

            var blShowSupName = this.branchIsSupVisible(currentBranchNo);

            // Joint-venture and frozen suppliers are removed in memory, so a query that matched
            // only those rows reports that no supplier qualifies.
            var qData=supDTOs.Where(e => !_supSrv.CheckIsJointVenture(e) &&
                !_supSrv.CheckIsFrozenBussiness(e)).ToList();

            if (qData.Count == 0)
            {
                msg = "没有符合条件的供应商！";
                return 0;
            }
            supDTO = new SupplyDTO();
            if (qData.Count == 1)
            {
                var entity = qData.First();
                if (_supSrv.CheckIsFrozenBussiness(entity))
                {
                    msg = string.Format("供应商【{0}】已被冻结业务，禁止发生任何业务！", entity.supcust_no);
                    return 0;
                }
                if (_supSrv.CheckIsJointVenture(entity))
                {
                    msg = string.Format("供应商【{0}】属于联营类型，禁止发生采购业务！", entity.supcust_no);
                    return 0;
                }
                supDTO.id = entity.supcust_no;
                // Without branch visibility, the name is replaced by "****" and the other fields
                // are copied as-is.
                supDTO.name = blShowSupName ? entity.sup_name : "****";
                supDTO.pay_flag = entity.pay_flag;
                supDTO.check_out_flag = entity.check_out_flag;
                supDTO.check_out_date = entity.check_out_date;
                supDTO.check_out_day = entity.check_out_day;
                supDTO.supcust_clsno = (entity.supcust_clsno ?? "").Trim();
                DealRelativeSupplyInfo(entity, supDTO);
                return 1;
            }
            // When several suppliers match, one whose trimmed number equals the trimmed id exactly
            // wins. For example, an id of "01" matching "01" and "0105" resolves to "01".
            var pEntity = qData.FirstOrDefault(e => (e.supcust_no ?? "").Trim() == id.Trim());
            if (pEntity != null)
            {
                supDTO.id = pEntity.supcust_no;
                supDTO.name = blShowSupName ? pEntity.sup_name : "****";
                supDTO.pay_flag = pEntity.pay_flag;
                supDTO.check_out_flag = pEntity.check_out_flag;
                supDTO.check_out_date = pEntity.check_out_date;
                supDTO.check_out_day = pEntity.check_out_day;
                supDTO.supcust_clsno = (pEntity.supcust_clsno ?? "").Trim();
                DealRelativeSupplyInfo(pEntity, supDTO);
                return 1;
            }
            // With no exact match, the count is returned and supDTO stays an empty SupplyDTO.
            return qData.Count;
        }


        /// <summary>
        /// 对供应商的查询条件进行过滤过滤
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="q"></param>
        /// <returns></returns>
        private IQueryable<t_bd_supcust_info> SupCustWhere(Dictionary<string, string> conditions,string currentBranchNo, IQueryable<t_bd_supcust_info> q)
        {
            // Optional keys fall back to defaults: the caller's branch, operator "", trade type
            // "0", not a league branch, and header "0000".
            var currentBranchNo1 = conditions.ContainsKey("branch_no") ? conditions["branch_no"].TryStr() : currentBranchNo;
            bool blShowSupName = conditions.ContainsKey("IsSupVisible") ? bool.Parse(conditions["IsSupVisible"].TryStr("false")) : false;
            var operId = conditions.ContainsKey("OperId") ? conditions["OperId"].TryStr() : ""; 
            var TradeType = conditions.ContainsKey("TradeType") ? conditions["TradeType"].TryStr() : "0";
            var IsBranchLeague = conditions.ContainsKey("IsBranchLeague") ? bool.Parse(conditions["IsBranchLeague"].TryStr("false")) : false;
            var BranchHeader = conditions.ContainsKey("BranchHeader") ? conditions["BranchHeader"].TryStr() : "0000";



            // These two keys are read directly, so a dictionary without them throws
            // KeyNotFoundException.
            var isProjectRole = conditions["isProjectRole"].Trim();
            var isSupermarketMode=conditions["isSupermarketMode"].Trim();

            

            if (isSupermarketMode == "1" && isProjectRole == "1")
            {
                // Any role row for the operator enables supplier restriction by granted item
                // classes.
                var projectEntity = this.Repository.t_sys_oper_roles.Where(e => e.oper_id == operId).FirstOrDefault();
                if (projectEntity != null)
                {
                    #region special handle
                    // These are the data numbers granted to the operator with data_type "0" and
                    // data_grant "1".
                    var projectSupcust = this.Repository.t_sys_oper_data_grant
                                    .Where(e => e.oper_id == operId && e.data_type == "0" && e.data_grant == "1").Select(t => t.data_no.Trim())
                                    .ToList();
                    // Every supplier row is loaded into memory so its pipe-separated item_cls_no
                    // can be split.
                    var tmpSupcust=this.Repository.t_bd_supcust_info.ToList();
                    //存储商品分类权限清单
                    List<string> suoIDList= new List<string>();
                    foreach (var item in tmpSupcust)
                    {
                         if (!string.IsNullOrEmpty(item.item_cls_no))
                         {
                            //判断在商品权限列表中是否存在
                            var itemArray = item.item_cls_no.Split('|').ToList();
                            foreach (var xx in itemArray)
                            {
                                    // A supplier is kept once if any of its classes is granted.
                                    // For example, "01|02" with grant ["02"] includes it.
                                    if (projectSupcust.Contains(xx) && !suoIDList.Contains(item.supcust_no))
                                    {
                                        suoIDList.Add(item.supcust_no);
                                    }
                            }
                         }
                    }
                    // Entity Framework turns the list's Contains into an IN filter on supplier
                    // number, so an empty list matches no supplier.
                    q = q.Where(e => suoIDList.Contains(e.supcust_no));
                    #endregion
                }

            }

            // An empty operator or operator "1001" skips branch filtering entirely.
            if (operId != "" && operId != "1001")
            {
                    if (IsBranchLeague == true)
                    {
                        // League branches use their own branch number when TradeType is "1",
                        // otherwise the BranchHeader value. Non-league branches only see suppliers
                        // granted to "0000".
                        if (TradeType == "1")
                            q = q.Where(x => x.branch_grant == currentBranchNo1);
                        else
                            q = q.Where(x => x.branch_grant==BranchHeader);
                    }
                    else
                    {
                        q = q.Where(x => x.branch_grant == "0000");
                    }
            }
            return q;
        }
    }
}
