using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Application.Phone;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;
using EVMETOR.ESHOP5.WebApi.Phone;
using EVMETOR.ESHOP5.WebApi.Phone.Dcm;
using EVMETOR.ESHOP5.WebApi.Phone.Vip;
using EVMETOR.ESHOP5.WebApi.Phone.Wsm;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.Phone
{
    /// <summary>
    /// The mobile app's jobs through their controllers, called in process as the route hands a request on behind the
    /// licence check (an operator logged in), against the SQL Server stand-in (an empty database).
    /// </summary>
    [Collection("sql")]
    public class PhoneTests
    {
        private readonly SqlStandIn _sql;

        public PhoneTests(SqlStandIn sql)
        {
            _sql = sql;
            TestSession.LogIn();
        }

        private static Dictionary<string, JToken> Conditions(object values)
        {
            return JObject.FromObject(values).Properties().ToDictionary(p => p.Name, p => p.Value);
        }

        /// <summary>
        /// The till-sales report runs the item report's statement for till sales; a class chosen is sent as its parameter.
        /// </summary>
        [Fact]
        public void TillSalesReport_SendsTheClassAsParameter()
        {
            var data = JObject.FromObject(new { beginDate = "2024-01-01", endDate = "2024-01-31", item_clsno = "01" });

            string log = _sql.LogOf(() => Assert.True(new RptSaleQueryByPosController().Query(data).success));

            string query = log.Split('\n').Last(l => l.Contains("ROW_NUMBER() OVER") && l.Contains("FROM t_da_jxc_daysum A"));
            Assert.Contains("AND b.item_clsno LIKE @item_clsno", query);
            Assert.Contains("@flag=N'前台零售'", query);
            Assert.Contains("@item_clsno=N'01%'", query);
        }

        /// <summary>
        /// A phone report's Query sends the SQL built from the request's conditions, the values as parameters.
        /// </summary>
        [Fact]
        public void SaleByItemReport_SendsConditionsAsParameters()
        {
            var data = JObject.FromObject(new { flag = "全部", beginDate = "2024-01-01", endDate = "2024-01-31", branch_no = "0001", item_clsno = "01" });
            QueryListResponseDTO<RptSaleQueryByItemDTO> res = null;

            string log = _sql.LogOf(() => res = new RptSaleQueryByItemController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.data);
            string query = log.Split('\n').Last(l => l.Contains("ROW_NUMBER() OVER") && l.Contains("FROM t_da_jxc_daysum A"));
            Assert.Contains("AND a.branch_no LIKE @branch_no", query);
            Assert.Contains("AND b.item_clsno LIKE @item_clsno", query);
            Assert.Contains("@branch_no=N'0001%'", query);
            Assert.Contains("@item_clsno=N'01%'", query);
            Assert.Contains("@flag=N'全部'", query);
            Assert.DoesNotContain("left(a.branch_no,4)", query);
        }

        /// <summary>
        /// A store login sees its own store only; a head-office area login that is granted no store sees nothing.
        /// </summary>
        [Fact]
        public void SaleByItemReport_LimitsToTheGrantedStores()
        {
            string Query(string branchNo, bool isAreaLogin)
            {
                var conditions = Conditions(new { flag = "全部", beginDate = "2024-01-01", endDate = "2024-01-31" });
                string log = _sql.LogOf(() => new RptSaleQueryByItemAppservice().Query(conditions, "1002", branchNo, "0", isAreaLogin, ""));
                return log.Split('\n').Single(l => l.Contains("FROM t_da_jxc_daysum A"));
            }

            Assert.Contains("AND left(a.branch_no,4)='0001'", Query("0001", false));
            Assert.Contains("AND 1=2", Query("0000", true));
        }

        /// <summary>
        /// The brand sales chart sums the day totals by brand for the date range and the chosen store.
        /// </summary>
        [Fact]
        public void BrandChart_SumsByBrandForTheConditions()
        {
            var data = JObject.FromObject(new { beginDate = "2024-01-01", endDate = "2024-01-31", branch_no = "0001" });
            QueryListResponseDTO<MRptChartBrandStartSellDTO> res = null;

            string log = _sql.LogOf(() => res = new MRptChartBrandStartSellController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.data);
            string query = log.Split('\n').Last(l => l.Contains("ROW_NUMBER() OVER") && l.Contains("FROM t_da_jxc_daysum A"));
            Assert.Contains("GROUP BY B.item_brand, E.item_brandname", query);
            Assert.Contains("@branch_no=N'0001%'", query);
            Assert.Contains("@beginDate='2024-01-01 00:00:00.000'", query);
        }

        /// <summary>
        /// The stored-value movements of a card keep to the store the operator is logged in at, as the points movements do.
        /// </summary>
        [Fact]
        public void StoredValueMovements_KeepToTheOperatorsStore()
        {
            var conditions = Conditions(new { card_id = "8001", type = "week" });

            string log = _sql.LogOf(() => new MRptVipSaveComsumAppService().Query(conditions, "1002", "0001", "0", false, ""));

            string query = log.Split('\n').Last(l => l.Contains("t_rm_vip_savelist b"));
            Assert.Contains("AND left(b.branch_no,4)='0001'", query);
        }

        /// <summary>
        /// A store operator who is no salesman asks the member list with the salesman flag and another salesman's id:
        /// the flag is the operator's own, so the list keeps to the store's members and that id is only a filter.
        /// </summary>
        [Fact]
        public void MemberList_SalesmanFlagComesFromTheOperator()
        {
            TestSession.LogIn("1002", "0001").IsVipOnly = "1";
            var data = JObject.FromObject(new { sale_flag = true, sale_id = "S99" });
            QueryListResponseDTO<MRptVipInfoQueryDTO> res = null;

            string log = _sql.LogOf(() => res = new MRptVipInfoQueryController().Query(data));

            Assert.True(res.success, res.message);
            string query = log.Split('\n').Last(l => l.Contains("FROM t_rm_vip_info a"));
            Assert.Contains("AND b.isviponly='1' AND b.branch_no IN('0001')", query);
            Assert.DoesNotContain("@sale_flag_id", query);
        }

        /// <summary>
        /// The top-selling goods report answers the code's own message without a date range; with one it sends the
        /// brand and class filters as parameters.
        /// </summary>
        [Fact]
        public void TopSellingGoods_NeedsDatesAndSendsFilters()
        {
            var noDates = new MRptGoodSalesOrderController().Query(JObject.FromObject(new { branch_no = "0001" }));
            Assert.False(noDates.success);
            Assert.Equal("请选择时间条件进行查询！", noDates.message);

            var data = JObject.FromObject(new { beginDate = "2024-01-01", endDate = "2024-01-31", item_brand = "NK", item_cls = "01" });
            QueryListResponseDTO<MRptGoodSalesOrderDTO> res = null;
            string log = _sql.LogOf(() => res = new MRptGoodSalesOrderController().Query(data));

            Assert.True(res.success, res.message);
            string query = log.Split('\n').Last(l => l.Contains("ROW_NUMBER() OVER") && l.Contains("FROM t_da_jxc_daysum A"));
            Assert.Contains("AND B.item_brand like @item_brand AND B.item_clsno like @item_cls", query);
            Assert.Contains("@item_brand=N'NK%'", query);
            Assert.DoesNotContain("A.branch_no like", query);
        }

        /// <summary>
        /// Reading an item for the phone's edit form asks for that item; an item the database doesn't hold comes back
        /// as no data, and a request without item_no gets the code's own message.
        /// </summary>
        [Fact]
        public void GoodInfo_UnknownItem_AnswersNoData()
        {
            JObject res = null;

            string log = _sql.LogOf(() => res = new PhoneBasicController().FirstOrDefaultGoodInfo(JObject.FromObject(new { item_no = "A001" })));

            Assert.True((bool)res["success"]);
            Assert.Equal("null", (string)res["data"]);
            Assert.Contains("t_bd_item_info", log);
            Assert.Contains("N'A001'", log);
            JObject missing = new PhoneBasicController().FirstOrDefaultGoodInfo(new JObject());
            Assert.False((bool)missing["success"]);
        }

        /// <summary>
        /// Saving an edited item with a supplier the database doesn't hold is refused before anything is written.
        /// </summary>
        [Fact]
        public void ModifyGoodInfo_UnknownSupplier_IsRefusedWithoutUpdate()
        {
            var data = JObject.FromObject(new
            {
                item_no = "A001", item_name = "衬衫", sub_no = "S1", item_clsno = "01", item_brand = "B1",
                supplies_no = "G01", combine_sta = "0", purchase_tax = 0.13m, sale_tax = 0.13m
            });
            JObject res = null;

            string log = _sql.LogOf(() => res = new PhoneBasicController().ModifyGoodInfo(data));

            Assert.False((bool)res["success"]);
            Assert.Equal("供应商不存在", (string)res["message"]);
            Assert.DoesNotContain("UPDATE", log);
        }

        /// <summary>
        /// The required fields and the tax range are checked before the database is asked.
        /// </summary>
        [Fact]
        public void ModifyGoodInfo_MissingFieldsAndBadTax_AreRefused()
        {
            string err = null;
            var service = new PhoneBasicAppService();

            Assert.False(service.ModifyGoodInfo(new GoodApplicateDTO { item_no = "A001" }, ref err));
            Assert.Equal("品名必填！", err);

            var dto = new GoodApplicateDTO
            {
                item_no = "A001", item_name = "衬衫", sub_no = "S1", item_clsno = "01", item_brand = "B1",
                supplies_no = "G01", combine_sta = "0", purchase_tax = 1.5m
            };
            Assert.False(service.ModifyGoodInfo(dto, ref err));
            Assert.Equal("进项税须大于0且小于1！", err);
        }

        /// <summary>
        /// The member-structure chart runs its stored procedure for the operator and the chosen store.
        /// </summary>
        [Fact]
        public void MemberStructureChart_RunsItsProcedureForOperatorAndStore()
        {
            QueryListResponseDTO<MChartVipStructAnalysisDTO> res = null;

            string log = _sql.LogOf(() => res = new MChartVipStructAnalysisController().Query(JObject.FromObject(new { branch_no = "0001" })));

            Assert.True(res.success, res.message);
            Assert.Contains("exec pr_phone_vipstruct_analysis @oper_id,@branch_no  -- @branch_no=N'0001', @oper_id=N'1001'", log);
        }

        /// <summary>
        /// A store's list of delivery sheets on the phone (a business sheet) keeps to DO sheets, the approved ones when
        /// asked, sent by the store or, once approved, sent to it.
        /// </summary>
        [Fact]
        public void DeliverySheets_MQueryOrders_FiltersByTypeApprovalAndStore()
        {
            TestSession.LogIn("1002", "0001");
            QueryListResponseDTO<DOOrderDTO> res = null;

            string log = _sql.LogOf(() => res = new MDOController().MQueryOrders(JObject.FromObject(new { approved = "true" })));

            Assert.True(res.success, res.message);
            string query = log.Split('\n').Single(l => l.Contains("FROM [dbo].[t_im_sheet_master]"));
            Assert.Contains("WHERE (N'1' = [Extent1].[approve_flag]) AND", query);
            Assert.Contains("(SUBSTRING([Extent1].[branch_flag], 0 + 1, 4)) = @p__linq__0", query);
            Assert.Contains("AND (N'DO' = [Extent1].[trans_no])", query);
            Assert.Contains("@p__linq__0=N'0001', @p__linq__1=N'0001'", query);
        }

        /// <summary>
        /// The wholesale-order number search (a clothing business sheet) lists approved, not stopped SS sheets whose
        /// number holds the text typed, its dashes taken out; without rows it answers the code's own message.
        /// </summary>
        [Fact]
        public void WholesaleOrderNumbers_SearchApprovedSheetsOfTheText()
        {
            GridResponseDTO<object> res = null;

            string log = _sql.LogOf(() => res = new MSSController().QuerySheetNoList(JObject.FromObject(new { rows = 10, page = 1, query = "SS-0001" })));

            Assert.True(res.success, res.message);
            string count = log.Split('\n').Single(l => l.Contains("COUNT(1)") && l.Contains("FROM [dbo].[t_wm_sheet_master]"));
            Assert.Contains("WHERE ([Extent1].[sheet_no] LIKE @p__linq__0 ESCAPE N'~')", count);
            Assert.Contains("@p__linq__0=N'%SS0001%', @p__linq__1=N'SS', @p__linq__2=N'1', @p__linq__3=N'5'", count);
            Assert.Equal(string.Format(Message.ArgNull, "rows"), new MSSController().QuerySheetNoList(JObject.FromObject(new { page = 1 })).message);
        }

        /// <summary>
        /// The phone asks how many lines a stock-check sheet holds: one count of that sheet's detail rows.
        /// </summary>
        [Fact]
        public void StockCheckSheet_DetailCount_CountsThatSheetsLines()
        {
            QueryOneResponseDTO<CRDetailDTO> res = null;

            string log = _sql.LogOf(() => res = new MCRController().QueryCrDetailCount(JObject.FromObject(new { sheet_no = "CR000124010001" })));

            Assert.True(res.success, res.message);
            Assert.Equal(0, res.count);
            Assert.Contains(log.Split('\n'), l => l.Contains("COUNT(1) AS [A1] FROM [dbo].[t_im_check_detail]") && l.Contains("@p__linq__0=N'CR000124010001'"));
        }

        /// <summary>
        /// Redeeming a coupon sets it used and reads its status back: one the database doesn't hold is not redeemed.
        /// </summary>
        [Fact]
        public void Coupon_VerifyUnknown_AnswersNotRedeemed()
        {
            BaseResponseDTO res = null;

            string log = _sql.LogOf(() => res = new MCouponController().VerifyCoupon(JObject.FromObject(new { gift_no = "G0001" })));

            Assert.False(res.success);
            Assert.Equal("核销失败！", res.message);
            Assert.Contains("WHERE giftcert_no = @giftcert_no  -- @status=N'3', @giftcert_no=N'G0001', @memo=N'已核销'", log);
        }

        /// <summary>
        /// The sales-by-class phone report sums the day totals by top class for till sales, the chosen class a prefix
        /// parameter.
        /// </summary>
        [Fact]
        public void SaleByBigClassReport_SendsConditionsAsParameters()
        {
            var data = JObject.FromObject(new { beginDate = "2024-01-01", endDate = "2024-01-31", cls_no = "01" });
            QueryListResponseDTO<RptSaleAnalysisForBigClassDTO> res = null;

            string log = _sql.LogOf(() => res = new RptSaleAnalysisForBigClassController().Query(data));

            Assert.True(res.success, res.message);
            Assert.Empty(res.data);
            string query = log.Split('\n').Last(l => l.Contains("ROW_NUMBER() OVER") && l.Contains("t_da_jxc_daysum A LEFT JOIN t_bd_item_info B"));
            Assert.Contains("GROUP BY LEFT(B.item_clsno,2)", query);
            Assert.Contains("AND B.item_clsno LIKE @cls_no", query);
            Assert.Contains("@cls_no=N'01%'", query);
            Assert.Contains("@flag=N'前台零售'", query);
        }

        /// <summary>
        /// The stock-by-item phone report shows quantities only as far as the operator's stock rights reach: an
        /// operator without them, at a store or in an area login, sees none.
        /// </summary>
        [Fact]
        public void StockByItemReport_FollowsTheOperatorsStockRights()
        {
            string Query(string branchNo, bool isAreaLogin)
            {
                var conditions = Conditions(new { branch_no = "0001" });
                string log = _sql.LogOf(() => new RptStockQueryForItemAppservice().Query(conditions, "1002", branchNo, "0", isAreaLogin, ""));
                return log.Split('\n').Single(l => l.Contains("FROM t_im_branch_stock s"));
            }

            foreach (string query in new[] { Query("0001", false), Query("0000", true) })
            {
                Assert.Contains("stock_qty = case when 1=1 then case '1' when '1'", query);
                Assert.Contains("sum(case '0' when '1' then s.stock_qty", query);
            }
        }

        /// <summary>
        /// The barcode stock detail of an item, no barcode chosen, sends the barcode its sales columns test as NULL.
        /// </summary>
        [Fact]
        public void BarcodeStockDetail_WithoutBarcode_SendsItAsNull()
        {
            QueryListResponseDTO<RptStockQueryForItemBarcodeDetailDTO> res = null;

            string log = _sql.LogOf(() => res = new RptStockQueryForItemBarcodeDetailController().Query(JObject.FromObject(new { item_no = "I0001" })));

            Assert.True(res.success, res.message);
            string query = log.Split('\n').Last(l => l.Contains("ROW_NUMBER() OVER") && l.Contains("from t_im_barcode_stock s"));
            Assert.Contains("(@item_barcode is null or ds.item_barcode = @item_barcode)", query);
            Assert.Contains("@item_barcode=NULL", query);
        }

        /// <summary>
        /// The profit-by-class report takes a store prefix shorter than a store number as its filter, and a JSON null
        /// store in the brand chart leaves that filter unset.
        /// </summary>
        [Fact]
        public void Reports_TakeShortOrNullStoreFilters()
        {
            QueryListResponseDTO<RptProfitQueryForClsDTO> profit = null;
            string log = _sql.LogOf(() => profit = new RptProfitQueryForClsController().Query(JObject.FromObject(new { branch_no = "80" })));
            Assert.True(profit.success, profit.message);
            Assert.Contains("@branch_no=N'80%'", log);

            var data = JObject.Parse("{ beginDate: '2024-01-01', endDate: '2024-01-31', branch_no: null }");
            QueryListResponseDTO<MRptChartBrandStartSellDTO> brand = null;
            log = _sql.LogOf(() => brand = new MRptChartBrandStartSellController().Query(data));
            Assert.True(brand.success, brand.message);
            Assert.Contains("@branch_no=NULL", log.Split('\n').Last(l => l.Contains("GROUP BY B.item_brand, E.item_brandname")));
        }
    }
}
