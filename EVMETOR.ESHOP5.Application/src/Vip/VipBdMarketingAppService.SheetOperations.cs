/*
 * Saves VIP marketing plans and answers the lookups their editor needs. Each plan is one master
 * row keyed by plan_no, plus certificate rows that carry the same plan_no. Insert, Modify and
 * Delete build their entities first, then open a database transaction. Inside it they run the
 * Before hooks and validation, write the master and its certificates, call Save once and commit.
 * Any exception becomes the error text, with a null or false result. Approve and stop load the
 * stored master by plan_no and write back an entity built from it; two read queries page
 * certificate details and selectable coupon types, and private helpers name export files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Transactions;
using System.Data.Entity;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VipBdMarketingAppService : BaseInfoAppService<VipBdMarketingDTO, VipBdMarketingDetailDTO, t_vip_bd_plan_master>
    {

        #region 实现重写的方法

        /// <summary>
        /// When no other order is given, plans are sorted by their plan number.
        /// </summary>
        protected override System.Linq.Expressions.Expression<Func<VipBdMarketingDTO, object>> CreateDefaultOrderByExpression()
        {
            System.Linq.Expressions.Expression<Func<VipBdMarketingDTO, object>> orderByExp = t => t.plan_no;
            return orderByExp;
        }

        /// <summary>
        /// The new master and its certificates are written in one transaction. If validation fails,
        /// the transaction is rolled back and null is returned, with error as the validator left
        /// it. On success the same data instance is returned, after DealReturnDTOAfterInsert has
        /// had a chance to update it from the saved master.
        /// </summary>
        public override VipBdMarketingDetailDTO Insert(VipBdMarketingDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                //构建主要实体
                t_vip_bd_plan_master master = CreateNewMaster(data, operId, branchNo);
                //构建兑换码实体
                var detailList = data.detail;
                List<t_vip_bd_plan_cert> detailEntityList = new List<t_vip_bd_plan_cert>();
                if (detailList != null && detailList.Count() > 0)
                {
                    // Each certificate row takes its plan_no from the master built just above, so
                    // this step must follow CreateNewMaster.
                    detailEntityList = detailList.Select(t => CreateDetails(t, master.plan_no)).ToList();
                }

                // BeforeInsert runs before ValidateBeforeInsert, so the validator sees any
                // defaults it sets on the master.
                using (var tran = Repository.Database.BeginTransaction())
                {
                    //设置插入之前的默认值
                    BeforeInsert(master, operId, operName, branchNo, branchName);

                    //插入前验证主实体数据
                    if (!ValidateBeforeInsert(master, operId, operName, branchNo, branchName, ref error))
                    {
                        // Nothing has been added to the repository yet, so rolling back here
                        // leaves no partial plan.
                        tran.Rollback();
                        return null;
                    }

                    //插入到仓储
                    Repository.Add<t_vip_bd_plan_master>(master);

                    if (detailEntityList != null && detailEntityList.Count() > 0)
                    {
                        Repository.Add<t_vip_bd_plan_cert>(detailEntityList);
                    }
                    // A single Save writes the master and all certificate rows together; if it
                    // throws, the catch below reports the message and the transaction is disposed
                    // without Commit.
                    Repository.Save();

                    //插入后执行的方法
                    AfterInsert(master, operId, operName, branchNo, branchName);

                    tran.Commit();
                }

                //处理插入后的返回值
                DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);

                return data;
            }
            catch (Exception ex)
            {
                // Only the exception message reaches the caller; the result is null, so callers
                // must check for null and read error.
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Modify replaces the whole plan. The master is rebuilt from the DTO with approve_flag
        /// reset to "0". Every stored certificate row for the plan_no is removed, and the DTO's
        /// list is added in its place, all in one Save. A null or empty detail list therefore
        /// leaves the plan with no certificates.
        /// </summary>
        public override VipBdMarketingDetailDTO Modify(VipBdMarketingDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                //构建主要实体
                t_vip_bd_plan_master master = CreateUpdateMaster(data);
                //构建兑换码实体
                var detailList = data.detail;
                List<t_vip_bd_plan_cert> detailEntityList = new List<t_vip_bd_plan_cert>();
                List<t_vip_bd_plan_cert> oldDetailsList = new List<t_vip_bd_plan_cert>();
                if (detailList != null && detailList.Count() > 0)
                {
                    detailEntityList = detailList.Select(t => CreateDetails(t, master.plan_no)).ToList();
                }

                // The old certificate rows are read before the transaction opens. The rows removed
                // are the ones found at this moment.
                oldDetailsList = Repository.t_vip_bd_plan_cert.Where(t => t.plan_no == master.plan_no).ToList();

                using (var tran = Repository.Database.BeginTransaction())
                {
                    //设置修改之前的默认值
                    BeforeModify(master, operId, operName, branchNo, branchName);

                    //修改前验证
                    if (!ValidateBeforeModify(master, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return null;
                    }

                    //修改
                    Repository.Update<t_vip_bd_plan_master>(master);
                    //先删除旧细表里的数据
                    if (oldDetailsList != null && oldDetailsList.Count() > 0)
                    {
                        // Old rows are removed before new rows are added, and both happen in the
                        // Save below. Afterwards the stored certificates match data.detail
                        // exactly.
                        Repository.Remove<t_vip_bd_plan_cert>(oldDetailsList);
                    }
                    //再添加细表数据
                    if (detailEntityList != null && detailEntityList.Count() > 0)
                    {
                        Repository.Add<t_vip_bd_plan_cert>(detailEntityList);
                    }
                    Repository.Save();

                    //修改后执行的方法
                    AfterModify(master, operId, operName, branchNo, branchName);

                    tran.Commit();
                }

                //处理修改后返回值
                DealReturnDTOAfterModify(data, master, operId, operName, branchNo, branchName);

                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// The master is removed through an entity that holds only plan_no, from
        /// CreateEntityForDelete. Its certificate rows are removed in the same Save, so a plan and
        /// its certificates are deleted together or not at all.
        /// </summary>
        public override bool Delete(VipBdMarketingDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                var entity = CreateEntityForDelete(data);
                List<t_vip_bd_plan_cert> oldDetailsList = Repository.t_vip_bd_plan_cert.Where(t => t.plan_no == data.plan_no).ToList();
                using (var tran = Repository.Database.BeginTransaction())
                {
                    //删除前验证
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return false;
                    }

                    //删除
                    Repository.Remove<t_vip_bd_plan_master>(entity);
                    Repository.Remove<t_vip_bd_plan_cert>(oldDetailsList);
                    Repository.Save();

                    tran.Commit();
                }

                // True means the validator accepted the delete and the transaction committed.
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 审核方法
        /// </summary>
        public virtual bool ApproveSheet(VipBdMarketingDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                // FirstOrDefault yields null when no plan has this plan_no. That null goes to
                // ValidateBeforeApprove unchanged.
                t_vip_bd_plan_master master = Repository.t_vip_bd_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);

                using (var tran = Repository.Database.BeginTransaction())
                {
                    //审核前验证
                    if (!ValidateBeforeApprove(master, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return false;
                    }

                    // The updated row is derived from the stored master and operId by
                    // CreateApproveMaster, then written with one Save.
                    t_vip_bd_plan_master updateEntity = CreateApproveMaster(master, operId);
                    Repository.Update<t_vip_bd_plan_master>(updateEntity);
                    Repository.Save();
                    tran.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 终止方法
        /// </summary>
        public virtual bool StopSheet(VipBdMarketingDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                // As in ApproveSheet, a missing plan gives a null master, and ValidateBeforeStop
                // receives it as is.
                t_vip_bd_plan_master master = Repository.t_vip_bd_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);

                using (var tran = Repository.Database.BeginTransaction())
                {
                    //终止前验证
                    if (!ValidateBeforeStop(master, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return false;
                    }

                    // CreateStopMaster builds the stopped row from the stored master and the
                    // operator id.
                    t_vip_bd_plan_master updateEntity = CreateStopMaster(master, operId);
                    Repository.Update<t_vip_bd_plan_master>(updateEntity);
                    Repository.Save();
                    tran.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 修改状态下构建响应实体对象
        /// </summary>
        public virtual t_vip_bd_plan_master CreateUpdateMaster(VipBdMarketingDetailDTO dto)
        {
            if (dto == null) { return null; }
            // end_date is moved to 23:59:59 of its own day, so a plan ending on any time of a day
            // stays valid through that whole day. The date goes through ToShortDateString and
            // DateTime.Parse, both in the current culture. dto.end_date must have a value; a null
            // one throws InvalidOperationException, which Modify's catch turns into the error
            // text. approve_flag is always reset to "0" here.
            t_vip_bd_plan_master entity = new t_vip_bd_plan_master
            {
                plan_no = dto.plan_no,
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo,
                begin_date = dto.begin_date,
                end_date = DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),
                vip_type = dto.vip_type,
                chk_acc = dto.chk_acc,
                chk_amt = dto.chk_amt,
                chk_cert = dto.chk_cert,
                send_amt = dto.send_amt,
                send_acc = dto.send_acc,
                approve_flag = "0",                
                oper_date = dto.oper_date,
                oper_man = dto.oper_man
            };
            return entity;
        }

        #endregion

        #region 虚方法
        /// <summary>
        /// Returns an empty entity. Insert in this class builds its master with CreateNewMaster
        /// instead of this method.
        /// </summary>
        protected override t_vip_bd_plan_master CreateEntity(VipBdMarketingDetailDTO dto, string operId)
        {
            t_vip_bd_plan_master model = new t_vip_bd_plan_master();
            return model;
        }

        /// <summary>
        /// Only plan_no is filled in; Delete relies on it alone to identify the master row to
        /// remove.
        /// </summary>
        protected override t_vip_bd_plan_master CreateEntityForDelete(VipBdMarketingDTO dto)
        {
            t_vip_bd_plan_master model = new t_vip_bd_plan_master();
            model.plan_no = dto.plan_no;
            return model;
        }

        /// <summary>
        /// Base validation runs first, but its result is only returned after the member-grade
        /// check. A vip_type of "ALL", in any letter case, skips the lookup. Any other value must
        /// match a t_rm_vip_type.type_id. If none does, false is returned and the message is
        /// overwritten, even if base validation had set one.
        /// </summary>
        protected override bool ValidateBeforeInsert(t_vip_bd_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            bool base_valid = base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
            if (!"ALL".Equals(entity.vip_type, StringComparison.OrdinalIgnoreCase))
            {
                int vipCount = Repository.t_rm_vip_type.Count(x => x.type_id == entity.vip_type);
                if (vipCount == 0)
                {
                    message = "输入的会员等级不存在";
                    return false;
                }
            }
            return base_valid;
        }
        #endregion

        #region 查询兑换码明细
        /// <summary>
        /// Certificates are inner-joined to t_rm_giftcert_baseinfo by cert_code, so a plan
        /// certificate with no base-info row is left out. cert_type "2" and "1" get their own
        /// labels, and any other code becomes "代金券". cert_num is filled from send_num, the same as
        /// send_num. total counts all matching rows before paging.
        /// </summary>
        public virtual List<VipBdMarketingCertDTO> LoadCodeDetail(string planNo, int? pageIndex, int? pageSize, out int total)
        {
            IQueryable<VipBdMarketingCertDTO> data = Repository.t_vip_bd_plan_cert.Join(Repository.t_rm_giftcert_baseinfo,
                t => t.cert_code,
                g => g.cert_code,
                (t, g) => new
                {
                    t,
                    g
                })
                .Where(t => t.t.plan_no == planNo).Select(t => new VipBdMarketingCertDTO()
                {
                    cert_code = t.t.cert_code,
                    cert_amt = t.g.cert_amt,
                    cert_type = t.g.cert_type == "2" ? "折扣券" : t.g.cert_type == "1" ? "领用券" : "代金券",
                    send_num = t.t.send_num,
                    cert_num=t.t.send_num
                });

            total = data.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Paging is 1-based. For example, pageIndex 3 with pageSize 20 skips 40 rows and
                // takes 20. Rows are sorted by the type label text, then by cert_code.
                var lst_with_pagination = data.OrderBy(t => new { t.cert_type, t.cert_code }).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();
                return lst_with_pagination;
            }
            else
            {
                var lst_without_pagination = data.OrderBy(t => new { t.cert_type, t.cert_code }).ToList();
                return lst_without_pagination;
            }
        }
        #endregion

        #region 兑换码模糊查询
        /// <summary>
        /// query is trimmed before any null check, so a null query throws NullReferenceException. A
        /// non-blank query matches cert_code or memo by substring. It can also select a type code:
        /// it becomes the code of the first label that contains it. For example, "券" is found in
        /// "代金券" first and selects "0". If no label contains the query, cpType stays empty, and the
        /// type test only matches an empty cert_type.
        /// </summary>
        public List<CouponTypeDTO> QueryCouponTypes(string query, int? pageIndex, int? pageSize, out int total, string currentAreaNo, string loginBranchNo, bool isAreaLogin)
        {
            List<System.Linq.Expressions.Expression<Func<t_rm_giftcert_baseinfo, bool>>> expList = new List<System.Linq.Expressions.Expression<Func<t_rm_giftcert_baseinfo, bool>>>();
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                string cpType = "";
                if ("代金券".Contains(query.Trim()))
                {
                    cpType = "0";
                }
                else if ("领用券".Contains(query.Trim()))
                {
                    cpType = "1";
                }
                else if ("折扣券".Contains(query.Trim()))
                {
                    cpType = "2";
                }
                expList.Add(e => e.cert_code.Contains(query.Trim()) || e.memo.Contains(query.Trim()) || e.cert_type.Equals(cpType));
            }

            DateTime dtNow = DateTime.Now;
            // The current time is cut to midnight. A validity_type "1" coupon is then kept if its
            // begin_date is at or before today's midnight and its end_date is at or after it. So
            // one ending at 10:00 today still shows, while one beginning at 10:00 today does not.
            // validity_type "2" coupons are kept regardless of dates.
            dtNow = DateTime.Parse(dtNow.ToShortDateString() + " 00:00:00");
            expList.Add(e => ((e.validity_type == "1" && e.begin_date <= dtNow && e.end_date >= dtNow) || e.validity_type == "2"));

            expList.Add(e => e.send_status == "0");//不能选择券类别为 系统生成的锁定券

            // Only types with a gen_type 1 or 3 setting are paged and counted, as the join below keeps.
            expList.Add(e => Repository.t_rm_giftcert_genset.Any(s => s.cert_code == e.cert_code && (s.gen_type == "1" || s.gen_type == "3")));
            // Filtering, sorting by cert_code, paging and total all happen on the base rows before
            // the join below. So total counts coupon types, not joined rows.
            IQueryable<t_rm_giftcert_baseinfo> dataList = Repository.Query<t_rm_giftcert_baseinfo, string>(expList, d => d.cert_code, true, pageIndex, pageSize, out total);

            // The join keeps only gen_type "1" or "3" settings. A coupon type with more than one
            // such setting appears once per setting in the result.
            IQueryable<CouponTypeDTO> data = dataList.Join(Repository.t_rm_giftcert_genset,
                        e => e.cert_code,
                        s => s.cert_code,
                        (e, s) => new
                        {
                            e,
                            s
                        }).Where(it => it.s.gen_type == "1" || it.s.gen_type == "3")
                        .Select(it => new CouponTypeDTO
                        {
                            id = it.e.cert_code,
                            name = it.e.cert_type.Trim() == "0" ? "代金券" : it.e.cert_type.Trim() == "1" ? "领用券" : it.e.cert_type.Trim() == "2" ? "折扣券" : "未知券类型",
                            memo = it.e.memo,
                            cert_amt = it.e.cert_amt
                        });
            return data.ToList();
        }
        #endregion

        #region 导出业务中使用的方法

        /// <summary>
        /// Every character that Path.GetInvalidFileNameChars reports is replaced with '_'. The name
        /// then gets a yyyy-MM-dd_HHmmss timestamp of the local time and the extension: xls by
        /// default, xlsx when is2007 is true. For example, "Sales/Plan" becomes "Sales_Plan_" plus
        /// the timestamp plus ".xls". A null or empty reportName gives a name that starts with the
        /// underscore.
        /// </summary>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;
            string extFileName = "xls";
            if (is2007)
            {
                extFileName = "xlsx";
            }
            if (!string.IsNullOrEmpty(reportName))
            {
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    reportName = reportName.Replace(c, '_');
                }
            }
            fileName += string.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), extFileName);

            return fileName;
        }

        /// <summary>
        /// Returns a relative path with a forward slash under "ExportFiles". The file name is not
        /// checked or escaped here, so it should come from CreateFileName.
        /// </summary>
        private string GetClientExportFilePath(string fileName)
        {
            string filePath = "ExportFiles/" + fileName;
            return filePath;
        }

        #endregion
    }
}
