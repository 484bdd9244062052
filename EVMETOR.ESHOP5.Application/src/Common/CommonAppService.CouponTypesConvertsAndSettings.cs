/*
 * Maps gift-certificate records to coupon-type DTOs, turning each record's type code into a text
 * label, and finds them either by code substring or by a paged free-text query. It also holds
 * private converters from branch, supplier, operator and item-class entities to DTOs, thin
 * wrappers over the database-backed configuration lookup, a branch flag check, and a base-code
 * list that starts with an ALL entry. All data comes from the shared Repository. The list queries
 * materialise their results before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        public List<CouponTypeDTO> QueryCouponTypeById(string id, string currentAreaNo = null)
        {
            // A blank or whitespace-only id returns null rather than an empty list, so callers
            // must check for null.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }

            var exs = new List<System.Linq.Expressions.Expression<Func<t_rm_giftcert_baseinfo, bool>>>();
            // This is a substring test, so id "01" also matches "101" and "A010". Several types
            // can come back, ordered by cert_code.
            exs.Add(t => t.cert_code.Contains(id.Trim()));

            var quary = Repository.t_rm_giftcert_baseinfo.Select(o => o);

            foreach (var ex in exs)
            {
                quary = quary.Where(ex);
            }

            var query = quary.OrderBy(e => e.cert_code).Select(e => new CouponTypeDTO(){
                id = e.cert_code,
                name = (e.cert_type.Trim() == "0" ? "代金券" : (e.cert_type.Trim() == "1" ? "领用券" : (e.cert_type.Trim() == "2" ? "折扣券" : "未知券类型"))),
                memo = e.memo
            });

            return query.ToList();
        }

        public List<CouponTypeDTO> QueryCouponTypes(string query, int? pageIndex, int? pageSize, out int total, string currentAreaNo, string loginBranchNo, bool isAreaLogin)
        {
            var exs = new List<System.Linq.Expressions.Expression<Func<t_rm_giftcert_baseinfo, bool>>>();
            // An empty or whitespace query adds no filter, so every record is returned, subject to
            // paging.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                string cpType = "";
                // The test runs backwards: the label must contain the query. A partial label such
                // as "折扣" yields "2". "券" appears in all three labels and yields "0", because the
                // first branch wins.
                if ("代金券".Contains(query.Trim()))
                {
                    cpType = "0";
                }
                else if ("领用券".Contains(query.Trim()))
                {
                    cpType = "1";
                }
                else if ("折扣券".Contains(query.Trim()))
                {
                    cpType = "2";
                }

                // A record matches if its code or memo contains the query, or its type equals
                // cpType. When the query matches no label, cpType stays empty and the type clause
                // only matches records whose cert_type equals the empty string.
                exs.Add(e => (e.cert_code.Contains(query.Trim()) || e.memo.Contains(query.Trim()) || e.cert_type.Equals(cpType)));
            }

            // Filtering, ordering by cert_code, paging and the total count are all handled by
            // Repository.Query. total is set there, before the projection below.
            var quary = base.Repository.Query<t_rm_giftcert_baseinfo, string>(exs, s => s.cert_code, true, pageIndex, pageSize, out total);
            var query2 = quary.Select(e => new CouponTypeDTO()
            {
                id = e.cert_code,
                name = (e.cert_type.Trim() == "0" ? "代金券" : (e.cert_type.Trim() == "1" ? "领用券" : (e.cert_type.Trim() == "2" ? "折扣券" : "未知券类型"))),
                memo = e.memo
            });

            return query2.ToList();
        }

        /// <summary>
        /// These private overloads are chosen by entity type and copy only the listed fields into
        /// the DTO. Other DTO members are not set here.
        /// </summary>
        private BranchDTO Convert(t_bd_branch_info b)
        {
            BranchDTO dto = new BranchDTO()
            {
                id = b.branch_no,
                name = b.branch_name,
                man = b.branch_man,
                tel = b.branch_tel
            };
            return dto;
        }

        private BranchAreaDTO Convert(t_bd_branch_area b)
        {


            BranchAreaDTO dto = new BranchAreaDTO()
            {
                id = b.branch_clsno,
                name = b.branch_clsname,
               
            };
            return dto;
        }


        private SupplyDTO Convert(t_bd_supcust_info s)
        {
            SupplyDTO dto = new SupplyDTO()
            {
                id = s.supcust_no,
                name = s.sup_name,
                oper_id = s.oper_id

            };
            return dto;
        }

        private OperDTO Convert(t_sys_operator o)
        {
            OperDTO dto = new OperDTO()
            {
                id = o.oper_id,
                name = o.oper_name,

            };
            return dto;
        }

        private SupplyAreaDTO Convert(t_bd_supcust_cls c)
        {
            SupplyAreaDTO dto = new SupplyAreaDTO()
            {
                id = c.supcust_clsno,
                name = c.supcust_clsname
            };
            return dto;
        }

        private ItemSupplyDTO ConvertItemSupply(t_bd_supcust_info s)
        {
            // The display name puts the trimmed code in brackets before the name, so code "001 "
            // with name "Milk" becomes "[001]Milk". The id keeps the untrimmed code.
            ItemSupplyDTO dto = new ItemSupplyDTO()
            {
                id = s.supcust_no,
                name = "[" + s.supcust_no.Trim() + "]" + s.sup_name,
                oper_id = s.oper_id
            };
            return dto;
        }

        private ItemClassDTO Convert(t_bd_item_cls c)
        {
            ItemClassDTO dto = new ItemClassDTO()
            {
                id = c.item_clsno,
                name = "[" + c.item_clsno.Trim() + "]" + c.item_clsname,
                pid = c.cls_parent
            };
            return dto;
        }



        /// <summary>
        /// 获取系统参数配置的值，返回字符串
        /// </summary>
        /// <param name="varId">参数名称</param>
        /// <param name="defaultVal">如果正常情况取值出错时，允许设置的默认值，没有设置时，抛出异常(例：ConfigurationErrorsException: Null or empty setting in config file.)</param>
        /// <returns></returns>
        private string GetSystemValByVarId(string varId, string defaultVal = null)
        {
            return ConfigManager.GetDBConfig<string>(varId, defaultVal);
        }

        /// <summary>
        /// 获取系统参数配置的值，返回字符串
        /// </summary>
        /// <param name="varId">参数名称</param>
        /// <param name="defaultVal">如果正常情况取值出错时，允许设置的默认值，没有设置时，抛出异常(例：ConfigurationErrorsException: Null or empty setting in config file.)</param>
        /// <returns></returns>
        public string GetSystemVal(string varId, string defaultVal = null)
        {
            // This public method only forwards to the private lookup, so both behave the same when
            // a setting is missing.
            return GetSystemValByVarId(varId, defaultVal);
        }

        /// <summary>
        /// 判断门店是否允许批发
        /// </summary>
        /// <returns></returns>
        public bool isBranchPay(string branchNo)
        {
            var quary = Repository.t_bd_branch_info.Where(e => e.branch_no == branchNo).DefaultIfEmpty();
            var query = quary.Select(p => p.isBranchPay);
            // Returns true only when the first branch with this number has isBranchPay equal to
            // "1". No match, or any other value, gives false.
            if (query.Any() && query.FirstOrDefault() == "1")
            {
                return true;
            }

            return false;
        }





        /// <summary>
        /// 根据类型编号获取基础代码
        /// </summary>
        /// <param name="typeno"></param>
        /// <returns></returns>
        public List<BaseCodeDTO> QueryBaseCodeByTypeNo(string typeno)
        {
            var result = new List<BaseCodeDTO>();
            var codeid = new List<string> { "D", "B", "E" };
            // Codes D, B and E are excluded for every type number.
            var quary = Repository.t_bd_base_code.Where(e => e.type_no == typeno && !codeid.Contains(e.code_id));
            var query = quary.Select(b => new
            {
                code_id = b.code_id,
                code_name = b.code_name
            });

            // query serves only as this existence check; the DTOs themselves are built from quary.
            if (query.Any())
            {
                result.AddRange(quary.Select(e => new BaseCodeDTO
                {
                    id = e.code_id,
                    name = e.code_name
                }));
                
            }
            // ALL goes at the front even when no codes match, so the result always holds at least
            // one item. For example, codes A, B and C yield ALL, A, C, because B is excluded.
            result.Insert(0, new BaseCodeDTO
            {
                id = "ALL",
                name = "ALL"
            });
            return result;
        }
    }
}
