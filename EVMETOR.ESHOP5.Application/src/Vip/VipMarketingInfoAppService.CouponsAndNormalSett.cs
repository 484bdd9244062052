/*
 * Serves lookups of member types and coupon types, and loads and saves each member card type's
 * regular marketing settings. A coupon type counts as usable when its send_status is "0" and it
 * has validity_type "2", or validity_type "1" with the current time inside its begin and end
 * dates; the list queries also require a genset row whose gen_type is not "0". SaveNormalSett runs
 * in one transaction: it validates, deletes the card type's coupon rows, reinserts them from three
 * lists tagged "new", "birth" and "recom", then updates or adds the settings row. QueryNormalSett
 * and QueryNormalCertList read these settings back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VipMarketingInfoAppService:BaseAppService
    {
        /// <summary>
        /// 查询会员类型
        /// </summary>
        public List<VipTypeDTO> QueryVipTypes(string query, int? pageIndex, int? pageSize, out int total, string currentAreaNo,
           string loginBranchNo, bool isAreaLogin)
        {

            List<Expression<Func<t_rm_vip_type, bool>>> exps = new List<Expression<Func<t_rm_vip_type, bool>>>();
            string Area_Manage_Show = string.Empty;
            // Any stored value other than "1" for the setting turns area filtering off, and so
            // does a missing setting, since the default passed in is "0".
            Area_Manage_Show = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0") == "1" ? "1" : "0";
            if (Area_Manage_Show == "1")
            {
                // Area filtering applies to any login branch other than "0000", and to an area
                // login even from that branch.
                if (loginBranchNo != "0000" || isAreaLogin)
                {
                    // Names are compared upper-cased, so the match ignores case. For example, with
                    // currentAreaNo "a01" a type whose branch_clsno is "A01" matches, while a type
                    // whose branch_clsno is "ALL" is excluded here.
                    Expression<Func<t_rm_vip_type, bool>> exp = e => e.branch_clsno.ToUpper() != "ALL" && e.branch_clsno.ToUpper() == currentAreaNo.ToUpper();

                    // If the area has no types of its own, the list falls back to the types shared
                    // under "ALL", so an area login never gets an empty list just for lacking
                    // local types.
                    if (base.Repository.t_rm_vip_type.Count(exp) > 0)
                    {
                        exps.Add(exp);
                    }
                    else
                    {
                        exps.Add(t => t.branch_clsno.ToUpper() == "ALL");
                    }
                }
            }
            // query must not be null, because Trim is called on it. A blank query adds no text
            // filter.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                exps.Add(e => e.type_id.Contains(query.Trim()) || e.type_name.Contains(query.Trim()));
            }
            // All collected filters, the type_id key, the page arguments and total go to the
            // shared repository Query helper, and the projection below is built on its result.
            var q = base.Repository.Query<t_rm_vip_type, string>(exps, e => e.type_id, true, pageIndex, pageSize, out total);
            IQueryable<VipTypeDTO> result = q.Select(e => new VipTypeDTO
            {
                id = e.type_id,
                name = e.type_name.Trim(),
                memo = e.memo
            });

            return result.ToList();
        }


        /// <summary>
        /// 查询单个优惠券类型
        /// </summary>
        public t_rm_giftcert_baseinfo QueryCouponType(string sId)
        {
            // If no row has this code, a new empty entity is returned instead of null.
            t_rm_giftcert_baseinfo tgb = new t_rm_giftcert_baseinfo();

            var exps = new List<Expression<Func<t_rm_giftcert_baseinfo, bool>>>();

            exps.Add(m => m.cert_code == sId);

            var q1 = base.Repository.Query<t_rm_giftcert_baseinfo, string>(exps, e => e.cert_code, true).Select(e => e);
            if (q1.Any())
            {
                tgb = q1.First();
            }

            //查询标类型的设置
            var exps1 = new List<Expression<Func<t_rm_giftcert_genset, bool>>>();
            exps1.Add(m => m.cert_code == sId);
            // The genset check runs even when no base row was found, so a code with only a genset
            // row still throws when that row's gen_type is "0".
            var r1 = base.Repository.Query<t_rm_giftcert_genset, string>(exps1, e => e.cert_code, true);
            if (r1.Any())
            {
                t_rm_giftcert_genset checkGenSet = r1.FirstOrDefault();
                // Only the first genset row for the code is checked. A gen_type of "0" aborts with
                // an exception rather than returning a value.
                if (checkGenSet.gen_type == "0")
                {
                    throw new Exception(string.Format("券类型【{0}】设置为手工填写券号信息，不能用于会员普通营销", checkGenSet.cert_code));
                }
            }
            return tgb;

        }


        /// <summary>
        /// ID查询优惠券类型
        /// </summary>
        public List<CouponTypeDTO> QueryCouponTypeById(string id, string currentAreaNo = null)
        {
            // An id that is empty or only spaces returns null rather than an empty list. A null id
            // throws at Trim.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            var exps = new List<Expression<Func<t_rm_giftcert_baseinfo, bool>>>();

            // This is a substring match, so id "A1" also finds codes such as "XA12".
            exps.Add(t => t.cert_code.Contains(id.Trim()));
            var dateOfNow = DateTime.Now;
            exps.Add(e => ((e.validity_type == "1") && e.begin_date <= dateOfNow && e.end_date >= dateOfNow) || e.validity_type == "2");            //当前日期在优惠券有效起始日期与有效结束日期之内
            exps.Add(e => e.send_status == "0");             //优惠券可用状态为正常
            var q = base.Repository.t_rm_giftcert_baseinfo.Select(e => e);

            foreach (var m in exps)
            {
                q = q.Where(m);
            }

            // The join runs one way against genset rows whose gen_type is not "0". Codes with no
            // such row drop out, and a code with several such rows appears once per row.
            var q1 = base.Repository.Query<t_rm_giftcert_genset, string>(new List<Expression<Func<t_rm_giftcert_genset, bool>>>() {
                e => e.gen_type != "0"}, e => e.cert_code, true)
                .Join(q, s => s.cert_code, e => e.cert_code, (s, e) => new { s, e })
                .OrderBy(h => h.e.cert_code).Select(h => new CouponTypeDTO
                     {
                         id = h.e.cert_code,
                         name = h.e.cert_type.Trim() == "0" ? "代金券" : (h.e.cert_type.Trim() == "1" ? "领用券" : (h.e.cert_type.Trim() == "2" ? "折扣券" : "未知券类型")),
                         memo = h.e.memo,
                     });



            return q1.ToList();
        }



        /// <summary>
        /// 查询所有优惠券类型
        /// </summary>
        public List<CouponTypeDTO> QueryCouponTypes(string query, int? pageIndex, int? pageSize, out int total, string currentAreaNo, string loginBranchNo, bool isAreaLogin)
        {
            #region 数据库 - 手工充值 - 优惠券id查询

            List<Expression<Func<t_rm_giftcert_baseinfo, bool>>> exps = new List<Expression<Func<t_rm_giftcert_baseinfo, bool>>>();
            DateTime dateOfNow = DateTime.Now;
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                string cpType = "";
                // The search text is also matched against the three labels, in this order, and the
                // first label that contains it wins. For example, "券" occurs in all three labels,
                // so cpType becomes "0". "代金" also gives "0", while "ABC" leaves cpType empty.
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

                // A row matches when its code or memo contains the text, or when its cert_type
                // equals the code found from the labels. When no label matched, that last test
                // only matches an empty cert_type.
                exps.Add(e => (e.cert_code.Contains(query.Trim()) || e.memo.Contains(query.Trim())) || e.cert_type.Equals(cpType));
            }
            exps.Add(e => ((e.validity_type == "1" && e.begin_date <= dateOfNow && e.end_date >= dateOfNow) || e.validity_type == "2"));
            exps.Add(e => e.send_status == "0");
            //查询标类型的设置
            var q1 = this.Repository.Query<t_rm_giftcert_genset, string>(new List<Expression<Func<t_rm_giftcert_genset, bool>>>() {
                e=>e.gen_type!="0"
            }, e => e.cert_code, true);
            // Only types with a genset row whose gen_type is not "0" are paged and counted, as the join below keeps.
            exps.Add(e => Repository.t_rm_giftcert_genset.Any(s => s.cert_code == e.cert_code && s.gen_type != "0"));
            var q = base.Repository.Query<t_rm_giftcert_baseinfo, string>(exps, e => e.cert_code, true, pageIndex, pageSize, out total);

            // Only the already paged base rows are joined to the genset rows, so each page keeps
            // its size apart from extra genset rows sharing a code.
            var result = q1.Join(q, s => s.cert_code, e => e.cert_code, (s, e) => new CouponTypeDTO
                  {
                      id = e.cert_code,
                      name = e.cert_type.Trim() == "0" ? "代金券" : (e.cert_type.Trim() == "1" ? "领用券" : (e.cert_type.Trim() == "2" ? "折扣券" : "未知券类型")),
                      memo = e.memo,
                  });

            return result.ToList();


            #endregion
        }
        /// <summary>
        /// 查询会员常规营销的数据
        /// </summary>
        public VipNormalMarketingsetDTO QueryNormalSett(string sId)
        {
            VipNormalMarketingsetDTO result = new VipNormalMarketingsetDTO();

            t_vip_normal_marketingset model = new t_vip_normal_marketingset();

            var exps = new List<Expression<Func<t_vip_normal_marketingset, bool>>>();

            // The settings are keyed by card type, and the first match is the one used.
            exps.Add(m => m.card_type == sId);

            var q = base.Repository.Query<t_vip_normal_marketingset, string>(exps, e => e.card_type, true);
            if (q.Any())
            {
                model = q.First();
            }

            // When no row exists, the empty entity is converted, so callers always receive a DTO.
            result = ConvertEntityToDTO(model);

            return result;
        }

        /// <summary>
        /// 保存会员常规营销的设置
        /// </summary>
        public bool SaveNormalSett(VipNormalMarketingsetDTO dto, string CurrentOperId, ref string error)
        {
            try
            {

                // This query is only defined here. It runs when it is enumerated below, which
                // tells whether a settings row for the card type is already stored.
                IQueryable<t_vip_normal_marketingset> q = base.Repository.t_vip_normal_marketingset.Where(t => t.card_type == dto.card_type);

                using (var trans = Repository.Database.BeginTransaction())
                {

                    // A failed validation rolls back before anything is deleted or written. The
                    // reason is left in error.
                    if (!ValidateBeforeSaveNormalSett(dto, ref error))
                    {
                        trans.Rollback();
                        return false;
                    }
                    var m = ConvertDTOtoEntity(dto);
                    //首先删除之前的所有会员常规营销设置数据
                    string deleSql = GetDeleteCertSql(m.card_type);
                    // A null card type is bound as an empty string, so the delete then targets
                    // rows with an empty card_type.
                    base.Repository.Database.ExecuteSqlCommand(deleSql, new SqlParameter("@card_type", m.card_type ?? string.Empty));

                    // Each list is tagged with its occasion ("new", "birth" or "recom") unless an
                    // item carries its own send_type. QueryNormalCertList reads the rows back
                    // using these tags.
                    var entiy1 = ConvertCertDTOtoEntity(dto.New_gift_type, m.card_type, "new");

                    base.Repository.Add<t_vip_normal_cert>(entiy1);
                    base.Repository.Save();

                    var entiy2 = ConvertCertDTOtoEntity(dto.Birth_gift_type, m.card_type, "birth");

                    base.Repository.Add<t_vip_normal_cert>(entiy2);
                    base.Repository.Save();

                    var entiy3 = ConvertCertDTOtoEntity(dto.Recom_gift_type, m.card_type, "recom");

                    base.Repository.Add<t_vip_normal_cert>(entiy3);
                    base.Repository.Save();

                    if (q.Any() && q.Count() > 0)
                    {
                        // m is the row loaded and overwritten by ConvertDTOtoEntity. Saving it
                        // keeps the stored Oper_date and Oper_id, which are set only for new rows.
                        Repository.Entry(m).CurrentValues.SetValues(m);
                        base.Repository.Save();

                    }
                    else
                    {
                        m.Oper_date = DateTime.Now;
                        m.Oper_id = CurrentOperId;
                        base.Repository.Add<t_vip_normal_marketingset>(m);
                        base.Repository.Save();
                    }
                    // Nothing is committed until every list and the settings row have been saved.
                    // An exception leaves the transaction uncommitted.
                    trans.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 具体到某一种赠送方式的验证
        /// </summary>
        private bool doValidateGift(List<VipNormalCertDTO> lst, string type_flag, ref string error)
        {
            // A null or empty list fails. type_flag is put in front of every message so the caller
            // can tell which occasion failed.
            if (lst == null || lst.Count == 0)
            {
                error = type_flag + "赠券类型不能为空！";
                return false;
            }
            // Checks stop at the first failing coupon, which sets error and returns false. Later
            // items are not checked.
            foreach (VipNormalCertDTO gt in lst)
            {
                //优惠券含具体内容校验
                var exps = new List<Expression<Func<t_rm_giftcert_baseinfo, bool>>>();

                DateTime dateOfNow = DateTime.Now;

                exps.Add(e => e.cert_code == gt.cert_code);

                var q = base.Repository.t_rm_giftcert_baseinfo.Where<t_rm_giftcert_baseinfo>(exps.FirstOrDefault());

                if (q.Any())
                {
                    var model = q.First();

                    if (model.send_status != "0")
                    {
                        error = string.Format(type_flag + "赠券类型【{0}】已经停止发放，不能用于赠券！", gt.cert_code);
                        return false;
                    }
                    else
                    {
                        // The empty branches mark the valid cases: validity_type "1" with both
                        // dates set and the current time inside them, or validity_type "2". Any
                        // other validity_type, or type "1" outside its dates, fails.
                        if (model.validity_type == "1" && (model.begin_date != null && model.begin_date <= dateOfNow) &&
                             (model.end_date != null && model.end_date >= dateOfNow))
                        {

                        }
                        else
                        {
                            if (model.validity_type == "2")
                            {

                            }
                            else
                            {
                                error = string.Format(type_flag + "赠券类型【{0}】已经超出有效期，不能用于赠券！", gt.cert_code);
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    error = string.Format(type_flag + "赠券类型【{0}】不存在，可能已经删除！", gt.cert_code);
                    return false;
                }


                var q1 = base.Repository.t_rm_giftcert_genset.Where<t_rm_giftcert_genset>(g => g.cert_code == gt.cert_code);

                if (q1.Any())
                {
                    t_rm_giftcert_genset gs = q1.First();
                    // Only gen_type "1" or "3" is accepted here, which is stricter than the list
                    // queries above, where any gen_type other than "0" passes. A code with no
                    // genset row fails too.
                    if (gs.gen_type == "1" || gs.gen_type == "3")
                    {
                    }
                    else
                    {
                        error = string.Format(type_flag + "赠券类型【{0}】券号不是自动生成方式，不能用于赠券！", gt.cert_code);
                        return false;
                    }
                }
                else
                {
                    error = string.Format(type_flag + "赠券类型【{0}】没有设置券号生成方式，不能用于赠券！", gt.cert_code);
                    return false;
                }



            }
            return true;
        }

        /// <summary>
        /// 优惠券各种对象的转换
        /// </summary>
        private List<t_vip_normal_cert> ConvertCertDTOtoEntity(List<VipNormalCertDTO> dtos, string card_type, string send_type)
        {
            List<t_vip_normal_cert> entitys = new List<t_vip_normal_cert>();
            // dtos must not be null. Each item's card_type and send_type fall back to the method
            // arguments when the item leaves them null.
            dtos.ForEach(dto =>
            {
                t_vip_normal_cert ent = new t_vip_normal_cert();


                ent.card_type = dto.card_type == null ? card_type : dto.card_type;
                ent.cert_code = dto.cert_code;
                ent.send_type = dto.send_type == null ? send_type : dto.send_type;

                ent.send_num = dto.send_num;

                entitys.Add(ent);
            });
            return entitys;
        }
        /// <summary>
        /// 会员常规设置的实体转换
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        private t_vip_normal_marketingset ConvertDTOtoEntity(VipNormalMarketingsetDTO dto)
        {
            t_vip_normal_marketingset entity = new t_vip_normal_marketingset();


            // An existing row is loaded and overwritten in place, so an update changes that stored
            // row rather than adding a second one.
            IQueryable<t_vip_normal_marketingset> q = base.Repository.t_vip_normal_marketingset.Where(t => t.card_type == dto.card_type);

            if (q.Any() && q.Count() > 0)
            {
                entity = q.First();
            }

            entity.card_type = dto.card_type;
            entity.New_chk_giftcert = dto.New_chk_giftcert;
            entity.New_chk_amt = dto.New_chk_amt;
            entity.New_amt = dto.New_amt;
            entity.New_chk_acc = dto.New_chk_acc;
            entity.New_acc_num = dto.New_acc_num;

            entity.Birth_send_day = dto.Birth_send_day;

            entity.Birth_chk_giftcert = dto.Birth_chk_giftcert;
            entity.Birth_chk_amt = dto.Birth_chk_amt;
            entity.Birth_amt = dto.Birth_amt;
            entity.Birth_chk_acc = dto.Birth_chk_acc;
            entity.Birth_acc_num = dto.Birth_acc_num;

            entity.Recom_chk_giftcert = dto.Recom_chk_giftcert;
            entity.Recom_chk_amt = dto.Recom_chk_amt;
            entity.Recom_amt = dto.Recom_amt;
            entity.Recom_chk_acc = dto.Recom_chk_acc;
            entity.Recom_acc_num = dto.Recom_acc_num;

            // The gift-type strings and send quantities on this row are cleared, because
            // SaveNormalSett stores the coupons as t_vip_normal_cert rows instead.
            entity.New_gift_type = "";
            entity.Birth_gift_type = "";
            entity.Recom_gift_type = "";


            entity.New_send_qty = 0;
            entity.Birth_send_qty = 0;
            entity.Recom_send_qty = 0;

            return entity;
        }
        /// <summary>
        /// 查询优惠券液体产生的优惠券记录数
        /// </summary>
        public int QueryGiftCntBySend(string sId)
        {
            StringBuilder cmdText = new StringBuilder();
            // count(giftcert_no) counts only rows whose giftcert_no is not null. An aggregate with
            // no GROUP BY always returns one row, so the result is 0 when nothing matches.
            cmdText.Append("select count(giftcert_no) as cnt from t_rm_gift_certificate where cert_code=@cert_code");
            // A null sId is bound as an empty string.
            int cnt = base.Repository.Database.SqlQuery<int>(cmdText.ToString(), new SqlParameter("@cert_code", sId ?? string.Empty)).FirstOrDefault();
            return cnt;
        }
        /// <summary>
        /// 查询会员常规营销的设置的赠送券信息
        /// </summary>
        /// <param name="card_type">会员类型</param>
        /// <param name="send_type">会员需找方式</param>
        /// <returns></returns>
        public List<VipNormalCertDTO> QueryNormalCertList(string card_type, string send_type)
        {
            List<VipNormalCertDTO> result = new List<VipNormalCertDTO>();

            // Because this is an inner join, coupon rows whose code has no base info row are left
            // out of the result.
            var q1 = from st in base.Repository.t_vip_normal_cert
                     join bs in base.Repository.t_rm_giftcert_baseinfo on st.cert_code equals bs.cert_code
                     where st.card_type == card_type && st.send_type == send_type
                     select new
                     {
                         st, bs
                     };

            // When nothing matches, the empty list created above is returned, never null.
            if (q1 != null && q1.Any())
            {
                result = q1.Select(e => new VipNormalCertDTO
                {
                    card_type = e.st.card_type,
                    cert_amt = e.bs.cert_amt,
                    cert_code = e.st.cert_code,
                    cert_type = e.bs.cert_type.Trim() == "0" ? "代金券" : (e.bs.cert_type.Trim() == "1" ? "领用券" : (e.bs.cert_type.Trim() == "2" ? "折扣券" : "未知券类型")),
                    send_type = e.st.send_type,
                    send_num = e.st.send_num
                }).ToList(); ;
            }

            return result;
        }
        /// <summary>
        /// 会员常规营销设置之前的删除语句
        /// </summary>
        protected string GetDeleteCertSql(string card_type)
        {
            // The table name is taken from the entity class name, so it only works if the table
            // carries that exact name. The caller must bind @card_type.
            string tableName = typeof(t_vip_normal_cert).Name;
            string deleSql = String.Format("DELETE FROM {0} WHERE card_type=@card_type", tableName);
            return deleSql;
        }
    }


}
