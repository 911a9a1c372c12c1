/*
 * Holds one contact record as a plain data object, with no logic of its own. It has an empty
 * constructor and public get/set properties for names, company, e-mail addresses, two addresses,
 * six phone groups, activity dates, flags and a map of custom fields. Further members come from
 * ActRecord.
 */
using System;
using System.Collections.Generic;

namespace IxviVex.WebApi
{
    public class Contact : ActRecord
    {
        /// <summary>
        /// Does nothing, so a new Contact starts with every property declared here at its default,
        /// null for all of them, and callers fill in only what they have.
        /// </summary>
        public Contact()
        {
        }

        public string idStatus { get; set; }

        /// <summary>
        /// Value-type properties are nullable, so null can mean "not set", which stays distinct
        /// from false, zero or a real date.
        /// </summary>
        public bool? isUser { get; set; }

        public string company { get; set; }

        public string department { get; set; }

        public string companyID { get; set; }

        public string contactType { get; set; }

        public string namePrefix { get; set; }

        public string firstName { get; set; }

        public string middleName { get; set; }

        public string lastName { get; set; }

        public string nameSuffix { get; set; }

        public string fullName { get; set; }

        public bool? isFavourite { get; set; }

        public bool? isImported { get; set; }

        public DateTime? importDate { get; set; }

        public bool? isPrivate { get; set; }

        public string lastResults { get; set; }

        public DateTime? lastEmail { get; set; }

        public DateTime? lastAttempt { get; set; }

        public DateTime? lastReach { get; set; }

        public DateTime? lastMeeting { get; set; }

        public DateTime? lastLetterSent { get; set; }

        public decimal? latitude { get; set; }

        public decimal? longitude { get; set; }

        public string messengerID { get; set; }

        public string referredBy { get; set; }

        public string salutation { get; set; }

        public string jobTitle { get; set; }

        public decimal? amaScore { get; set; }

        public string emailAddress { get; set; }

        public string altEmailAddress { get; set; }

        public string personalEmailAddress { get; set; }

        public string website { get; set; }

        public DateTime? birthday { get; set; }

        public Address businessAddress { get; set; }

        /// <summary>
        /// Each phone kind (business, mobile, fax, home, alternate, pager) uses the same four
        /// fields: number, extension, numeric country code and mask format. Each field is set on
        /// its own, so an extension may be present without a number.
        /// </summary>
        public string businessPhone { get; set; }

        public string businessExtension { get; set; }

        public int? businessCountryCode { get; set; }

        public string businessMaskFormat { get; set; }

        public string mobilePhone { get; set; }

        public string mobileExtension { get; set; }

        public int? mobileCountryCode { get; set; }

        public string mobileMaskFormat { get; set; }

        public string faxPhone { get; set; }

        public string faxExtension { get; set; }

        public int? faxCountryCode { get; set; }

        public string faxMaskFormat { get; set; }

        public Address homeAddress { get; set; }

        public string homePhone { get; set; }

        public string homeExtension { get; set; }

        public int? homeCountryCode { get; set; }

        public string homeMaskFormat { get; set; }

        public string alternatePhone { get; set; }

        public string alternateExtension { get; set; }

        public int? alternateCountryCode { get; set; }

        public string alternateMaskFormat { get; set; }

        public string pagerPhone { get; set; }

        public string pagerExtension { get; set; }

        public int? pagerCountryCode { get; set; }

        public string pagerMaskFormat { get; set; }

        public bool? aemOptOut { get; set; }

        public bool? aemBounceBack { get; set; }

        /// <summary>
        /// created and edited use DateTimeOffset, which keeps the UTC offset, while the other dates
        /// here are plain DateTime.
        /// </summary>
        public DateTimeOffset? created { get; set; }

        public DateTimeOffset? edited { get; set; }

        public string editedBy { get; set; }

        public string recordOwner { get; set; }

        public string recordManager { get; set; }

        /// <summary>
        /// Has no initializer, so it is null until assigned and callers must check before reading
        /// or adding keys. Values are typed object, so readers must cast them.
        /// </summary>
        public Dictionary<string, object> customFields { get; set; }
    }
}
