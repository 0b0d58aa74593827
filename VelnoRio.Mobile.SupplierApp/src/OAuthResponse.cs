/*
 * Holds an access token and a push registration id from a token response.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public class OAuthResponse
    {
        public string access_token { get; set; }
        public string pushRegistrationId { get; set; }
    }
}
