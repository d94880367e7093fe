// Stands in for the Google APIs client's service base (Google.Apis.Services.BaseClientService)
// and its Initializer: the credential and the application name a service is made with.
using Google.Apis.Auth.OAuth2;

namespace Google.Apis.Services
{
    public abstract class BaseClientService
    {
        public class Initializer
        {
            public ServiceAccountCredential HttpClientInitializer { get; set; }

            public string ApplicationName { get; set; }
        }
    }
}
