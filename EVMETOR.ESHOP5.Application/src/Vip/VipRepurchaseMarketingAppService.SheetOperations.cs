/*
 * Handles repurchase-marketing plans, each a master record with coupon detail rows that share its
 * plan_no. Insert, Modify, Delete, ApproveSheet and StopSheet follow one pattern: build entities
 * from the DTO, open a database transaction, run the hook and validation, stage the changes, call
 * Save once and then Commit. A failed validation rolls back and returns null or false. An
 * exception inside the try becomes the error message instead of propagating. The read methods show
 * a plan with readable branch names, list a plan's coupons with paging, list coupons that can be
 * picked for a plan, and export plans to an Excel file whose column formats come from system
 * settings.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.IO;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VipRepurchaseMarketingAppService : BaseInfoAppService<VipRepurchaseMarketingDTO, VipRepurchaseMarketingDetailDTO, t_vip_repurchase_plan_master>
    {


        public override VipRepurchaseMarketingDetailDTO QueryEntity(List<System.Linq.Expressions.Expression<Func<t_vip_repurchase_plan_master, bool>>> lstWhere)
        {
            // The base query supplies the master; only branch_list is rewritten, from stored codes
            // such as "01|02" into display text such as "North[01];South[02]".
            var result = base.QueryEntity(lstWhere);
            if (!string.IsNullOrEmpty(result.branch_list))
            {
                var x = result.branch_list.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                var strBranchs = x.Select(c => {
                    // Takes the first branch whose number starts with the stored code, so a short
                    // code can match a longer branch number.
                    var y = Repository.t_bd_branch_info.FirstOrDefault(e => e.branch_no.StartsWith(c));
                    // An unknown code becomes an empty entry, so the joined text can hold adjacent
                    // separators such as "A[01];;C[03]".
                    if (y == null) return string.Empty;
                    return string.Format("{0}[{1}]", y.branch_name, c);
                }).Aggregate((c, y) => {
                    return c + ";" + y;
                });
                result.branch_list = strBranchs;
            }
            return result;
        }

        protected override System.Linq.Expressions.Expression<Func<VipRepurchaseMarketingDTO, object>> CreateDefaultOrderByExpression()
        {
            // Plans are sorted by plan number when the caller gives no order.
            Expression<Func<VipRepurchaseMarketingDTO, object>> orderBy = t => t.plan_no;
            return orderBy;
        }

        //新增
        public override VipRepurchaseMarketingDetailDTO Insert(VipRepurchaseMarketingDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // A null DTO throws before the try block, so it reaches the caller instead of being
            // turned into an error message.
            if (data == null) { throw new ArgumentNullException("data"); }

            try
            {
                //转成entity
                var master = CreateNewMaster(data, operId, branchNo);
                //明细信息
                var details = data.detail;
                // Detail rows are built before the transaction and take the master's plan_no, so
                // they always belong to the master being inserted.
                var lstDetails = new List<t_vip_repurchase_plan_cert>();
                if (details != null && details.Count() > 0)
                {
                    lstDetails = details.Select(t => CreateDetails(t, master.plan_no)).ToList();
                }


                //开始事务
                using (var tran = Repository.Database.BeginTransaction())
                {
                    // BeforeInsert runs before validation, so validation sees any values the hook
                    // sets on the master.
                    BeforeInsert(master, operId, operName, branchNo, branchName);

                    //验证保存前数据状态
                    if (!ValidateBeforeInsert(master, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        // A failed validation rolls back and returns null, leaving the reason in
                        // error.
                        return null;
                    }
                    //新增
                    Repository.Add(master);
                    if (lstDetails != null && lstDetails.Count() > 0)
                    {
                        Repository.Add(lstDetails);
                    }


                    // Master and details go in one Save inside the transaction, so they are stored
                    // together or not at all.
                    Repository.Save();

                    // AfterInsert runs before Commit, so an exception it throws skips the commit
                    // and ends in the catch as a null result.
                    AfterInsert(master, operId, operName, branchNo, branchName);
                    tran.Commit();
                }

                //处理返回dto
                DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);

                return data;
            }
            catch (Exception ex)
            {
                // Only the exception message is kept; the caller sees a null result and this text.
                error = ex.Message;
                return null;
            }

        }

        public override VipRepurchaseMarketingDetailDTO Modify(VipRepurchaseMarketingDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null) { throw new ArgumentNullException("data"); }

            try
            {
                //转换成entity
                var master = CreateUpdateMaster(data);
                //明细信息
                var details = data.detail;
                var lstDetails = new List<t_vip_repurchase_plan_cert>();
                var lstOldDetails = new List<t_vip_repurchase_plan_cert>();
                if (details != null && details.Count() > 0)
                {
                    lstDetails = details.Select(t => CreateDetails(t, master.plan_no)).ToList();
                }
                // The existing detail rows are read before the transaction so they can be removed
                // as a whole.
                lstOldDetails = Repository.t_vip_repurchase_plan_cert.Where(t => t.plan_no == master.plan_no).ToList();
                //开始事务修改
                using (var tran = Repository.Database.BeginTransaction())
                {
                    BeforeModify(master, operId, operName, branchNo, branchName);

                    //验证修改前数据状态
                    if (!ValidateBeforeModify(master, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return null;
                    }
                    Repository.Update(master);//修改主表
                    if (lstOldDetails != null && lstOldDetails.Count() > 0)
                    {
                        // Details are replaced, not merged: every old row for the plan is removed
                        // and the rows from the DTO are added. An empty detail list therefore
                        // leaves the plan with no coupons.
                        Repository.Remove(lstOldDetails);//先删除老明细
                    }
                    if (lstDetails != null && lstDetails.Count() > 0)
                    {
                        Repository.Add(lstDetails);//重新插入明细
                    }
                    Repository.Save();

                    AfterModify(master, operId, operName, branchNo, branchName);
                    tran.Commit();
                }

                //处理返回dto
                DealReturnDTOAfterModify(data, master, operId, operName, branchNo, branchName);

                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }

        }


        public override bool Delete(VipRepurchaseMarketingDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null) { throw new ArgumentNullException("data"); }

            try
            {
                // The detail rows are found by the DTO's plan_no, so the master and all its coupon
                // rows are deleted in one Save.
                var entity = CreateEntityForDelete(data);
                var lstOldDetails = Repository.t_vip_repurchase_plan_cert.Where(t => t.plan_no == data.plan_no).ToList();
                using (var tran = Repository.Database.BeginTransaction())
                {
                    //验证删除前数据状态
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return false;
                    }
                    Repository.Remove(entity);
                    Repository.Remove(lstOldDetails);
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
        /// 审核
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public virtual bool ApproveSheet(VipRepurchaseMarketingDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null) { throw new ArgumentNullException("data"); }

            try
            {
                // The master is loaded by plan_no, and the result, null if none matches, goes
                // straight to validation, which decides whether approval may go on.
                var entity = Repository.t_vip_repurchase_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);
                using (var tran = Repository.Database.BeginTransaction())
                {
                    //验证审核前数据状态
                    if (!ValidateBeforeApprove(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return false;
                    }

                    // The approved master comes from the loaded entity, and one Update and Save
                    // inside the transaction persist it.
                    var master = CreateApproveMaster(entity, operId);
                    Repository.Update(master);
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
        /// 终止
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public virtual bool StopSheet(VipRepurchaseMarketingDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null) { throw new ArgumentNullException("data"); }
            try
            {
                // Stopping follows the approval flow: load by plan_no, validate, build the stopped
                // master, update, save and commit.
                var entity = Repository.t_vip_repurchase_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);
                using (var tran = Repository.Database.BeginTransaction())
                {
                    //验证终止前数据状态
                    if (!ValidateBeforeStop(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return false;
                    }

                    var master = CreateStopMaster(entity, operId);
                    Repository.Update(master);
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

        #region 保存方法
        public virtual t_vip_repurchase_plan_master CreateUpdateMaster(VipRepurchaseMarketingDetailDTO dto)
        {
            // A null DTO yields null.
            if (dto == null) { return null; }
            var entity = new t_vip_repurchase_plan_master()
            {
                plan_no = dto.plan_no,
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo,
                begin_date = dto.begin_date,
                branch_list = dto.branch_list,
                end_date = DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),
                vip_type = dto.vip_type,
                chk_acc = dto.chk_acc,
                chk_amt = dto.chk_amt,
                chk_cert = dto.chk_cert,
                chk_jc = dto.chk_jc,
                purchase_num = dto.purchase_num,
                send_amt = dto.send_amt,
                send_acc = dto.send_acc,
                approve_flag = "0",
                oper_date = dto.oper_date,
                oper_man = dto.oper_man,

            };
            return entity;
        }
        //创建Entity 对象
        protected override t_vip_repurchase_plan_master CreateEntity(VipRepurchaseMarketingDetailDTO dto, string operId)
        {
            // Returns a master with only default values; the DTO and operId are not read.
            var entity = new t_vip_repurchase_plan_master();
            return entity;
        }

        //保存前的逻辑操作和信息检查（需要返回bool类型，和message信息）
        protected override bool ValidateBeforeInsert(t_vip_repurchase_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {




            // Insert validation here is entirely the base class rule.
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        #endregion





        public virtual List<VipRepurchaseMarketingCertDTO> LoadCodeDetail(string planNo, int? pageIndex, int? pageSize, out int total)
        {
            // The inner join keeps only coupon rows that have a matching gift-certificate record.
            var queryDetails = from t in Repository.t_vip_repurchase_plan_cert
                               join g in Repository.t_rm_giftcert_baseinfo on t.cert_code equals g.cert_code
                               where t.plan_no == planNo
                               select new { t, g };
            var result = queryDetails.Select(t => new VipRepurchaseMarketingCertDTO
            {
                cert_code = t.t.cert_code,
                cert_amt = t.g.cert_amt,
                cert_type = t.g.cert_type == "2" ? "折扣券" : (t.g.cert_type == "1" ? "领用券" : "代金券"),
                send_num = t.t.send_num,
            });
            // The total counts all matching rows before paging.
            total = result.Count();
            if (pageIndex != null && pageSize != null)
            {
                // Pages start at 1: pageIndex 3 with pageSize 20 skips 40 rows and takes 20.
                // Sorting uses the type label text, then the code.
                var query = result.OrderBy(t => new { t.cert_type, t.cert_code }).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();
                return query;
            }
            else
            {
                // Without both paging values, every row is returned in the same order.
                var lst = result.OrderBy(t => new { t.cert_type, t.cert_code }).ToList();
                return lst;
            }
        }


        /// <summary>
        /// 查询券类型
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<CouponTypeDTO> QueryCouponTypes(string query, int? pageIndex, int? pageSize, out int total,
                string currentAreaNo, string loginBranchNo, bool isAreaLogin)
        {
            var exps = new List<Expression<Func<t_rm_giftcert_baseinfo, bool>>>();

            if (!string.IsNullOrEmpty(query.Trim()))
            {
                var cpType = "";
                // The search text is compared as a part of each type name, in this order. For
                // example, "券" is part of all three names and so selects type "0". If it matches
                // no name, cpType stays empty.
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

                // A coupon matches when its code or memo contains the search text, or when its
                // type equals the type picked above.
                exps.Add(e => e.cert_code.Contains(query.Trim())
                    || e.memo.Contains(query.Trim()) || e.cert_type.Equals(cpType));
            }
            //可以使用券的时间段内

            var dtNow = DateTime.Parse(DateTime.Now.ToShortDateString() + " 00:00:00");
            // Validity type "1" needs today within begin_date and end_date; type "2" passes with
            // no date check.
            exps.Add(e =>
                (e.validity_type == "1" && e.begin_date <= dtNow && e.end_date >= dtNow)
                || (e.validity_type == "2")
                );
            //证券未使用
            exps.Add(e => e.send_status == "0");


            // Only codes with a genset row of gen_type 1 or 3 are paged and counted, as the join below keeps.
            exps.Add(e => Repository.t_rm_giftcert_genset.Any(s => s.cert_code == e.cert_code && (s.gen_type == "1" || s.gen_type == "3")));
            // Filtering, sorting by cert_code, paging and counting happen in the repository, so
            // total counts codes, not joined rows.
            var lst = Repository.Query(exps, e => e.cert_code, true, pageIndex, pageSize, out total);

            // Each qualifying genset row yields one output row, so a code with two genset rows of
            // type 1 or 3 appears twice.
            var queryCoupons = from x in lst
                               join s in Repository.t_rm_giftcert_genset on x.cert_code equals s.cert_code
                               where s.gen_type == "1" || s.gen_type == "3"
                               select new { e = x, s = s };

            var result = queryCoupons.Select(z => new CouponTypeDTO
            {
                id = z.e.cert_code,
                name = z.e.cert_type.Trim() == "0" ? "代金券" : (z.e.cert_type.Trim() == "1" ? "领用券" : (z.e.cert_type.Trim() == "2" ? "折扣券" : "未知券类型")),
                memo = z.e.memo,
                cert_amt = z.e.cert_amt
            });

            return result.ToList();
        }


        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="exps"></param>
        /// <param name="columns"></param>
        /// <param name="conditions"></param>
        /// <param name="orderBy"></param>
        /// <param name="asc"></param>
        /// <param name="filePath"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public virtual bool Export(List<System.Linq.Expressions.Expression<Func<VipRepurchaseMarketingDTO, bool>>> exps, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, System.Linq.Expressions.Expression<Func<VipRepurchaseMarketingDTO, object>> orderBy, bool? asc, ref string filePath, ref string error)
        {
            try
            {
                int total;
                // Null page values load every matching row for the export.
                var rows = LoadData(exps, null, null, orderBy, asc, out total);
                if (total == 0)
                {
                    // An empty result stops the export with a message, and no file is written.
                    error = "没有数据导出！";
                    return false;
                }
                //输出状态处理
                HandleExportDatas(rows);
                //输出列处理
                var formatters = new Dictionary<string, ExcelColumnFormatter>();
                var styles = CreateExcelColumnStyleDic();
                // Columns are written in ascending orderIndex, whatever order the caller passed.
                var cols = columns.OrderBy(e => e.orderIndex).ToList();
                // createExcel returns the path of the new file, which is passed back through
                // filePath.
                filePath = createExcel(rows, cols, formatters, styles, conditions);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }


        protected Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            // The date, quantity, amount, price and rate formats come from system settings. The
            // date-time, percent and "dateNotBySetting" formats are fixed, and "outOfDate" uses
            // the same format as "date".
            var styles = new Dictionary<string, string>() {
                {"date", SysSettingSrv.GetDateFormat()} ,
                {"datetime","yyyy-MM-dd HH:mm:ss"},
                {"outOfDate", SysSettingSrv.GetDateFormat()},
                {"qty", SysSettingSrv.GetQtyFormat()},
                {"amount", SysSettingSrv.GetAmountFormat()},
                {"price", SysSettingSrv.GetPriceFormat()},
                {"rate", SysSettingSrv.GetRateFormat()},
                {"percent", "0.00%"},
                {"dateNotBySetting","yyyy-MM-dd"}
            };
            return styles;
        }


        private static string ToFileNamePart(string name)
        {
            // A null or empty name is returned as it is.
            if (string.IsNullOrEmpty(name)) { return name; }
            var invalidChars = Path.GetInvalidFileNameChars();
            // Each character that is not allowed in a file name becomes an underscore, so "a/b"
            // turns into "a_b".
            return new string(name.Select(c => invalidChars.Contains(c) ? '_' : c).ToArray());
        }
    }
}
