/*
 * Holds the API account and its token pair for one host. Load reads the row with Id 1, decrypting
 * ClientSecret, Password and both tokens, and Save writes the same row back, encrypting the same
 * four fields. Callers such as CacheData call Load(false) before handing the model to an
 * ApiCaller, so the values come from the table and not from an earlier run. A null or empty secret
 * is stored as NULL and reads back as null, never as the ciphertext of an empty string.
 */
using System.Collections.Generic;
using System.Data;
using LabTech.Interfaces;
using ZalmeVo.Api.Models;
using ZalmeVo.Core;
using ZalmeVo.Properties;

namespace ZalmeVo.Api
{
    /// <summary>
    /// The API account and its token pair, kept in the one row of plugin_belnetia3_api. The
    /// secrets and tokens are stored encrypted with the plug-in's AES key.
    /// </summary>
    public class ApiModel
    {
        /// <summary>
        /// The host runs the one SELECT in Load and the one upsert in Save.
        /// </summary>
        private readonly IDatabaseAccess _host;
        private readonly Security _security;

        public ApiModel(IDatabaseAccess host)
        {
            _host = host;
            // Encrypt and Decrypt share this single instance, so both directions use the same key
            // and IV.
            _security = new Security(Resources.AesKey, Resources.AesIV);
            // Starts as an empty object rather than null, so after Load with mock data or with no
            // stored row the tokens read as null instead of throwing.
            ApiAccessTokenResponse = new ApiAccessTokenResponse();
        }

        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string ParentGsmKeyCode { get; set; }
        public ApiAccessTokenResponse ApiAccessTokenResponse { get; set; }
        /// <summary>
        /// Stored as "1" or "0" by BooleanToString; on reading, "true" in any case also counts as
        /// true.
        /// </summary>
        public bool HasConnection { get; set; }

        /// <summary>
        /// ParentGsmKeyCode is not checked, so this is true while it is still empty.
        /// </summary>
        public bool CredsAvailable => !string.IsNullOrEmpty(ClientId) && !string.IsNullOrEmpty(ClientSecret) &&
                                      !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password);

        /// <summary>
        /// Reads the stored row; with mock data nothing is read and the model keeps what it holds.
        /// No row leaves the model as it is.
        /// </summary>
        public void Load(bool useMockData)
        {
            // Returns before any query, so the values already set on the model stay as they are.
            if (useMockData)
            {
                return;
            }

            var dataSet = _host.ParameterizedQuery(new ParameterizedQuery { Query = "SELECT * FROM `plugin_belnetia3_api` WHERE `Id`=1;" });
            // A missing result table and an empty table both leave every property untouched.
            if (dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0)
            {
                return;
            }

            // Only the first row is read; Save only ever writes Id 1, so there is at most one.
            DataRow row = dataSet.Tables[0].Rows[0];
            ClientId = row["ClientId"].ToString();
            // A NULL column turns into an empty string through ToString, which Decrypt maps to
            // null.
            ClientSecret = Decrypt(row["ClientSecret"].ToString());
            Username = row["Username"].ToString();
            Password = Decrypt(row["Password"].ToString());
            ParentGsmKeyCode = row["ParentGsmKeyCode"].ToString();
            // The whole token object is replaced, so tokens set on the model before Load are
            // discarded.
            ApiAccessTokenResponse = new ApiAccessTokenResponse
            {
                AccessToken = Decrypt(row["AccessToken"].ToString()),
                RefreshToken = Decrypt(row["RefreshToken"].ToString())
            };
            HasConnection = HelperMethods.StringToBoolean(row["HasConnection"].ToString());
        }

        public void Save()
        {
            // Upsert on Id 1: the first call inserts the row, and later calls overwrite every
            // column. Because of the ?. checks, a null ApiAccessTokenResponse writes NULL for both
            // tokens.
            _host.ParameterizedNonQuery(new ParameterizedQuery
            {
                Query = "INSERT INTO `plugin_belnetia3_api` (`Id`, `ClientId`, `ClientSecret`, `Username`, `Password`, `ParentGsmKeyCode`, `AccessToken`, `RefreshToken`, `HasConnection`) " +
                        "VALUES (1, @ClientId, @ClientSecret, @Username, @Password, @ParentGsmKeyCode, @AccessToken, @RefreshToken, @HasConnection) " +
                        "ON DUPLICATE KEY UPDATE `ClientId`=@ClientId, `ClientSecret`=@ClientSecret, `Username`=@Username, `Password`=@Password, `ParentGsmKeyCode`=@ParentGsmKeyCode, " +
                        "`AccessToken`=@AccessToken, `RefreshToken`=@RefreshToken, `HasConnection`=@HasConnection;",
                Parameters = new List<IQueryParameter>
                {
                    new QueryParameter("@ClientId", ClientId),
                    new QueryParameter("@ClientSecret", Encrypt(ClientSecret)),
                    new QueryParameter("@Username", Username),
                    new QueryParameter("@Password", Encrypt(Password)),
                    new QueryParameter("@ParentGsmKeyCode", ParentGsmKeyCode),
                    new QueryParameter("@AccessToken", Encrypt(ApiAccessTokenResponse?.AccessToken)),
                    new QueryParameter("@RefreshToken", Encrypt(ApiAccessTokenResponse?.RefreshToken)),
                    new QueryParameter("@HasConnection", HelperMethods.BooleanToString(HasConnection))
                }
            });
        }

        private string Encrypt(string value)
        {
            // Null or empty is stored as NULL; anything else is stored as Base64 ciphertext.
            return string.IsNullOrEmpty(value) ? null : _security.EncryptToBase64String(value);
        }

        private string Decrypt(string value)
        {
            // The mirror of Encrypt: an empty column gives null, anything else is decrypted from
            // Base64.
            return string.IsNullOrEmpty(value) ? null : _security.DecryptFromBase64String(value);
        }
    }
}
