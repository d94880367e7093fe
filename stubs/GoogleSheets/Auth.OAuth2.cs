// Stands in for the Google APIs client's service-account credential
// (Google.Apis.Auth.OAuth2.ServiceAccountCredential): it holds the account and its key; nothing
// signs in, since the Sheets stand-in keeps its spreadsheets in a local folder.
using System.Collections.Generic;

namespace Google.Apis.Auth.OAuth2
{
    public class ServiceAccountCredential
    {
        public class Initializer
        {
            internal readonly string id;
            internal string privateKey;

            public Initializer(string id)
            {
                this.id = id;
            }

            public IEnumerable<string> Scopes { get; set; }

            public Initializer FromPrivateKey(string privateKey)
            {
                this.privateKey = privateKey;
                return this;
            }
        }

        internal readonly Initializer initializer;

        public ServiceAccountCredential(Initializer initializer)
        {
            this.initializer = initializer;
        }
    }
}
