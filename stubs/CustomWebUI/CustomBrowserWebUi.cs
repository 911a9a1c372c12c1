// Stand-in for CustomBrowserWebUi of Microsoft's MSAL sample "Console_Interactive_CustomWebUI" (namespace
// Console_Interactive_CustomWebUI.CustomWebBrowser), which 002 MSGraphAuth.cs signs in with; the sample is not here.
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client.Extensibility;

namespace Console_Interactive_CustomWebUI.CustomWebBrowser
{
    /// <summary>Signs in through the system browser: opens the authorisation page and takes the answer that
    /// the browser is redirected with, on the loopback address of the redirect URI.</summary>
    public class CustomBrowserWebUi : ICustomWebUi
    {
        public async Task<Uri> AcquireAuthorizationCodeAsync(Uri authorizationUri, Uri redirectUri, CancellationToken cancellationToken)
        {
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(redirectUri.GetLeftPart(UriPartial.Path).TrimEnd('/') + "/");
                listener.Start();
                Process.Start(authorizationUri.AbsoluteUri);
                using (cancellationToken.Register(listener.Stop))
                {
                    var context = await listener.GetContextAsync();
                    var page = Encoding.UTF8.GetBytes("Signed in: this window can be closed.");
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.Close();
                    return context.Request.Url;
                }
            }
        }
    }
}
