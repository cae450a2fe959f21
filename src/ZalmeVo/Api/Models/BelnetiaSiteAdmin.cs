namespace ZalmeVo.Api.Models
{
    /// <summary>
    /// A console admin. Email is the name the admin logs in with.
    /// </summary>
    public class BelnetiaSiteAdmin
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string AccessLevel { get; set; }
    }
}
