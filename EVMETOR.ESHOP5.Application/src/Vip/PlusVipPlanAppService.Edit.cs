/*
 * Reads and writes plus VIP plans: a header row in t_rm_vip_plus plus gift-setting rows in
 * t_rm_vip_plus_gift_set. QueryEntity and CreateBaseEntityDTO build detail and list views, and
 * LoadGift and LoadDetailsForGoods feed the gift pickers and the paged goods grid. Insert and
 * Modify both build the header with CreateEntity and the gift rows with CreateDetails. Inside one
 * database transaction they then run the before hook, validation, the writes, a single Save, the
 * after hook and the commit, in that order. Modify also removes stored gift rows that the
 * submitted form no longer holds, and Delete only sets stop_flag to '1' through SQL.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Constants;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class PlusVipPlanAppService : BaseInfoAppService<PlusVipPlanListDTO, PlusVipPlanDTO, t_rm_vip_plus>
    {

        /// <summary>
        /// Loads one plan for editing. The non-null predicates are ANDed together,
        /// CreateBaseDetailEntityDTO projects the matches and the first match is taken, or null if
        /// none. The coupon and coupon-bag display labels are then filled by separate queries.
        /// </summary>
        public override PlusVipPlanDTO QueryEntity(List<Expression<Func<t_rm_vip_plus, bool>>> lstWhere)
        {
            // Null entries are dropped so callers can pass optional conditions without building a
            // shorter list.
            List<Expression<Func<t_rm_vip_plus, bool>>> temp = lstWhere.Where(e => e != null).ToList();
            var entities = Repository.Set<t_rm_vip_plus>().AsQueryable();
            foreach (var item in temp)
            {
                // Each Where adds an AND condition. An empty list applies no filter, so the first
                // row of the whole table would be returned.
                entities = entities.Where(item);
            }

            var query = CreateBaseDetailEntityDTO(entities);
            var result = query.FirstOrDefault();

            if (result != null)
            {
                // Each label lookup runs only when its code is set, so an empty slot costs no
                // query. A code with no matching row leaves the label null through FirstOrDefault.
                if (string.IsNullOrEmpty(result.new_cert_no) == false)
                {
                    // cert_type '0' and '1' each map to their own label and any other value maps
                    // to the third label, which is the same mapping LoadGift applies in memory.
                    result.new_cert_type = Repository.Database.SqlQuery<string>("SELECT CASE cert_type WHEN '0' THEN '代金券' WHEN '1' THEN '领用券' ELSE '折扣券' END FROM t_rm_giftcert_baseinfo WHERE cert_code=@cert_code"
                                                                        , new SqlParameter("@cert_code", result.new_cert_no)).FirstOrDefault();
                }

                if (string.IsNullOrEmpty(result.static_cert_no) == false)
                {
                    result.static_cert_type = Repository.Database.SqlQuery<string>("SELECT CASE cert_type WHEN '0' THEN '代金券' WHEN '1' THEN '领用券' ELSE '折扣券' END FROM t_rm_giftcert_baseinfo WHERE cert_code=@cert_code"
                                                                        , new SqlParameter("@cert_code", result.static_cert_no)).FirstOrDefault();
                }

                if (string.IsNullOrEmpty(result.new_certbag_no) == false)
                {
                    // For coupon bags the "type" field receives the bag's name, not a type code.
                    result.new_certbag_type = Repository.Database.SqlQuery<string>("SELECT certbags_name FROM t_vip_certbags_set WHERE certbags_id = @certbags_id"
                                                                        , new SqlParameter("@certbags_id", result.new_certbag_no)).FirstOrDefault();
                }

                if (string.IsNullOrEmpty(result.static_certbag_no) == false)
                {
                    result.static_certbag_type = Repository.Database.SqlQuery<string>("SELECT certbags_name FROM t_vip_certbags_set WHERE certbags_id = @certbags_id"
                                                                        , new SqlParameter("@certbags_id", result.static_certbag_no)).FirstOrDefault();
                }
            }
            return result;
        }

        /// <summary>
        /// Builds list rows. The left join keeps plans whose vip_type matches no type row; their
        /// level name comes out null unless vip_type is "ALL" (any letter case), which shows the
        /// all-levels label. new_flag and static_flag are existence subqueries over the plan's gift
        /// rows of plan type New or Static, so a coupon row or a bag row of that plan type sets
        /// them.
        /// </summary>
        protected override IQueryable<PlusVipPlanListDTO> CreateBaseEntityDTO(IQueryable<t_rm_vip_plus> entities)
        {
            var query = from e in entities
                        join t in Repository.t_rm_vip_type on e.vip_type equals t.type_id into ts
                        from t in ts.DefaultIfEmpty()
                        select new PlusVipPlanListDTO
                        {
                            flow_id = e.flow_id,
                            plus_no = e.plus_no,
                            plus_name = e.plus_name,
                            sale_price = e.sale_price,
                            valid_days = e.valid_days,
                            vip_type = "ALL".Equals(e.vip_type, StringComparison.CurrentCultureIgnoreCase) ? "所有等级" : t.type_name,
                            new_flag = Repository.t_rm_vip_plus_gift_set.Any(x => x.plus_no == e.plus_no && x.plan_type == PlusPlanType.New),
                            static_flag = Repository.t_rm_vip_plus_gift_set.Any(x => x.plus_no == e.plus_no && x.plan_type == PlusPlanType.Static),
                            demo_flag = e.demo_flag,
                            memo = e.memo,
                            stop_flag = e.stop_flag
                        };
            return query;
        }

        /// <summary>
        /// 可赠送的礼品：giftType 为礼券(1)时取券种，否则取券包
        /// </summary>
        public List<PlusVipPlanGiftDTO> LoadGift(int giftType)
        {
            // The int is turned into its decimal text so it can be compared with the string
            // constant. Any value other than the coupon constant falls through to coupon bags.
            if (giftType.ToString() == PlanGiftType.Cert)
            {
                // ToList runs before Select, so the cert_type mapping and the use of memo as the
                // name are done in memory rather than in SQL.
                return Repository.t_rm_giftcert_baseinfo.OrderBy(g => g.cert_code).ToList().Select(g => new PlusVipPlanGiftDTO
                {
                    cert_code = g.cert_code,
                    cert_name = g.memo,
                    cert_amt = g.cert_amt,
                    cert_type = g.cert_type == "0" ? "代金券" : g.cert_type == "1" ? "领用券" : "折扣券"
                }).ToList();
            }
            // Bag rows are projected in the database and leave cert_type unset.
            return Repository.t_vip_certbags_set.OrderBy(b => b.certbags_id).Select(b => new PlusVipPlanGiftDTO
            {
                cert_code = b.certbags_id,
                cert_name = b.certbags_name,
                cert_amt = b.certbags_price
            }).ToList();
        }

        /// <summary>
        /// 方案赠送的商品(gift_type 为商品的赠送设置)，连同商品名称
        /// </summary>
        public List<PlusVipPlanForGoodsDTO> LoadDetailsForGoods(string plusNo, int? pageIndex, int? pageSize, ref int total)
        {
            // Left join so a goods gift whose item no longer exists is still listed, with null
            // item_subno and item_name. Ordering by flow_id keeps paging stable between calls.
            var query = from g in Repository.t_rm_vip_plus_gift_set
                        join i in Repository.t_bd_item_info on g.gift_no equals i.item_no into items
                        from i in items.DefaultIfEmpty()
                        where g.plus_no == plusNo && g.gift_type == PlanGiftType.Goods
                        orderby g.flow_id
                        select new { g.flow_id, g.gift_no, i.item_subno, i.item_name, g.gift_qty };
            // total is counted before paging, so it is the full number of goods rows for the plan,
            // obtained by its own COUNT query.
            total = query.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Pages are 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes 20.
                // Without both values every row is returned.
                query = query.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }
            // The conversion of gift_qty runs in memory after ToList; a null quantity stays null.
            return query.ToList().Select(g => new PlusVipPlanForGoodsDTO
            {
                flow_id = g.flow_id,
                item_no = g.gift_no,
                item_subno = g.item_subno,
                item_name = g.item_name,
                send_num = g.gift_qty.HasValue ? (int?)g.gift_qty.Value : null
            }).ToList();
        }

        /// <summary>
        /// Rebuilds every gift row the form describes, one per set flag. Coupon and bag rows for
        /// the New and Static plan types carry their date and quantity 1. The points row and the
        /// three amount rows belong to plan type RightNow, and each goods line becomes a Birthday
        /// row. flow_id is copied from the DTO, and Modify treats 0 as a row not yet stored.
        /// </summary>
        private List<t_rm_vip_plus_gift_set> CreateDetails(PlusVipPlanDTO dto, string operId)
        {
            List<t_rm_vip_plus_gift_set> details = new List<t_rm_vip_plus_gift_set>();

            if (dto.new_flag)
            {
                details.Add(new t_rm_vip_plus_gift_set()
                {
                    flow_id = dto.new_flow_id,
                    plus_no = dto.plus_no,
                    plan_type = PlusPlanType.New,
                    gift_type = PlanGiftType.Cert,
                    gift_no = dto.new_cert_no,
                    gift_date = dto.new_date,
                    gift_qty = 1,
                });
            }
            if (dto.static_flag)
            {
                details.Add(new t_rm_vip_plus_gift_set()
                {
                    flow_id = dto.static_flow_id,
                    plus_no = dto.plus_no,
                    plan_type = PlusPlanType.Static,
                    gift_type = PlanGiftType.Cert,
                    gift_no = dto.static_cert_no,
                    gift_date = dto.static_date,
                    gift_qty = 1,
                });
            }
            if (dto.new_bag_flag)
            {
                details.Add(new t_rm_vip_plus_gift_set()
                {
                    flow_id = dto.new_bag_flow_id,
                    plus_no = dto.plus_no,
                    plan_type = PlusPlanType.New,
                    gift_type = PlanGiftType.CertBag,
                    gift_no = dto.new_certbag_no,
                    gift_date = dto.new_bag_date,
                    gift_qty = 1,
                });
            }
            if (dto.static_bag_flag)
            {
                details.Add(new t_rm_vip_plus_gift_set()
                {
                    flow_id = dto.static_bag_flow_id,
                    plus_no = dto.plus_no,
                    plan_type = PlusPlanType.Static,
                    gift_type = PlanGiftType.CertBag,
                    gift_no = dto.static_certbag_no,
                    gift_date = dto.static_bag_date,
                    gift_qty = 1,
                });
            }

            // The points amount goes into gift_acctime; this row sets no gift_no or quantity.
            if (dto.integralFlag)
            {
                details.Add(new t_rm_vip_plus_gift_set()
                {
                    flow_id = dto.static_integral_id,
                    plus_no = dto.plus_no,
                    plan_type = PlusPlanType.RightNow,
                    gift_type = PlanGiftType.Jifen,
                    gift_acctime = dto.integral,
                });
            }
            // The three discount flags produce rows that differ only in gift_amttype.
            if (dto.discountFlag1)
            {
                details.Add(new t_rm_vip_plus_gift_set()
                {
                    flow_id = dto.static_discount1_id,
                    plus_no = dto.plus_no,
                    plan_type = PlusPlanType.RightNow,
                    gift_type = PlanGiftType.Amount,
                    gift_amttype = PlusgiftAmtType.VipDiscount,
                });
            }
            if (dto.discountFlag2)
            {
                details.Add(new t_rm_vip_plus_gift_set()
                {
                    flow_id = dto.static_discount2_id,
                    plus_no = dto.plus_no,
                    plan_type = PlusPlanType.RightNow,
                    gift_type = PlanGiftType.Amount,
                    gift_amttype = PlusgiftAmtType.VipPrice,
                });
            }
            if (dto.discountFlag3)
            {
                details.Add(new t_rm_vip_plus_gift_set()
                {
                    flow_id = dto.static_discount3_id,
                    plus_no = dto.plus_no,
                    plan_type = PlusPlanType.RightNow,
                    gift_type = PlanGiftType.Amount,
                    gift_amttype = PlusgiftAmtType.PlusPrice,
                });
            }

            // Goods lines keep their own flow_id and send_num unchanged, so a null quantity is
            // stored as null.
            if (dto.detailsForGoods != null && dto.detailsForGoods.Count > 0)
            {
                foreach (PlusVipPlanForGoodsDTO g in dto.detailsForGoods)
                {
                    details.Add(new t_rm_vip_plus_gift_set()
                    {
                        flow_id = g.flow_id,
                        plus_no = dto.plus_no,
                        plan_type = PlusPlanType.Birthday,
                        gift_type = PlanGiftType.Goods,
                        gift_no = g.item_no,
                        gift_qty = g.send_num,
                    });
                }
            }

            return details;
        }

        /// <summary>
        /// Only the keys are set, because Delete works through SQL on plus_no and passes this
        /// entity only to ValidateBeforeDelete.
        /// </summary>
        protected override t_rm_vip_plus CreateEntityForDelete(PlusVipPlanListDTO dto)
        {
            t_rm_vip_plus entity = new t_rm_vip_plus()
            {
                flow_id = dto.flow_id,
                plus_no = dto.plus_no,
            };
            return entity;
        }

        /// <summary>
        /// 插入,包括明细行
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        public override PlusVipPlanDTO Insert(PlusVipPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // A null argument throws. Every later failure is caught instead and reported through
            // error with a null result.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                // The entities are built before the transaction begins, so a mapping failure never
                // opens one.
                t_rm_vip_plus entity = CreateEntity(data, operId);
                List<t_rm_vip_plus_gift_set> detailEntities = CreateDetails(data, operId);
                //begin  [事务范围]
                using (var dbContext = Repository.Database.BeginTransaction())
                {
                    //插入前处理事件
                    BeforeInsert(entity, operId, operName, branchNo, branchName);
                    //数据验证
                    if (!ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        // Validation failure rolls back and returns null, and the validator is
                        // expected to fill error.
                        dbContext.Rollback();
                        return null;
                    }

                    if (detailEntities != null && detailEntities.Count > 0)
                    {
                        // Gift rows and header are added first and written by the one Save below,
                        // so inside the transaction they are stored together or not at all.
                        Repository.Add<t_rm_vip_plus_gift_set>(detailEntities);
                    }
                    Repository.Add<t_rm_vip_plus>(entity);
                    Repository.Save();
                    //插入后处理事件
                    AfterInsert(entity, operId, operName, branchNo, branchName);

                    // Commit comes after AfterInsert so the hook's writes share the transaction.
                    // An exception before this line leaves the transaction uncommitted when the
                    // using block disposes it.
                    dbContext.Commit();
                }
                //end
                DealReturnDTOAfterInsert(data, entity, operId, operName, branchNo, branchName);

                return data;
            }
            catch (Exception ex)
            {
                // Any exception from building, hooks or saving ends up here as a message plus a
                // null result.
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Called inside Modify's transaction before validation and before the header update, so
        /// the stored limit_consume is still the old value. The query yields 1 when the stored
        /// plan's limit differs and 0 when no row matches. In that case the new limit is copied to
        /// every t_rm_vip_plusinfo row with the same plus_no, and a later rollback undoes this
        /// copy.
        /// </summary>
        protected override void BeforeModify(t_rm_vip_plus entity, string operId, string operName, string branchNo, string branchName)
        {
            int hasValid = Repository.Database.SqlQuery<int>("select top 1 1 from t_rm_vip_plus where plus_no=@p0 and limit_consume<>@p1", entity.plus_no, entity.limit_consume).SingleOrDefault();
            if (hasValid > 0)
            {
                //修改方案中限额时,同步修改开通PLUS会员的数据
                Repository.Database.ExecuteSqlCommand("update t_rm_vip_plusinfo set limit_consume=@p1 where plus_no=@p0", entity.plus_no, entity.limit_consume);
            }
        }

        /// <summary>
        /// 修改,包括明细行
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        public override PlusVipPlanDTO Modify(PlusVipPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // Same flow as Insert, but existing gift rows are reconciled against the rebuilt list
            // before the header update.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                t_rm_vip_plus entity = CreateEntity(data, operId);
                List<t_rm_vip_plus_gift_set> detailEntities = CreateDetails(data, operId);
                // The stored Birthday goods rows are read untracked before the transaction so they
                // can be compared with the submitted goods grid.
                List<t_rm_vip_plus_gift_set> detailEntitiesTemp = Repository.t_rm_vip_plus_gift_set.AsNoTracking().Where(t => t.plus_no == data.plus_no && t.plan_type == PlusPlanType.Birthday && t.gift_type == PlanGiftType.Goods).ToList();

                //begin  [事务范围]
                using (var dbContext = Repository.Database.BeginTransaction())
                {
                    //修改前处理事件
                    BeforeModify(entity, operId, operName, branchNo, branchName);
                    //数据验证
                    if (!ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        dbContext.Rollback();
                        return null;
                    }

                    // Each fixed gift slot follows one rule: a positive stored id whose row is
                    // absent from the rebuilt list, because its flag was cleared, is removed
                    // through a stub holding only flow_id. For example, static_flag false with
                    // static_flow_id 12 means CreateDetails emits no row 12, so row 12 is removed.
                    // An id of 0 was never stored, so nothing is removed.
                    if (data.new_flow_id > 0)
                    {
                        if (detailEntities == null || detailEntities.Any(x => x.flow_id == data.new_flow_id) == false)
                        {
                            Repository.Remove<t_rm_vip_plus_gift_set>(new t_rm_vip_plus_gift_set()
                            {
                                flow_id = data.new_flow_id,
                            });
                        }
                    }
                    if (data.static_flow_id > 0)
                    {
                        if (detailEntities == null || detailEntities.Any(x => x.flow_id == data.static_flow_id) == false)
                        {
                            Repository.Remove<t_rm_vip_plus_gift_set>(new t_rm_vip_plus_gift_set()
                            {
                                flow_id = data.static_flow_id,
                            });
                        }
                    }
                    if (data.new_bag_flow_id > 0)
                    {
                        if (detailEntities == null || detailEntities.Any(x => x.flow_id == data.new_bag_flow_id) == false)
                        {
                            Repository.Remove<t_rm_vip_plus_gift_set>(new t_rm_vip_plus_gift_set()
                            {
                                flow_id = data.new_bag_flow_id,
                            });
                        }
                    }
                    if (data.static_bag_flow_id > 0)
                    {
                        if (detailEntities == null || detailEntities.Any(x => x.flow_id == data.static_bag_flow_id) == false)
                        {
                            Repository.Remove<t_rm_vip_plus_gift_set>(new t_rm_vip_plus_gift_set()
                            {
                                flow_id = data.static_bag_flow_id,
                            });
                        }
                    }
                    if (data.static_integral_id > 0)
                    {
                        if (detailEntities == null || detailEntities.Any(x => x.flow_id == data.static_integral_id) == false)
                        {
                            Repository.Remove<t_rm_vip_plus_gift_set>(new t_rm_vip_plus_gift_set()
                            {
                                flow_id = data.static_integral_id,
                            });
                        }
                    }
                    if (data.static_discount1_id > 0)
                    {
                        if (detailEntities == null || detailEntities.Any(x => x.flow_id == data.static_discount1_id) == false)
                        {
                            Repository.Remove<t_rm_vip_plus_gift_set>(new t_rm_vip_plus_gift_set()
                            {
                                flow_id = data.static_discount1_id,
                            });
                        }
                    }
                    if (data.static_discount2_id > 0)
                    {
                        if (detailEntities == null || detailEntities.Any(x => x.flow_id == data.static_discount2_id) == false)
                        {
                            Repository.Remove<t_rm_vip_plus_gift_set>(new t_rm_vip_plus_gift_set()
                            {
                                flow_id = data.static_discount2_id,
                            });
                        }
                    }
                    if (data.static_discount3_id > 0)
                    {
                        if (detailEntities == null || detailEntities.Any(x => x.flow_id == data.static_discount3_id) == false)
                        {
                            Repository.Remove<t_rm_vip_plus_gift_set>(new t_rm_vip_plus_gift_set()
                            {
                                flow_id = data.static_discount3_id,
                            });
                        }
                    }
                    // An empty goods grid removes every stored Birthday goods row of the plan.
                    if (data.detailsForGoods == null || data.detailsForGoods.Count == 0)
                    {
                        if (detailEntitiesTemp.Count > 0)
                        {
                            Repository.Remove<t_rm_vip_plus_gift_set>(detailEntitiesTemp);    //删除全部生日赠品
                        }
                    }
                    else if (detailEntitiesTemp.Count > 0 && data.detailsForGoods != null && data.detailsForGoods.Count > 0)
                    {
                        // Otherwise only stored rows missing from the grid are removed. With
                        // stored 5, 6 and 7 and submitted 5, 7 and 0, row 6 is removed here and
                        // the 0 line is added below.
                        for (int i = 0; i < detailEntitiesTemp.Count; i++)
                        {
                            t_rm_vip_plus_gift_set g = detailEntitiesTemp[i];
                            if (data.detailsForGoods.Exists(x => x.flow_id == g.flow_id) == false)
                            {
                                Repository.Remove<t_rm_vip_plus_gift_set>(g);       //删除编辑界面中被删除的某条生日赠品
                            }
                        }
                    }
                    // Rebuilt rows with flow_id 0 are inserted and every other row is updated in
                    // place, so a flow_id sent by the client must already exist.
                    if (detailEntities != null && detailEntities.Count > 0)
                    {
                        foreach (t_rm_vip_plus_gift_set g in detailEntities)
                        {
                            if (g.flow_id == 0)
                            {
                                Repository.Add<t_rm_vip_plus_gift_set>(g);      //新增赠品
                            }
                            else
                            {
                                Repository.Update<t_rm_vip_plus_gift_set>(g);   //修改现有赠品
                            }
                        }
                    }

                    // The header is updated last, and all removals, additions and updates are
                    // written by this single Save before AfterModify and Commit.
                    Repository.Update<t_rm_vip_plus>(entity);
                    Repository.Save();
                    //修改后处理事件
                    AfterModify(entity, operId, operName, branchNo, branchName);

                    dbContext.Commit();
                }
                //end
                DealReturnDTOAfterModify(data, entity, operId, operName, branchNo, branchName);

                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 将停用状态修改为“1”，并不是真正删除方案
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        public override Boolean Delete(PlusVipPlanListDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // Soft delete: the plan and its gift rows stay in place and only stop_flag changes.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                // The key-only entity exists just for ValidateBeforeDelete.
                t_rm_vip_plus entity = CreateEntityForDelete(data);
                //begin  [事务范围]
                using (var dbContext = Repository.Database.BeginTransaction())
                {
                    //数据验证
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        dbContext.Rollback();
                        return false;
                    }
                    // The update filters on plus_no only, so every header row with that number is
                    // stopped, and flow_id plays no part. The Save that follows writes any changes
                    // still pending in the context.
                    Repository.Database.ExecuteSqlCommand("UPDATE t_rm_vip_plus SET stop_flag='1' WHERE plus_no = @plus_no", new SqlParameter("@plus_no", data.plus_no));
                    Repository.Save();

                    dbContext.Commit();
                }
                //end
                return true;
            }
            catch (Exception ex)
            {
                // A failure is reported through error with a false result, the same pattern as
                // Insert and Modify.
                error = ex.Message;
                return false;
            }
        }
    }
}
