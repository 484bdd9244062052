using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 商品业务单据基类：终止单据、调入调出门店、单据号列表、导出与打印
    /// </summary>
    public partial class BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
    {
        #region 修改明细

        /// <summary>修改的明细是否与原明细不同（默认比较全部同名属性）</summary>
        protected virtual bool CheckSheetDetailChange(TDetail originModel, TDetail model)
        {
            return typeof(TDetail).GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Any(p => !Equals(p.GetValue(originModel, null), p.GetValue(model, null)));
        }

        /// <summary>把修改写到原明细上（默认全部属性）</summary>
        protected virtual TDetail CreateUpdateDetail(TDetail originModel, TDetail model)
        {
            CopyProperties(model, originModel);
            return originModel;
        }

        /// <summary>
        /// 写入修改：原明细中有变化的行按 CreateUpdateDetail 更新，删除、新增的行照写
        /// </summary>
        protected override bool SaveUpdate(TMaster master, List<TDetail> details, List<TDetail> addedDetails, List<TDetail> deletedDetails,
            List<TDetail> updatedDetails, string operId, string branchNo, ref string err)
        {
            if (updatedDetails != null && updatedDetails.Count > 0)
            {
                string sheetNo = GetString(master, "sheet_no");
                List<TDetail> origins = Repository.Set<TDetail>().Where(SheetNoEquals<TDetail>(sheetNo)).ToList();
                foreach (TDetail model in updatedDetails)
                {
                    TDetail origin = origins.FirstOrDefault(o => Equals(GetValue(o, "flow_id"), GetValue(model, "flow_id")));
                    if (origin != null && CheckSheetDetailChange(origin, model))
                    {
                        CreateUpdateDetail(origin, model);
                    }
                }
                // 修改已写到被跟踪的原明细上，保存时一并写入
                updatedDetails = new List<TDetail>();
            }
            return base.SaveUpdate(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        private static object GetValue(object obj, string property)
        {
            var p = obj.GetType().GetProperty(property);
            return p == null ? null : p.GetValue(obj, null);
        }

        #endregion

        #region 终止单据

        protected virtual TMaster CreateStopMaster(TMasterDTO dto, string operId, string branchNo)
        {
            TMaster master = MapTo<TMaster>(dto);
            SetValue(master, "order_status", OrderStatus.Stop);
            return master;
        }

        /// <summary>终止时写入的主表列（默认 order_status）</summary>
        protected virtual List<Expression<Func<TMaster, object>>> GetMasterStopProperties()
        {
            return typeof(TMaster).GetProperty("order_status") == null
                ? new List<Expression<Func<TMaster, object>>>()
                : new List<Expression<Func<TMaster, object>>> { PropertyExpression<TMaster>("order_status") };
        }

        protected virtual void DealStopReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName)
        {
            CopyProperties(master, mstDTO);
        }

        protected virtual void BeforeStop(TMaster master, List<TDetail> details, string operId, string branchNo)
        {
        }

        protected virtual void AfterStop(TMaster master, List<TDetail> details, string operId, string branchNo)
        {
        }

        /// <summary>
        /// 终止已审核的单据：不存在或未审核时返回 null，err 为原因
        /// </summary>
        public virtual TMasterDTO StopSheet(TMasterDTO masterDTO, List<TDetailDTO> detailDTOs, string operId, string operName, string branchNo,
            string branchName, ref string err)
        {
            if (masterDTO == null)
            {
                throw new ArgumentNullException("masterDTO");
            }
            TMaster origin = FindMaster(masterDTO.sheet_no);
            if (origin == null)
            {
                err = string.Format(Message.SheetNoNotExist, masterDTO.sheet_no);
                return null;
            }
            if (GetString(origin, "approve_flag") != ApproveFlag.Approved || GetString(origin, "order_status") == OrderStatus.Stop)
            {
                err = string.Format(Message.SheetNoIsOkDisable, masterDTO.sheet_no);
                return null;
            }
            Repository.Entry(origin).State = System.Data.Entity.EntityState.Detached;
            TMaster master = CreateStopMaster(masterDTO, operId, branchNo);
            List<TDetail> details = (detailDTOs ?? new List<TDetailDTO>()).Select(d => CreateDetail(masterDTO.sheet_no, d)).ToList();
            if (!BusinessValidator.ValidateBeforeStop(master, details, ref err))
            {
                return null;
            }
            if (!InTransaction(ref err, (ref string e) =>
            {
                BeforeStop(master, details, operId, branchNo);
                UpdateEntity(master, GetMasterStopProperties());
                Repository.Save();
                AfterStop(master, details, operId, branchNo);
                return true;
            }))
            {
                return null;
            }
            DealStopReturnMasterDTO(masterDTO, master, operId, operName, branchNo, branchName);
            return masterDTO;
        }

        /// <summary>批量终止，遇到失败即停止并返回 false</summary>
        public virtual bool BatchStopSheet(List<string> sheetNos, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            foreach (string sheetNo in sheetNos ?? new List<string>())
            {
                TMasterDTO master = GetMaster(sheetNo);
                if (master == null)
                {
                    err = string.Format(Message.SheetNoNotExist, sheetNo);
                    return false;
                }
                int total;
                if (StopSheet(master, GetDetails(sheetNo, null, null, null, true, out total), operId, operName, branchNo, branchName, ref err) == null)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region 门店

        /// <summary>可选门店的条件：未关闭，按 query 匹配编号或名称</summary>
        public virtual List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var list = new List<Expression<Func<t_bd_branch_info, bool>>> { b => b.IsClose != "1" };
            string query = ParamString(queryParams, "query");
            if (!string.IsNullOrEmpty(query))
            {
                list.Add(b => b.branch_no.StartsWith(query) || b.branch_name.Contains(query));
            }
            return list;
        }

        /// <summary>按编号取门店的条件</summary>
        public virtual List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string id, Dictionary<string, object> queryParams)
        {
            string branchNo = (id ?? string.Empty).Trim();
            return new List<Expression<Func<t_bd_branch_info, bool>>> { b => b.branch_no == branchNo, b => b.IsClose != "1" };
        }

        public virtual List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var list = new List<Expression<Func<t_bd_branch_area, bool>>>();
            if (isArea && !string.IsNullOrEmpty(areaNo))
            {
                string area = areaNo.Trim();
                list.Add(a => a.branch_clsno.StartsWith(area));
            }
            return list;
        }

        public virtual List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, object> queryParams)
        {
            return query.OrderBy(a => a.branch_clsno).ToList()
                .Select(a => new BranchAreaDTO { id = a.branch_clsno, name = a.branch_clsname, pid = a.branch_cls_parent }).ToList();
        }

        public virtual List<BranchDTO> QueryBranchById(string id, bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            IQueryable<t_bd_branch_info> query = Repository.t_bd_branch_info;
            foreach (var exp in CreateBranchByIdWhereExpression(isArea, id, queryParams))
            {
                query = query.Where(exp);
            }
            return ToBranchDTO(query);
        }

        /// <summary>可选门店，page 从 1 起（为空时全部）</summary>
        public virtual List<BranchDTO> QueryBranches(bool isArea, string areaNo, Dictionary<string, object> queryParams, int? page, int? rows, out int total)
        {
            IQueryable<t_bd_branch_info> query = Repository.t_bd_branch_info;
            foreach (var exp in CreateBranchWhereExpression(isArea, areaNo, queryParams))
            {
                query = query.Where(exp);
            }
            total = query.Count();
            return ToBranchDTO(Page(query.OrderBy(b => b.branch_no), page, rows));
        }

        public virtual List<BranchAreaDTO> QueryBranchAreas(bool isArea, string areaNo, Dictionary<string, object> queryParams, int? page, int? rows, ref int total)
        {
            IQueryable<t_bd_branch_area> query = Repository.t_bd_branch_area;
            foreach (var exp in CreateBranchAreaWhereExpression(isArea, areaNo, queryParams))
            {
                query = query.Where(exp);
            }
            total = query.Count();
            return Convert2BranchAreaDTO(Page(query.OrderBy(a => a.branch_clsno), page, rows), queryParams);
        }

        private static List<BranchDTO> ToBranchDTO(IQueryable<t_bd_branch_info> query)
        {
            return query.Select(b => new BranchDTO
            {
                id = b.branch_no,
                name = b.branch_name,
                man = b.branch_man,
                tel = b.branch_tel,
                apply_branch_no = b.apply_branch_no
            }).ToList();
        }

        #endregion

        #region 导出

        public virtual string GenerateItemDetailsExportFileName(string sheetNo)
        {
            return string.Format("{0}_明细_{1}.xls", sheetNo, DateTime.Now.ToString("yyyyMMddHHmmss"));
        }

        public virtual string GenerateItemNoExportFileName(string sheetNo)
        {
            return string.Format("{0}_商品_{1}.txt", sheetNo, DateTime.Now.ToString("yyyyMMddHHmmss"));
        }

        public virtual string GenerateItemBarcodeExportFileName(string sheetNo)
        {
            return string.Format("{0}_条码_{1}.txt", sheetNo, DateTime.Now.ToString("yyyyMMddHHmmss"));
        }

        /// <summary>导出目录（站点下 ExportFiles）</summary>
        public string GenerateExportDir()
        {
            return GetServerExportPath();
        }

        /// <summary>单据明细写入 DataTable（列为明细 DTO 的属性）</summary>
        public virtual bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                error = "导出单据编号获取失败！";
                return false;
            }
            List<TDetailDTO> details = GetDetailDTOBySheetNo(sheetNo.Trim());
            if (details.Count == 0)
            {
                error = "单据没有明细！";
                return false;
            }
            var props = typeof(TDetailDTO).GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToList();
            foreach (var p in props)
            {
                dt.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
            }
            foreach (TDetailDTO d in details)
            {
                dt.Rows.Add(props.Select(p => p.GetValue(d, null) ?? DBNull.Value).ToArray());
            }
            return true;
        }

        /// <summary>单据的商品编号与数量写入 DataTable</summary>
        public virtual bool Convert2ItemNoExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                error = "导出单据编号获取失败！";
                return false;
            }
            List<TDetailDTO> details = GetDetailDTOBySheetNo(sheetNo.Trim());
            if (details.Count == 0)
            {
                error = "单据没有明细！";
                return false;
            }
            dt.Columns.Add("item_no", typeof(string));
            dt.Columns.Add("real_qty", typeof(decimal));
            foreach (TDetailDTO d in details)
            {
                dt.Rows.Add(d.item_no, d.real_qty ?? 0);
            }
            return true;
        }

        /// <summary>导出单据的商品编号、数量到文本文件（每行“编号,数量”）</summary>
        public virtual bool DealExportItemNoData(string sheetNo, ref string filePath, ref string error)
        {
            var dt = new DataTable();
            if (!Convert2ItemNoExportDataTable(sheetNo, dt, ref error))
            {
                return false;
            }
            string fileName = GenerateItemNoExportFileName(sheetNo);
            string fullPath = Path.Combine(GenerateExportDir(), fileName);
            File.WriteAllLines(fullPath, dt.Rows.Cast<DataRow>().Select(r => string.Format("{0},{1}", r[0], r[1])), Encoding.UTF8);
            filePath = GetClientExportFilePath(fileName);
            return true;
        }

        /// <summary>单据查询表格的名称（菜单名称）</summary>
        public virtual string GetQueryGridName(string gridFlag)
        {
            return LoadOldSettingReportName(gridFlag, null) ?? gridFlag;
        }

        /// <summary>DataTable 导出到 Excel，conditions 的 reportName 为文件名</summary>
        public virtual string CreateExcel(DataTable dt, Dictionary<string, JToken> conditions)
        {
            string reportName = conditions != null && conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            bool is2007 = dt.Rows.Count >= 65535;
            string fileName = CreateFileName(reportName, is2007);
            string fullPath = Path.Combine(GetServerExportPath(), fileName);
            if (is2007)
            {
                ExcelHelper.GenerateExcelXLSX(dt, fullPath);
            }
            else
            {
                ExcelHelper.GenerateExcel(dt, fullPath);
            }
            return GetClientExportFilePath(fileName);
        }

        /// <summary>条码明细表的后处理（默认无）</summary>
        protected virtual void RefreshBarcodeDetailTable(DataTable bdTable)
        {
        }

        #endregion

        #region 打印

        /// <summary>蓝牙打印内容（默认：单号与明细的编号、名称、数量）</summary>
        public virtual string CreateBluetoothPrintContent(TMasterDTO master, List<TDetailDTO> details)
        {
            var sb = new StringBuilder();
            sb.AppendLine(master.sheet_no);
            foreach (TDetailDTO d in details)
            {
                sb.AppendLine(string.Format("{0} {1} {2}", d.item_no, d.item_name, d.real_qty));
            }
            return sb.ToString();
        }

        public string BluetoothPrint(string sheetNo)
        {
            TMasterDTO master = GetMaster(sheetNo);
            return master == null ? string.Empty : CreateBluetoothPrintContent(master, GetDetailDTOBySheetNo(sheetNo));
        }

        #endregion

        #region 单据号与条码库存

        /// <summary>条码库存的条件（默认：条件 itemNo 为商品编号）</summary>
        protected virtual List<Expression<Func<t_im_barcode_stock, bool>>> CreateLoadBarcodeStockWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var list = new List<Expression<Func<t_im_barcode_stock, bool>>>();
            string itemNo = ParamString(dicQueryParams, "itemNo");
            if (!string.IsNullOrEmpty(itemNo))
            {
                list.Add(s => s.item_no == itemNo);
            }
            return list;
        }

        /// <summary>门店的条码库存（有库存的），page 从 1 起</summary>
        public virtual IQueryable<t_im_barcode_stock> LoadBarcodeStock(string branchNo, Dictionary<string, object> queryParams, int? page, int? rows, out int total)
        {
            IQueryable<t_im_barcode_stock> query = Repository.t_im_barcode_stock.Where(s => s.branch_no == branchNo && s.stock_qty != 0);
            foreach (var exp in CreateLoadBarcodeStockWhereExpr(queryParams))
            {
                query = query.Where(exp);
            }
            total = query.Count();
            return Page(query.OrderBy(s => s.item_no).ThenBy(s => s.item_barcode), page, rows);
        }

        #endregion

        /// <summary>转为 SQL 的 IN 列表：'a','b'（单引号加倍）</summary>
        protected string ListToString(List<string> strList)
        {
            return string.Join(",", (strList ?? new List<string>()).Select(e => "'" + (e ?? string.Empty).Trim().Replace("'", "''") + "'"));
        }

        /// <summary>参数值（JToken 或普通值）转为去空格的字符串，没有时为 null</summary>
        protected static string ParamString(Dictionary<string, object> queryParams, string key)
        {
            object value;
            if (queryParams == null || !queryParams.TryGetValue(key, out value) || value == null)
            {
                return null;
            }
            var token = value as JToken;
            if (token != null)
            {
                return token.Type == JTokenType.Null ? null : token.ToObject<string>().Trim();
            }
            return value.ToString().Trim();
        }
    }
}
