namespace EVMETOR.ESHOP5.Entity
{
    public partial class t_bd_item_setup : BaseEntity
    {
        public string item_brand { get; set; }
        public string item_clsno { get; set; }
        public string season_no { get; set; }
        public string unit_no { get; set; }
        public string main_supcust { get; set; }
        public string item_brandname { get; set; }
        public string item_clsname { get; set; }
        public string season_name { get; set; }
        public string unit_name { get; set; }
        public string main_supcustname { get; set; }
    }
}
