/*
 * Saves a plan record together with its template rows through the base service's insert, modify
 * and delete hooks. Insert validation needs a passing registry check from ToupingAppService and a
 * non-empty template list. BeforeInsert gives the plan a new sheet number and copies it onto each
 * template. AfterInsert maps those templates to t_ts_plan_template entities, then adds and saves
 * them. Deletion removes the plan and its templates by plan number, and modification re-stamps the
 * templates and updates a fixed set of master columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.TS
{
    public partial class PlanInfoAppService :SimpleDataAppService<PlanInfoDTO,t_ts_plan_info>
    {
        private static object LOCKSHEETNO = new object();
        private ToupingAppService _toupingAppService;
        public PlanInfoAppService()
        {
            // Each service instance builds its own ToupingAppService, used only for the registry
            // check during insert validation.
            _toupingAppService = new ToupingAppService();
        }
     
        protected override void BeforeInsert(PlanInfoDTO masterDTO, string operId, string operName, string branchNo, string branchName)
        {
            // The new number comes from GetSheetNo and is copied to every template, so the child
            // rows point at the same plan.
            masterDTO.ts_plan_no = GetSheetNo();
            if (masterDTO.TemplateList != null)
            {
                foreach (var item in masterDTO.TemplateList)
                {
                    item.ts_plan_no = masterDTO.ts_plan_no;
                }
            }
        }

        protected override bool ValidateBeforeInsert(PlanInfoDTO masterDTO, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // The registry check runs first, so an unregistered setup is refused with that message
            // before the templates are looked at.
            if (!_toupingAppService.CheckRegistry())
            {
                message = "编辑功能需要增值注册,请联系相应代理商";
                return false;
            }
            // A null list and an empty list are both refused, so every inserted plan has at least
            // one template.
            if (masterDTO.TemplateList== null||masterDTO.TemplateList.Count==0)
            {
                message = "模板不能为空";
                return false;
            }

            return true;
        }

        protected override void AfterInsert(PlanInfoDTO masterDTO, string operId, string operName, string branchNo, string branchName)
        {
            // Stamping again here makes the rows carry whatever ts_plan_no the master holds at
            // this point.
            if (masterDTO.TemplateList != null &&masterDTO.TemplateList.Count>0)
            {
                foreach (var item in masterDTO.TemplateList)
                {
                    item.ts_plan_no = masterDTO.ts_plan_no;
                }

                // The template DTOs become entities, are added as a batch and committed by their
                // own Save call.
                var list = AutoMapperHelper.MapToList<t_ts_plan_template>(masterDTO.TemplateList);
                this.Repository.Add(list);
                this.Repository.Save();
            }
        }

        protected override string GetDeleteSql(PlanInfoDTO masterDTO)
        {
            // A null number becomes empty, and each single quote is doubled so the value stays one
            // SQL string literal: O'Neil becomes O''Neil.
            var planNo = (masterDTO.ts_plan_no ?? string.Empty).Replace("'", "''");
            // One batch deletes the plan row and all its template rows by the same number.
            return string.Format("delete from [t_ts_plan_info] where ts_plan_no = '{0}';delete from [t_ts_plan_template] where ts_plan_no = '{0}';",planNo);
        }

        protected override void BeforeModify(PlanInfoDTO masterDTO, string operId, string operName, string branchNo, string branchName)
        {
            // Only re-stamps the templates' plan number; this hook itself writes nothing.
            if (masterDTO.TemplateList != null)
            {
                foreach (var item in masterDTO.TemplateList)
                {
                    item.ts_plan_no = masterDTO.ts_plan_no;
                }
            }
        }

        /// <summary>
        /// Only these six columns are written on update. flow_id and anything not listed keep their
        /// stored values.
        /// </summary>
        protected override List<Expression<Func<t_ts_plan_info, object>>> GetMasterUpdateProperties()
        {
            return new List<Expression<Func<t_ts_plan_info, object>>>()
            {
                e=>e.ts_plan_no,
                e=>e.ts_plan_name,
                e=>e.ts_plan_exp,
                e=>e.oper_id,
                e=>e.oper_date,
                e=>e.memo
            };
        }
    }

    public class PlanInfoDTO
    {
        public decimal flow_id { get; set; }
        public string ts_plan_no { get; set; }
        public string ts_plan_name { get; set; }
        public string ts_plan_exp { get; set; }
        public string oper_id { get; set; }
        public DateTime oper_date { get; set; }
        public string memo { get; set; }
        /// <summary>
        /// Null until set, which is why the hooks above check for null before looping.
        /// </summary>
        public List<PlanTemplateDTO> TemplateList { get; set; }
    }


    public class PlanTemplateDTO
    {
        public decimal flow_id { get; set; }
        public string ts_plan_no { get; set; }
        public string template_no { get; set; }
        public string template_name { get; set; }
        public string table_name { get; set; }
        public int sort_no { get; set; }
    }
}
