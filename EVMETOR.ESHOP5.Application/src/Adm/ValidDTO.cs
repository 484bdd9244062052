using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Entity;
using System.Dynamic;

namespace EVMETOR.ESHOP5.Application.Adm
{
    #region "验证审核DTO"
    /// <summary> 
    /// 项目实体类 
    /// </summary>		
    public class ProjectDTO : BaseEntityDTO
    {
        /// <summary>
        /// sheet_id
        /// </summary>
        public string sheet_id { get; set; }	 

        /// <summary>
        /// sheet_name
        /// </summary>
        public string sheet_name { get; set; }	 

    }
     
    /// <summary>有效审核操作员对象
    /// 
    /// </summary>
    public class ValidAuditOperDTO : BaseEntityDTO
    {
        /// <summary>操作员编码
        /// 
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>操作员名称
        /// 
        /// </summary>
        public string oper_name { get; set; }
    }
    #endregion

    #region "有效性验证返回值DTO"
    /// <summary>
    /// statu is 1 for failure and 0 for success. These are public fields: Newtonsoft serializes
    /// them by default, but code that reflects over properties only will not see them.
    /// </summary>
    public class ValidRetDTO
    {
        /// <summary>返回状态：1 失败、0 正常
        /// 
        /// </summary>
        public int statu;

        /// <summary>返回信息
        /// 
        /// </summary>
        public string message;

        /// <summary>充值机构集合
        /// 
        /// </summary>
        public List<HomeDisplayBranchDTO> branchs;

        /// <summary>锁机代码
        /// 
        /// </summary>
        public LockOperResultCode lockLoginCode;

        public string lockNo;

        /// <summary>登录店铺
        /// 
        /// </summary>
        public string loginBranchNo;

        /// <summary>销售标志
        /// 
        /// </summary>
        public bool saleFlag;
        /// <summary>
        /// 登录操作人ID
        /// </summary>
        public string loginOperId;
        /// <summary>
        /// 是否是订货方对应用户
        /// </summary>
        public bool IsPojectRole;
    }
    #endregion
}
