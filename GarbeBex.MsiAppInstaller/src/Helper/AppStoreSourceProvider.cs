using GarbeBex.T4RDock.Models.Constants;
using GarbeBex.T4RDock.Themes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace GarbeBex.T4RDock.Models.Helper
{
    /// <summary>
    /// The vendor's app store, asked with the same headers and proxy rule as the app downloads.
    /// </summary>
    public class AppStoreSourceProvider
    {
        /// <summary>
        /// Sends store requests and downloads through the system's default proxy; off unless set.
        /// </summary>
        public static bool UseDefaultProxy { get; set; }

        /// <summary>
        /// The store's products, each with its apps or its member products.
        /// </summary>
        public List<ProductModel> GetAllProducts()
        {
            var storeUri = new Uri(AppStoreSourceConstants.GetAppStoreSourceUrl());
            using (var wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                wc.Headers.Add("RevitVersion", DockConstant.CurrentRevitVersion);
                wc.Headers.Add("DockVersion", DockConstant.DockVersion);
                if (UseDefaultProxy && WebRequest.DefaultWebProxy.GetProxy(storeUri) != storeUri)
                {
                    wc.Proxy = new WebProxy(WebRequest.DefaultWebProxy.GetProxy(storeUri), false) { Credentials = CredentialCache.DefaultNetworkCredentials };
                }
                return JsonConvert.DeserializeObject<List<ProductModel>>(wc.DownloadString(storeUri));
            }
        }
    }
}
