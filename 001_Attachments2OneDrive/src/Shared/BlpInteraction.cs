/*
 * Declares a BlpInteraction class with no members in the global namespace, alongside using
 * directives for Windows Forms, Microsoft identity and Graph clients, HTTP, cryptography and Act
 * framework namespaces.
 */
using System.Windows.Forms;
using Microsoft.Identity.Client;
using Microsoft.Graph;
using Microsoft.Graph.Auth;
using System.Net.Http.Headers;
using System.Net.Http;

using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.ActivityAccessors;
using Act.Framework.ActivitySeries;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.CalendarDelegates;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.Opportunities;
using Act.Framework.Users;
using System.Security.Cryptography;


class BlpInteraction
{
    

}
