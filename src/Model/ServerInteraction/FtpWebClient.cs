/*
 * Makes FTP requests in active rather than passive mode and logs in with a fixed user name and the
 * update password fetched from TelnedexInteropAPI on every request.
 */
using Telnedex.GUI.Apps.TelnedexUpdater.Model.TelnedexInterop;
using System.Net;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.ServerInteraction
{
    internal class FtpWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(System.Uri address)
        {
            FtpWebRequest webRequest = (FtpWebRequest)base.GetWebRequest(address);
            webRequest.UsePassive = false;

            string updatePassword = TelnedexInteropAPI.GetUpdatePassword();

            webRequest.Credentials = new NetworkCredential("UPDATE_FTP_USER", updatePassword);
            return webRequest;
        }
    }
}
