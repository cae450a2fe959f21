/*
 * The list of admins in a site-admin reply from the API.
 */
using System.Collections.Generic;

namespace ZalmeVo.Api.Models
{
    public class BelnetiaSiteAdminResponse
    {
        public List<BelnetiaSiteAdmin> Admins { get; set; }
    }
}
