namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// A plain id/name pair; both stay null until a caller sets them.
    /// </summary>
    public class DeliveryStaffDTO
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
