namespace ZalmeVo.Api.Models
{
    /// <summary>
    /// The token pair from auth/token (access_token and refresh_token).
    /// </summary>
    public class ApiAccessTokenResponse
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
