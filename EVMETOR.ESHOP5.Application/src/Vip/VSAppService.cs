/*
 * Manages VIP special-price sheets: a master row with dates, VIP type and purchase limits, plus
 * item detail rows and store branch rows, all linked by sheet_no. The create helpers turn a
 * VSMasterDTO into new entities, SaveNewEntity persists them, and GetMasterDto turns a stored
 * master back into a DTO with operator and VIP type names looked up. Stop and approve stamp the
 * current time and operator on matched masters, and delete removes all three row kinds. The
 * overloads that take operator and branch details run that work inside a database transaction.
 * Sales against sheets are recorded and read back as sale-flow rows.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VSAppService : BaseDataAppService<VSMasterDTO, t_rm_vip_speprice_master>
    {
        /// <summary>
        /// Source of new sheet numbers; CreateNewMaster asks it for one with the "VS" prefix for
        /// the branch.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private VBValidator _vbValidator;

        /// <summary>
        /// Copies the master's fields into a DTO, then resolves each operator id and the VIP type
        /// to a display name by primary-key lookup, one query per non-blank id. A blank id leaves
        /// its name null, while an id with no matching row yields an empty string, so callers can
        /// tell an unset id from one that points at nothing.
        /// </summary>
        protected VSMasterDTO GetMasterDto(t_rm_vip_speprice_master master)
        {
            VSMasterDTO dto = new VSMasterDTO()
            {
                SheetNo = master.sheet_no,
                SheetMemo = master.sheet_memo,
                BeginDate = master.begin_date,
                EndDate = master.end_date,
                VipType = master.vip_type,

                OperDate = master.oper_date,
                OperMan = master.oper_man,
                ConfirmDate = master.confirm_date,
                ConfirmMan = master.confirm_man,
                StopDate = master.stop_date,
                StopMan = master.stop_man,
                total_limit_qty=master.total_limit_qty,
                vip_limit_qty=master.vip_limit_qty,
                day_limit_qty=master.day_limit_qty
            };

            if (!String.IsNullOrWhiteSpace(dto.OperMan))
            {
                var oper = Repository.t_sys_operator.Find(dto.OperMan);
                dto.OperManName = oper == null ? String.Empty : oper.oper_name;
            }
            if (!String.IsNullOrWhiteSpace(dto.ConfirmMan))
            {
                var oper = Repository.t_sys_operator.Find(dto.ConfirmMan);
                dto.ConfirmManName = oper == null ? String.Empty : oper.oper_name;
            }
            if (!String.IsNullOrWhiteSpace(dto.StopMan))
            {
                var oper = Repository.t_sys_operator.Find(dto.StopMan);
                dto.StopManName = oper == null ? String.Empty : oper.oper_name;
            }
            if (!String.IsNullOrWhiteSpace(dto.VipType))
            {
                var vip_type = Repository.t_rm_vip_type.Find(dto.VipType);
                dto.VipTypeName = vip_type == null ? String.Empty : vip_type.type_name;
            }
            return dto;
        }

        /// <summary>
        /// Writes details, then branches, then the master, calling Save after each group; a null or
        /// empty list skips its step. Any exception's message comes back through err with false
        /// instead of being thrown, and rows saved by an earlier step are not removed here, so
        /// keeping all three together depends on a transaction held by the caller.
        /// </summary>
        protected virtual bool SaveNewEntity(t_rm_vip_speprice_master master, List<t_rm_vip_speprice_detail> details, List<t_rm_vip_speprice_branch> branches,
            string operId, string branchNo, ref string err)
        {
            try
            {
                if (details != null && details.Count > 0)
                {
                    Repository.Add(details);
                    Repository.Save();
                }
                if (branches != null && branches.Count > 0)
                {
                    Repository.Add(branches);
                    Repository.Save();
                }
                Repository.Add(master);
                Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Builds the master for a new sheet. The sheet number comes from the sheet number service
        /// rather than the DTO, the creator is operId stamped with the current time, and the
        /// confirm and stop fields stay unset.
        /// </summary>
        protected t_rm_vip_speprice_master CreateNewMaster(VSMasterDTO dto, string operId, string branchNo)
        {
            t_rm_vip_speprice_master card_master = new t_rm_vip_speprice_master()
            {
                sheet_no = _sheetNoSrv.GetSheetNo("VS", branchNo),
                sheet_memo = dto.SheetMemo,
                begin_date = dto.BeginDate,
                end_date = dto.EndDate,
                oper_man = operId,
                oper_date = DateTime.Now,
                vip_type=dto.VipType,
                day_limit_qty = dto.day_limit_qty,
                total_limit_qty = dto.total_limit_qty,
                vip_limit_qty = dto.vip_limit_qty,
                mode_type=dto.model_type
            };
            return card_master;
        }

        /// <summary>
        /// Builds a replacement master that keeps the DTO's sheet number and its confirm and stop
        /// fields, but sets the operator and time to operId and now, so each update records who
        /// last edited the sheet.
        /// </summary>
        protected t_rm_vip_speprice_master CreateUpdateEntity(VSMasterDTO dto, string operId, string branchNo)
        {
            t_rm_vip_speprice_master card_master = new t_rm_vip_speprice_master()
            {
                sheet_no = dto.SheetNo,
                sheet_memo = dto.SheetMemo,
                begin_date = dto.BeginDate,
                end_date = dto.EndDate,
                oper_man = operId,
                oper_date = DateTime.Now,
                vip_type = dto.VipType,
                confirm_man = dto.ConfirmMan,
                confirm_date = dto.ConfirmDate,
                stop_man = dto.StopMan,
                stop_date = dto.StopDate,
                mode_type=dto.model_type,
                day_limit_qty = dto.day_limit_qty,
                total_limit_qty = dto.total_limit_qty,
                vip_limit_qty = dto.vip_limit_qty
            };

            return card_master;
        }


        /// <summary>
        /// 根据给出列表删除调价单
        /// </summary>
        /// <param name="planNoList"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool Delete(List<string> planNoList, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // The null check sits before the try, so a null list reaches the caller as an
            // exception rather than through error.
            if (planNoList == null)
            {
                throw new ArgumentNullException("planNoList");
            }
            try
            {
                // If Delete throws, Commit is skipped and disposing the transaction rolls it back,
                // so no partial removal remains.
                using (var transaction = Repository.Database.BeginTransaction())
                {
                    Delete(planNoList);
                    transaction.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                // ToString keeps the exception type and stack trace, not only the message that
                // SaveNewEntity reports.
                error = ex.ToString();
                return false;
            }
        }

        public bool Delete(List<string> planNoList)
        {
            // Masters are removed through stub entities that carry only the key, so they are not
            // loaded first. Branch and detail rows are queried by sheet number, and one Save
            // follows all three removals. An empty list matches no branch or detail rows.
            List<t_rm_vip_speprice_master> delete_master = planNoList.Select(u => new t_rm_vip_speprice_master() { sheet_no = u }).ToList();

            Repository.Remove(delete_master);

            List<t_rm_vip_speprice_branch> delete_branch = Repository.t_rm_vip_speprice_branch.Where(u => planNoList.Contains(u.sheet_no)).ToList();

            Repository.Remove(delete_branch);

            List<t_rm_vip_speprice_detail> delete_detail = Repository.t_rm_vip_speprice_detail.Where(u => planNoList.Contains(u.sheet_no)).ToList();

            Repository.Remove(delete_detail);

            Repository.Save();

            return true;
        }

        /// <summary>
        /// 根据给出列表停止调价单
        /// </summary>
        /// <param name="planNoList"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool StopSheet(List<string> planNoList, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (planNoList == null)
            {
                throw new ArgumentNullException("planNoList");
            }
            try
            {
                using (var transaction = Repository.Database.BeginTransaction())
                {
                    StopSheet(planNoList, operId);
                    transaction.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Sheet numbers with no matching master are skipped without error. Every matched sheet
        /// gets the same stop time, so sheets stopped in one batch share one timestamp.
        /// </summary>
        public void StopSheet(List<string> planNoList, string operId)
        {
            List<t_rm_vip_speprice_master> update_masters = Repository.t_rm_vip_speprice_master.Where(u => planNoList.Contains(u.sheet_no)).ToList();
            DateTime stopDate = DateTime.Now;
            update_masters.ForEach(u =>
            {
                u.stop_date = stopDate;
                u.stop_man = operId;
                u.approve_flag = ApprovalStatus.过期;
            });
            Repository.Update(update_masters);
            Repository.Save();
        }



        /// <summary>
        /// Follows the StopSheet pattern for confirmation, but has no transaction or catch of its
        /// own, so errors reach the caller.
        /// </summary>
        public void ApproveSheet(List<string> planNoList, string operId)
        {
            List<t_rm_vip_speprice_master> update_masters = Repository.t_rm_vip_speprice_master.Where(u => planNoList.Contains(u.sheet_no)).ToList();
            DateTime confirmDate = DateTime.Now;
            update_masters.ForEach(u =>
            {
                u.confirm_date = confirmDate;
                u.confirm_man = operId;
                u.approve_flag = ApprovalStatus.已确认;
            });
            Repository.Update(update_masters);
            Repository.Save();
        }

        /// <summary>
        /// Ties one item's special sale price and per-sheet VIP quantity to the sheet; planNo must
        /// be the master's sheet_no for the row to link to it.
        /// </summary>
        protected t_rm_vip_speprice_detail CreateDetail(string planNo, VSDetailDTO dto)
        {
            return new t_rm_vip_speprice_detail()
            {
                sheet_no = planNo,
                item_no = dto.ItemNo,
                sale_price = dto.SalePrice,
                vip_sheet_qty=dto.VipQty
            };
        }

        /// <summary>
        /// Produces one branch row for each entry in BranchNoList, duplicates included; a null
        /// BranchNoList makes Select throw ArgumentNullException.
        /// </summary>
        private List<t_rm_vip_speprice_branch> CreateBranches(VSMasterDTO masterDto, string planNo)
        {
            List<t_rm_vip_speprice_branch> branches = new List<t_rm_vip_speprice_branch>();
            branches.AddRange(masterDto.BranchNoList.Select(u =>
            {
                return new t_rm_vip_speprice_branch()
                {
                    sheet_no = planNo,
                    branch_no = u.BranchNo
                };
            }));
            return branches;
        }

        /// <summary>
        /// Unlike CreateNewMaster, this keeps the DTO's sheet number and operator, and uses the
        /// current time only when OperDate is null.
        /// </summary>
        protected override t_rm_vip_speprice_master CreateEntity(VSMasterDTO dto)
        {
            t_rm_vip_speprice_master entity = new t_rm_vip_speprice_master();
            entity.sheet_no = dto.SheetNo;
            entity.sheet_memo = dto.SheetMemo;
            entity.begin_date = dto.BeginDate;
            entity.end_date = dto.EndDate;
            entity.vip_type = dto.VipType;
            entity.oper_man = dto.OperMan;
            entity.oper_date = dto.OperDate == null ? DateTime.Now : dto.OperDate.Value;
            entity.confirm_man = dto.ConfirmMan;
            entity.confirm_date = dto.ConfirmDate;
            entity.stop_man = dto.StopMan;
            entity.stop_date = dto.StopDate;
            return entity;
        }

        /// <summary>
        /// All rows are added and then saved with one Save call; a null sales list throws from
        /// Select before anything is written.
        /// </summary>
        public void SaveSpeSaleFlow(List<SpcPriceSaleFlowDTO> sales)
        {
            var sale_list = sales.Select(d => new t_rm_vip_speprice_saleflow()
            {
                sheet_no = d.sheet_no,
                card_id = d.card_id,
                item_no = d.item_no,
                sale_date = d.saleDate,
                flow_no = d.flow_no,
                qty = d.qty
            }).ToList();
            Repository.Add(sale_list);
            Repository.Save();
        }

        /// <summary>
        /// 某会员类型的特价单已记录的销售流水
        /// </summary>
        public List<SpcPriceSaleFlowDTO> getSaleFlow(string vipType)
        {
            // The inner join drops flow rows whose sheet number has no master, and only sheets
            // whose vip_type equals vipType are kept.
            return (from f in Repository.t_rm_vip_speprice_saleflow
                    join m in Repository.t_rm_vip_speprice_master on f.sheet_no equals m.sheet_no
                    where m.vip_type == vipType
                    select new SpcPriceSaleFlowDTO
                    {
                        sheet_no = f.sheet_no,
                        card_id = f.card_id,
                        item_no = f.item_no,
                        saleDate = f.sale_date,
                        flow_no = f.flow_no,
                        qty = f.qty
                    }).ToList();
        }

        /// <summary>
        /// 按单号取特价单，不存在时返回 null
        /// </summary>
        public VSMasterDTO QueryEntity(string sheetNo)
        {
            t_rm_vip_speprice_master master = Repository.t_rm_vip_speprice_master.Find(sheetNo);
            return master == null ? null : GetMasterDto(master);
        }

        /// <summary>
        /// 选择特价单：按会员类型、适用门店、单号过滤；不含全部状态时只取未审核的单据
        /// </summary>
        public List<object> QuerySheetNoList(string vipType, string currentBranchNo, string branchNo, string query, int? pageIndex, int? pageSize,
            out int total, bool allStatus, string areaNo = null)
        {
            // The filters compose into one query, which runs in the database only at Count and at
            // ToList.
            IQueryable<t_rm_vip_speprice_master> masters = Repository.t_rm_vip_speprice_master;
            if (!string.IsNullOrEmpty(vipType))
            {
                masters = masters.Where(m => m.vip_type == vipType);
            }
            if (!string.IsNullOrEmpty(branchNo))
            {
                // Keeps sheets that have a branch row for branchNo. The test uses a correlated Any
                // rather than a join, so a sheet with several branches appears only once.
                masters = masters.Where(m => Repository.t_rm_vip_speprice_branch.Any(b => b.sheet_no == m.sheet_no && b.branch_no == branchNo));
            }
            if (!string.IsNullOrEmpty(query))
            {
                // Matches the text anywhere in the sheet number or the memo.
                masters = masters.Where(m => m.sheet_no.Contains(query) || m.sheet_memo.Contains(query));
            }
            if (!allStatus)
            {
                // Without allStatus, a sheet passes when its flag is null or is neither Approved
                // nor Stopped.
                masters = masters.Where(m => m.approve_flag == null || (m.approve_flag != ApprovalStatus.Approved && m.approve_flag != ApprovalStatus.Stopped));
            }
            // total counts every match before paging, so the caller can size its pager.
            total = masters.Count();
            IQueryable<t_rm_vip_speprice_master> ordered = masters.OrderByDescending(m => m.sheet_no);
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes rows
                // 41 to 60 in descending sheet number order. Paging applies only when both values
                // are given; otherwise every match is returned.
                ordered = ordered.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }
            // The projection runs in the query, and ToList builds the anonymous objects before
            // Cast widens them to object.
            return ordered.Select(m => new { sheet_no = m.sheet_no, sheet_memo = m.sheet_memo, vip_type = m.vip_type, begin_date = m.begin_date, end_date = m.end_date })
                .ToList().Cast<object>().ToList();
        }


    }

    /// <summary>
    /// Carries a special-price sheet between callers and the entities. The name fields are filled
    /// only by GetMasterDto, and model_type maps to the entity's mode_type.
    /// </summary>
    public class VSMasterDTO : Core.BaseEntityDTO
    {
        public string SheetNo { get; set; }
        public string SheetMemo { get; set; }

        /// <summary>
        /// The date properties are serialized to JSON through the custom converter rather than the
        /// default format.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime BeginDate { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime EndDate { get; set; }

        public string VipType { get; set; }  

        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? OperDate { get; set; }
        public string OperMan { get; set; }
        public string OperManName { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? ConfirmDate { get; set; }
        public string ConfirmMan { get; set; }
        public string ConfirmManName { get; set; }
        public string VipTypeName { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? StopDate { get; set; }
        public string StopMan { get; set; }
        public string StopManName { get; set; }

        public ApprovalStatus ApproveFlag { get; set; }
        public DayType DayType { get; set; }
        /// <summary>
        /// Stores chosen for the sheet; CreateBranches turns each entry into a branch row.
        /// </summary>
        public List<BranchInfo> BranchNoList { get; set; }
        public string model_type { get; set; }
        public decimal? total_limit_qty { get; set; }
        public decimal? vip_limit_qty { get; set; }
        public decimal? day_limit_qty { get; set; }
       public List<VSDetailDTO> details { get; set; }
        public class BranchInfo
        {
            public string BranchNo { get; set; }
            public string BranchName { get; set; }
        }

    }
}
