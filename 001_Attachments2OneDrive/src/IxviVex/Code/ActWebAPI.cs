/*
 * Partial API client that reads and writes records, attachments, users, custom entities, fields
 * and picklists over HTTP, plus static reflection helpers that read and write record fields by
 * name. Most network methods build their own HttpClient with auth and database-qualifier headers
 * from the shared settings, or call GetHttpClient, and report failure by returning null, false or
 * default instead of throwing. Lookups chain: a field is found by display name, then its picklist
 * by the field's picklist name, and the current user's contact is found through the user list. The
 * field helpers accept slash paths such as "address/city", "metrics/x" or "udfs/key", and fall
 * back to the record's udfs dictionary whenever the named property cannot be read or written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Act.Shared;
using Newtonsoft.Json;
using System.Net;
using IxviVex.WebApi;
using System.Reflection;
using System.Text.Json.Serialization;

namespace IxviVex
{
    public partial class ActWebApi
    {

        /// <summary>
        /// The history record is created first and the file is attached to the record the server
        /// returns; if creation yields null, no attachment call is made and null is returned.
        /// </summary>
        public async Task<Attachment> CreateHistoryAttachmentAsync(History NewHistory, string fileName)
        {
            var newHistory = await CreateRecordAsync("history", NewHistory);
            if (newHistory != null)
                return await CreateRecordAttachment(newHistory, fileName);
            else
                return null;
        }

        /// <summary>
        /// Returns the attachment body as a string only on HTTP 200; unset settings, 403, any other
        /// status and any exception all end in null.
        /// </summary>
        public async Task<string> GetAttachmentAsync(string parentRecordType, string recordId, string fileName)
        {
            try
            {
                // No request is sent while the settings are not set.
                if (settings.isNotSet())
                    return null;
                using (var client = new HttpClient())
                {

                    // Headers are cleared before the auth and target-database headers are added,
                    // so each request carries exactly these two.
                    client.DefaultRequestHeaders.Clear();
                    client.DefaultRequestHeaders.Add(settings.AuthenticateHeader, settings.BearerToken);
                    client.DefaultRequestHeaders.Add(settings.TargetQualifierHeader, settings.DatabaseQualifier);

                    // The file name is escaped as one path segment, so "a b.pdf" becomes
                    // "a%20b.pdf" and a slash becomes %2F instead of adding a path level.
                    string url = $"{settings.ApiUrl}/records/{parentRecordType}/{recordId}/attachments/{Uri.EscapeDataString(fileName)}";

                    var result = client.GetAsync(url);
                    var response = await result;

                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Forbidden:
                            break;
                        case HttpStatusCode.OK:
                            return await response.Content.ReadAsStringAsync();

                        default:
                            break;
                    }  
                }
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// Deletes the record's documents collection. Only exceptions are retried; status codes
        /// return at once. Trace: attempts run with retryCount 0, 1, 2, 3 and 4, and when attempt 4
        /// throws, 4 &gt; 3 returns false, so there are at most five attempts and four 5-second
        /// waits.
        /// </summary>
        public async Task<bool> DeleteAttachmentAsync(string parentRecordType, string recordId, int retryCount = 0)
        {

            try
            {
                if (settings.isNotSet())
                    return false;
                using (var client = new HttpClient())
                {

                    client.DefaultRequestHeaders.Clear();
                    client.DefaultRequestHeaders.Add(settings.AuthenticateHeader, settings.BearerToken);
                    client.DefaultRequestHeaders.Add(settings.TargetQualifierHeader, settings.DatabaseQualifier);

                    string url = $"{settings.ApiUrl}/records/{parentRecordType}/{recordId}/documents";

                    var result = client.DeleteAsync(url);
                    var response = await result;

                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Forbidden:
                            return false;
                        case HttpStatusCode.OK:
                            return true;

                        // 404 counts as success, since nothing is left to delete.
                        case HttpStatusCode.NotFound:
                            return true;

                        default:
                            return false;
                    }

                }
            }
            catch (Exception err)
            {
                 
                // Stops retrying once four retries have already failed.
                if (retryCount > 3)
                    return false;

                // Waits five seconds before the next attempt, so a failing call blocks its caller
                // for about 20 seconds in total.
                await Task.Delay(5000);
                return await DeleteAttachmentAsync(parentRecordType, recordId, (retryCount + 1));

            }
        }

        public async Task<User> GetUserAsync(string userLogonName)
        {
            // All users come from one paged call with $rows=1000; matching only considers the
            // users that call returns.
            List<User> users = await APICallPAGED<User>("users", null, "$rows=1000", null);
            if (users == null)
                return null;

            // Usernames are matched first, ignoring case, and display names only when no username
            // matches; records with a null name are skipped in each pass.
            User user = users.FirstOrDefault(x => x.username != null && x.username.Equals(userLogonName, StringComparison.OrdinalIgnoreCase));
            if (user == null)
                user = users.FirstOrDefault(x => x.displayName != null && x.displayName.Equals(userLogonName, StringComparison.OrdinalIgnoreCase));
            return user;
        }






        /// <summary>
        /// Resolves the session user to a user record, then loads the contact whose id is that
        /// user's contactID; null if the user is not found.
        /// </summary>
        public async Task<Contact> GetMyRecordAsync()
        {

            User myUser = await GetUserAsync(Session.user.username);
            if (myUser == null)
                return null;
            return await APICallSingleAsync<Contact>("contacts", $"id:'{myUser.contactID}'");
        }


        /// <summary>
        /// Entity names get a "GM_" prefix, so "Project" is read from /entities/GM_Project. The
        /// filter is escaped and passed as $filter. A non-success status returns null, and
        /// exceptions are not caught here, so they reach the caller.
        /// </summary>
        public async Task<List<T>> GetCustomEntities<T>(string entityName, string filter)
        {

            using (var client = GetHttpClient())
            {

                string url = settings.ApiUrl + "/entities/GM_" + entityName;

                if (!String.IsNullOrEmpty(filter))
                    url += "?$filter=" + Uri.EscapeDataString(filter);

                var result = client.GetAsync(url);
                var response = await result;

                // The body is read before the status check but only parsed when the status is a
                // success.
                string textData = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {

                    return JsonConvert.DeserializeObject<List<T>>(textData);
                }
                else
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// PUTs the whole object as JSON to GM_{entityName}/{recordId} and returns the server's
        /// deserialized reply; a non-success status or any exception gives default(T), which is
        /// null for classes.
        /// </summary>
        public async Task<T> UpdateCustomEntities<T>(string entityName, Guid recordId, T updateRecord)
        {

            try
            {
                using (var client = GetHttpClient())
                {

                    string url = settings.ApiUrl + $"/entities/GM_{entityName}/{recordId}";

                    var content = new StringContent(JsonConvert.SerializeObject(updateRecord), Encoding.UTF8, "application/json");

                    var result = client.PutAsync(url, content);
                    var response = await result;
                    if (!response.IsSuccessStatusCode)
                        return default(T);

                    return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
                }
            }
            catch
            {

            }
            return default(T);
        }






        public async Task<Field> GetFieldAsync(string recordType, string displayName)
        {
            // Both values are placed inside single quotes in the filter, so the field must match
            // display name and record type together.
            return await APICallSingleAsync<Field>("fields", $"displayname:'{displayName}' and recordtype:'{recordType}'"); ;
        }

        /// <summary>
        /// If the field is missing or has no picklist name, the lookup is retried with "s"
        /// appended, so "Region" is retried as "Regions". The picklist is then loaded by picklistID
        /// equal to the field's pickListName; anything else, including exceptions, returns null.
        /// </summary>
        public async Task<DropDown> GetDropDownAsync(string recordType, string displayName)
        {
            try
            {
                Field field = await GetFieldAsync(recordType, displayName);


                if (field == null || string.IsNullOrWhiteSpace(field.pickListName))
                {

                    //try again with an "s" on the end:        
                    displayName = displayName + "s";
                    field = await GetFieldAsync(recordType, displayName);

                }
                if (field != null && !string.IsNullOrWhiteSpace(field.pickListName))
                {

                    return await APICallSingleAsync<DropDown>("picklists", $"picklistID:'{field.pickListName}'");

                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Returns null for a null field or one with a blank picklist name, without calling the
        /// API.
        /// </summary>
        public async Task<DropDown> GetDropDownAsync(Field field)
        {
            if (field == null)
                return null;
            if (!string.IsNullOrWhiteSpace(field.pickListName))
                return await GetDropDownAsync_ById(field.pickListName);
            return null;

        }

        public async Task<DropDown> GetDropDownAsync_ById(string pickListId)
        {

            return await APICallSingleAsync<DropDown>("picklists", $"picklistID:'{pickListId}'");

        }

        /// <summary>
        /// Matches the name against either fieldname or title. If nothing matches and the name does
        /// not already end in "s", ignoring case, one retry adds "s": "Type" is retried as "Types",
        /// while "Status" is not retried.
        /// </summary>
        public async Task<DropDown> GetDropDownAsync(string pickListName)
        {
            DropDown pickList = await APICallSingleAsync<DropDown>("picklists", $"(fieldname:'{pickListName}' or title:'{pickListName}')");

            if ((pickList == null) && pickListName.ToLower().Substring(pickListName.Length - 1) != "s")
                pickList = await APICallSingleAsync<DropDown>("picklists", $"(fieldname:'{pickListName}s' or title:'{pickListName}s')");

            return pickList;
        }

        public async Task<bool> UpdateDropDownAsync(DropDown dropDown)
        {
            return await UpdateRecordAsync<DropDown>("picklists", dropDown);
        }




        /// <summary>
        /// Short-circuits, so setField runs only when the new value is non-null and its text is not
        /// blank; the result is then whatever setField reports.
        /// </summary>
        public static bool setField_IfValueNotBlank(ActRecord record, string fieldName, object newValue)
        {
            return (newValue != null && !String.IsNullOrWhiteSpace(newValue.ToString()) && ActWebApi.setField(record, fieldName, newValue));
        }

        /// <summary>
        /// Writes only when the current value is null or blank and the new value's text is not
        /// blank; either check failing returns false. getFieldValue and setFieldValue are used, so
        /// slash paths and the udfs fallback apply here too.
        /// </summary>
        public static bool setField_IfFieldBlank(ActRecord record, string fieldName, object newValue)
        {

            object currentValue = null;
            if (newValue != null)
            {
                currentValue = ActWebApi.getFieldValue(record, fieldName);
                if (currentValue != null)
                {
                    if (!String.IsNullOrWhiteSpace(currentValue.ToString()))
                        return false;
                }
                if (!String.IsNullOrWhiteSpace(newValue.ToString()))
                    return ActWebApi.setFieldValue(record, fieldName, newValue);
            }
            return false;
        }

        public static bool setField(ActRecord record, string fieldName, object newValue)
        {
            try
            {
                // Any exception from the property write sends the value to the udfs dictionary
                // below.
                Reflection.setProperty(record, fieldName, newValue);
                return true;
            }
            catch
            {
                // The udfs value must be a Dictionary<string, object>; any other type makes this
                // null and the method return false.
                Dictionary<string, object> udfs = Reflection.getProperty(record, "udfs") as Dictionary<string, object>;
                if (udfs != null)
                {
                    // An existing key is overwritten and a new key added, so either way the write
                    // reports true.
                    if (udfs.ContainsKey(fieldName))
                    {
                        udfs[fieldName] = newValue;
                        return true;
                    }
                    else
                    {
                        udfs.Add(fieldName, newValue);
                        return true;
                    }
                }
                return false;
            }
        }



        /// <summary>
        /// Blank values already come back as emptyValue from getFieldValue; null is also mapped to
        /// emptyValue, so with emptyValue "n/a" both cases give "n/a".
        /// </summary>
        public static string getFieldValue_String(object record, string fieldName, string stringFormat = null, string emptyValue = null)
        {

            object v = getFieldValue(record, fieldName, stringFormat, emptyValue);
            if (v != null)
                return v.ToString();
            return emptyValue;

        }

        /// <summary>
        /// Only a raw DateTime is returned. Passing a stringFormat makes getFieldValue return a
        /// formatted string, so then `v is DateTime` fails and the result is null.
        /// </summary>
        public static DateTime? getFieldValue_DateTimeN(object record, string fieldName, string stringFormat = null)
        {

            object v = getFieldValue(record, fieldName, stringFormat, null);
            if (v != null && v is DateTime)
                return (DateTime)v;
            return null;

        }


        /// <summary>
        /// For a path, the first segment picks a container: "udfs" reads a dictionary key, while
        /// "address" and "metrics" read a property of that sub-object. When nothing is found, the
        /// full fieldName is read as a top-level property. Blank values become emptyValue and
        /// DateTimes are formatted when stringFormat is given. Any exception leads to a lookup in
        /// udfs under the full fieldName, and a miss there returns null rather than emptyValue.
        /// </summary>
        public static object getFieldValue(object record, string fieldName, string stringFormat = null, string emptyValue = null)
        {


            // "address/city" splits into ["address", "city"]; only the first two segments are
            // used.
            string[] split = fieldName.Split('/');// splits it like address/city or metrics/claimsToday and then uses that tpo determine where to get its value

            object value = null;
            bool found = false;

            try
            {

                if (split.Length > 1)
                {

                    PropertyInfo property;


                    switch (split[0])
                    {
                        case "udfs":

                            property = record.GetType().GetProperty(split[0]);

                            if (property != null)
                            {
                                object udfsDict = property.GetValue(record, null);
                                if (udfsDict != null)
                                {
                                    Dictionary<string, object> d = udfsDict as Dictionary<string, object>;
                                    // A missing key leaves found false, so the top-level lookup
                                    // below runs with the full path.
                                    if (udfsDict != null && d.ContainsKey(split[1]))
                                    {
                                        value = d[split[1]];
                                        found = true;
                                    }
                                }
                            }
                            break;



                        case "address":

                            IxviVex.WebApi.Address address = record.GetType().GetProperty(split[0]).GetValue(record, null) as IxviVex.WebApi.Address;
                            if (address != null)
                            {
                                value = address.GetType().GetProperty(split[1]).GetValue(address, null);
                                found = true;
                            }
                            break;
                        case "metrics":

                            object metrics = record.GetType().GetProperty(split[0]).GetValue(record, null);
                            if (metrics != null)
                            {
                                value = metrics.GetType().GetProperty(split[1]).GetValue(metrics, null);
                                found = true;
                            }
                            break;

                    }


                }

                // A missing property makes GetProperty return null, so this call throws and
                // control moves to the udfs fallback in the catch.
                if (!found)
                    value = record.GetType().GetProperty(fieldName).GetValue(record, null);//find top level field

                // Whitespace-only text counts as empty, so " " returns emptyValue.
                if (value == null || String.IsNullOrWhiteSpace(value.ToString()))
                {
                    return emptyValue;
                }
                else
                {
                    // The format applies only to DateTime values; every other value is returned as
                    // its raw object.
                    if (!String.IsNullOrWhiteSpace(stringFormat))
                        if (value is DateTime)
                            return ((DateTime)value).ToString(stringFormat);

                    return value;
                }



            }
            catch
            {
                //look on udfs:
                try
                {
                    // The key is the full fieldName, so a custom field name with no matching
                    // property is found here. The value is returned raw, with no emptyValue or
                    // formatting applied.
                    Dictionary<string, object> udfsDict = record.GetType().GetProperty("udfs").GetValue(record, null) as Dictionary<string, object>;
                    if (udfsDict != null)
                    {
                        if (udfsDict.ContainsKey(fieldName))
                            return udfsDict[fieldName];

                    }
                }
                catch
                {

                }

            }

            return null;
        }

        /// <summary>
        /// Writes a field by the same path rules as getFieldValue and returns true once the value
        /// is stored somewhere.
        /// </summary>
        public static bool setFieldValue(object record, string fieldName, object fieldValue)
        {
            bool result = false;

            string[] split = fieldName.Split('/');// splits it like address/city or metrics/claimsToday and then uses that tpo determine where to get its value

            try
            {

                if (split.Length > 1)
                {

                    switch (split[0])
                    {
                        case "udfs":

                            Dictionary<string, object> udfsDict = record.GetType().GetProperty(split[0]).GetValue(record, null) as Dictionary<string, object>;
                            if (udfsDict != null)
                            {

                                // The indexer adds or overwrites key split[1].
                                udfsDict[split[1]] = fieldValue;
                                result = true;
                            }

                            break;



                        case "address":
                            IxviVex.WebApi.Address address = record.GetType().GetProperty(split[0]).GetValue(record, null) as IxviVex.WebApi.Address;
                            if (address != null)
                            {

                                // A missing sub-property or a type mismatch throws here, so the
                                // value is stored instead in udfs under the full path, for example
                                // udfs["address/foo"].
                                address.GetType().GetProperty(split[1]).SetValue(address, fieldValue);
                                result = true;
                            }
                            break;
                        case "metrics":
                            object metrics = record.GetType().GetProperty(split[0]).GetValue(record, null);
                            if (metrics != null)
                            {

                                metrics.GetType().GetProperty(split[1]).SetValue(metrics, fieldValue);
                                result = true;
                            }
                            break;
                    }
                }


                // Plain names, unknown prefixes and unresolved paths fall through to a top-level
                // property write.
                if (!result)
                {

                    // If no property has this name, GetProperty returns null and this throws, so
                    // the value ends up in udfs in the catch.
                    record.GetType().GetProperty(fieldName).SetValue(record, fieldValue, null);//sets the top level field value
                    result = true;
                }

            }

            catch
            {
                try
                {
                    //look on udfs:

                    Dictionary<string, object> udfsDict = record.GetType().GetProperty("udfs").GetValue(record, null) as Dictionary<string, object>;
                    if (udfsDict != null)
                    {
                        // An existing key is overwritten and a missing key added.
                        if (udfsDict.ContainsKey(fieldName))
                        {
                            udfsDict[fieldName] = fieldValue;
                            result = true;
                        }
                        else
                        {
                            udfsDict.Add(fieldName, fieldValue);
                            result = true;
                        }
                    }

                }
                catch
                {

                }

            }
            // False only when the property write and the udfs fallback both failed, or when no
            // udfs dictionary exists.
            return result;
        }

    }
}
