/*
 * Holds the archive settings and uses them to upload files to a SharePoint drive through
 * DocumentArchive, and builds destination paths and HTML report lines. The constructor normalizes
 * the destination folder and fixes a check-in comment that every upload reuses. Each upload call
 * creates a new DocumentArchive from the account's email address and access token, looks up the
 * site from the SharePoint URL and passes that result on as the upload target. GetFinalRedirect
 * follows HTTP redirects one hop at a time, and CleanWebUrl uses it to tidy links that contain
 * encoded quotes.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Forms;
using Act.Framework;
using Act.Shared.Collections;
using Microsoft.Graph;
using Exception = System.Exception;

namespace IxviVex.DocArchive
{
    internal class Act
    {
        private Settings settings;
        private bool? isTrial;
        private string checkInComment = "";

        internal Settings s { 
            get => settings;
            set => settings = value;
        }

        internal bool? inTrial { 
            get => isTrial;
            set => isTrial = value;
        }

        public Act(Settings settings)
        {
            s = settings;

            // A null folder is left as is; otherwise "Docs" becomes "Docs/", which
            // GetDestinationPath relies on when it appends a year or a file name directly.
            if (s.destinationFolder != null && !s.destinationFolder.EndsWith("/"))
            {
                // Append a trailing "/" to destinationPath to tell Graph this is a FOLDER,
                // so it will create the path as folders.
                s.destinationFolder += "/";
            }
            // Built once from the database name and passed to every UploadFile call this instance
            // makes.
            checkInComment =
                "Uploaded by Attachments2OneDrive from " + s.actDatabase +
                ". CheckIn comments are disabled for SharePoint Online deployments to prevent errors.";
        }
        
        /// <summary>
        /// Only records the trial flag and logs the notice; the offset date is not read and the
        /// result is always false.
        /// </summary>
        public virtual bool? processAttachments(DateTime? recordOffsetDate = default, bool? isTrial = default)
        {
            inTrial = isTrial;
            Logging.WriteLine(
                "Embedded Attachments logic will be removed in version 1.1.  Please confirm that you are not using this feature.");
            return false;
        }

        internal async Task<DriveItem> VerifyLocation()
        {
            DocumentArchive ODAccount = new DocumentArchive(s.userAccount.emailAddress, s.userAccount.accessToken, s.filesRequireCheckIn);
            var siteId = await ODAccount.GetMySiteId(s.sharepointUrl);
            Logging.WriteLine("" + siteId);

            // With yearly folders on, the path gains a folder named after the current year;
            // otherwise the year is null and only the base folder is used.
            int? attachmentYear = s.useYearlyFolder == true ? DateTime.Now.Year : (int?)null;
            string destinationPath = GetDestinationPath("", s.destinationFolder, attachmentYear);

            var driveForSite = await ODAccount.GetMySiteId(s.sharepointUrl);
            // An empty source path with a destination that ends in "/" targets the folder itself;
            // this method returns null whatever the upload gives back.
            await ODAccount.UploadFile("", destinationPath, driveForSite, checkInComment);
            return null;
        }

        internal async Task<DriveItem> UploadFile(string sourcePath, string destinationPath)
        {
            DriveItem uploadedFile = default;
            DocumentArchive ODAccount = new DocumentArchive(s.userAccount.emailAddress, s.userAccount.accessToken, s.filesRequireCheckIn);
            // The site lookup runs on every upload because each call builds a fresh
            // DocumentArchive.
            var driveForSite = await ODAccount.GetMySiteId(s.sharepointUrl);

            uploadedFile = await ODAccount. UploadFile(sourcePath , destinationPath, driveForSite, checkInComment);
            return uploadedFile;
        }


        /// <summary>
        /// Sends HEAD requests without auto-redirect so that each hop is seen. The do-while makes
        /// maxRedirCount + 1 requests, so the default of 0 checks only one hop. It returns the URL
        /// it reached on a 200, on any non-redirect status, or on a WebException (which
        /// HttpWebRequest raises for error statuses), and returns null on any other exception.
        /// </summary>
        public static string GetFinalRedirect(string url, int maxRedirCount = 0)
        {
            if (string.IsNullOrWhiteSpace(url))
                return url;

            string newUrl = url;

            do
            {
                HttpWebResponse resp = null;

                // Attempt to resolve the URL
                try
                {
                    var req = (HttpWebRequest)WebRequest.Create(url);
                    req.Method = "HEAD";
                    req.AllowAutoRedirect = false;

                    resp = (HttpWebResponse)req.GetResponse();

                    var status = resp.StatusCode;

                    if (status == HttpStatusCode.OK)
                    // return the final URL in the redirect chain
                    {
                        return newUrl;
                    }

                    switch (status)
                    {
                        case HttpStatusCode.Moved:
                        case HttpStatusCode.Redirect:
                        case HttpStatusCode.RedirectMethod:
                        case HttpStatusCode.TemporaryRedirect:
                        {
                            newUrl = resp.Headers["Location"];

                            // A redirect status without a Location header stops the walk at the
                            // URL that was just requested.
                            if (newUrl == null)
                            // we redirected but there's no redirect URL, so just use the URL we initially had
                            {
                                return url;
                            }

                            if (newUrl.IndexOf("://", StringComparison.Ordinal) == -1)
                            // the URL does not specify the scheme and host, so we need to create a valid URL with the initial schema and host
                            {
                                // A relative Location such as "/c" is resolved against the current
                                // URL, so it keeps that URL's scheme and host.
                                newUrl = new Uri(new Uri(url), newUrl).ToString();
                            }

                            // set the new url 
                            url = newUrl;
                        }
                            break;

                        default:
                            return newUrl;
                    }
                }
                catch (WebException)
                {
                    return newUrl;
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                    return null;
                }
                finally
                {
                    // The response is closed in every case, including the early returns, so that
                    // connections are released.
                    if (resp != null)
                        resp.Close();
                }
            } while (maxRedirCount-- > 0);

            return newUrl;
        }

        /// <summary>
        /// Only URLs that contain "%22" are changed. It follows one redirect hop, turns "%3F" back
        /// into "?", and cuts the URL at the last "Abc.aspx" if there is one.
        /// </summary>
        internal string CleanWebUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url) || !url.Contains("%22"))
                return url;

            url = GetFinalRedirect(url);

            url = url.Replace("%3F", "?");

            int i = url.LastIndexOf("Abc.aspx");

            if (i > -1) url = url.Substring(0, i);

            return url;
        }

        internal virtual string GetDestinationPath(string filenameOnly, string baseFolder, int? attachmentYear)
        {
            // With baseFolder "Docs/" and file "a.pdf", a year gives "Docs/<year>/a.pdf" and no
            // year gives "Docs/a.pdf".
            if (attachmentYear.HasValue) 
                return string.Format("{0}{1}/{2}", baseFolder, attachmentYear, filenameOnly);
            return baseFolder + filenameOnly;
        }

        internal virtual string GetReferencedFile(string shortcutFilename)
        {
            return FileShortcuts.GetLinkedFile(shortcutFilename);
        }

        /// <summary>
        /// The new line goes before the HTML already collected, so the latest entries appear first.
        /// </summary>
        internal virtual string AddMissingFileHTML(string missingFilename, string htmlDetails)
        {
            return string.Format(ActLibrary.htmlLineTemplate, "Missing attachment: " + missingFilename) + htmlDetails;
        }

        internal virtual string AddFileUrlHTML(string fileURL, string fileName, string htmlDetails)
        {
            // The URL is used as both the link target and the visible text, and the result is
            // prepended to htmlDetails.
            return string.Format(ActLibrary.htmlLineTemplate,
                "<a href=\"" + fileURL + "\" target=\"_blank\">" + fileURL + "</a>") + htmlDetails;
        }
    }
}
