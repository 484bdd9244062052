/*
 * Builds vip tag entities from DTOs for the shared base-info service and writes tag lists to
 * Excel. The overrides supply the entity to save, the entity to delete and the default sort key,
 * tag_id. Export runs through createExcel: it picks the file format by row count, names the file
 * with CreateFileName, writes it into the server export folder and returns the client-side path.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.AccessControl;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VipLabelAppService : BaseInfoAppService<VipLabelYDTO, VipLabelTDTO, t_bd_vip_tag>
    {
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;

        /// <summary>
        /// Stamps the saving operator and the current time; the DTO itself carries only id, name
        /// and memo.
        /// </summary>
        protected override t_bd_vip_tag CreateEntity(VipLabelTDTO dto, string operId)
        {
            var entity = new t_bd_vip_tag()
            {
                tag_id = dto.tag_id,
                tag_name = dto.tag_name,
                memo = dto.memo,
                oper_id = operId,
                oper_date=DateTime.Now
            };
            return entity;
        }
        /// <summary>
        /// Unlike CreateEntity, sets no operator or date; only id, name and memo are copied from
        /// the DTO.
        /// </summary>
        protected override t_bd_vip_tag CreateEntityForDelete(VipLabelYDTO dto)
        {
            var entity = new t_bd_vip_tag()
            {
                tag_id = dto.tag_id,
                tag_name = dto.tag_name,
                memo = dto.memo,
            };
            return entity;
        }

        protected override Expression<Func<VipLabelYDTO, object>> CreateDefaultOrderByExpression()
        {
            // Listings sort by tag_id by default; the key is boxed to object so one expression
            // type serves any key.
            Expression<Func<VipLabelYDTO, object>> exp = t => t.tag_id;
            return exp;
        }

        protected virtual void HandleExportDatas(List<VipLabelYDTO> lst)
        {

        }

        protected virtual string createExcel(
            List<VipLabelYDTO> rows, List<ExcelColumn> columns,
            Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            // At 65,535 rows or more the xlsx format is used; for example, 70,000 rows give .xlsx
            // and 1,000 give .xls. A legacy xls sheet holds at most 65,536 rows.
            var is2007 = rows.Count() >= 65535;
            // Falls back to "report" when the conditions carry no reportName key.
            var reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            var fileFullName = this.CreateFileName(reportName, is2007);
            var serverDir = GetServerExportPath();
            var filePath = Path.Combine(serverDir, fileFullName);
            // Columns are written in orderIndex order, not in list order.
            var exportColumns = columns.OrderBy(e => e.orderIndex).ToList();
            if (is2007)
            {
                ExcelHelper.GenerateExcelXLSX<VipLabelYDTO>(rows, exportColumns, formatters, styles, filePath);
            }
            else
            {
                ExcelHelper.GenerateExcel<VipLabelYDTO>(rows, exportColumns, formatters, styles, filePath, false);
            }

            // Returns the client-relative path, not the server file path.
            return this.GetClientExportFilePath(fileFullName);
        }
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string title = string.Empty;
            string ext = "xls";
            if (is2007)
            {
                ext = "xlsx";
            }
            // Each character the file system rejects becomes '_', so "a/b" yields "a_b". A null or
            // empty name is left as is, and the result then starts with '_'.
            if (!string.IsNullOrEmpty(reportName))
            {
                foreach (var c in Path.GetInvalidFileNameChars())
                {
                    reportName = reportName.Replace(c, '_');
                }
            }
            // The result has the form name_yyyy-MM-dd_HHmmss.ext, timestamped to the second.
            title += string.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), ext);
            return title;
        }

    }
}
