/*
 * Maps TN sheet DTOs to `t_im_sheet_master` and `t_im_sheet_detail` rows for create, update and
 * approve, by overriding hooks of `BaseBusinessAppService`. It also filters and converts item
 * lookups into item and detail DTOs, and fills stock figures for reference rows. Read-only flags
 * come from a `DOSetting` instance, and new sheet numbers come from a `SheetNoService` instance;
 * both are created once in the constructor and shared by every call.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.DCM { 
	public partial class TNAppService : BaseBusinessAppService<TNMasterDTO, TNDetailDTO, TNOrderDTO, TNItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail> {

		/// <summary>
		/// Settings source behind `TransApprArea`, `TransApprHQ` and `DcmInOut`; each property
		/// queries it again on every read, nothing is cached.
		/// </summary>
		IDOSetting _doSetSrv;

		/// <summary>
		/// Used only by `CreateNewMaster` to assign a sheet number with the "TN" prefix for the
		/// login branch.
		/// </summary>
		Domain.Common.Contract.ISheetNoService _sheetNoSrv;

		/// <summary>
		/// Hands a `TNValidator` to the base class and builds both services directly, so they
		/// cannot be replaced from outside.
		/// </summary>
		public TNAppService()
			: base(new TNValidator())
		{
			_doSetSrv = new Domain.DCM.Implement.DOSetting();
			_sheetNoSrv = new SheetNoService();

		}

		#region 新增主表
		/// <summary>
		/// Returns null for a null DTO. Otherwise `branch_no` comes from the DTO while
		/// `branch_flag` records the login branch, and `sup_no` is stored as `supcust_no`. The
		/// sheet starts unapproved with order status `Not`, and `oper_date` is the server's local
		/// time.
		/// </summary>
		protected override t_im_sheet_master CreateNewMaster(TNMasterDTO dto, string operId, string branchNo)
		{
			if (dto == null)
			{
				return null;
			}

			t_im_sheet_master ret = new t_im_sheet_master()
			{
				branch_no = dto.branch_no,
				order_man = dto.order_man,
				memo = dto.memo,
				supcust_no = dto.sup_no,
				d_branch_no = dto.d_branch_no,
				oper_date = DateTime.Now, //开单日期
				oper_id = operId,//开单操作员
				time_stamp = dto.time_stamp,
				voucher_no = dto.voucher_no,
				sheet_no = _sheetNoSrv.GetSheetNo("TN", branchNo),
				branch_flag = branchNo,
				approve_flag = ApproveFlag.NotApproved,//审核状态
				order_status = OrderStatus.Not,
				db_no = "-",
				trans_no = "TN"
			};

			return ret;
		}
		#endregion

		#region 修改主表
		/// <summary>
		/// Unlike `CreateNewMaster` there is no null check, so `dto` must be non-null. `sheet_no`
		/// from the DTO identifies the row. Any edit resets the sheet to unapproved and order
		/// status `Not`. `oper_id` and `oper_date` are left unset here.
		/// </summary>
		protected override t_im_sheet_master CreateUpdateMaster(TNMasterDTO dto, string operId, string branchNo)
		{
			t_im_sheet_master ret = new t_im_sheet_master()
			{
				sheet_no = dto.sheet_no,
				branch_no = dto.branch_no,
				d_branch_no = dto.d_branch_no,
				voucher_no = dto.voucher_no,
				memo = dto.memo,
				supcust_no = dto.sup_no,
				order_man = dto.order_man,
				time_stamp = dto.time_stamp,
				approve_flag = ApproveFlag.NotApproved,//审核状态
				order_status = OrderStatus.Not
			};

			return ret;
		}
		#endregion

		#region 处理新增保存成功后单据主表返回前端的结果信息
		#endregion
		#region 处理修改保存成功后单据主表返回前端的结果信息
		/// <summary>
		/// Copies the saved master's `time_stamp` into the DTO sent back, so the client holds the
		/// stored value rather than the one it submitted.
		/// </summary>
		protected override void DealUpdateReturnMasterDTO(TNMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
		{
			mstDTO.modify_name = operName;
			mstDTO.time_stamp = master.time_stamp;
		}
		#endregion

		#region 新增子表
		/// <summary>
		/// The `sheetNo` argument wins over any sheet number in the DTO. `order_qty` is always 0,
		/// and the DTO's `price` is stored as `valid_price`.
		/// </summary>
		protected override t_im_sheet_detail CreateDetail(string sheetNo, TNDetailDTO dto)
		{
			t_im_sheet_detail item = new t_im_sheet_detail()
			{
				flow_id = dto.flow_id,
				row_id = dto.row_id,
				item_no = dto.item_no,
				large_qty = dto.large_qty,
				sale_price = dto.sale_price,
				memo = dto.memo,
				real_qty = dto.real_qty,
				order_qty = 0,
				sheet_no = sheetNo,
				produce_date = dto.produce_date,
				sub_amt = dto.sub_amt,
				tax = dto.tax,
				valid_date = dto.valid_date,
				valid_price = dto.price
			};

			return item;
		}
		#endregion

		#region 审核保存单据主表
		/// <summary>
		/// Returns null for a null DTO. Records the approving operator in `confirm_man` and local
		/// time in `work_date`, and sets `Approved`. `memo` is not copied, unlike the new and
		/// update mappings.
		/// </summary>
		protected override t_im_sheet_master CreateApproveMaster(TNMasterDTO dto, string operId, string branchNo)
		{
			if (dto == null)
			{
				return null;
			}

			t_im_sheet_master master = new t_im_sheet_master()
			{
				sheet_no = dto.sheet_no,
				branch_no = dto.branch_no,
				d_branch_no = dto.d_branch_no,
				voucher_no = dto.voucher_no,
				supcust_no = dto.sup_no,
				order_man = dto.order_man,
				time_stamp = dto.time_stamp,
				confirm_man = operId,
				work_date = DateTime.Now,
				approve_flag = ApproveFlag.Approved
			};

			return master;
		}
		#endregion
		#region 处理审核保存成功后单据主表返回前端的结果信息
		#endregion

		#region 确认创建配送单主表
		/// <summary>
		/// Builds a bare master whose `voucher_no` points back to the source sheet's `sheet_no`;
		/// every other field keeps its default.
		/// </summary>
		private t_im_sheet_master CreateQuickDI(t_im_sheet_master master)
		{
			t_im_sheet_master quickDIMaster = new t_im_sheet_master()
			{
				voucher_no = master.sheet_no
			};

			return quickDIMaster;
		}
		#endregion

		/// <summary>
		/// Ignores `master` and returns a `TNMasterDTO` with default values.
		/// </summary>
		protected override TNMasterDTO GetMasterDTO(t_im_sheet_master master)
		{
			return new TNMasterDTO();
		}

		/// <summary>
		/// Prepends a fixed Chinese label to the base name; if the base returns "X.xls", the result
		/// is the label followed by "X.xls".
		/// </summary>
		public override string GenerateItemDetailsExportFileName(string sheetNo)
		{
			var fileName = base.GenerateItemDetailsExportFileName(sheetNo);
			fileName = "正品转使用品"+fileName;
			return fileName;
		}

		/// <summary>
		/// A missing key yields "" as the branch number. `stock_qty` is the stock at the "branchNo"
		/// branch and `other_stock` the stock at "fromBranchNo". `queryParams` itself must not be
		/// null.
		/// </summary>
		public override void UpdateStockInfoForReferenceInfo(Domain.Common.Implement.ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
		{
		    string toBranchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ?queryParams["branchNo"]:"");
		    string fromBranchNo = Convert.ToString(queryParams.ContainsKey("fromBranchNo") ? queryParams["fromBranchNo"]:"");
            obj.stock_qty = getBranchStockQty(obj.item_no, toBranchNo);
			obj.other_stock = getBranchStockQty(obj.item_no, fromBranchNo);
		}

        #region
        /// <summary>
        /// 是否允许电商审批同区互调单
        /// </summary>
        /// <returns></returns>
        public bool TransApprArea
        {
            get { return _doSetSrv.TransApprArea(); }
        }

        /// <summary>
        /// 是否允许电商审批区域互调单
        /// </summary>
        /// <returns></returns>
        public bool TransApprHQ
        {
            get { return _doSetSrv.TransApprHQ(); }
        }

        /// <summary>
        /// 条型码扫货 浏览器扫货区分
        /// </summary>
        /// <returns></returns>
        public bool DcmInOut
        {
            get { return _doSetSrv.DcmInOut(); }
        }

        #endregion

        /// <summary>
        /// A null list counts as empty. A single match gets a specific message for the first rule
        /// it breaks. For several matches, the rule-breakers are dropped silently. For example,
        /// with three items where one has `sale_flag` "2", one has `item_stock` and `combine_sta`
        /// both "0", and one passes, the method returns 1 and `validItems` holds that one item.
        /// `validItems` is never null, and 0 always comes with a message.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            List<InnerItemInfo> itemResults = items ?? new List<InnerItemInfo>();
            if (itemResults.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (itemResults.Count == 1)
            {
                InnerItemInfo result = itemResults.First();
                if (result.item_stock != "1" && result.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生业务！", itemNo);
                    return 0;
                }
                if (result.sale_flag == "2")  //已淘汰
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }
            // An item passes when it is not retired ("2") and either manages stock or is a
            // combined item.
            validItems = itemResults.Where(e=>e.sale_flag != "2" && (e.item_stock == "1"  || e.combine_sta == "1")).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so `msg` names only that
        /// rule: `status` must be "1`", then the stock-or-combined rule applies, then `sale_flag`
        /// "3" and "2" are rejected.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "3")
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Prices come from `scheme_price` and `avg_cost`, and `spec` and `tax` use the purchase
        /// values, not sale ones.
        /// </summary>
        protected override TNItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            TNItemDTO fItem = new TNItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,       //台数原因：在主页面显示由【货位号】改为【台数原因】
                price = item.scheme_price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty
            };
            return fItem;
        }

        /// <summary>
        /// Same field sources as `Convert2ItemDTO`, but every quantity and amount starts at zero
        /// and `memo` is empty, ready for the user to fill in.
        /// </summary>
        protected override TNDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            TNDetailDTO detail = new TNDetailDTO()
            {
                item_no = item.item_no,//货号
                item_name = item.item_name,//品名                
                item_subno = item.item_subno,//短货号
                item_supcust = item.item_supcust,//供应商
                item_rem = item.item_rem,//助记符
                valid_days = item.valid_days,//保质期
                item_size = item.item_size,//规格
                spec = item.purchase_spec,//采购规格
                tax = item.purchase_tax,//税率
                unit_no = item.unit_no,//单位
                item_price = item.item_price,//建议售价
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,//柜台
                product_area = item.product_area,//产地
                large_qty = 0,//大单位数量
                real_qty = 0,//要货数量                
                sale_price = item.sale_price,
                price = item.scheme_price,//方案价
                cost_price = item.avg_cost,//加权平均成本价
                sub_amt = 0,//本位币金额
                sale_total = 0,
                tax_amt = 0,
                memo = ""
            };
            return detail;
        }

        /// <summary>
        /// Queries branches through a new `CommonAppService` with fixed filter arguments "6" and
        /// "8". It returns the first match, or an empty `BranchDTO` when there is none;
        /// `totalCount` is requested but not used.
        /// </summary>
        public virtual BranchDTO GetCurrentTryStock(string logingBranch, string loginTradeType, bool isArea, string areaNo, string currentOperId)
        {
            Application.Common.CommonAppService commonAppService = new Application.Common.CommonAppService();
            int totalCount = 0;
            List<BranchDTO> paymentResult = commonAppService.QueryBranches(logingBranch, loginTradeType, isArea, areaNo, string.Empty, "6", "8", string.Empty, null, null, out totalCount, currentOperId, "0", "0", "");
            // Assumes `QueryBranches` returns a list rather than null.
            if (paymentResult.Count > 0)
            {
                return paymentResult[0];
            }
            else
            {
                return new BranchDTO();
            }
        }
    }
}
