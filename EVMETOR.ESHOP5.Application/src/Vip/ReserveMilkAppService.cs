/*
 * Manages reserved milk-delivery plans. Each plan row in t_rm_vip_reserve_milk_plan owns child
 * rows, keyed by plan_id, for the weekdays with no delivery and for the delivery time slots.
 * Insert validates the member, branch, salesperson, item and delivery area, then writes the plan
 * and its children in one transaction. Delete removes all three kinds of rows together. The list
 * and single-plan reads load the children by plan id and build DTOs through EntityConvertToDto.
 * GetTotalDeliveryDays builds unsaved entities through DtoToEntity and counts the dates
 * DeliveryCount produces, without writing to the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Vip;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 预约订奶计划
    /// </summary>
    public class ReserveMilkAppService : BaseDataAppService<ReserveMilkDTO, t_rm_vip_reserve_milk_plan>
    {
        /// <summary>
        /// Returns a blank entity; the fields shown here are filled only by Insert, which builds
        /// its own entity.
        /// </summary>
        protected override t_rm_vip_reserve_milk_plan CreateEntity(ReserveMilkDTO dto)
        {
            return new t_rm_vip_reserve_milk_plan();
        }

        /// <summary>
        /// 计划列表：查询文本匹配会员卡、商品、门店或营业员（同预约订奶报表的条件），新计划在前；
        /// 每个计划带其不配送星期与配送时段（同 QueryEntity）
        /// </summary>
        protected override IQueryable<ReserveMilkDTO> CreateEntityDTO(IQueryable<t_rm_vip_reserve_milk_plan> entities, string query)
        {
            // An empty or null query skips filtering entirely, so every plan is listed; otherwise
            // any one of the four columns containing the text is enough.
            if (!string.IsNullOrEmpty(query))
            {
                entities = entities.Where(e => e.card_id.Contains(query) || e.item_no.Contains(query) || e.branch_no.Contains(query) || e.sale_id.Contains(query));
            }
            // The plans are materialized here, so the IQueryable returned at the end is backed by
            // an in-memory list and any later paging or sorting runs in memory, not in SQL.
            List<t_rm_vip_reserve_milk_plan> plans = entities.OrderByDescending(e => e.id).ToList();
            List<int> ids = plans.Select(e => e.id).ToList();
            // Children for all listed plans come back in one query per child table, using an IN
            // list of plan ids, instead of one query per plan.
            List<t_rm_vip_notdelivery_week> weeks = Repository.t_rm_vip_notdelivery_week.Where(w => ids.Contains(w.plan_id)).ToList();
            List<t_rm_vip_delivery_time> times = Repository.t_rm_vip_delivery_time.Where(t => ids.Contains(t.plan_id)).ToList();
            // Each plan takes only its own children by matching plan_id; a plan with none gets
            // empty NotDeliveryWeek and DeliveryTime lists.
            return plans.Select(p => EntityConvertToDto(p, weeks.Where(w => w.plan_id == p.id).AsQueryable(),
                times.Where(t => t.plan_id == p.id).AsQueryable())).ToList().AsQueryable();
        }
        /// <summary>
        /// No default order expression is supplied; CreateEntityDTO already orders by descending
        /// id.
        /// </summary>
        protected override System.Linq.Expressions.Expression<Func<ReserveMilkDTO, object>> CreateDefaultOrderByExpression()
        {
            return null;
        }

        /// <summary>
        /// 增加预约订奶计划
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override ReserveMilkDTO Insert(ReserveMilkDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            #region 验证部分
            // A null DTO throws; every other validation failure instead sets error and returns
            // null, checked in this order: member, branch, distribution-center branch,
            // salesperson, item, delivery area.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            //判断会员是否存在
            var memberValidator = new Domain.Vip.Implement.VipMemberValidator();
            bool exists = memberValidator.IsExisits(data.CardId);
            if (!exists)
            {
                error = string.Format("会员[{0}]不存在或无效！", data.CardId);
                return null;
            }

            //判断分店是否存在
            var purchaseOrderValidator = new Domain.Bas.Implement.BranchService();
            exists = purchaseOrderValidator.IsExisits(data.BranchNo);
            if (!exists)
            {
                error = string.Format("分店[{0}]不存在或无效！", data.BranchNo);
                return null;
            }
            // A branch that exists but is a distribution center is still rejected, because plans
            // must belong to a retail branch.
            bool isExists = purchaseOrderValidator.IsExisitsCenter(data.BranchNo);
            if (isExists)
            {
                error = string.Format("分店[{0}]为配送中心，请重新选择！", data.BranchNo);
                return null;
            }
            //判断营业员是否存在
            var saleValidator = new Domain.Vip.Implement.SaleManService();
            t_rm_saleman sale = saleValidator.QuerySaleManById(data.SaleId);
            if (sale == null)
            {
                error = string.Format("营业员[{0}]不存在或无效！", data.SaleId);
                return null;
            }

            //判断商品是否存在
            var itemInfoValidator = new Domain.Bas.Implement.ItemInfoService();
            exists = itemInfoValidator.IsExisits(data.ItemNo);
            if (!exists)
            {
                error = string.Format("商品[{0}]不存在或无效！", data.ItemNo);
                return null;
            }

            // The member must also have a delivery area, checked through GetVipDeliveryZone.
            if (!GetVipDeliveryZone(data))
            {
                error = ("该会员无效不存在或没有关联区域！");
                return null;
            }
            #endregion
            // Only the persistence steps are inside the try; an exception thrown by the validators
            // above propagates to the caller.
            try
            {
                // A new plan starts with nothing used, so left_quantity equals ItemQuantity (for
                // example 30 ordered gives used 0, left 30); DeliveryDays is stored as sent, not
                // recomputed.
                var plan = new t_rm_vip_reserve_milk_plan()
                {
                    begin_date = data.BeginDate,
                    end_date = data.EndDate,
                    card_id = data.CardId,
                    item_no = data.ItemNo,
                    delivery_type = data.DeliveryType,
                    sale_id = data.SaleId,
                    item_quantity = data.ItemQuantity,
                    used_quantity = 0,
                    left_quantity = data.ItemQuantity,
                    delivery_once_quantity = data.DeliveryOnceQuantity,
                    delivery_days = data.DeliveryDays,
                    unit_price = data.UnitPrice,
                    total_price = data.TotalPrice,
                    oper_id = operId,
                    oper_date = DateTime.Now,
                    memo = data.Memo,
                    branch_no = data.BranchNo,
                    plan_state = data.PlanState,
                    continuity_delivery_days = data.ContinuityDeliveryDays,
                    interval_days = data.IntervalDays
                };
                // The plan and its child rows commit or fail together; if anything throws before
                // Commit, disposing the EF transaction rolls it back.
                using (var transaction = Repository.Database.BeginTransaction())
                {
                    Repository.Add(plan);
                    if (Repository.Save() > 0)
                    {
                        // Child rows need plan.id, so they are built only after the plan is saved;
                        // each list entry becomes one row, and a null list throws and is reported
                        // through error.
                        var notDeliveryWeek = data.NotDeliveryWeek.Select(i => new t_rm_vip_notdelivery_week() { plan_id = plan.id, notdelivery_week = i }).ToList();
                        var deliveryTimes = data.DeliveryTime.Select(u => new t_rm_vip_delivery_time() { plan_id = plan.id, delivery_time = u }).ToList();

                        Repository.Add(deliveryTimes);
                        Repository.Add(notDeliveryWeek);
                        Repository.Save();
                    }
                    // Commit runs even when the first save reported no rows, in which case no
                    // child rows were written.
                    transaction.Commit();
                }
                // The caller's DTO is returned with its new Id set, not a fresh copy.
                data.Id = plan.id;
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Loads one plan by primary key with its children; the two child queries stay unexecuted
        /// until EntityConvertToDto enumerates them.
        /// </summary>
        public ReserveMilkDTO QueryEntity(int planId)
        {
            var plan = Repository.t_rm_vip_reserve_milk_plan.Find(planId);
            var notDeliveryWeek = Repository.t_rm_vip_notdelivery_week.Where(u => u.plan_id == planId);
            var deliveryTime = Repository.t_rm_vip_delivery_time.Where(u => u.plan_id == planId);
            var result = new DeliveryCount();
            result.CountForDeliveryDate(plan, notDeliveryWeek.ToList().Select(i => i.notdelivery_week).ToList(), deliveryTime.Select(u => u.delivery_time).ToList());
            // A missing plan makes EntityConvertToDto return a DTO with default values.
            return EntityConvertToDto(plan, notDeliveryWeek, deliveryTime);
        }

        /// <summary>
        /// Deletes a plan and its children in one save, using only data.Id from the DTO.
        /// </summary>
        public override bool Delete(ReserveMilkDTO data)
        {
            int rlt = 0;
            using (var transaction = Repository.Database.BeginTransaction())
            {
                // A stub holding only the id is attached and removed, so the plan row is deleted
                // without first being loaded.
                t_rm_vip_reserve_milk_plan tmpEntity = new t_rm_vip_reserve_milk_plan()
                {
                    id = data.Id
                };
                Repository.t_rm_vip_reserve_milk_plan.Attach(tmpEntity);
                Repository.t_rm_vip_reserve_milk_plan.Remove(tmpEntity);

                // The child rows are loaded, then marked for removal, so the same save also
                // deletes them.
                var notDeliveryWeek = Repository.t_rm_vip_notdelivery_week.Where(u => u.plan_id == data.Id);
                Repository.t_rm_vip_notdelivery_week.RemoveRange(notDeliveryWeek.ToList());

                var deliveryTimes = Repository.t_rm_vip_delivery_time.Where(u => u.plan_id == data.Id);
                Repository.t_rm_vip_delivery_time.RemoveRange(deliveryTimes);

                // A single Save writes all three deletions; if it throws, the transaction is
                // disposed without Commit and the exception reaches the caller.
                rlt = Repository.Save();

                transaction.Commit();
            }

            // True when the save affected at least one row.
            return rlt > 0;
        }

        /// <summary>
        /// Copies plan columns into a DTO and enumerates the two child queries into plain lists; a
        /// null plan yields an empty DTO.
        /// </summary>
        private ReserveMilkDTO EntityConvertToDto(t_rm_vip_reserve_milk_plan plan,
            IQueryable<t_rm_vip_notdelivery_week> notDeliveryWeek,
            IQueryable<t_rm_vip_delivery_time> deliveryTimes)
        {
            ReserveMilkDTO reserveMilk = new ReserveMilkDTO();
            if (plan == null)
            {
                return reserveMilk;
            }

            reserveMilk.BeginDate = plan.begin_date;
            reserveMilk.BranchNo = plan.branch_no;
            reserveMilk.CardId = plan.card_id;
            reserveMilk.DeliveryDays = plan.delivery_days;
            reserveMilk.DeliveryOnceQuantity = plan.delivery_once_quantity;
            reserveMilk.DeliveryTime = deliveryTimes.Select(u => u.delivery_time).ToList();
            reserveMilk.DeliveryType = plan.delivery_type;
            reserveMilk.EndDate = plan.end_date;
            reserveMilk.Id = plan.id;
            reserveMilk.ItemNo = plan.item_no;
            reserveMilk.ItemQuantity = plan.item_quantity;
            reserveMilk.Memo = plan.memo;
            reserveMilk.UnitPrice = plan.unit_price;
            reserveMilk.TotalPrice = plan.total_price;
            reserveMilk.SaleId = plan.sale_id;
            reserveMilk.IntervalDays = plan.interval_days;
            reserveMilk.ContinuityDeliveryDays = plan.continuity_delivery_days;
            reserveMilk.NotDeliveryWeek = notDeliveryWeek.Select(u => u.notdelivery_week).ToList();
            reserveMilk.PlanState = plan.plan_state;
            return reserveMilk;
        }

        /// <summary>
        /// Fills a caller-supplied plan from the DTO and appends child rows, carrying data.Id as
        /// plan_id, to the lists passed in rather than replacing them.
        /// </summary>
        private void DtoToEntity(ReserveMilkDTO data,
            ref t_rm_vip_reserve_milk_plan plan,
            ref List<t_rm_vip_notdelivery_week> notDeliveryWeek,
            ref List<t_rm_vip_delivery_time> deliveryTimes)
        {
            plan.id = data.Id;
            plan.continuity_delivery_days = data.ContinuityDeliveryDays;
            plan.interval_days = data.IntervalDays;
            plan.item_quantity = data.ItemQuantity;
            plan.item_no = data.ItemNo;
            plan.plan_state = data.PlanState;
            plan.sale_id = data.SaleId;
            plan.total_price = data.TotalPrice;
            plan.unit_price = data.UnitPrice;
            plan.begin_date = data.BeginDate;
            plan.branch_no = data.BranchNo;
            plan.end_date = data.EndDate;
            plan.card_id = data.CardId;
            plan.delivery_days = data.DeliveryDays;
            plan.delivery_once_quantity = data.DeliveryOnceQuantity;
            plan.delivery_type = data.DeliveryType;
            plan.memo = data.Memo;

            notDeliveryWeek.AddRange(data.NotDeliveryWeek.Select(i => new t_rm_vip_notdelivery_week() { plan_id = data.Id, notdelivery_week = i }));
            deliveryTimes.AddRange(data.DeliveryTime.Select(u => new t_rm_vip_delivery_time() { plan_id = data.Id, delivery_time = u }));
        }

        /// <summary>
        /// Previews how many delivery days a plan would have, using only the DTO's values, and
        /// writes the count into that same DTO.
        /// </summary>
        public ReserveMilkDTO GetTotalDeliveryDays(ReserveMilkDTO data)
        {
            t_rm_vip_reserve_milk_plan plan = new t_rm_vip_reserve_milk_plan();
            List<t_rm_vip_notdelivery_week> notDeliveryWeek = new List<t_rm_vip_notdelivery_week>();
            List<t_rm_vip_delivery_time> deliveryTimes = new List<t_rm_vip_delivery_time>();
            // The entities stay in memory and are never added to the repository.
            DtoToEntity(data, ref plan, ref notDeliveryWeek, ref deliveryTimes);

            var result = new DeliveryCount().CountForDeliveryDate(plan, notDeliveryWeek.Select(u => u.notdelivery_week).ToList(), deliveryTimes.Select(u => u.delivery_time).ToList());
            // DeliveryDays becomes the number of dates DeliveryCount produced, overwriting any
            // value the caller sent.
            data.DeliveryDays = result.DeliveryDate.Count;
            return data;
        }

        /// <summary>
        /// True when the member's card has an associated delivery area; Insert rejects the plan
        /// when it is false.
        /// </summary>
        public bool GetVipDeliveryZone(ReserveMilkDTO data)
        {
            //获取会员是否有配送区域
            var vipAreaService = new Domain.Wsm.Implement.VipAreaValidator();//会员
            //校验会员是否存在
            return vipAreaService.IsExisits(data.CardId);
        }
    }

    /// <summary>
    /// 预约订奶dto
    /// </summary>
    public class ReserveMilkDTO : BaseEntityDTO
    {
        public int Id { get; set; }
        public string CardId { get; set; }
        public string ItemNo { get; set; }
        public string SaleId { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public int DeliveryOnceQuantity { get; set; }
        /// <summary>
        /// Total units ordered for the plan; Insert copies it into left_quantity when the plan is
        /// created.
        /// </summary>
        public int ItemQuantity { get; set; }
        /// <summary>
        /// Filled by GetTotalDeliveryDays; Insert stores it as given.
        /// </summary>
        public int DeliveryDays { get; set; }
        /// <summary>
        /// Insert writes one delivery-time row per entry, and EntityConvertToDto rebuilds this list
        /// from those rows.
        /// </summary>
        public List<DeliveryTime> DeliveryTime { get; set; }
        public DeliveryType DeliveryType { get; set; }
        public int IntervalDays { get; set; }
        public int ContinuityDeliveryDays { get; set; }
        public List<DayOfWeek> NotDeliveryWeek { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal TotalPrice { get; set; }
        public string Memo { get; set; }
        public string BranchNo { get; set; }
        public PlanState PlanState { get; set; }
    }
}
