using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Common;
using System.Data;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 门店进货申请应用服务
    /// </summary>
    public class TCAppService : BaseBusinessAppService<TCMasterDTO, TCDetailDTO, TCOrderDTO, TCItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
       
        /// <summary>
        /// Both services are created for each instance of this class.
        /// </summary>
        private IDOSetting _doSetSrv = new DOSetting();
        private ISheetNoService _sheetNoSrv = new SheetNoService();
        /// <summary>
        /// 构造函数
        /// </summary>
        public TCAppService()
            : base(new TCValidator())
        {
        }

        /// <summary>
        /// 单据校验服务
        /// </summary>
        protected virtual ITCValidator Validator
        {
            get
            {
                // as returns null instead of throwing when SheetValidator does not implement
                // ITCValidator.
                return this.SheetValidator as ITCValidator;
            }
        }
        #region 实现父类

        /// <summary>
        /// 创建单据主表实体对象
        /// </summary>
        /// <param name="dto">系统提供的单据主表DTO对象</param>
        /// <param name="operId">系统提供的当前操作员编号</param>
        /// <param name="branchNo">系统提供的当前机构编号</param>
        /// <returns>单据主表实体对象</returns>
        protected override t_im_sheet_master CreateNewMaster(TCMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields no entity rather than an exception.
            if (dto == null)
            {
                return null;
            }
            return new t_im_sheet_master
            {
                branch_no = dto.branch_no,
                order_man = dto.order_man,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                d_branch_no = dto.d_branch_no,
                oper_date = DateTime.Now,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                voucher_no = dto.voucher_no,
                sheet_no = _sheetNoSrv.GetSheetNo("TC", branchNo),
                branch_flag = branchNo,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
                db_no = "-",
                trans_no = "TC",
            };
        }

        /// <summary>
        /// 创建单据修改后的主表实体对象
        /// </summary>
        /// <param name="dto">系统提供的单据主表DTO对象</param>
        /// <param name="operId">系统提供的当前操作员编号</param>
        /// <param name="branchNo">系统提供的当前机构编号</param>
        /// <returns>单据修改后的主表实体对象</returns>
        protected override t_im_sheet_master CreateUpdateMaster(TCMasterDTO dto, string operId, string branchNo)
        {
            return new t_im_sheet_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                d_branch_no = dto.d_branch_no,
                voucher_no = dto.voucher_no,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
            };
        }

        /// <summary>
        /// 完成返回主表的DTO对象（用于Save/Amend方法相关的调用）
        /// </summary>
        /// <param name="mstDTO">返回前端的单据主表DTO对象</param>
        /// <param name="master">数据库保存后的主表实体对象</param>
        /// <param name="operId">当前操作员编号</param>
        /// <param name="operName">当前操作员名称</param>
        /// <param name="branchNo">当前机构编号</param>
        /// <param name="branchName">当前机构名称</param>
        protected override void DealNewReturnMasterDTO(TCMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            //单据号
            mstDTO.sheet_no = master.sheet_no;
            //操作员编号
            mstDTO.oper_id = operId;
            //操作员名称
            mstDTO.oper_name = operName;
            //时间戳
            mstDTO.time_stamp = master.time_stamp;
            //单据金额
            mstDTO.sheet_amt = master.sheet_amt;
            //打印次数
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 完成修改后返回主表的DTO对象（用于Amend方法相关的调用）
        /// </summary>
        /// <param name="mstDTO">修改后返回前端的单据主表DTO对象</param>
        /// <param name="master">数据库保存后的主表实体对象</param>
        /// <param name="operId">当前操作员编号</param>
        /// <param name="operName">当前操作员名称</param>
        /// <param name="branchNo">当前机构编号</param>
        /// <param name="branchName">当前机构名称</param>
        protected override void DealUpdateReturnMasterDTO(TCMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            //修单人
            mstDTO.modify_name = operName;
            //时间戳
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 创建单据明细实体对象
        /// </summary>
        /// <param name="sheetNo">单据号</param>
        /// <param name="dto">系统提供的单据明细DTO对象，该DTO中包含了服务规约要求的数据项</param>
        /// <returns>单据明细实体对象</returns>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, TCDetailDTO dto)
        {
            // order_qty always starts at 0 for a new row, and the DTO's price is stored as
            // valid_price.
            return new t_im_sheet_detail()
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
                valid_price = dto.price,
            };
        }

        /// <summary>
        /// 获取单据主表需要修改的字段。系统提供的实现逻辑详见基类的注释。
        /// </summary>
        /// <returns>单据主表需要修改的字段集合。</returns>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            // These are the master fields marked for update on edit. d_branch_no and approve_flag
            // are set in CreateUpdateMaster but are not among them.
            List<Expression<Func<t_im_sheet_master, object>>> expressions = new List<Expression<Func<t_im_sheet_master, object>>>();
            expressions.Add(e => e.branch_no);
            expressions.Add(e => e.memo);
            expressions.Add(e => e.order_man);
            expressions.Add(e => e.sheet_amt);
            expressions.Add(e => e.supcust_no);
            expressions.Add(e=>e.pay_date);
            expressions.Add(e=>e.work_date);
            expressions.Add(e => e.sheet_amt);
            expressions.Add(e => e.voucher_no);
            expressions.Add(e => e.sale_way);
          
            return expressions;
        }

        /// <summary>
        /// 获取单据明细需要修改的字段。系统提供的实现逻辑详见基类的注释。
        /// </summary>
        /// <returns>单据明细需要修改的字段集合。</returns>
        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // These are the detail fields marked for update on edit; flow_id and row_id are not
            // among them.
            List<Expression<Func<t_im_sheet_detail, object>>> expressions = new List<Expression<Func<t_im_sheet_detail, object>>>();
            expressions.Add(e => e.item_no);
            expressions.Add(e => e.large_qty);
            expressions.Add(e => e.memo);
            expressions.Add(e => e.order_qty);
            expressions.Add(e => e.orgi_price);
            expressions.Add(e => e.produce_date);
            expressions.Add(e => e.real_qty);
            expressions.Add(e => e.sale_price);
            expressions.Add(e => e.sheet_no);
            expressions.Add(e => e.sub_amt);
            expressions.Add(e => e.valid_date);
            expressions.Add(e => e.tax);
            expressions.Add(e => e.valid_price);
            expressions.Add(e => e.item_barcode);
           
            return expressions;
        }

        /// <summary>
        /// 按单据保存后进行后续操作
        /// <para>主要用于进行单据审核后的库存重算区域库存汇总等逻辑</para>
        /// </summary>
        /// <param name="master">单据主体信息实体类</param>
        /// <param name="details">单据明细信息列表</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">机构编号</param>
        /// <param name="err">返回的错误信息</param>
        /// <returns>操作是否成功</returns>
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// 按单据更新后进行后续操作
        /// <para>主要用于进行单据审核后的库存重算区域库存汇总等逻辑</para>
        /// </summary>
        /// <param name="master">单据主体信息实体类</param>
        /// <param name="details">单据明细信息列表</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">机构编号</param>
        /// <param name="err">返回的错误信息</param>
        /// <returns>操作是否成功</returns>
        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// 创建单据审核时修改的主表实体对象
        /// <para>由于目前的审核功能都是操作一个单据，因此主表用实体对象即可。若有特殊情况可进一步修改接口。</para>
        /// </summary>
        /// <param name="dto">系统提供的单据主表DTO对象</param>
        /// <param name="operId">系统提供的当前操作员编号</param>
        /// <param name="branchNo">系统提供的当前机构编号</param>
        /// <returns>单据主表实体对象</returns>
        protected override t_im_sheet_master CreateApproveMaster(TCMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            // Stamps the approver with the operator id and the time with the server clock.
            return new t_im_sheet_master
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
        }

        /// <summary>
        /// 完成审核后返回主表的DTO对象（用于Approve方法相关的调用）
        /// </summary>
        /// <param name="mstDTO">审核后返回前端的单据主表DTO对象</param>
        /// <param name="master">数据库保存后的主表实体对象</param>
        /// <param name="operId">当前操作员编号</param>
        /// <param name="operName">当前操作员名称</param>
        /// <param name="branchNo">当前机构编号</param>
        /// <param name="branchName">当前机构名称</param>
        protected override void DealApproveReturnMasterDTO(TCMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // confirm_man carries the operator id and confirm_manName the name; the time stamp
            // comes from the saved entity.
            mstDTO.work_date = master.work_date;
            //审核人填审核人编号，审核人名称
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            //是否审核成功
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// 获取单据主表中审核时需要修改的字段。系统提供的实现逻辑详见基类的注释。
        /// </summary>
        /// <returns>单据主表需要修改的字段集合。</returns>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            // Only these three fields are written on approval. The other values set in
            // CreateApproveMaster are not in this list.
            List<Expression<Func<t_im_sheet_master, object>>> expressions = new List<Expression<Func<t_im_sheet_master, object>>>();
            //审核标志
            expressions.Add(e => e.approve_flag);
            //审核人
            expressions.Add(e => e.confirm_man);
            //工作日期
            expressions.Add(e => e.work_date);

            return expressions;
        }

        /// <summary>
        /// 审核前的处理，若返回false，则中止审核
        /// <para>调用前，已经加锁，已开启事务，如果失败要记得Rollback</para>
        /// </summary>
        /// <param name="master">单据主体信息实体类</param>
        /// <param name="details">单据明细信息列表</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">机构编号</param>
        /// <param name="err">异常信息</param>
        /// <returns>操作是否成功</returns>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // ToList takes a snapshot, so removing rows from details inside the loop does not
                // disturb the enumeration. A deferred Where over details would throw
                // InvalidOperationException once the list changed.
                var lstZero = details.Where(x => x.real_qty == 0).ToList();
                //修改主表之前，把明细中不符合要求的删除
                if (lstZero != null && lstZero.Count > 0)
                {
                    foreach (var d in lstZero)
                    {
                        details.Remove(d);
                    }
                    // If every row had a zero quantity the sheet would be approved with no rows,
                    // so approval stops here with an error.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    // The zero rows are passed in as the deleted set. They are validated and then
                    // removed from the stored sheet before approval goes on, and a failure in
                    // either step stops the approval.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, lstZero, ref err))
                    {
                        return false;
                    }

                  
                    if (!SaveUpdate(master, details, null, lstZero, null, operId, branchNo, ref err))
                    {
                        return false;
                    }

                }

               
              
                // The base approval then runs on the trimmed list. When no row has a zero
                // quantity, nothing is saved here first.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception becomes the error text and a false result, so the caller sees a
                // failed approval rather than an exception.
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 审核后完成其他处理
        /// </summary>
        /// <param name="master">单据主体信息实体类</param>
        /// <param name="details">单据明细信息列表</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">机构编号</param>
        /// <param name="err">异常信息</param>
        /// <returns>审核后的其他处理是否成功</returns>
        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        private t_im_sheet_master CreateQuickDI(t_im_sheet_master master)
        {
            return new t_im_sheet_master()
           {
               voucher_no = master.sheet_no,
           };
        }
        #endregion

        #region 覆盖基类抽象方法

        /// <summary>
        /// 通过单据实体对象来获取对应的单据DTO对象
        /// </summary>
        /// <param name="master">单据实体对象</param>
        /// <returns>单据DTO对象</returns>
        protected override TCMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            return new TCMasterDTO();
        }

        /// <summary>
        /// 通过单据号来获取单据实体列表
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // The query runs at once, and a sheet with no rows gives an empty list.
            return Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        /// <summary>
        /// 更新查询结果价格相关信息
        /// </summary>
        /// <param name="obj">参考信息DTO</param>
        /// <param name="loginBranchNo">登录机构</param>
        /// <param name="queryParams">查询条件</param>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing key gives an empty branch number. The price and sale price are overwritten
            // only when a lookup returns an entry, and then the first entry is used.
            var toBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : string.Empty;
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : string.Empty;
            var result = GetSchemePrice(new List<string> { obj.item_no }, toBranchNo, dBranchNo, loginBranchNo);
            if (result.Any())
            {
                obj.price = result.First().price;
            }
            var salePrice = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");
            if (salePrice.Any())
            {
                obj.sale_price = salePrice.First().price;
            }
        }

        /// <summary>
        /// 更新查询结果库存相关信息
        /// </summary>
        /// <param name="obj">参考信息DTO</param>
        /// <param name="loginBranchNo">登录机构</param>
        /// <param name="queryParams">查询条件</param>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var toBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : string.Empty;
            var fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : string.Empty;
            // stock_qty is the stock of the requesting branch ("branchNo"), and other_stock is
            // that of "fromBranchNo". A missing key looks up an empty branch number.
            obj.stock_qty = getBranchStockQty(obj.item_no, toBranchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, fromBranchNo);
        }
        /// <summary>
     /// 通过价格政策获取调入机构商品价格
     /// </summary>
     /// <param name="toBranchNo"></param>
     /// <param name="fromBranchNo"></param>
     /// <param name="queryParams"></param>
     /// <param name="itemNos"></param>
     /// <returns></returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // queryParams must hold "loginBranchNo" as a string. A missing key throws
            // KeyNotFoundException, and a value of another type throws InvalidCastException.
            string curOperId = (string)queryParams["loginBranchNo"];
            List<PriceDTO> result= base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, curOperId);

            return result;
        }
        /// <summary>
        /// 获取表尾
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override List<TCDetailDTO> GetFooterDTO(List<TCDetailDTO> details)
        {
            // Always returns exactly one row labelled "合计". Null fields count as zero, so rows
            // with large_qty 2 and null give a total of 2.
            List<TCDetailDTO> dtoList = new List<TCDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal largeQty = 0;
                decimal realQty = 0;
                decimal subAmt = 0;
                decimal saleTotal = 0;
                decimal taxAmt = 0;
                foreach (var item in details)
                {

                    largeQty += item.large_qty ?? 0;
                    realQty += item.real_qty ?? 0;
                    subAmt += item.sub_amt ?? 0;
                    saleTotal += item.sale_total ?? 0;
                    taxAmt += item.tax_amt ?? 0;
                }
                var footer = new TCDetailDTO()
                {
                    item_no = "合计",
                    large_qty = largeQty,
                    real_qty = realQty,
                    sub_amt = subAmt,
                    sale_total = saleTotal,
                    tax_amt = taxAmt
                };
                dtoList.Add(footer);
            }
            // The list is still empty only when details was null or empty; the footer row then
            // carries just the label.
            if (dtoList.Count == 0)
            {
                var footer = new TCDetailDTO()
                {
                    item_no = "合计"
                };
                dtoList.Add(footer);
            }
            return dtoList;
        }
        #endregion

        #region QueryItems方法有关

        /// <summary>
        /// 按照不同情况返回订单处理查询商品时的where子句
        /// </summary>
        /// <param name="dicQueryParams">服务规约规定的表十九参数</param>
        /// <returns>返回EntityFramework的where表达式列表</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {

            return CreateBaseWhereExpr(dicQueryParams);

        }

        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Only the first price entry of each lookup is used, and a field is left as it is when
            // its lookup is empty.
            var toBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : string.Empty;
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : string.Empty;
            var itemPriceList = GetSchemePrice(new List<string> { item.item_no }, dBranchNo, toBranchNo, curBranchNo);
            var salePriceList = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            if (itemPriceList.Any())
            {
                item.scheme_price = itemPriceList.First().price;
            }

            if (salePriceList.Any())
            {
                item.sale_price = salePriceList.First().price;
            }
        }

        /// <summary>
        /// 按照不同情况返回订单采购扫描商品时的where子句
        ///<para>返回值类型List中每个where子句中表达式应该逻辑与，不同项之间逻辑或</para>
        /// </summary>
        /// <param name="dicQueryParams">服务规约规定的表十九参数</param>
        /// <returns>返回EntityFramework的where表达式列表</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 按照不同情况返回订单采购查询商品时的where子句，返回值规约参考CreateScanWhereExpr
        /// </summary>
        /// <param name="dicQueryParams">服务规约规定的表十九参数</param>
        /// <returns>返回EntityFramework的where表达式列表</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 补全明细的进货价和售价
        /// </summary>
        /// <param name="items">明细列表</param>
        /// <param name="stockNo">仓库机构</param>
        /// <param name="queryParams">查询条件</param>
        /// <param name="curOperId">当前操作员</param>
        /// <param name="curBranchNo">当前机构</param>
        public override void CompletePriceInfo(List<TCDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var itemNos = items.Select(p => p.item_no).ToList();
            var toBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : string.Empty;
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : string.Empty;
            var priceLst = GetSchemePrice(itemNos, dBranchNo, toBranchNo, curBranchNo);
            var salePriceLst = getItemPriceBase(itemNos, stockNo, "2");

            items.ForEach(p =>
            {
                // Every item number must appear in both price lists, because First throws
                // InvalidOperationException when one is missing. When an item has several entries,
                // the first one is used.
                p.price = priceLst.First(s => s.item_no == p.item_no).price;
                p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
            });
        }

        #endregion

        #region ImportData和QueryItems使用同一where子句

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        #endregion

        #region 私有方法

        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> exprs = new List<Expression<Func<InnerItemInfo, bool>>>();
            // Shared by item entry, scan, item selection and import, so a change here alters all
            // four lookups.
            exprs.Add(t => t.try_flag == "1");
            exprs.Add(t => t.combine_sta != "1");
            return exprs;
        }

        public bool TransApprArea
        {
            get
            {
                // Each read asks the settings service again; nothing is cached here.
                return _doSetSrv.TransApprArea();
            }
        }
        public bool TransApprHQ
        {
            get
            {
                return _doSetSrv.TransApprHQ();
            }
        }
        public bool DcmInOut
        {
            get
            {
                return _doSetSrv.DcmInOut();
            }
        }
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Drops items with sale_flag "2", which are reported elsewhere as discontinued, and
            // combine_sta "1", which are reported as bundles.
            items = items.Where(e => e.sale_flag != "2");
            items = items.Where(e => e.combine_sta != "1");
            return items;
        }
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Reassigning the parameter builds a new query, so the caller's query is not filtered.
            // Each item is reported under one heading only, checked in the order discontinued,
            // bundle, not trial.
            items = items.Where(e => e.sale_flag == "2" || e.combine_sta == "1"||e.try_flag!="1");
            List<InnerItemInfo> invalidItems = items.ToList();

            if (invalidItems.Count > 0)
            {
                string cmdMsg = string.Empty;
                string discMsg = string.Empty;
                string tryMsg = string.Empty;
                string saleMsg = string.Empty;
                msg = string.Empty;
                foreach (InnerItemInfo iteminfo in invalidItems)
                {
                    if (iteminfo.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(saleMsg))
                        {
                            saleMsg = "<br>已淘汰：";
                        }
                        saleMsg += "" + iteminfo.item_no + ",";
                        continue;
                    }
                    if (iteminfo.combine_sta == "1")
                    {
                        if (string.IsNullOrWhiteSpace(cmdMsg))
                        {
                            cmdMsg = "<br>捆绑商品：";
                        }
                        cmdMsg += "" + iteminfo.item_no + ",";
                        continue;
                    }
                    if (iteminfo.try_flag != "1")
                    {
                        if (string.IsNullOrWhiteSpace(tryMsg))
                        {
                            tryMsg = "<br>非试用商品：";
                        }
                        tryMsg += "" + iteminfo.item_no + ",";
                        continue;

                    }
                }
                // Headings are emitted in the order bundle, not trial, discontinued, each with its
                // trailing comma cut and "。" appended. Item A discontinued and item B a bundle
                // give "<br>捆绑商品：B。<br>已淘汰：A。".
                if (!string.IsNullOrWhiteSpace(cmdMsg))
                {
                    cmdMsg = cmdMsg.Substring(0, cmdMsg.Length - 1);
                    msg += cmdMsg + "。";
                }
                if (!string.IsNullOrWhiteSpace(discMsg))
                {
                    discMsg = discMsg.Substring(0, discMsg.Length - 1);
                    msg += discMsg + "。";
                }
                if (!string.IsNullOrWhiteSpace(tryMsg))
                {
                    tryMsg = tryMsg.Substring(0, tryMsg.Length - 1);
                    msg += tryMsg + "。";
                }
                if (!string.IsNullOrWhiteSpace(saleMsg))
                {
                    saleMsg = saleMsg.Substring(0, saleMsg.Length - 1);
                    msg += saleMsg + "。";
                }
            }
            else
            {
                msg = string.Empty;
            }

            // Always returns true. Invalid items are reported only through msg, which is empty
            // when none are found.
            return true;
        }

        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            // A null list is treated as empty and reported as not found. The specific stock and
            // discontinued messages apply only to a single hit; with several hits the invalid ones
            // are dropped without a message.
            List<InnerItemInfo> results = items ?? new List<InnerItemInfo>();
            if (results.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (results.Count == 1)
            {
                InnerItemInfo iteminfo = results.First();
                if (iteminfo.item_stock != "1" && iteminfo.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生业务！", itemNo);
                    return 0;
                }
                if (iteminfo.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
                

            }


            // Returns the number of usable items, or 0 with msg set. For example, three hits with
            // one discontinued return 2.
            validItems = results.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();

            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Only stock-managed items that are not discontinued pass.
            return items.Where(e => e.sale_flag != "2" && e.item_stock == "1" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
        }
        /// <summary>
        /// 校验商品方法在此做重写，因为判断的条件加了促销，不可以下单，促销商品报错去掉
        /// </summary>
        /// <param name="item"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // Checks run in this order and stop at the first failure. An item that is both not
            // stock-managed and discontinued therefore reports the stock message.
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

        protected override List<TCItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var result = from item in items
                         select new TCItemDTO()
                         {
                             item_no = item.item_no,
                             item_name = item.item_name,
                             item_rem = item.item_rem,
                             item_supcust = item.item_supcust,
                             item_subno = item.item_subno,
                             item_size = item.item_size,
                             spec = item.purchase_spec,
                             tax = item.purchase_tax,
                             unit_no = item.unit_no,
                             pro_code1 = item.pro_code1,
                             pro_code2 = item.pro_code2,
                             pro_code3 = item.pro_code3,
                             pro_code4 = item.pro_code4,
                             pro_code5 = item.pro_code5,
                             pro_code6 = item.pro_code6,
                             stock_type = item.stock_type,
                             price = item.scheme_price,
                             cost_price = item.avg_cost,
                             sale_price = item.sale_price,
                             stock_qty=item.stock_qty
                         };
            // ToList runs the projection through the query provider, so the mapping must stay
            // translatable to SQL. A method call inside it would fail at run time under Entity
            // Framework.
            return result.ToList();
        }
        protected override TCItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            TCItemDTO result =new TCItemDTO {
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
                stock_type = item.stock_type,
                price = item.scheme_price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                stock_qty = item.stock_qty
            };
            return result;
        }
        protected override List<TCDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // New rows start with zero quantities and amounts, so they add nothing to the footer
            // until a quantity is entered.
            var result = from item in items
                         select new TCDetailDTO()
                         {
                             item_no = item.item_no,
                             item_name = item.item_name,
                             item_subno = item.item_subno,
                             item_supcust = item.item_supcust,
                             item_rem = item.item_rem,
                             item_size = item.item_size,
                             spec = item.purchase_spec,
                             tax = item.purchase_tax,
                             unit_no = item.unit_no,
                             item_price = item.item_price,
                             pro_code1 = item.pro_code1,
                             pro_code2 = item.pro_code2,
                             pro_code3 = item.pro_code3,
                             pro_code4 = item.pro_code4,
                             pro_code5 = item.pro_code5,
                             pro_code6 = item.pro_code6,
                             large_qty = 0,
                             real_qty = 0,
                             sale_price = item.sale_price,
                             price = item.scheme_price,
                             cost_price = item.avg_cost,
                             sub_amt = 0,
                             sale_total=0,
                             tax_amt=0,
                             memo = ""
                         };
            return result.ToList();
        }
        protected override TCDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            TCDetailDTO result = new TCDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                product_area = item.product_area,
                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.scheme_price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = ""
            };
            return result;
        }

        /// <summary>
        /// 刷新扫描订单明细DTO
        /// </summary>
        /// <param name="d">扫描订单明细DTO</param>
        protected override void RefreshScanDetailDTO(TCDetailDTO d)
        {
            // A null spec counts as 1, so large_qty then equals real_qty. For example, real_qty 24
            // with spec 12 gives 2. A spec of zero throws DivideByZeroException.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // tax is treated as a rate already included in sub_amt, so this takes the tax part out
            // of it. For example, sub_amt 113 with tax 0.13 gives 113 × 0.13 / 1.13 = 13. A null
            // tax gives 0.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            var total = d.sale_total.GetValueOrDefault(0);
            // This is the margin on the sale total: sale_total 100 and sub_amt 80 give 0.2. A zero
            // sale total divides by 1 instead of throwing, which makes the rate equal to minus
            // sub_amt.
            d.avg_rate = (total - d.sub_amt.GetValueOrDefault(0)) / (total == 0 ? 1 : total);
        }

        protected override void RefreshItemDTO(TCItemDTO d)
        {
            // Uses the same formulas as RefreshScanDetailDTO, applied to an item DTO.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            decimal total = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (total - d.sub_amt.GetValueOrDefault(0)) / (total == 0 ? 1 : total);
        }


        /// <summary>
        /// 刷新导入订单明细DTO
        /// </summary>
        /// <param name="d">导入订单明细DTO</param>
        protected override void RefreshImportDetailDTO(TCDetailDTO d)
        {
            // Uses the same formulas as RefreshScanDetailDTO.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            decimal total = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (total - d.sub_amt.GetValueOrDefault(0)) / (total == 0 ? 1 : total);
        }

        /// <summary>
        /// 刷新导入订单明细DTO
        /// </summary>
        /// <param name="d">导入订单明细DTO</param>
        /// <param name="columnMaps">对照表</param>
        /// <param name="importData">导入数据</param>
        protected override void RefreshImportDetailDTO(TCDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Only the five listed destination columns are read from the row. Any other map entry
            // is ignored and the DTO keeps its value for it.
            foreach (ImportColumnMap map in columnMaps)
            {
                switch (map.dest)
                {
                    case "real_qty":
                        d.real_qty = importData[map.source].TryDec();
                        break;
                    case "price":
                        d.price =  importData[map.source].TryDec();
                        break;
                    case "item_barcode":
                        d.item_barcode = importData[map.source].TryStr();
                        break;
                    case "produce_date":
                        d.produce_date = importData[map.source].TryDateTime();
                        break;
                    case "valid_date":
                        d.valid_date = importData[map.source].TryDateTime();
                        break;

                }
            }

            // The derived amounts are computed after the mapping so they use the imported quantity
            // and price. Moving this above the loop would leave them based on the values the DTO
            // had before import.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            var total = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (total - d.sub_amt.GetValueOrDefault(0)) / (total == 0 ? 1 : total);
        }

        /// <summary>
        /// 获取中转门店（商品）
        /// </summary>
        /// <param name="logingBranch">登录门店</param>
        /// <param name="loginTradeType">登录门店的交易类型</param>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="currentOperId">操作员Id</param>
        /// <returns></returns>
        public virtual BranchDTO GetCurrentTryStock(string logingBranch, string loginTradeType, bool isArea, string areaNo,string currentOperId)
        {
            CommonAppService srv = new CommonAppService();
            int num;
            //返回单个门店
            List<BranchDTO> listBranch = srv.QueryBranches(logingBranch, loginTradeType, isArea, areaNo, string.Empty, "6", "8", string.Empty, null, null, out num,currentOperId);
            // Only the first matching branch is used. When none matches, an empty BranchDTO comes
            // back, never null, so callers must check its fields.
            if (listBranch.Count > 0)
            {
                return listBranch[0];
            }
            return new BranchDTO();

        }
        #endregion

       
    }
}
