/*
 * Reads certbag definitions as list and detail DTOs, and inserts, modifies and deletes a certbag
 * master row together with its cert detail rows inside one database transaction. Insert and Modify
 * build entities from the DTO, run the base hooks and ValidateBefore* checks, then ValidDeatils
 * compares each detail's cert_num with the per-person limit held in t_rm_giftcert_baseinfo before
 * anything is saved. Modify replaces the detail set by removing every stored row for the certbag
 * id and adding the submitted rows. Apart from a null data argument, failures come back through
 * the ref error string with a null or false result instead of an exception. LoadCodeDetail pages a
 * certbag's detail rows joined to their cert base info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VipCertBagAppService : BaseInfoAppService<VipCertBagDTO, VipCertBagDetailDTO, t_vip_certbags_set>
    {

        #region 参数

        protected ISysSettingService _sysSetSrv;//系统参数服务类
        protected ISheetNoService _sheetNoSrv;//单号服务类

        #endregion



        /// <summary>
        /// Inner join with t_sys_operator on oper_id supplies oper_name, so a certbag whose oper_id
        /// has no operator row is left out of the list entirely rather than shown with an empty
        /// name.
        /// </summary>
        protected override IQueryable<VipCertBagDTO> CreateBaseEntityDTO(IQueryable<t_vip_certbags_set> entities)
        {
            var certbagset= entities;
            var operator1 = Repository.t_sys_operator;
            var q = certbagset.Join(operator1, e => e.oper_id, rs => rs.oper_id,
                 (e, rs) => new VipCertBagDTO()
                 {
                     certbags_id = e.certbags_id,
                     certbags_name = e.certbags_name,
                     certbags_price= e.certbags_price,
                     memo = e.memo,
                     oper_id = e.oper_id,
                     status = e.status,
                     oper_name = rs.oper_name,
                     oper_date = e.oper_date,

                 }
            );
            return q;
        }

        /// <summary>
        /// Plain projection with no operator join, so every matching certbag is returned but
        /// oper_name stays unset.
        /// </summary>
        protected override IQueryable<VipCertBagDetailDTO> CreateBaseDetailEntityDTO(IQueryable<t_vip_certbags_set> entities)
        {
            var q = entities.Select(sp => new VipCertBagDetailDTO()
            {
                certbags_id = sp.certbags_id,
                certbags_name = sp.certbags_name,
                certbags_price = sp.certbags_price,
                memo = sp.memo,
                oper_id = sp.oper_id,
                oper_date = sp.oper_date,
                status = sp.status
            });
            return q;
        }

        /// <summary>
        /// Default sort is by status, then by oper_date within each status.
        /// </summary>
        protected override System.Linq.Expressions.Expression<Func<VipCertBagDTO, object>> CreateDefaultOrderByExpression()
        {
            return t => new { t.status, t.oper_date };
        }

        public override VipCertBagDetailDTO Insert(VipCertBagDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // The details ArgumentNullException below is thrown inside this try, so it reaches the
            // caller as the error message with a null result, unlike the data check above.
            try
            {
                t_vip_certbags_set master = CreateNewMaster(data, operId, branchNo);
                var details = data.detail;
                List<t_vip_certbags_set_detail> detailsEnitties = new List<t_vip_certbags_set_detail>();
                if (details == null || details.Count() <= 0)
                {
                    throw new ArgumentNullException("details");
                }
                else
                {
                    // Each detail is stamped with the master's certbags_id so the rows link to the
                    // new master when saved together.
                    detailsEnitties = details.Select(t => CreateDetails(t, master.certbags_id)).ToList();
                }

                // Validation runs inside the transaction, and any failure rolls back and returns
                // null before Repository.Add is reached, so nothing partial is written.
                using (var tranService = Repository.Database.BeginTransaction())
                {
                    //1. Before Insert
                    BeforeInsert(master, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeInsert(master, operId, operName, branchNo, branchName, ref error))
                    {
                        //如果验证不通过数据处理
                        tranService.Rollback();
                        return null;
                    }
                    // Runs after the master checks, so a duplicate certbags_id is reported before
                    // any per-person limit problem.
                    if (!ValidDeatils(detailsEnitties, ref error))
                    {
                        //如果验证不通过数据处理
                        tranService.Rollback();
                        return null;
                    }
                    //2.Save
                    Repository.Add(master);
                    Repository.Add(detailsEnitties);
                    // Master and details are written in one Save, so either both persist or
                    // neither does.
                    Repository.Save();

                    //3. After Insert
                    AfterInsert(master, operId, operName, branchNo, branchName);
                    // AfterInsert runs before Commit, so any changes it makes share the same
                    // transaction.
                    tranService.Commit();
                }

                //4. Deal Return Dto Value
                DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }
        
        /// <summary>
        /// 券包定义校验 领取总限额不能大于在券定义中设定的【每人总领用限额】的值
        /// </summary>
        /// <param name="details">券类型明细</param>
        /// <param name="error">出参</param>
        /// <returns></returns>
        public bool ValidDeatils(List<t_vip_certbags_set_detail> details,ref string error)
        {
            // Only certs that appear in the submitted details and whose limitget_all is above zero
            // are looked up; certs with a zero or negative limit are never checked.
            var arr = details.Select(a => a.cert_code).ToArray();
            //判断券包券的每人总领用数是否超过券定义中每人总领用数
            var list = Repository.t_rm_giftcert_baseinfo.Where(a => arr.Contains(a.cert_code)&& a.limitget_all > 0).Select(a=>new {cert_code=a.cert_code, limitget_all =a.limitget_all}).ToList();
            string cert_code = string.Empty;
            if (list != null && list.Count > 0)
            {
                foreach (var item in list)
                {
                    // FirstOrDefault takes the first detail with this cert_code, so if a code
                    // appears twice only that first row's cert_num is compared.
                    decimal? cert_num = details.FirstOrDefault(a => a.cert_code == item.cert_code).cert_num;
                    // For example, cert_num 5 against limitget_all 3 fails and the code is
                    // collected; a null cert_num compares false and passes.
                    if (cert_num > item.limitget_all)
                    {
                        // Offending codes build up as "A,B," and are trimmed to "A,B" in the
                        // message below, in the order the database returned them.
                        cert_code += item.cert_code + ",";
                    }
                }
                if (!string.IsNullOrEmpty(cert_code))
                {
                    cert_code = "券编号[" + cert_code.TrimEnd(',') + "]不能大于券类型定义中每人总限领张数";
                }

                // A non-empty cert_code at this point means at least one detail exceeded its
                // limit, and the formatted message becomes the error.
                if (!string.IsNullOrEmpty(cert_code))
                {
                    error = cert_code;
                    return false;
                }
            }
            
            
            return true;
        }

        /// <summary>
        /// 修改 券包记录
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override VipCertBagDetailDTO Modify(VipCertBagDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                // CreateUpdateMaster builds the entity from the DTO; the existing row is
                // identified by certbags_id, which is also used to find the old details.
                var master = CreateUpdateMaster(data);
                var details = data.detail;
                List<t_vip_certbags_set_detail> detailsEnitties = new List<t_vip_certbags_set_detail>();
                List<t_vip_certbags_set_detail> removes = new List<t_vip_certbags_set_detail>();
                if (details == null || details.Count() <= 0)
                {
                    throw new ArgumentNullException("details");
                }
                else
                {
                    detailsEnitties = details.Select(t => CreateDetails(t, master.certbags_id)).ToList();
                    // Existing details are loaded before the transaction begins and are removed
                    // later inside it.
                    removes = Repository.t_vip_certbags_set_detail.Where(t => t.certbags_id == master.certbags_id).ToList();
                }
                using (var tranService = Repository.Database.BeginTransaction())
                {
                    // 1. 修改前处理（验证、缺省值、关联数据修改等处理）
                    BeforeModify(master, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeModify(master, operId, operName, branchNo, branchName, ref error))
                    {
                        //如果验证不通过数据处理
                        tranService.Rollback();
                        return null;
                    }
                    if(!ValidDeatils(detailsEnitties, ref error))
                    {
                        //如果验证不通过数据处理
                        tranService.Rollback();
                        return null;
                    }

                    // 2. 保存（修改）数据
                    Repository.Update(master);
                    //修改的全部删除 再重新新增
                    if (removes != null && removes.Count() > 0)
                    {
                        Repository.Remove(removes);
                    }
                    Repository.Add(detailsEnitties);
                    // Update, removals and additions are saved together, so a failure leaves the
                    // old detail set intact.
                    Repository.Save();

                    // 3. 修改后处理
                    AfterModify(master, operId, operName, branchNo, branchName);
                    // AfterModify runs before Commit, inside the same transaction as the save.
                    tranService.Commit();
                }

                // 4. 后续处理（处理返回的DTO）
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
        /// 删除 券包定义记录
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool Delete(VipCertBagDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                // Details are found by data.certbags_id and loaded before the transaction; only
                // ValidateBeforeDelete runs here, with no before or after hooks.
                var master= CreateEntityForDelete(data);
                List<t_vip_certbags_set_detail> detailsEnitties = Repository.t_vip_certbags_set_detail.Where(t => t.certbags_id == data.certbags_id).ToList();
                using (var tranService = Repository.Database.BeginTransaction())
                {
                    // 1. 删除前处理
                    if (!ValidateBeforeDelete(master, operId, operName, branchNo, branchName, ref error))
                    {
                        //如果验证不通过数据处理
                        tranService.Rollback();
                        return false;
                    }

                    // Master and details are removed in one Save, so a certbag never loses only
                    // one of the two.
                    Repository.Remove(master);
                    Repository.Remove(detailsEnitties);
                    Repository.Save();
                    tranService.Commit();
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
        /// Builds a new master from the DTO, with oper_id from the caller and oper_date set to the
        /// server's local time; a null dto yields null.
        /// </summary>
        public virtual t_vip_certbags_set CreateNewMaster(VipCertBagDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_vip_certbags_set entity = new t_vip_certbags_set()
            {
                certbags_id = dto.certbags_id,
                certbags_name = dto.certbags_name,
                certbags_price=dto.certbags_price,
                oper_id = operId,
                memo = dto.memo,
                status = dto.status,
                oper_date = DateTime.Now
            };
            return entity;
        }

        /// <summary>
        /// Maps one code DTO to a detail row bound to the given certbag id; a null detailDto yields
        /// null.
        /// </summary>
        public virtual t_vip_certbags_set_detail CreateDetails(VipCertBagCodeDTO detailDto,string certbage_id)
        {
            if (detailDto == null)
            {
                return null;
            }
            t_vip_certbags_set_detail detail = new t_vip_certbags_set_detail
            {
                cert_code = detailDto.cert_code,
                cert_num = detailDto.cert_num,
                certbags_id=certbage_id
            };
            return detail;
        }
        #region 删除修改基础方法

        #endregion

        #region 校验

        /// <summary>
        /// Rejects an insert whose certbags_id already exists before the base checks run, with a
        /// message naming the duplicate id.
        /// </summary>
        protected override bool ValidateBeforeInsert(t_vip_certbags_set entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (Repository.t_vip_certbags_set.Any(t => t.certbags_id == entity.certbags_id))
            {
                message = string.Format("已存在券包编号：{0}，请重新输入券包编号！", entity.certbags_id);
                return false;
            }
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }
        #endregion


        /// <summary>
        /// 券包明细
        /// </summary>
        /// <param name="certbags_id"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public virtual List<VipCertBagCodeDTO> LoadCodeDetail(string certbags_id,int? pageIndex, int? pageSize, out int total)
        {
            // Inner join with t_rm_giftcert_baseinfo drops detail rows whose cert_code has no base
            // info; cert_type "2" and "1" map to their own labels, and any other value maps to the
            // third label.
            var query =
            Repository.t_vip_certbags_set_detail
            .Join(Repository.t_rm_giftcert_baseinfo, t => t.cert_code, g => g.cert_code, (t, g) => new { t, g })
            .Where(t => t.t.certbags_id == certbags_id)
            .Select( t =>new VipCertBagCodeDTO
            {
                cert_code=t.t.cert_code,
                cert_amt=t.g.cert_amt,
                cert_num=t.t.cert_num,
                cert_type= t.g.cert_type == "2" ? "折扣券" : t.g.cert_type == "1" ? "领用券" : "代金券"
            });
            // total counts every matching row before paging, so callers get the full count even
            // when they receive a single page.
            total = query.Count();
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex is 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes the
                // next 20; results are sorted by the label text, then cert_code.
                List<VipCertBagCodeDTO> list = query
               .OrderBy(t => new { t.cert_type, t.cert_code }).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();
                return list;
            }
            else
            {
                // Without both paging values all matching rows are returned in the same order.
                List<VipCertBagCodeDTO> list = query
                .OrderBy(t => new { t.cert_type, t.cert_code }).ToList();
                return list;
            }

        }
    }
}
