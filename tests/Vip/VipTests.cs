using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Vip;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Vip
{
    /// <summary>
    /// Member (VIP) jobs through their application services, against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class VipServiceTests
    {
        private readonly SqlStandIn _sql;

        public VipServiceTests(SqlStandIn sql)
        {
            _sql = sql;
        }

        private static Dictionary<string, JToken> Conditions(object values)
        {
            return JObject.FromObject(values).Properties().ToDictionary(p => p.Name, p => p.Value);
        }

        /// <summary>
        /// A member report sends the SQL built from the request's conditions; a store login without area
        /// management (no vip_manage_by_area setting) is limited to its own members and sales, not to card types.
        /// </summary>
        [Fact]
        public void MemberSaleReport_SendsConditionsAndStoreLimits()
        {
            var service = new RptVipSaleQueryVipSumAppService();
            var conditions = Conditions(new { beginDate = "2024-01-01", endDate = "2024-01-31", card_type = "01", IsVipOnly = "1" });

            List<RptVipSaleQueryVipSumDTO> rows = null;
            string log = _sql.LogOf(() => rows = service.Query(1, 20, "card_id", true, conditions, "1002", "0001", "0", false, "", null));

            Assert.Empty(rows);
            string query = log.Split('\n').Single(l => l.Contains("FROM t_rm_saleflow a"));
            Assert.Contains("AND c.card_type LIKE @card_type", query);
            Assert.Contains("@card_type=N'01%'", query);
            Assert.Contains("@beginDate='2024-01-01 00:00:00.000'", query);
            Assert.Contains("@endDate='2024-01-31 23:59:59.000'", query);
            Assert.Contains("AND bd.isviponly='1' AND c.branch_no IN('0001')", query);
            Assert.Contains("AND left(a.branch_no,4) IN('0001')", query);
            Assert.DoesNotContain("c.card_type in (", query);
            Assert.DoesNotContain("t_rm_vip_type", log);
        }

        /// <summary>
        /// Changing the data of several members sends the field update and the label replacement in one transaction.
        /// </summary>
        [Fact]
        public void BatchChangeMemberInfo_SendsUpdatesInOneTransaction()
        {
            var props = new Dictionary<string, object> { { "guazhang", 500m }, { "vip_label", new List<string> { "T1" } } };
            string message = null;
            bool ok = false;

            string log = _sql.LogOf(() => ok = new BatchChangeVipInfoAppService().BatchModify(new List<string> { "V001", "V'2" }, props, "1002", out message));

            Assert.True(ok, message);
            string[] lines = log.Split('\n');
            int begin = Array.FindIndex(lines, l => l.Contains("BEGIN TRANSACTION"));
            int update = Array.FindIndex(lines, l => l.Contains("update t_rm_vip_info set vip_creditamt='500'"));
            int label = Array.FindIndex(lines, l => l.Contains("insert into t_rm_vip_info_tag") && l.Contains("'T1'"));
            int commit = Array.FindIndex(lines, l => l.Contains("COMMIT TRANSACTION"));
            Assert.True(begin >= 0 && begin < update && update < label && label < commit, log);
            Assert.Contains("where card_id in ('V001','V''2')", lines[update]);
        }

        /// <summary>
        /// Clearing points of a branch's member types logs a deduction per member and zeroes the balance in one
        /// transaction, limited to the branch prefix and the types asked for.
        /// </summary>
        [Fact]
        public void ClearPoints_WritesDeductionsAndZeroesBalanceInOneTransaction()
        {
            var progress = new VipAccClearProgressDTO { oper_id = "1002" };

            string log = _sql.LogOf(() => new VipAccAppService().ClearPoint("0001", new List<string> { "01", "02" }, progress));

            Assert.True(progress.success, progress.message);
            Assert.False(progress.running);
            string[] lines = log.Split('\n');
            int begin = Array.FindIndex(lines, l => l.Contains("BEGIN TRANSACTION"));
            int deduct = Array.FindIndex(lines, l => l.Contains("insert into t_rm_vip_acclist"));
            int zero = Array.FindIndex(lines, l => l.Contains("update t_rm_vip_info set dec_num=isnull(acc_num,0)"));
            int commit = Array.FindIndex(lines, l => l.Contains("COMMIT TRANSACTION"));
            Assert.True(begin >= 0 && begin < deduct && deduct < zero && zero < commit, log);
            Assert.Contains("card_type in (@type0,@type1)", lines[zero]);
            Assert.Contains("@branch_no=N'0001%'", lines[zero]);
            Assert.Contains("@type1=N'02'", lines[deduct]);
        }

        /// <summary>
        /// Saving a member evaluation plan writes the unapproved plan and its coupons in one transaction.
        /// </summary>
        [Fact]
        public void EvaluationPlanInsert_WritesPlanAndCouponsInOneTransaction()
        {
            var plan = new PJPlanDetailDTO
            {
                plan_name = "评价有礼",
                begin_date = new DateTime(2024, 3, 1),
                end_date = new DateTime(2024, 3, 31),
                vip_type = "01",
                chk_acc = true,
                send_acc = 5,
                detail = new List<PJPlanDetailCodeDTO> { new PJPlanDetailCodeDTO { cert_code = "C01", send_num = 2 } }
            };
            string error = null;
            PJPlanDetailDTO saved = null;

            string log = _sql.LogOf(() => saved = new PJPlanAppService().Insert(plan, "1002", "张三", "0001", "一店", ref error));

            Assert.True(saved != null, error);
            string[] lines = log.Split('\n');
            int begin = Array.FindIndex(lines, l => l.Contains("BEGIN TRANSACTION"));
            int master = Array.FindIndex(lines, l => l.Contains("INSERT [dbo].[t_vip_pj_plan_master]"));
            int cert = Array.FindIndex(lines, l => l.Contains("INSERT [dbo].[t_vip_pj_plan_cert]"));
            int commit = Array.FindIndex(lines, l => l.Contains("COMMIT TRANSACTION"));
            Assert.True(begin >= 0 && begin < master && begin < cert && master < commit && cert < commit, log);
            Assert.Contains("N'评价有礼'", lines[master]);
            Assert.Contains("N'PJ0001", lines[master]);
            Assert.Contains("N'C01'", lines[cert]);
        }

        /// <summary>
        /// A coupon-use plan the database doesn't hold is reported by its number.
        /// </summary>
        [Fact]
        public void CouponPlanQueryById_UnknownPlan_ReturnsTheCodesMessage()
        {
            string error = null;

            string log = _sql.LogOf(() => Assert.Null(new LsPlanAppService().QueryById("LS0001240101", new Dictionary<string, object>(), ref error)));

            Assert.Equal("券使用营销方案LS0001240101不存在！", error);
            Assert.Contains("N'LS0001240101'", log);
        }

        /// <summary>
        /// Moving members to another salesman is refused, with no update sent, when the new salesman doesn't exist.
        /// </summary>
        [Fact]
        public void ChangeSalesman_UnknownNewSalesman_SendsNoUpdate()
        {
            string message = null;
            bool ok = true;

            string log = _sql.LogOf(() => ok = new BatchChangeVipInfoAppService().ChangeSaleManExpress("S01", "S02", "1002", out message));

            Assert.False(ok);
            Assert.Equal("导购[S02]不存在！", message);
            Assert.DoesNotContain("update t_rm_vip_info", log);
        }

        /// <summary>
        /// The member consumption and joint-sale reports, run by the administrator without dates but with a card
        /// number, keep to member sales and apply the card filter under the WHERE.
        /// </summary>
        [Fact]
        public void CustomerReports_WithoutDates_FilterMemberSalesByCard()
        {
            var conditions = Conditions(new { card_no = "C01" });
            var queries = new Action[]
            {
                () => new RptVipCustomerConsumeAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null),
                () => new RptVipCustomerConsumeBranchAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null),
                () => new RptVipCustomerConsumeBranchDateAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null),
                () => new RptVipCustomerJointAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null),
                () => new RptVipCustomerJointBranchAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null),
                () => new RptVipCustomerJointBranchDateAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null)
            };

            foreach (Action query in queries)
            {
                string page = _sql.LogOf(query).Split('\n').Single(l => l.Contains("ROW_NUMBER() OVER"));
                Assert.Matches(@"WHERE 1=1 AND ISNULL\(t_rm_saleflow\.card_id,''\)<>''\s+AND t_rm_vip_info\.card_no LIKE @card_no", page);
            }
        }

        /// <summary>
        /// The coupon-use analysis without a plan, coupon type, type flag or dates still hands every parameter to its
        /// procedure, with the defaults that match all.
        /// </summary>
        [Fact]
        public void CouponUseAnalysis_WithoutOptionalConditions_DeclaresEveryParameter()
        {
            var conditions = Conditions(new { });

            string log = _sql.LogOf(() => new RptVipGiftCertificateUseAnalysisAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null));

            string page = log.Split('\n').Single(l => l.Contains("exec pr_certificate_use_analysis"));
            Assert.Contains("@from='1900-01-01 00:00:00", page);
            Assert.Contains("@to='9999-01-01 00:00:00", page);
            Assert.Contains("@vmplan_no=N'%'", page);
            Assert.Contains("@gift_type_id=N'%'", page);
            Assert.Contains("@type_flag=NULL", page);
        }

        /// <summary>
        /// The member consumption queries run with the day-span field left blank, and then set no span limit.
        /// </summary>
        [Fact]
        public void ConsumeQueries_BlankSpan_RunWithoutSpanLimit()
        {
            var conditions = Conditions(new { span = "" });

            string log = _sql.LogOf(() =>
            {
                new RptVipConsumeQueryDetailAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null);
                new RptVipConsumeQuerySummaryAppService().Query(1, 20, null, true, conditions, "1001", "0000", "0", false, "", null);
            });

            Assert.Equal(2, log.Split('\n').Count(l => l.Contains("ROW_NUMBER() OVER")));
            Assert.DoesNotContain("@span", log);
        }

        /// <summary>
        /// A store operator's sheet-number lookup limited to one salesman counts and pages only that salesman's sheets.
        /// </summary>
        [Fact]
        public void RemainProjectSheetNoList_OfASalesman_CountsOnlyHisSheets()
        {
            int total = -1;

            string log = _sql.LogOf(() => new RptJCQueryRemainProjectAppService().QuerySheetNoList("1002", "0", "0001", false, "", "", 1, 20, Conditions(new { sale_flag = true, sale_id = "S01" }), out total));

            Assert.Equal(0, total);
            string count = log.Split('\n').Single(l => l.Contains("COUNT(1)") && l.Contains("t_rm_vip_stored"));
            Assert.Contains("[sale_man] = @p__linq__", count);
            Assert.Contains("N'S01'", count);
        }
    }

    /// <summary>
    /// Member controllers called in process as the route hands a request on behind the licence: an operator logged in,
    /// the SQL Server stand-in as an empty database.
    /// </summary>
    [Collection("sql")]
    public class VipControllerTests
    {
        private readonly SqlStandIn _sql;

        public VipControllerTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        /// <summary>
        /// A salesman's login reaches the report through the controller: the report lists only his own members.
        /// </summary>
        [Fact]
        public void ReportQuery_OfASalesman_IsLimitedToHisMembers()
        {
            var gvar = TestSession.LogIn("1002", "0001");
            gvar.Sale_flag = true;
            gvar.Sale_id = "S01";
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptVipStructuralAnalysisQueryBaby", baby_sex = "F" });
            GridResponseDTO<RptVipStructuralAnalysisQueryBabyDTO> res = null;

            string log = _sql.LogOf(() => res = new RptVipStructuralAnalysisQueryBabyController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string page = log.Split('\n').Single(l => l.Contains("ROW_NUMBER() OVER"));
            Assert.Contains("and( i.sale_id = @sale_id )", page);
            Assert.Contains("@sale_id=N'S01'", page);
            Assert.Contains("@baby_sex=N'F'", page);
        }

        /// <summary>
        /// The salesman commission report without a rate of its own sends rate 0, so the guide's return rate applies.
        /// </summary>
        [Fact]
        public void SalesmanCommissionReport_WithoutARate_SendsRateZero()
        {
            TestSession.LogIn();
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptVipTendSumQuerySaleman", beginDate = "2024-01-01", endDate = "2024-01-31" });
            GridResponseDTO<RptVipTendSumQuerySalemanDTO> res = null;

            string log = _sql.LogOf(() => res = new RptVipTendSumQuerySalemanController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Contains(log.Split('\n'), l => l.Contains("CONVERT(DECIMAL(16,2),@tc)") && l.Contains("@tc=N'0'"));
        }

        [Fact]
        public void GroupReportQuery_SendsTheConditionsAndReturnsTheGrid()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "PreMarketEffectVipSaleMan", beginDate = "2024-01-01", endDate = "2024-01-31", plan_no = "MK01" });
            GridResponseDTO<PreMarketEffectVipSaleManDTO> res = null;

            string log = _sql.LogOf(() => res = new PreMarketEffectVipSaleManController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            Assert.Single(res.footer);
            Assert.Contains(log.Split('\n'), l => l.Contains("from t_vip_mk_plan_master") && l.Contains("@plan_no=N'MK01%'"));
        }

        /// <summary>
        /// The campaign-effect reports run with a cleared (JSON null) date, and match each coupon's sales to that coupon,
        /// not to every coupon of the member.
        /// </summary>
        [Fact]
        public void CampaignEffectReports_ClearedDate_MatchSalesByCoupon()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "PreMarketEffectVipSaleMan", beginDate = (string)null, endDate = "2024-01-31" });
            var noSaleMan = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "PreMarketEffectVipNoSaleMan", beginDate = (string)null, endDate = "2024-01-31" });
            GridResponseDTO<PreMarketEffectVipSaleManDTO> res = null;
            GridResponseDTO<PreMarketEffectVipNoSaleManDTO> res2 = null;

            string log = _sql.LogOf(() => { res = new PreMarketEffectVipSaleManController().Query(data); res2 = new PreMarketEffectVipNoSaleManController().Query(noSaleMan); });

            Assert.True(res.success, res.message);
            Assert.True(res2.success, res2.message);
            string[] queries = log.Split('\n').Where(l => l.Contains("from t_vip_mk_plan_master")).ToArray();
            Assert.Contains(queries, l => l.Contains("c.sale_id, s.sale_name") && l.Contains(") as b on b.giftcert_no = g.giftcert_no and"));
            Assert.Contains(queries, l => !l.Contains("s.sale_name") && l.Contains(") as b on b.giftcert_no = g.giftcert_no and"));
            Assert.DoesNotContain("@beginDate", log);
        }

        /// <summary>
        /// The coupon-type pickers page and count only the coupons they list (those with a giftable number setting).
        /// </summary>
        [Fact]
        public void CouponTypePickers_PageOnlyListedCoupons()
        {
            var data = JObject.FromObject(new { rows = 20, page = 1, status_flag = true });

            string log = _sql.LogOf(() =>
            {
                Assert.True(new LsPlanController().QueryCouponTypes(data).success);
                Assert.True(new VipBdMarketingController().QueryCouponTypes(data).success);
                Assert.True(new VipRepurchaseMarketingController().QueryCouponTypes(data).success);
                Assert.True(new VipMarketingInfoController().QueryCouponTypes(data).success);
            });

            string[] counts = log.Split('\n').Where(l => l.Contains("COUNT(1)") && l.Contains("[t_rm_giftcert_baseinfo]")).ToArray();
            Assert.Equal(4, counts.Length);
            Assert.All(counts, l => Assert.Contains("[t_rm_giftcert_genset]", l));
        }

        /// <summary>
        /// A member sales report with no SQL of its own in the first commit: its Query sends one condition for each
        /// parameter (the amount limit on the summed rows) within the store's grant, and returns the grid.
        /// </summary>
        [Fact]
        public void PlusSaleItemSumQuery_SendsEachConditionAsAParameter()
        {
            TestSession.LogIn("1002", "0001").IsVipOnly = "0";
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptVipPlusSaleItemSum", item_no = "I0", card_type = "01", min_money = "100" });
            GridResponseDTO<RptVipPlusSaleItemSumDTO> res = null;

            string log = _sql.LogOf(() => res = new RptVipPlusSaleItemSumController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string page = log.Split('\n').Single(l => l.Contains("ROW_NUMBER() OVER"));
            Assert.Contains("a.spec_flag = 'VPS'", page);
            Assert.Contains("a.item_no LIKE @item_no", page);
            Assert.Contains("c.card_type LIKE @card_type", page);
            Assert.Contains(") aa WHERE 1=1 AND sale_money >= @min_money", page);
            Assert.Contains("bd.isviponly='0' AND left(a.branch_no,4) IN(", page);
            Assert.Contains("@item_no=N'I0%'", page);
            Assert.Contains("@min_money=100", page);
        }

        /// <summary>
        /// An info controller saves a plan with its coupons in one transaction, and its list asks for the page size.
        /// </summary>
        [Fact]
        public void InfoInsert_WritesPlanAndCouponsInOneTransaction_AndLoadDataNeedsRows()
        {
            var data = JObject.FromObject(new { entity = new { plan_name = "完善资料", vip_type = "ALL", begin_date = "2024-03-01", end_date = "2024-03-31", chk_acc = "1", send_acc = 10, detail = new[] { new { cert_code = "C01", send_num = 1 } } } });
            InsertResponseDTO<CompleteMaterialPlanDetailDTO> res = null;

            string log = _sql.LogOf(() => res = new CompleteMaterialPlanController().Insert(data));

            Assert.True(res.success, res.message);
            string[] lines = log.Split('\n');
            int begin = Array.FindIndex(lines, l => l.Contains("BEGIN TRANSACTION"));
            int master = Array.FindIndex(lines, l => l.Contains("INSERT [dbo].[t_vip_ws_plan_master]"));
            int cert = Array.FindIndex(lines, l => l.Contains("INSERT [dbo].[t_vip_ws_plan_cert]"));
            int commit = Array.FindIndex(lines, l => l.Contains("COMMIT TRANSACTION"));
            Assert.True(begin >= 0 && begin < master && begin < cert && master < commit && cert < commit, log);
            Assert.Contains("N'" + res.Data.plan_no + "'", lines[master]);
            Assert.Contains("N'完善资料'", lines[master]);

            var list = new CompleteMaterialPlanController().LoadData(JObject.FromObject(new { page = 1 }));
            Assert.False(list.success);
            Assert.Equal(string.Format(Message.ArgNull, "rows"), list.message);
        }

        /// <summary>
        /// A data controller saves a birthday plan with its items and branches in one transaction; approving a plan the
        /// database doesn't hold writes nothing.
        /// </summary>
        [Fact]
        public void DataInsert_WritesInOneTransaction_AndApprovingAnUnknownPlanWritesNothing()
        {
            var data = JObject.FromObject(new { entity = new { PlanName = "生日", BeginDate = "2024-03-01", EndDate = "2024-03-31", VipType = "01", DiscountValue = 9, MaxNum = 1, BranchNoList = new[] { new { BranchNo = "0001" } }, details = new[] { new { CodeNo = "I001" } } } });
            InsertResponseDTO<VBMasterDTO> res = null;

            string log = _sql.LogOf(() => res = new VBController().Insert(data));

            Assert.True(res.success, res.message);
            string[] lines = log.Split('\n');
            int begin = Array.FindIndex(lines, l => l.Contains("BEGIN TRANSACTION"));
            int master = Array.FindIndex(lines, l => l.Contains("INSERT [dbo].[t_vip_birthday_plan_master]"));
            int branch = Array.FindIndex(lines, l => l.Contains("INSERT [dbo].[t_vip_birthday_plan_branch]") && l.Contains("N'0001'"));
            int detail = Array.FindIndex(lines, l => l.Contains("INSERT [dbo].[t_vip_birthday_plan_detail]") && l.Contains("N'I001'"));
            int commit = Array.FindIndex(lines, l => l.Contains("COMMIT TRANSACTION"));
            Assert.True(begin >= 0 && begin < master && begin < branch && begin < detail && master < commit && branch < commit && detail < commit, log);

            BaseResponseDTO approved = null;
            log = _sql.LogOf(() => approved = new VBController().BatchApproveSheet(JObject.FromObject(new { planNoList = new[] { "VB0001240101" } })));

            Assert.True(approved.success, approved.message);
            Assert.Contains("N'VB0001240101'", log);
            Assert.DoesNotContain("UPDATE", log);
        }

        /// <summary>
        /// The birthday plans' list matches the query against the plan number and name and pages the plans.
        /// </summary>
        [Fact]
        public void BirthdayPlanList_MatchesNumberOrName()
        {
            GridResponseDTO<VBMasterDTO> res = null;

            string log = _sql.LogOf(() => res = new VBController().LoadData(JObject.FromObject(new { rows = 20, page = 1, query = "生日" })));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            Assert.Equal(0, res.total);
            string query = log.Split('\n').Single(l => l.Contains("FROM [dbo].[t_vip_birthday_plan_master]"));
            Assert.Contains("[plan_no] LIKE @p__linq__0", query);
            Assert.Contains("[plan_name] LIKE @p__linq__1", query);
            Assert.Contains("N'%生日%'", query);
        }

        /// <summary>
        /// The milk reservations' list matches the query against card, item, store and salesman.
        /// </summary>
        [Fact]
        public void MilkReservationList_MatchesCardItemStoreOrSalesman()
        {
            GridResponseDTO<ReserveMilkDTO> res = null;

            string log = _sql.LogOf(() => res = new ReserveMilkController().LoadData(JObject.FromObject(new { rows = 20, page = 1, query = "V01" })));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string plans = log.Split('\n').Single(l => l.Contains("FROM [dbo].[t_rm_vip_reserve_milk_plan]"));
            Assert.Contains("[card_id] LIKE", plans);
            Assert.Contains("[sale_id] LIKE", plans);
            Assert.Contains("N'%V01%'", plans);
        }

        /// <summary>
        /// The stored-value spending by item reads the sale lines of the sheets paid by stored value, shares each
        /// sheet's stored-value payment out over its lines and binds each condition; a salesman sees his own members.
        /// </summary>
        [Fact]
        public void StoredValueSpendingByItem_SharesThePaymentOverTheLines()
        {
            var gvar = TestSession.LogIn("1002", "0001");
            gvar.IsVipOnly = "0";
            gvar.Sale_flag = true;
            gvar.Sale_id = "S01";
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptSaveComsumItemDetail", beginDate = "2024-01-01", endDate = "2024-01-31", fakabranch_no = "01" });
            GridResponseDTO<RptSaveComsumItemDetailDTO> res = null;

            string log = _sql.LogOf(() => res = new RptSaveComsumItemDetailController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.rows);
            string page = log.Split('\n').Single(l => l.Contains("ROW_NUMBER() OVER"));
            Assert.Contains("WHERE pay_way = 'SAV' AND memo NOT LIKE '专项%'", page);
            Assert.Contains("a.sale_money / p.sale_amount END) * isnull(p.pay_amount,0),4) AS pay_amount", page);
            Assert.Contains("AND c.branch_no LIKE @fakabranch_no", page);
            Assert.Contains("AND c.sale_id = @sale_flag_id", page);
            Assert.Contains("@fakabranch_no=N'01%'", page);
            Assert.Contains("@sale_flag_id=N'S01'", page);
        }

        /// <summary>
        /// A milk reservation for a member the database doesn't hold is refused by name, and such a member has no
        /// delivery area.
        /// </summary>
        [Fact]
        public void MilkReservation_ForAnUnknownMember_IsRefused()
        {
            var plan = JObject.FromObject(new { CardId = "V001", ItemNo = "I1", SaleId = "S1", BranchNo = "0001", BeginDate = "2024-03-01", EndDate = "2024-03-31" });

            string log = _sql.LogOf(() =>
            {
                var res = new ReserveMilkController().Insert(plan);
                Assert.False(res.success);
                Assert.Equal("会员[V001]不存在或无效！", res.message);
                Assert.False(new ReserveMilkController().GetVipDeliveryZone(plan).success);
            });

            Assert.DoesNotContain("INSERT", log);
            Assert.Contains(log.Split('\n'), l => l.Contains("t_wm_sheet_detail_extension") && l.Contains("N'V001'"));
        }

        /// <summary>
        /// A member-plus plan (a business sheet) saved through its controller ends on the last second of its end day
        /// and inserts master and items in one transaction.
        /// </summary>
        [Fact]
        public void BusinessSave_InsertsPlanAndItemsInOneTransaction()
        {
            var data = JObject.FromObject(new
            {
                master = new { plan_name = "PLUS", oper_id = "1001", start_date = "2024-03-01", end_date = "2024-03-31" },
                details = new[] { new { row_id = 1, item_no = "I001", plus_price = 9.5m } }
            });
            SaveResponseDTO<PLMasterDTO> res = null;

            string log = _sql.LogOf(() => res = new PLController().SaveSheet(data));

            Assert.True(res.success, res.message);
            string[] lines = log.Split('\n');
            int begin = Array.FindIndex(lines, l => l.Contains("BEGIN TRANSACTION"));
            int master = Array.FindIndex(lines, l => l.Contains("INSERT [dbo].[t_rm_vip_plusmaster]"));
            int item = Array.FindIndex(lines, l => l.Contains("INSERT [dbo].[t_rm_vip_plusdetail]") && l.Contains("N'I001'"));
            int commit = Array.FindIndex(lines, l => l.Contains("COMMIT TRANSACTION"));
            Assert.True(begin >= 0 && begin < master && begin < item && master < commit && item < commit, log);
            Assert.Contains("'2024-03-31 23:59:59", lines[master]);
        }

        /// <summary>
        /// A member-card sheet looks its card up first: for a card the database doesn't hold, saving fails and
        /// inserts nothing.
        /// </summary>
        [Fact]
        public void SheetSave_ForAnUnknownCard_InsertsNothing()
        {
            var data = JObject.FromObject(new { master = new { card_id = "V001", pay_way = "RMB", sheet_amt = 10m }, details = new[] { new { row_id = 1, item_no = "I001", num2 = 1m } } });
            SaveResponseDTO<CFMasterDTO> res = null;

            string log = _sql.LogOf(() => res = new CFController().SaveSheet(data));

            Assert.False(res.success);
            Assert.Contains(log.Split('\n'), l => l.Contains("[t_rm_vip_info]") && l.Contains("N'V001'"));
            Assert.DoesNotContain("INSERT", log);
        }

        /// <summary>
        /// A batch recharge of stored-value cards by a salesman the database doesn't hold is refused by name and
        /// writes nothing.
        /// </summary>
        [Fact]
        public void GridBatchRecharge_ByAnUnknownSalesman_IsRefused()
        {
            var data = JObject.FromObject(new { rows = new[] { new { card_id = "V001", recharge_amt = 100 } }, pay_way = "RMB", memo = "", sale_id = "S01" });
            BaseResponseDTO res = null;

            string log = _sql.LogOf(() => res = new ValueCardBatchRechargeController().ValueCardBatchRecharge(data));

            Assert.False(res.success);
            Assert.Equal("营业员[S01]不存在！", res.message);
            Assert.DoesNotContain("INSERT", log);
        }

        /// <summary>
        /// A store operator's member gift-purchase report keeps only the stores he may see: the store limit is in
        /// the WHERE clause, not in the ON clause of the store table's LEFT JOIN, where it filtered nothing.
        /// </summary>
        [Fact]
        public void PlusPurchaseReport_OfAStore_IsLimitedToItsStores()
        {
            TestSession.LogIn("1002", "0001").IsVipOnly = "1";
            var data = JObject.FromObject(new { rows = 20, page = 1, gridFlag = "RptVipPlusPurchaseSave", beginDate = "2024-01-01", endDate = "2024-01-31" });
            GridResponseDTO<RptVipPlusPurchaseSaveDTO> res = null;

            string log = _sql.LogOf(() => res = new RptVipPlusPurchaseSaveController().Query(data));

            Assert.True(res.success, res.message);
            string page = log.Split('\n').Single(l => l.Contains("ROW_NUMBER() OVER"));
            string where = page.Substring(page.IndexOf("WHERE 1=1"));
            Assert.Contains("AND b.isviponly='1' AND b.branch_no IN('0001')", where);
        }

        /// <summary>
        /// Reports run without their optional choices still bind every parameter their SQL names: all salesmen and
        /// stores ("%"), and the visit chart's seven row labels.
        /// </summary>
        [Fact]
        public void Reports_WithoutOptionalChoices_BindEveryNamedParameter()
        {
            Func<string, JObject> data = grid => JObject.FromObject(new { rows = 20, page = 1, gridFlag = grid, beginDate = "2024-01-01", endDate = "2024-01-31", year = "2024" });

            BaseResponseDTO[] results = null;

            string log = _sql.LogOf(() => results = new BaseResponseDTO[] { new RptVipSalemanSaleAnalysisController().Query(data("RptVipSalemanSaleAnalysis")),
                new RptVipNewTacticsAnalysisController().Query(data("RptVipNewTacticsAnalysis")), new VisitChartController().Query(data("VisitChart")) });

            Assert.All(results, r => Assert.True(r.success, r.message));
            string[] lines = log.Split('\n');
            Assert.Contains(lines, l => l.Contains("exec pr_salesman_sales_analysis") && l.Contains("@sale_man_list=N'%'") && l.Contains("@branch_no=N'%'"));
            Assert.Contains(lines, l => l.Contains("exec pr_tactics_analysis") && l.Contains("@branch_no=N'%'"));
            Assert.Contains(lines, l => l.Contains("@detail1 AS satisfaction_degree") && l.Contains("@detail7=N'明细7'"));
        }

        /// <summary>
        /// The member-share reports run with a cleared (JSON null) date over the whole range from 1900.
        /// </summary>
        [Fact]
        public void ProportionReports_ClearedDate_RunFrom1900()
        {
            Func<string, JObject> data = grid => JObject.FromObject(new { rows = 20, page = 1, gridFlag = grid, beginDate = (string)null, endDate = "2024-01-31" });
            BaseResponseDTO[] results = null;

            string log = _sql.LogOf(() => results = new BaseResponseDTO[] { new RptVipSaleProportionForClsController().Query(data("RptVipSaleProportionForCls")),
                new RptVipSaleProportionRankingController().Query(data("RptVipSaleProportionRanking")), new RptVipSaleProportionForBranchController().Query(data("RptVipSaleProportionForBranch")),
                new RptVipSaleProportionForBrandController().Query(data("RptVipSaleProportionForBrand")) });

            Assert.All(results, r => Assert.True(r.success, r.message));
            Assert.Equal(4, log.Split('\n').Count(l => l.Contains("ROW_NUMBER() OVER") && l.Contains("@from='1900-01-01 00:00:00.000'")));
        }

        /// <summary>
        /// The client posts to the value-card batch recharge's GetSendAcc as to its other actions, and the route takes it.
        /// </summary>
        [Fact]
        public void ValueCardBatchRecharge_GetSendAcc_IsReachedByPost()
        {
            var config = new System.Web.Http.HttpConfiguration();
            var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, "http://localhost/api/ValueCardBatchRecharge/GetSendAcc");
            var routeData = new System.Web.Http.Routing.HttpRouteData(new System.Web.Http.Routing.HttpRoute("api/{controller}/{action}"),
                new System.Web.Http.Routing.HttpRouteValueDictionary { { "controller", "ValueCardBatchRecharge" }, { "action", "GetSendAcc" } });
            var context = new System.Web.Http.Controllers.HttpControllerContext(config, routeData, request)
            {
                ControllerDescriptor = new System.Web.Http.Controllers.HttpControllerDescriptor(config, "ValueCardBatchRecharge", typeof(ValueCardBatchRechargeController))
            };

            var action = new System.Web.Http.Controllers.ApiControllerActionSelector().SelectAction(context);

            Assert.Equal("GetSendAcc", action.ActionName);
        }
    }

    /// <summary>
    /// The delivery days of a milk reservation plan.
    /// </summary>
    public class DeliveryCountTests
    {
        [Fact]
        public void DeliversInRunsAndSkipsNonDeliveryWeekdays()
        {
            var plan = new t_rm_vip_reserve_milk_plan
            {
                begin_date = new DateTime(2024, 1, 1),   // a Monday
                end_date = new DateTime(2024, 1, 14),
                continuity_delivery_days = 2,
                interval_days = 1
            };

            var count = new DeliveryCount().CountForDeliveryDate(plan, new List<DayOfWeek> { DayOfWeek.Sunday }, new List<DeliveryTime>());

            Assert.Equal(new[] { 1, 2, 4, 5, 8, 10, 11, 13 }, count.DeliveryDate.Select(d => d.Day));
        }
    }
}
