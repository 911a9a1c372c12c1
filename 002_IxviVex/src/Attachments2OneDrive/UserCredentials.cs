/*
 * Holds a user's email and tokens, and derives the authorisation state and its toggle label from
 * the access token.
 */
namespace IxviVex.DocArchive
{
    public class UserCredentials 
    {
        public string emailAddress { get; set; }
        public string accessToken { get; set; }

        /// <summary>
        /// A null or empty token counts as unauthorised.
        /// </summary>
        public bool isAuthorised => string.IsNullOrEmpty(accessToken) ? false : true;

        public string authoriseLabel => isAuthorised ? "Deauthorise in App" : "Authorise in App";

        public string registrationToken { get; set; }
    }
}
