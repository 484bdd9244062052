namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// Built by GetBranchInfo. Id holds branch_no as text.
    /// </summary>
    public class BranchInfoDTO
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Contact { get; set; }
        public string ContactPhone { get; set; }
        public string BranchAddress { get; set; }
    }
}
