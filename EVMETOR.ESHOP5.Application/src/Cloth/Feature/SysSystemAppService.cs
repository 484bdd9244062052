/*
 * Reads and stores system setting rows (t_sys_system), in particular two groups of operating
 * feature switches: three new-product settings, of which one is active, and two out-of-stock
 * settings, of which one is set to "1". GetPageFeatureDTO reads each group through ConfigManager
 * and turns the active row into the page DTO's type fields. AnalysisPageFeatureSet goes the other
 * way: it builds a replacement set of rows from the DTO and swaps them into the table. The generic
 * CRUD path comes from BaseInfoAppService, with SysSystemDTO used as both the list shape and the
 * detail shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Cloth.Feature
{
    public partial class PageFeatureSetDTO
    {
        /// <summary>
        /// 新品类型值
        /// </summary>
        public string newItemTypeValue { get; set; }
        /// <summary>
        /// 3=商品子码库存低于再订货点时为断色断码，4=商品子码库存为0时断色断码
        /// </summary>
        public string oosTypeValue { get; set; }
    }

    public class SysSystemAppService : BaseInfoAppService<SysSystemDTO, SysSystemDTO, t_sys_system>
    {
        EvmetorRepository _rep = new EvmetorRepository();
        ISysSettingService _sysSetSrv;
        IOperGrantService _operGrant;

        public SysSystemAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }

        protected override Expression<Func<SysSystemDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<SysSystemDTO, object>> defaultOrderExpression = t => t.sys_var_id;
            return defaultOrderExpression;
        }

        /// <summary>
        /// Copies every DTO field one to one, including branch_no.
        /// </summary>
        protected override t_sys_system CreateEntity(SysSystemDTO dto, string operId)
        {
            var entity = new t_sys_system()
            {
                sys_var_id = dto.sys_var_id,
                sys_var_name = dto.sys_var_name,
                memo = dto.memo,
                sys_var_value = dto.sys_var_value,
                is_changed = dto.is_changed,
                sys_var_desc = dto.sys_var_desc,
                sys_ver_flag = dto.sys_ver_flag,
                sys_inited = dto.sys_inited,
                branch_no = dto.branch_no,
            };

            return entity;
        }

        /// <summary>
        /// Only sys_var_id is set on the entity used for deletion.
        /// </summary>
        protected override t_sys_system CreateEntityForDelete(SysSystemDTO dto)
        {
            var entity = new t_sys_system()
            {
                sys_var_id = dto.sys_var_id
            };
            return entity;
        }

        protected override void BeforeInsert(t_sys_system entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
        }

        protected override void BeforeModify(t_sys_system entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
        }

        /// <summary>
        /// Returns the whole row for one setting id; GetFeatureNewSet and GetFeatureOosSet call it
        /// once per feature id.
        /// </summary>
        public t_sys_system GetSystemSettingByVarId(string varId)
        {
            return ConfigManager.GetConfig(varId, true);
        }

        /// <summary>
        /// Returns just the value, passing defaultVal on to ConfigManager.GetDBConfig.
        /// </summary>
        public string GetSystemValByVarId(string varId, string defaultVal = null)
        {
            return ConfigManager.GetDBConfig<string>(varId, defaultVal);
        }

        /// <summary>
        /// Looks up the three new-product settings and returns the first whose value starts with
        /// "1" and has a '/' after the first character. For example, "1/30" qualifies, while "0/30"
        /// and "1" do not. Returns null when no row qualifies.
        /// </summary>
        public t_sys_system GetFeatureNewSet()
        {
            var result = new t_sys_system();
            List<t_sys_system> lst = new List<t_sys_system>();

            var ids = new string[] { EFeature.NewProductFeatureFirst.ToString() 
                    ,EFeature.NewProductFeatureSecond.ToString()
                    ,EFeature.NewProductFeatureThird.ToString()};

            // The order of ids decides which row wins when more than one qualifies: First, then
            // Second, then Third.
            ids.ToList().ForEach(a => {
                lst.Add(GetSystemSettingByVarId(a.ToString().Trim()));
            });

            if (lst != null && lst.Count() > 0)
            {
                //判断包含/,并且第一位为1
                var data = lst.Where(p => !string.IsNullOrWhiteSpace(p.sys_var_value)
                    && p.sys_var_value.IndexOf('/') > 0
                    && p.sys_var_value.StartsWith("1"));

                //满足上面条件的
                if (data != null)
                {
                    result = data.FirstOrDefault();
                }
            }

            return result;
        }

        /// <summary>
        /// Same pattern for the two out-of-stock settings, except that a row qualifies only when
        /// its value is exactly "1". Returns null when neither row qualifies.
        /// </summary>
        public t_sys_system GetFeatureOosSet()
        {
            var result = new t_sys_system();
            List<t_sys_system> lst = new List<t_sys_system>();

            var ids = new string[] { EFeature.OutOfStockNumFeature.ToString()
                    ,EFeature.OutOfStockPerSetFeature.ToString()};

            ids.ToList().ForEach(a =>
            {
                lst.Add(GetSystemSettingByVarId(a.ToString().Trim()));
            });

            if (lst != null && lst.Count() > 0)
            {
                //判断选择1的
                var data = lst.Where(p => !string.IsNullOrWhiteSpace(p.sys_var_value) && p.sys_var_value.Equals("1"));

                //满足上面条件的
                if (data != null)
                {
                    result = data.FirstOrDefault();
                }
            }
            return result;
        }

        #region 经营特性设置
        /// <summary>
        /// Sets newItemType to the numeric value of the EFeature member named by the active
        /// new-product row's sys_var_id, and newItemTypeValue to that row's raw value. oosTypeValue
        /// gets the same numeric form for the active out-of-stock row. A group with no active row
        /// leaves its fields unset, and Enum.Parse throws if a sys_var_id is not an EFeature name.
        /// </summary>
        public PageFeatureSetDTO GetPageFeatureDTO()
        {
            var result = new PageFeatureSetDTO();
            var resNew = new t_sys_system();
            resNew = GetFeatureNewSet();

            var resOos = new t_sys_system();
            resOos = GetFeatureOosSet();

            if (resNew != null)
            {
                var type = (EFeature)Enum.Parse(typeof(EFeature), resNew.sys_var_id);
                // GetHashCode on an enum yields its underlying integer, so this is the member's
                // number as a string; AnalysisPageFeatureSet reads the same field back as "0", "1"
                // or "2".
                result.newItemType = type.GetHashCode().ToString();
                result.newItemTypeValue = resNew.sys_var_value;
            }

            if (resOos != null)
            {
                var type = (EFeature)Enum.Parse(typeof(EFeature), resOos.sys_var_id);
                result.oosTypeValue = type.GetHashCode().ToString();
            }
            return result;
        }

        /// <summary>
        /// Rebuilds the three new-product rows. The row picked by newItemType ("0" First, "1"
        /// Second, "2" Third) gets newItemTypeValue, and the other two get "0"; for example,
        /// newItemType "1" with value "1/30" stores First "0", Second "1/30", Third "0".
        /// Out-of-stock rows are added only for oosTypeValue "3" or "4", with one set to "1" and
        /// the other to "0". Any other oosTypeValue leaves the stored out-of-stock rows untouched,
        /// because only ids present in the list are deleted. The method returns true; a failure
        /// from SaveChanges surfaces as an exception.
        /// </summary>
        public bool AnalysisPageFeatureSet(PageFeatureSetDTO dto)
        {
            var res = new List<t_sys_system>();
            t_sys_system newOne = new t_sys_system();
            t_sys_system newTwo = new t_sys_system();
            t_sys_system newThree = new t_sys_system();

            if (dto.newItemType == 0.ToString())
            {
                newOne.sys_var_id = EFeature.NewProductFeatureFirst.ToString();
                newOne.sys_var_value = dto.newItemTypeValue;
                newOne = InitFeatureSetData(newOne, "新品1");

                newTwo.sys_var_id = EFeature.NewProductFeatureSecond.ToString();
                newTwo.sys_var_value = "0";
                newTwo = InitFeatureSetData(newTwo, "新品2");

                newThree.sys_var_id = EFeature.NewProductFeatureThird.ToString();
                newThree.sys_var_value = "0";
                newThree = InitFeatureSetData(newThree, "新品3");
            }
            else if (dto.newItemType == 1.ToString())
            {
                newOne.sys_var_id = EFeature.NewProductFeatureFirst.ToString();
                newOne.sys_var_value = "0";
                newOne = InitFeatureSetData(newOne, "新品1");

                newTwo.sys_var_id = EFeature.NewProductFeatureSecond.ToString();
                newTwo.sys_var_value = dto.newItemTypeValue;
                newTwo = InitFeatureSetData(newTwo, "新品2");

                newThree.sys_var_id = EFeature.NewProductFeatureThird.ToString();
                newThree.sys_var_value = "0";
                newThree = InitFeatureSetData(newThree, "新品3");
            }
            else if (dto.newItemType == 2.ToString())
            {
                newOne.sys_var_id = EFeature.NewProductFeatureFirst.ToString();
                newOne.sys_var_value = "0";
                newOne = InitFeatureSetData(newOne, "新品1");

                newTwo.sys_var_id = EFeature.NewProductFeatureSecond.ToString();
                newTwo.sys_var_value = "0";
                newTwo = InitFeatureSetData(newTwo, "新品2");

                newThree.sys_var_id = EFeature.NewProductFeatureThird.ToString();
                newThree.sys_var_value = dto.newItemTypeValue;
                newThree = InitFeatureSetData(newThree, "新品3");
            }

            res.Add(newOne);
            res.Add(newTwo);
            res.Add(newThree);

            t_sys_system oosOne, oosTwo, oosThree, oosFour;

            if (dto.oosTypeValue == 3.ToString())
            {
                oosOne = new t_sys_system();
                oosOne.sys_var_id = EFeature.OutOfStockNumFeature.ToString();
                oosOne.sys_var_value = "1";
                oosOne = InitFeatureSetData(oosOne, "商品子码库存低于再订货点时为断色断码");

                oosTwo = new t_sys_system();
                oosTwo.sys_var_id = EFeature.OutOfStockPerSetFeature.ToString();
                oosTwo.sys_var_value = "0";
                oosTwo = InitFeatureSetData(oosTwo, "商品子码库存为0时断色断码");

                res.Add(oosOne);
                res.Add(oosTwo);
            }
            else if (dto.oosTypeValue == 4.ToString())
            {
                oosThree = new t_sys_system();
                oosThree.sys_var_id = EFeature.OutOfStockNumFeature.ToString();
                oosThree.sys_var_value = "0";
                oosThree = InitFeatureSetData(oosThree, "商品子码库存低于再订货点时为断色断码");

                oosFour = new t_sys_system();
                oosFour.sys_var_id = EFeature.OutOfStockPerSetFeature.ToString();
                oosFour.sys_var_value = "1";
                oosFour = InitFeatureSetData(oosFour, "商品子码库存为0时断色断码");

                res.Add(oosThree);
                res.Add(oosFour);
            }

            // Replaces rather than updates: existing rows with these ids are removed and the new
            // ones added, and one SaveChanges call commits both changes together.
            string[] keys = res.Select(s => s.sys_var_id).ToArray();
            var data = Repository.t_sys_system.Where(s => keys.Contains(s.sys_var_id));
            Repository.t_sys_system.RemoveRange(data);
            Repository.t_sys_system.AddRange(res);
            Repository.SaveChanges();

            return true;
        }

        /// <summary>
        /// Sets the descriptive columns shared by every feature row, using the label as both name
        /// and description. It returns the same instance it was given, so callers can assign the
        /// result back.
        /// </summary>
        private t_sys_system InitFeatureSetData(t_sys_system entity, string valName)
        {
            entity.sys_var_name = valName;
            entity.is_changed = "否";
            entity.sys_var_desc = valName;
            entity.sys_ver_flag = "1";
            entity.sys_inited = "";
            entity.memo = "";
            entity.branch_no = "";
            return entity;
        }

        #endregion

    }

    /// <summary>
    /// Mirrors t_sys_system field for field, and CreateEntity copies each property across.
    /// </summary>
    public class SysSystemDTO : BaseEntityDTO
    {
        public string sys_var_id { get; set; }
        public string sys_var_name { get; set; }
        public string sys_var_value { get; set; }
        public string is_changed { get; set; }
        public string sys_var_desc { get; set; }
        public string sys_ver_flag { get; set; }
        public string sys_inited { get; set; }
        public string memo { get; set; }
        public string branch_no { get; set; }
    }
}
