using System;

namespace AcDockLicensing
{
    public static class UriUtils
    {
        /// <summary>
        /// A licence server is reached at an absolute http or https address.
        /// </summary>
        public static bool IsValidDistributorUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
