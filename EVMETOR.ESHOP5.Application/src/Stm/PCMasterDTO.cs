/*
 * A master record that extends the base business master with a branch number and name, an import
 * flag and an audit status, all held as strings.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    using Core;

    public class PCMasterDTO : BaseBusinessMasterDTO
    {
        public string branchNo { get; set; }
        public string branchName { get; set; }

        /// <summary>
        /// 导入标志
        /// </summary>
        public string import_flag { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { get; set; }
    }
}
