using System.Collections.Generic;

namespace ZalmeVo.Api.Models
{
    /// <summary>
    /// The body that adds admins to a site.
    /// </summary>
    public class BelnetiaGrantAdminAccess
    {
        public List<BelnetiaSiteAdmin> Admins { get; set; }
    }
}
