/*
 * Manages sheets that pair a header row, holding a supplier, a branch list and a start and end
 * date, with detail rows that hold an old and a new price per item. It lists approved sheets that
 * are in date, and builds detail DTOs by joining detail rows to item info. It creates, edits,
 * approves and stops sheets inside database transactions. Every write path runs in the same order:
 * a Create*Master method and CreateDetail turn DTOs into entity records, the validator and hooks
 * run, the repository saves, and then a Deal*ReturnMasterDTO method copies stored values back into
 * the caller's DTO. New sheets can also get empty audit-flow rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Data;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购促销进价单据 应用服务
    /// </summary>
    public partial class PFAppService : PFBusinessAppService<PFMasterDTO, PFDetailDTO, PFOrderDTO,
        t_pf_sheet_master, t_pf_sheet_detail>
    {

        /// <summary>
        /// PF 单据头构造函数
        /// </summary>
        public PFAppService()
            : base(new PFValidator())
        {
            // Creates the helpers that later methods read: _sheetNoSrv supplies the number in
            // CreateNewMaster, and _poSetSrv decides in CreateBaseWhereExpr whether to filter by
            // main supplier. The PFValidator passed to base is a separate instance from the ones
            // the save, approve and stop methods create for themselves.
            this._sheetNoSrv = new SheetNoService();
            this._sysSrv = new SysSettingService();
            this._grantSrv = new OperGrantService();
            this._poSetSrv = new POSetting();
            this._cache = new Cache();
        }

        #region 单据查询部分

        /// <summary>
        /// 查询单据编号信息
        /// </summary>
        /// <param name="sheetType">单据类型</param>
        /// <param name="tradeType">交易类型</param>
        /// <param name="queryExp">查询条件表达式</param>
        /// <param name="pageIndex">当前页索引</param>
        /// <param name="pageSize">一页多少记录</param>
        /// <param name="total">单据记录数</param>
        /// <returns>单据编号列表</returns>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType, List<Expression<Func<t_pf_sheet_master, bool>>> queryExp, int? pageIndex, int? pageSize, out int total)
        {
            // A null list is replaced, but a list the caller passes in is changed in place: the
            // three conditions below are appended to it, so reusing that list for a second call
            // would stack the conditions twice.
            if (queryExp == null)
            {
                queryExp = new List<Expression<Func<t_pf_sheet_master, bool>>>();
            }
            // sheetType is matched against trans_no, which CreateNewMaster always sets to "PF", so
            // only a sheetType of "PF" finds sheets created here.
            queryExp.Add(m => m.trans_no == sheetType);
            //过滤掉有效期已过的单据 s_date<=今天 and e_date>=今天
            DateTime dt = DateTime.Parse(DateTime.Now.ToShortDateString());
            // dt comes from a round trip through the short date string, so it holds today's date
            // at midnight. Both bounds are inclusive against that instant; a sheet whose end_date
            // is today at 00:00 still matches.
            queryExp.Add(m => m.start_date <= dt && m.end_date >= dt);
            // 过滤掉未审核单据
            queryExp.Add(m => m.approve_flag == "1");

            // Sorts by sheet_no with the ascending flag set to false, so the newest numbers come
            // first. The call pages with pageIndex and pageSize and reports the unpaged count
            // through total.
            var masters = this.Repository.Query(queryExp, m => m.sheet_no, false, pageIndex, pageSize, out total);

            // Converts the filtered, paged query; the supplier lookup is joined in after paging.
            var sheetNolist = this.Convert2SheetNoDTO(masters);

            return sheetNolist;
        }

        /// <summary>
        /// 单据记录转成单号信息
        /// </summary>
        /// <param name="masters">单据记录</param>
        /// <returns>单号信息</returns>
        public override List<object> Convert2SheetNoDTO(IQueryable<t_pf_sheet_master> masters)
        {
            // Left-joins each sheet to supplier rows whose supcust_flag is "S". A sheet with no
            // matching supplier still appears: DefaultIfEmpty yields null and supply_name becomes
            // "". The anonymous objects are returned as plain objects, so callers see only these
            // five property names.
            return (from m in masters
                    from s in this.Repository.t_bd_supcust_info.Where(e => e.supcust_flag == "S")
                   .Where(e => m.supcust_no == e.supcust_no).DefaultIfEmpty()
                    select new
                    {
                        sheet_no = m.sheet_no,
                        supply_no = m.supcust_no,
                        supply_name = s == null ? "" : s.sup_name,
                        start_date = m.start_date,
                        end_date = m.end_date
                    }).AsEnumerable<object>().ToList();
        }

        #endregion

        #region 商品查询部分

        /// <summary>
        /// 入口Enter键得到商品后的附加操作 商品进价单需要设置价格 根据供应商选择价格
        /// </summary>
        /// <param name="item">商品信息</param>
        /// <param name="stockNo">库位编号</param>
        /// <param name="queryParams">查询参数</param>
        /// <param name="curOperId">当前登录用户ID</param>
        /// <param name="curBranchNo">当前登录用户所在门店编号</param>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // The indexer throws KeyNotFoundException when "supplyNo" is absent; any value it holds
            // is taken as its text. The list overload tolerates a missing key instead.
            string supNo = Convert.ToString(queryParams["supplyNo"]);

            // Asks for valid prices for this one item under the given stock location and supplier,
            // and takes the first price returned. If the list is empty, item.price keeps the value
            // it already had.
            List<PriceDTO> priceLst = GetValidPrice(stockNo, supNo, new List<string>() { item.item_no });

            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
            }
        }

        /// <summary>
        /// 获取所有有效商品的查询
        /// </summary>
        /// <param name="items">商品信息</param>
        /// <returns>商品信息查询</returns>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Keeps only items whose status is "1" and whose item_stock is "1", combined with AND
            // with the sale_flag and combine_sta conditions below.
            items = items.Where(e => e.status == "1");
            items = items.Where(e => e.item_stock == "1");

            //过滤删除货品
            items = items.Where(e => e.sale_flag != "2" && e.sale_flag != "3" && e.combine_sta != "1");

            return items;
        }

        #endregion

        #region 商品查询部分 - 采购订单特殊的条件选择方案

        /// <summary>
        /// 创建基础查询where表达式
        /// </summary>
        /// <param name="dicQueryParams">查询参数字典</param>
        /// <returns>查询参数</returns>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            #region 公共限制条件

            //过滤删除货品
            var expBaseItem = new List<Expression<Func<InnerItemInfo, bool>>>();
            // This base list checks only sale_flag. It does not apply the status, item_stock or
            // combine_sta conditions that GetValidQueryableItems adds.
            expBaseItem.Add(t => t.sale_flag != "2" && t.sale_flag != "3");

            #endregion

            // queryExp is the same list object as expBaseItem, not a copy, so the supplier
            // condition below is appended to the one list that is returned.
            var queryExp = expBaseItem;

            // 当参数设置启用主供应商管理且指定了供应商时
            if (_poSetSrv.UseMainSupply() && dicQueryParams.ContainsKey("supplyNo"))
            {
                // The key is read only after ContainsKey succeeds, so a missing "supplyNo" skips
                // supplier filtering instead of throwing. The value is held in a local object, so
                // the expression below captures a fixed string.
                var profileData = new { supplyNo = SIConverter.TryStr(dicQueryParams["supplyNo"]) };
                // 有供应商才过滤数据
                if (!string.IsNullOrEmpty(profileData.supplyNo))
                {
                    // Adds the supplier condition only when main-supplier management is on and a
                    // non-empty supplier number was given. Example: supplyNo "S001" keeps only
                    // items whose main_supcust equals "S001"; a key holding "" adds nothing.
                    queryExp.Add(t => t.main_supcust.Equals(profileData.supplyNo));
                }
            }

            return queryExp;
        }

        #endregion

        #region 附加商品查询部分 - 导入商品

        #endregion

        #region 附加商品查询部分 - 选择框选择商品

        #endregion

        #region 附加商品查询部分 - 导入商品

        /// <summary>
        /// 创建导入商品查询时where条件表达式
        /// </summary>
        /// <param name="dicQueryParams">查询参数字典</param>
        /// <returns>查询参数</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Imported items get exactly the base conditions, including the optional main-supplier
            // filter.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 更新明细中导入的商品信息
        /// </summary>
        /// <param name="detDTO">单条明细</param>
        protected override void RefreshImportDetailDTO(PFDetailDTO detDTO)
        {
        }

        #endregion

        #region 单据内容部分

        /// <summary>
        /// 根据单据编号查询单据
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <returns>单据数据传输对象</returns>
        public override List<PFDetailDTO> GetDetailDTOBySheetNo(string sheetNo)
        {
            // An inner join on item_no, so a detail row whose item is absent from t_bd_item_info
            // is left out of the result. sheetNo is trimmed before comparing, and a null sheetNo
            // throws on Trim.
            var query = (from p in this.Repository.t_pf_sheet_detail
                         join i in this.Repository.t_bd_item_info
                         on p.item_no equals i.item_no
                         where p.sheet_no == sheetNo.Trim()
                         select new
                         {
                             // Nullable columns fall back to 0 here: a missing purchase_spec gives
                             // spec 0, and missing old or new prices give 0.
                             p,
                             i
                         })
           .Select(m => new PFDetailDTO
           {
               sheet_no = m.p.sheet_no,
               item_no = m.p.item_no,
               item_subno = m.i.item_subno,
               item_name = m.i.item_name,
               unit_no = m.i.unit_no,
               item_size = m.i.item_size,
               spec = m.i.purchase_spec ?? 0,
               old_price = m.p.old_price ?? 0,
               new_price = m.p.new_price ?? 0
           });

            return query.ToList();
        }

        #endregion

        #region 单据商品部分

        #endregion

        #region 单据部分

        /// <summary>
        /// 查询单据的明细信息
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="pageIndex">当前页索引</param>
        /// <param name="pageSize">一页多少记录</param>
        /// <param name="sort">排序名称</param>
        /// <param name="asc">是否正序</param>
        /// <param name="total">单据记录数</param>
        /// <returns>单据内容查询</returns>
        protected IQueryable<t_pf_sheet_detail> GetInnerDetails(string sheetNo,
            int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // Paged detail rows for one sheet. sheetNo is compared untrimmed, unlike
            // GetDetailDTOBySheetNo.
            var queryParams = new List<Expression<Func<t_pf_sheet_detail, bool>>>();
            queryParams.Add(d => d.sheet_no == sheetNo);

            // The sort expression comes from the sort column name, and asc sets the direction for
            // the repository query.
            var orderLambda = SortExpression(sort);

            var query = Repository.Query(queryParams, orderLambda, asc, pageIndex, pageSize, out total);

            return query;
        }

        /// <summary>
        /// 创建单据的明细信息条件
        /// </summary>
        /// <param name="order">排序列名称</param>
        /// <returns>条件表达式</returns>
        protected Expression<Func<t_pf_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // Returns null when order is null or empty, or names a column other than the three
            // handled below.
            Expression<Func<t_pf_sheet_detail, object>> orderByExpr = null;
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "row_id":
                        // row_id and flow_id are wrapped in single-field anonymous objects, while
                        // sheet_no at the third case is returned as the bare column.
                        orderByExpr = e => new
                        {
                            row_id = e.row_id
                        };
                        break;
                    case "flow_id":
                        orderByExpr = e => new
                        {
                            flow_id = e.flow_id
                        };
                        break;
                    case "sheet_no":
                        orderByExpr = e => e.sheet_no;
                        break;
                }

            }
            return orderByExpr;
        }

        #endregion

        #region 商品信息部分

        /// <summary>
        /// 将内部商品信息实体转换为内容明细DTO 供采购模块扩充属性转换
        /// </summary>
        /// <param name="item">内部商品实体</param>
        /// <returns>内容明细DTO转</returns>
        protected override PFDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // Copies item master fields into a fresh detail DTO. Purchase spec and purchase tax
            // map to spec and tax.
            var detDTO = new PFDetailDTO();
            detDTO.item_no = item.item_no;
            detDTO.item_name = item.item_name;
            detDTO.item_subno = item.item_subno;
            detDTO.item_supcust = item.item_supcust;
            detDTO.item_rem = item.item_rem;
            detDTO.item_size = item.item_size;
            detDTO.spec = item.purchase_spec;
            detDTO.tax = item.purchase_tax;
            detDTO.unit_no = item.unit_no;
            detDTO.item_price = item.item_price;
            detDTO.pro_code1 = item.pro_code1;
            detDTO.pro_code2 = item.pro_code2;
            detDTO.pro_code3 = item.pro_code3;
            detDTO.pro_code4 = item.pro_code4;
            detDTO.pro_code5 = item.pro_code5;
            detDTO.pro_code6 = item.pro_code6;
            //采购
            detDTO.large_qty = 0m;
            detDTO.real_qty = 0m;
            detDTO.price = item.price ?? 0;
            detDTO.cost_price = item.avg_cost ?? 0;
            detDTO.sub_amt = 0m;
            detDTO.tax_amt = 0m;
            // Both prices start equal to the current price, so a line is unchanged until the user
            // edits new_price. Example: item.price 12.50 gives price, old_price and new_price all
            // 12.50; a null item.price gives 0 for all three.
            detDTO.new_price = detDTO.price;
            detDTO.old_price = detDTO.price;

            return detDTO;
        }

        /// <summary>
        /// 【抽象】生成商品编号文件名称
        /// </summary>
        /// <param name="sheetNo">打印单号</param>
        /// <returns>打印文件名</returns>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            // The base name is built first, and the sheet-type label is put in front of it;
            // GenerateItemDetailsExportFileName below does the same.
            string fileName = base.GenerateItemNoExportFileName(sheetNo);
            fileName = "促销进价单" + fileName;
            return fileName;
        }

        /// <summary>
        /// 【抽象】生成商品详情文件名称
        /// </summary>
        /// <param name="sheetNo">打印单号</param>
        /// <returns>打印文件名</returns>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "促销进价单" + fileName;
            return fileName;
        }

        /// <summary>
        /// 根据单据记录创建单据头DTO
        /// </summary>
        /// <param name="master">单据记录</param>
        /// <returns>单据头DTO</returns>
        protected override PFMasterDTO GetMasterDTO(t_pf_sheet_master master)
        {
            // Returns a DTO with every field left at its default; nothing is read from master.
            return new PFMasterDTO();
        }

        /// <summary>
        /// 子做单据时的已勾选商品的查询
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <returns>已勾选商品的查询</returns>
        protected virtual IQueryable<t_pf_sheet_detail> GetInnerDetails(List<string> sheetNo)
        {
            // Contains over the list of numbers becomes a membership test, so rows from all listed
            // sheets come back together. The query is unpaged and sorted ascending by sheet_no,
            // and the count in total is thrown away.
            var queryParams = new List<Expression<Func<t_pf_sheet_detail, bool>>>();
            queryParams.Add(d => sheetNo.Contains(d.sheet_no));

            int total;
            var query = Repository.Query(queryParams, m => m.sheet_no, true, null, null, out total);
            return query;
        }

        /// <summary>
        /// 创建新的单据头表记录
        /// </summary>
        /// <param name="dto">单据头DTO</param>
        /// <param name="operId">操作员ID</param>
        /// <param name="branchNo">门店编号</param>
        /// <returns>单据头表记录</returns>
        protected override t_pf_sheet_master CreateNewMaster(PFMasterDTO dto, string operId, string branchNo)
        {
            // Returns null for a null DTO. SaveSheet checks mstDTO before calling, so on that path
            // this branch is not reached.
            if (dto == null) return null;

            t_pf_sheet_master master = new t_pf_sheet_master();
            master.branch_no = branchNo;
            master.branch_list = dto.branch_list;
            master.start_date = dto.start_date;
            master.end_date = dto.end_date;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            // The sheet number is issued here, before SaveSheet builds the detail records, because
            // CreateDetail stamps each row with master.sheet_no. It is drawn from the "PF" series
            // for the given branch.
            master.sheet_no = _sheetNoSrv.GetSheetNo("PF", branchNo);
            // branch_no and branch_flag both take the caller's branch. trans_no "PF" is the value
            // QuerySheetNoList filters on, and a new sheet starts unapproved with audit_status
            // "0".
            master.branch_flag = branchNo;
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            master.trans_no = "PF";
            master.audit_status = "0";

            return master;
        }

        /// <summary>
        /// 处理新单据生成后返回的单据头DTO
        /// </summary>
        /// <param name="mstDTO">单据头DTO</param>
        /// <param name="master">新单据头记录</param>
        /// <param name="operId">操作员ID</param>
        /// <param name="operName">操作员名</param>
        /// <param name="branchNo">门店编号</param>
        /// <param name="branchName">门店名</param>
        protected override void DealNewReturnMasterDTO(PFMasterDTO mstDTO, t_pf_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // sheet_no was generated in CreateNewMaster, and time_stamp was reloaded from the
            // database in AfterNewSave. Copying both lets the client send the sheet back for
            // editing.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 处理单据更新后返回的单据头DTO
        /// </summary>
        /// <param name="mstDTO">单据头DTO</param>
        /// <param name="master">单据头记录</param>
        /// <param name="operId">操作员ID</param>
        /// <param name="operName">操作员名</param>
        /// <param name="branchNo">门店编号</param>
        /// <param name="branchName">门店名</param>
        protected override void DealUpdateReturnMasterDTO(PFMasterDTO mstDTO, t_pf_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Only time_stamp is copied back after an edit; the rest of the DTO stays as the
            // client sent it.
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 根据单据头DTO创建单据头表记录
        /// </summary>
        /// <param name="dto">单据头DTO</param>
        /// <param name="operId">操作员ID</param>
        /// <param name="branchNo">门店编号</param>
        /// <returns>单据头表记录</returns>
        protected override t_pf_sheet_master CreateUpdateMaster(PFMasterDTO dto, string operId, string branchNo)
        {
            // Builds a detached record from the DTO for SaveUpdate. Of the fields set here, only
            // memo, supcust_no, branch_list, start_date and end_date appear in
            // GetMasterUpdateProperties.
            t_pf_sheet_master master = new t_pf_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_list = dto.branch_list;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            // The client's time_stamp travels with the record. SaveSheet turns an
            // OptimisticConcurrencyException into the message that another user changed the sheet.
            master.time_stamp = dto.time_stamp;
            master.approve_flag = ApproveFlag.NotApproved;

            master.branch_flag = branchNo;
            master.start_date = dto.start_date;
            master.end_date = dto.end_date;

            master.branch_no = branchNo;

            return master;
        }

        /// <summary>
        /// 创建单据头表记录
        /// </summary>
        /// <param name="dto">单据头DTO</param>
        /// <param name="operId">操作员ID</param>
        /// <param name="branchNo">门店编号</param>
        /// <returns>单据头表记录</returns>
        protected override t_pf_sheet_master CreateApproveMaster(PFMasterDTO dto, string operId, string branchNo)
        {
            // Returns null for a null DTO. The approver and time set here, together with
            // approve_flag, are the three columns GetMasterApproveProperties lists for the update.
            if (dto == null) return null;

            t_pf_sheet_master master = new t_pf_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;

            master.supcust_no = dto.sup_no;

            return master;
        }

        /// <summary>
        /// 处理单据审核后返回的单据头DTO
        /// </summary>
        /// <param name="mstDTO">单据头DTO</param>
        /// <param name="master">单据头记录</param>
        /// <param name="operId">操作员ID</param>
        /// <param name="operName">操作员名</param>
        /// <param name="branchNo">门店编号</param>
        /// <param name="branchName">门店名</param>
        protected override void DealApproveReturnMasterDTO(PFMasterDTO mstDTO, t_pf_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the approval time and approver back to the DTO and marks it approved. The
            // approver name comes from operName, not from the database.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;

            mstDTO.isApproved = true;
        }

        /// <summary>
        /// 转换成商品详情导出数据集
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="dt">导出数据</param>
        /// <param name="error">错误信息</param>
        /// <returns>转换成功与否</returns>
        public override bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            // A null sheetNo throws on Trim before this check. A number made only of whitespace
            // counts as empty and returns false with an error.
            if (string.IsNullOrEmpty(sheetNo.Trim())) { error = "导出单据编号获取失败！"; return false; }

            // Same item join as GetDetailDTO. price is filled from old_price, so the export shows
            // the old price in both price columns.
            var query = (from p in this.Repository.t_pf_sheet_detail
                         join i in this.Repository.t_bd_item_info
                         on p.item_no equals i.item_no
                         where p.sheet_no == sheetNo.Trim()
                         select new
                         {
                             p,
                             i
                         })
            .Select(m => new PFDetailDTO
            {
                sheet_no = m.p.sheet_no,
                flow_id = m.p.flow_id,
                item_no = m.p.item_no,
                item_name = m.i.item_name,
                item_size = m.i.item_size,
                item_subno = m.i.item_subno,
                item_rem = m.i.item_rem,
                unit_no = m.i.unit_no,
                item_supcust = m.i.item_supcust,
                price = m.p.old_price,
                old_price = m.p.old_price,
                new_price = m.p.new_price
            });

            // Merge appends to whatever dt already holds, so rows that were already in dt count
            // toward the empty check at the end.
            dt.Merge(query.ToDataTable());

            // row_id and flow_id are removed only after the merge, so they are left out of the
            // exported columns. Each removal is guarded in case the column is absent.
            if (dt.Columns.Contains("row_id")) dt.Columns.Remove("row_id");

            if (dt.Columns.Contains("flow_id")) dt.Columns.Remove("flow_id");

            // Returns false with an error when the table has no rows after the merge, so the
            // caller can skip exporting an empty file.
            if (dt.Rows.Count == 0) { error = "没有查询到任何数据！"; return false; }

            return true;
        }

        /// <summary>
        /// 根据单据编号查询单据明细
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="isSub">子表/母表</param>
        /// <returns>单据明细</returns>
        public override List<t_pf_sheet_detail> GetDetailBySheetNo(string sheetNo, bool isSub = true)
        {
            // Returns the raw detail rows with an exact, untrimmed match on sheetNo and no join to
            // item info.
            return Repository.t_pf_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        /// <summary>
        /// 创建单据明细表记录
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="dto">单据明细DTO</param>
        /// <param name="isSub">子单/母单标识</param>
        /// <returns>单据明细表记录</returns>
        protected override t_pf_sheet_detail CreateDetail(string sheetNo, PFDetailDTO dto, bool isSub = true)
        {
            // Only keys, item and the two prices are copied. Quantities, amounts and item
            // descriptions from the DTO are not stored in detail rows.
            t_pf_sheet_detail d = new t_pf_sheet_detail();
            d.flow_id = dto.flow_id;
            d.row_id = dto.row_id;
            d.item_no = dto.item_no;
            d.new_price = dto.new_price;
            d.old_price = dto.old_price;
            d.sheet_no = sheetNo;

            return d;
        }

        /// <summary>
        /// 根据单据明细记录创建单据明细DTO
        /// </summary>
        /// <param name="details">单据明细记录列表</param>
        /// <param name="isSub">子单/母单标识</param>
        /// <returns>单据明细DTO</returns>
        protected override List<PFDetailDTO> GetDetailDTO(IQueryable<t_pf_sheet_detail> details, bool isSub = true)
        {
            // An inner join to item info, so details of items missing from t_bd_item_info are
            // dropped. price again mirrors old_price.
            var query = (from p in details
                         join i in this.Repository.t_bd_item_info
                         on p.item_no equals i.item_no
                         select new PFDetailDTO
                         {
                             sheet_no = p.sheet_no,
                             flow_id = p.flow_id,
                             item_no = p.item_no,
                             item_name = i.item_name,
                             item_size = i.item_size,
                             item_subno = i.item_subno,
                             item_rem = i.item_rem,
                             unit_no = i.unit_no,
                             item_supcust = i.item_supcust,
                             price = p.old_price,
                             old_price = p.old_price,
                             new_price = p.new_price
                         });

            // The query runs first; the order by the DTO's row_id is then applied in memory to the
            // loaded list.
            return query.ToList().OrderBy(p => p.row_id).ToList();
        }

        /// <summary>
        /// 保存单据（包括新增和编辑）
        /// </summary>
        /// <param name="mstDTO">单据头数据传输对象</param>
        /// <param name="detDTOs">所有明细数据传输对象</param>
        /// <param name="addedDetDTOs">新添加明细数据传输对象</param>
        /// <param name="deletedDetDTOs">删除明细数据传输对象</param>
        /// <param name="updatedDetDTOs">修改明细数据传输对象</param>
        /// <param name="operId">操作员ID</param>
        /// <param name="operName">操作员名</param>
        /// <param name="branchNo">门店编号</param>
        /// <param name="branchName">门店名</param>
        /// <param name="err">错误消息</param>
        /// <param name="focus">焦点元素</param>
        /// <returns>单据头数据传输对象</returns>
        public override PFMasterDTO SaveSheet(PFMasterDTO mstDTO, List<PFDetailDTO> detDTOs, List<PFDetailDTO> addedDetDTOs, List<PFDetailDTO> deletedDetDTOs, List<PFDetailDTO> updatedDetDTOs, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            // These argument checks sit outside the try, so they throw to the caller instead of
            // being turned into err.
            if (mstDTO == null) throw new ArgumentNullException("mstDTO");
            if (detDTOs == null) throw new ArgumentNullException("detDTOs");
            if (string.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo)) throw new ArgumentNullException("branchNo");
            try
            {
                var validator = new PFValidator();
                // An empty sheet_no means the sheet has never been saved, so it takes the create
                // path; any other value edits the existing sheet.
                if (string.IsNullOrEmpty(mstDTO.sheet_no))  //新添
                {
                    var master = CreateNewMaster(mstDTO, operId, branchNo);
                    // Every detail is stamped with the sheet number just issued by
                    // CreateNewMaster.
                    var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d, true)).ToList();

                    using (var tran = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            //新增之前
                            BeforeNewSave(master, details, operId, branchNo);

                            // On the create path, validation runs inside the transaction after
                            // BeforeNewSave. Returning null here leaves the using block without
                            // Commit, so the transaction is disposed uncommitted.
                            if (!validator.ValidateBeforeNewSave(master, details, ref err, focus)) return null;

                            // Each step signals failure with false and a message in err, and the
                            // method returns null before Commit.
                            if (!SaveNew(master, details, operId, branchNo, ref err)) return null;

                            if (!AfterNewSave(master, details, operId, branchNo, ref err)) return null;

                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            tran.Rollback();
                            // The rethrown exception is caught by the outer handlers below: an
                            // OptimisticConcurrencyException gives the fixed message, and any
                            // other exception gives its own message.
                            throw ex;
                        }
                    }

                    // Runs only after a successful commit, so the DTO gets the stored sheet number
                    // and timestamp.
                    this.DealNewReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                else  //编辑
                {
                    var master = CreateUpdateMaster(mstDTO, operId, branchNo);
                    var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d, true)).ToList();
                    // A null change list stays null instead of becoming empty; SaveUpdate checks
                    // for both null and zero count.
                    var addedDetails = addedDetDTOs != null ? addedDetDTOs.Select(d => CreateDetail(master.sheet_no, d, true)).ToList() : null;
                    var deletedDetails = deletedDetDTOs != null ? deletedDetDTOs.Select(d => CreateDetail(master.sheet_no, d, true)).ToList() : null;
                    var updatedDetails = updatedDetDTOs != null ? updatedDetDTOs.Select(d => CreateDetail(master.sheet_no, d, true)).ToList() : null;

                    // On the edit path, validation runs before the transaction opens, so a
                    // rejected edit never begins one.
                    if (!validator.ValidateBeforeUpdateSave(master, details, addedDetails, updatedDetails, deletedDetails, ref err, focus)) return null;

                    using (var tran = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            //更新保存
                            if (!SaveUpdate(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err)) return null;

                            //保存后处理
                            if (!AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err)) return null;

                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            tran.Rollback();
                            throw ex;
                        }
                    }
                    this.DealUpdateReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }

                return mstDTO;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException)
            {
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 保存新单据
        /// </summary>
        /// <param name="master">单据表头</param>
        /// <param name="details">单据表身</param>
        /// <param name="operId">操作员Id</param>
        /// <param name="branchNo">机构编号</param>
        /// <param name="err">错误信息</param>
        /// <returns>成功与否</returns>
        protected bool SaveNew(t_pf_sheet_master master, List<t_pf_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Details are added and saved before the header. Any exception, from either save,
                // becomes err and false, so SaveSheet returns null without committing.
                if (details != null && details.Count > 0)
                {
                    Repository.Add(details);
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
        /// 保存单据明细新增记录后的处理
        /// </summary>
        /// <param name="master">单据表头</param>
        /// <param name="details">单据表身</param>
        /// <param name="operId">操作员Id</param>
        /// <param name="branchNo">机构编号</param>
        /// <param name="err">错误信息</param>
        /// <returns>成功与否</returns>
        protected virtual bool AfterNewSave(t_pf_sheet_master master, List<t_pf_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Audit rows are written by default. They are skipped when the branch row exists
                // and either its branch_header is not "0000" or its trade_type is "1". When no
                // branch row is found, they are still written.
                bool writeAuditRows = true;
                // The branch is looked up by the first four characters of branchNo. Example:
                // "00010203" looks up branch "0001".
                var tab = Repository.t_bd_branch_info.Where(m => m.branch_no == branchNo.Substring(0, 4)).Select(m => new { m.branch_header, m.trade_type }).FirstOrDefault();
                if (tab != null)
                {
                    if (tab.branch_header != "0000" || tab.trade_type == "1")
                    {
                        writeAuditRows = false;
                    }
                }

                if (writeAuditRows)
                {
                    //插入审核单据分表
                    var count = Repository.t_au_project_master.Where(m => m.sheet_id == master.trans_no && m.is_audited == "1").Select(m => m.real_cnt).FirstOrDefault();
                    if (count != null)
                    {
                        List<t_au_sheet_auditflow> aulist = new List<t_au_sheet_auditflow>();
                        // Creates one pending step per count, numbered from 1. Example: count 3
                        // gives au_id 1, 2 and 3, each with is_audited and is_pass "0". A count of
                        // 0 adds an empty list.
                        for (int i = 1; i <= count; i++)
                        {
                            t_au_sheet_auditflow au = new t_au_sheet_auditflow();
                            au.sheet_id = master.trans_no;
                            au.au_id = i;
                            au.sheet_no = master.sheet_no;
                            au.is_audited = "0";
                            au.is_pass = "0";
                            au.creator = master.oper_id;
                            au.create_date = master.oper_date;
                            aulist.Add(au);
                        }
                        Repository.Add(aulist);
                        Repository.Save();
                    }
                }


                var objset = this.Repository.Set<t_pf_sheet_master>();
                // Reads back the time_stamp stored in the database for the saved header, so the
                // value DealNewReturnMasterDTO returns matches the row.
                byte[] stamp = objset.Where(m1 => m1.sheet_no == master.sheet_no).Select(m1 => m1.time_stamp).FirstOrDefault();
                master.time_stamp = stamp;

                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 单据中的明细
        /// </summary>
        /// <param name="master">单据表头</param>
        /// <param name="details">单据表身</param>
        /// <param name="addedDetails">新添加单据明细</param>
        /// <param name="deletedDetails">删除单据明细</param>
        /// <param name="updatedDetails">更新单据明细</param>
        /// <param name="operId">操作员Id</param>
        /// <param name="branchNo">机构编号</param>
        /// <param name="err">错误信息</param>
        /// <returns>成功与否</returns>
        protected virtual bool SaveUpdate(t_pf_sheet_master master, List<t_pf_sheet_detail> details, List<t_pf_sheet_detail> addedDetails, List<t_pf_sheet_detail> deletedDetails, List<t_pf_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // BeforeUpdateSave runs first. Then deletes, adds and property updates to details are
            // saved one after another, and the header is saved last. Each Save runs inside the
            // transaction SaveSheet opened.
            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            if (deletedDetails != null && deletedDetails.Count > 0)
            {
                Repository.Remove(deletedDetails);
                Repository.Save();
            }

            if (addedDetails != null && addedDetails.Count > 0)
            {
                Repository.Add(addedDetails);
                Repository.Save();
            }

            if (updatedDetails != null && updatedDetails.Count > 0)
            {
                var detailProps = GetDetailUpdateProperties();
                // Only item_no, old_price and new_price are listed for detail rows, taken from
                // GetDetailUpdateProperties.
                Repository.UpdateProperties(updatedDetails, detailProps);
                Repository.Save();
            }

            var masterProps = GetMasterUpdateProperties();
            // The header uses the list from GetMasterUpdateProperties, so approve_flag, branch_no
            // and branch_flag set in CreateUpdateMaster are not in the listed columns.
            Repository.UpdateProperties(master, masterProps);
            Repository.Save();

            return true;
        }

        /// <summary>
        /// 获取更新单据主表的属性的列表
        /// </summary>
        /// <returns>属性列表</returns>
        protected override List<Expression<Func<t_pf_sheet_master, object>>> GetMasterUpdateProperties()
        {
            // The editable header columns: memo, supplier, branch list and the validity dates.
            // Sheet number, operator and approval fields are not in this list.
            var propertys = new List<Expression<Func<t_pf_sheet_master, object>>>();
            propertys.Add(e => e.memo);
            propertys.Add(e => e.supcust_no);
            propertys.Add(e => e.branch_list);
            propertys.Add(e => e.start_date);
            propertys.Add(e => e.end_date);
            return propertys;
        }

        /// <summary>
        /// 获取更新单据子表的属性的列表
        /// </summary>
        /// <returns>属性列表</returns>
        protected List<Expression<Func<t_pf_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // The editable detail columns. flow_id and row_id act as the row's keys and are not
            // updated.
            var propertys = new List<Expression<Func<t_pf_sheet_detail, object>>>();
            propertys.Add(e => e.item_no);
            propertys.Add(e => e.old_price);
            propertys.Add(e => e.new_price);
            return propertys;
        }

        /// <summary>
        /// 审核单据
        /// </summary>
        /// <param name="mstDTO">单据表头数据传输对象</param>
        /// <param name="detDTOs">明细数据传输对象</param>
        /// <param name="operId">操作员Id</param>
        /// <param name="operName">操作员名</param>
        /// <param name="branchNo">机构编号</param>
        /// <param name="branchName">机构名</param>
        /// <param name="err">错误信息</param>
        /// <param name="focus">焦点</param>
        /// <returns>成功与否</returns>
        public override PFMasterDTO ApproveSheet(PFMasterDTO mstDTO, List<PFDetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            // Checked outside the try, so a null or empty argument throws to the caller.
            if (mstDTO == null) throw new ArgumentNullException("mstDTO");
            if (detDTOs == null) throw new ArgumentNullException("detDTOs");
            if (string.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo)) throw new ArgumentNullException("branchNo");
            try
            {
                // The header carries the approval fields. Details are rebuilt from the DTOs for
                // the validator and the approval hooks only; they are not written here.
                var master = CreateApproveMaster(mstDTO, operId, branchNo);
                var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d, true)).ToList();

                var validator = new PFValidator();
                // Validation runs before the transaction opens. A rejection returns null with err
                // filled by the validator.
                if (!validator.ValidateBeforeApprove(master, details, ref err, focus)) return null;

                using (var tran = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        // BeforeApprove can stop the approval by returning false. The using block
                        // then ends without Commit.
                        if (!BeforeApprove(master, details, operId, branchNo, ref err)) return null;

                        var masterProps = GetMasterApproveProperties();
                        // Writes only approve_flag, confirm_man and work_date, as listed by
                        // GetMasterApproveProperties.
                        Repository.UpdateProperties(master, masterProps);
                        Repository.Save();

                        if (!AfterApprove(master, details, operId, branchNo, ref err)) return null;

                        tran.Commit();
                    }
                    catch (System.Data.Entity.Core.OptimisticConcurrencyException)
                    {
                        // The inner handlers roll back and set err. The outer handlers below catch
                        // exceptions raised before the transaction opens, such as those from
                        // CreateApproveMaster, CreateDetail or the validator.
                        tran.Rollback();
                        err = "此单据已被其它用户修改，请重新打开！";
                        return null;
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        err = ex.Message;
                        return null;
                    }
                }

                // Runs only after a successful commit.
                this.DealApproveReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);

                return mstDTO;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException)
            {
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 获取更新单据主表属性列表
        /// </summary>
        /// <returns>单据主表属性列表</returns>
        protected override List<Expression<Func<t_pf_sheet_master, object>>> GetMasterApproveProperties()
        {
            // The three approval columns that ApproveSheet writes.
            var propertys = new List<Expression<Func<t_pf_sheet_master, object>>>();
            propertys.Add(e => e.approve_flag);
            propertys.Add(e => e.confirm_man);
            propertys.Add(e => e.work_date);

            return propertys;
        }

        /// <summary>
        /// 冲红单据
        /// </summary>
        /// <param name="mstDTO">单据表头数据传输对象</param>
        /// <param name="detDTOs">明细数据传输对象</param>
        /// <param name="operId">操作员Id</param>
        /// <param name="operName">操作员名</param>
        /// <param name="branchNo">机构编号</param>
        /// <param name="branchName">机构名</param>
        /// <param name="err">错误信息</param>
        /// <returns>成功与否</returns>
        public override PFMasterDTO StopSheet(PFMasterDTO mstDTO, List<PFDetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            if (mstDTO == null) throw new ArgumentNullException("mstDTO");
            if (detDTOs == null) throw new ArgumentNullException("detDTOs");
            if (string.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo)) throw new ArgumentNullException("branchNo");
            try
            {
                var master = CreateStopMaster(mstDTO, operId, branchNo);
                var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d, true)).ToList();

                var validator = new PFValidator();

                using (var tran = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        // Unlike approval, stop validation runs inside the open transaction. A
                        // rejection returns null and leaves the transaction uncommitted.
                        if (!validator.ValidateBeforeStop(master, details, ref err)) return null;

                        BeforeStop(master, details, operId, branchNo);

                        var masterProps = GetMasterStopProperties();
                        // Only approve_flag and order_status are written, per
                        // GetMasterStopProperties.
                        Repository.UpdateProperties(master, masterProps);

                        Repository.Save();
                        tran.Commit();

                        // AfterStop and DealStopReturnMasterDTO run after Commit, so the stop is
                        // already stored when they start.
                        AfterStop(master, details, operId, branchNo);

                        DealStopReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);

                        return mstDTO;
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        err = ex.Message;
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 创建冲红单据表头记录
        /// </summary>
        /// <param name="dto">单据头DTO</param>
        /// <param name="operId">操作员ID</param>
        /// <param name="branchNo">门店编号</param>
        /// <returns>单据头表记录</returns>
        protected override t_pf_sheet_master CreateStopMaster(PFMasterDTO dto, string operId, string branchNo)
        {
            // Returns null for a null DTO. StopSheet checks mstDTO before calling.
            if (dto == null) return null;

            t_pf_sheet_master master = new t_pf_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.supcust_no = dto.sup_no;
            master.time_stamp = dto.time_stamp;
            // The stopped state is recorded as the literal "3" in approve_flag, together with
            // OrderStatus.Stop in order_status.
            master.approve_flag = "3";
            master.order_status = OrderStatus.Stop;

            return master;
        }

        /// <summary>
        /// 获取冲红单据主表属性列表
        /// </summary>
        /// <returns>单据主表属性列表</returns>
        protected override List<Expression<Func<t_pf_sheet_master, object>>> GetMasterStopProperties()
        {
            // The two columns StopSheet writes; the dates, supplier and other header fields are
            // left as they are.
            var propertys = new List<Expression<Func<t_pf_sheet_master, object>>>();
            propertys.Add(e => e.approve_flag);
            propertys.Add(e => e.order_status);

            return propertys;
        }

        #endregion
    }
}
