/*
 * Entity behind DiamAccountEntities.kharchamsts. is_delete is nullable, so readers may get true,
 * false or null.
 */
namespace DiamondAccountWeb
{
    using System;
    
    public partial class kharchamst
    {
        public int id { get; set; }
        public string kharcha_name { get; set; }
        public string kharcha_group { get; set; }
        public Nullable<bool> is_delete { get; set; }
    }
}
