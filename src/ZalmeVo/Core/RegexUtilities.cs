using System.Text.RegularExpressions;

namespace ZalmeVo.Core
{
    public class RegexUtilities
    {
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$", RegexOptions.IgnoreCase);

        /// <summary>
        /// True for one address of the form name@domain.tld without spaces; null or empty is
        /// false.
        /// </summary>
        public bool IsValidEmail(string email)
        {
            return !string.IsNullOrEmpty(email) && EmailRegex.IsMatch(email);
        }
    }
}
