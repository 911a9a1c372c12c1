/*
 * Wraps company access in an Act framework library, built on the MutableEntities base, for lookups
 * by ID, by name, by any field or field values, and by date range. Most list queries build
 * Criteria or lookup objects, run them through base.actfwk.Lookups and return the resulting
 * CompanyList sorted either by a named field or by company name through SortBy_CompanyName. It
 * also creates companies, resolves a contact's linked company and gathers the contacts of a set of
 * companies. nextID derives the next padded numeric value of a field from the existing companies.
 */
namespace IxviVex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Act.Framework;
    using Act.Framework.Companies;
    using Act.Framework.Contacts;
    using Act.Framework.Lookups;
    using Act.Framework.MutableEntities;
    using Act.Shared.Collections;
    
    public class Companies : MutableEntities
    {
        static Companies()
        {
            MenuURN = @"C:\dLocal\MyComputer\NorroRel.com\Json\Companies-MENU-ActPageMake.json";
        }

        /// <summary>
        /// Public and writable, so any caller can replace the value that the static constructor
        /// assigns.
        /// </summary>
        public static string MenuURN;

        public Companies(ActLibrary actLibrary) : base(actLibrary, RecordType.Company) { }

        public CompanyFieldDescriptor getCompanyFieldDescriptor(string fieldName) =>
            (CompanyFieldDescriptor)this.getFieldDescriptor(fieldName);

        public CompanyFieldDescriptor fdCompanyName => (CompanyFieldDescriptor)
            this.getFieldDescriptor("CompanyName");

        /// <summary>
        /// Sorts all companies descending on the field and takes the first value that parses as an
        /// integer, then adds one and left-pads it. For example, with a first parseable value of
        /// "0041", paddingCount 5 and '0', the result is 42, then "00042". If no value parses or
        /// there are no companies, the result is defaultValue + 1. A company whose field read
        /// throws is skipped.
        /// </summary>
        public string nextID(string fieldName, int defaultValue, int paddingCount, Char paddingCharacter)
        {
            CompanyList cl = null;
            int n = 0, v;
            cl = base.actfwk.Companies.GetCompanies(new SortCriteria[] { new SortCriteria(ac.Companies.getCompanyFieldDescriptor(fieldName), System.ComponentModel.ListSortDirection.Descending) });
            n = defaultValue;
            if ((cl != null) && (cl.Count > 0))
            {
                foreach (Company c in cl)
                {
                    try
                    {
                        if (int.TryParse(ac.Companies.getField_String(c, fieldName), out v))
                        { n = v; break; }
                    }
                    catch { continue; }
                }
            }
            n += 1;
            return(n.ToString().PadLeft(paddingCount, paddingCharacter));
        }

        /// <summary>
        /// The string must be in a Guid format; a malformed string throws from the Guid
        /// constructor, outside the catch of the overload.
        /// </summary>
        public Company getCompanyBy_Id(string idStr) =>
            getCompanyBy_Id(new Guid(idStr));

        /// <summary>
        /// Any exception from the lookup, including indexing an empty result, is swallowed and
        /// yields null.
        /// </summary>
        public Company getCompanyBy_Id(Guid id)
        {
            Company c = null;
            try
            {
                c = (Company)base.actfwk.Companies.GetCompaniesByID(null, new Guid[] { id })[0];
            }
            catch { c = null; }
            return c;
        }

        /// <summary>
        /// Runs an exact-match lookup on CompanyName and returns only the first match, or null when
        /// nothing matches.
        /// </summary>
        public Company getCompany(string companyName)
        {
            CompanyList cl = null;
            getCompanyFieldDescriptor("CompanyName");
            cl = (CompanyList)base.actfwk.Lookups.LookupCompaniesReplace(companyName, OperatorEnum.Equals, this.fdCompanyName).GetCompanies(null);
            if ((cl != null) && (cl.Count > 0))
                return((Company)cl[0]);
            else
                return (null);
        }

        /// <summary>
        /// Same as the name lookup but on any field descriptor; with several matches only the first
        /// is returned.
        /// </summary>
        public Company getCompany(CompanyFieldDescriptor fd, string fieldValue)
        {
            CompanyList cl = null;
            cl = (CompanyList)base.actfwk.Lookups.LookupCompaniesReplace(fieldValue, OperatorEnum.Equals, fd).GetCompanies(null);
            if ((cl != null) && (cl.Count > 0))
                return ((Company)cl[0]);
            else
                return (null);
        }

        /// <summary>
        /// A contact with Guid.Empty as CompanyID has no linked company, so null is returned
        /// without querying.
        /// </summary>
        public Company getLinkedCompany(Contact c)
        {
            Company company = null;
            if (c.CompanyID != Guid.Empty)
            {
                CompanyList company_list = (CompanyList)this.actfwk.Companies.GetCompaniesByID(this.SortBy_CompanyName, new Guid[] { c.CompanyID });
                if ((company_list != null) && (company_list.Count > 0))
                    return ((Company)company_list[0]);
            }
            return (company);
        }

        /// <summary>
        /// Returns null for a null or empty list, and also when none of the companies has contacts,
        /// never an empty list.
        /// </summary>
        public ContactList getLinkedContacts(CompanyList companies)
        {
            List<Guid> ids;
            if (companies == null) return (null);
            if (companies.Count == 0) return (null);
            ids = new List<Guid>();
            foreach (Company c in companies)
            {
                ContactList cl = (ContactList)c.GetContacts(null);
                if ((cl != null) && (cl.Count > 0))
                    foreach (Contact r in cl)
                    {
                        // A contact linked to several of the companies is added once, so the final
                        // fetch holds no duplicate IDs.
                        if (ids.Contains(r.ID)) continue;
                        ids.Add(r.ID);
                    }
            }
            // All contacts are fetched in one call by their collected IDs rather than merged from
            // the per-company lists.
            if (ids.Count > 0)
                return ((ContactList)this.actfwk.Contacts.GetContactsByID(null, ids.ToArray()));
            else
                return (null);
        }

        public CompanyList lookupCompanies(string fieldName, string fieldValue,
            OperatorEnum operater = OperatorEnum.Equals, string sortByFieldName = null) =>
            lookupCompanies(getCompanyFieldDescriptor(fieldName), fieldValue,
                operater, sortByFieldName);

        /// <summary>
        /// Without sortByFieldName the result is sorted ascending by company name; with it,
        /// ascending by that field.
        /// </summary>
        public CompanyList lookupCompanies(CompanyFieldDescriptor fd, string fieldValue,
            OperatorEnum operater = OperatorEnum.Equals, string sortByFieldName = null) =>
                ((CompanyLookup)base.actfwk.Lookups.LookupCompaniesReplace(
                    fieldValue, operater, fd)).GetCompanies(
                        sortByFieldName != null ? new SortCriteria[] { new SortCriteria(this.getFieldDescriptor(sortByFieldName), System.ComponentModel.ListSortDirection.Ascending) } : this.SortBy_CompanyName);

        public CompanyList getCompanies(string fieldName, string[] fieldValues,
            OperatorEnum operater = OperatorEnum.Equals, string sortByFieldName = null) =>
                getCompanies(getCompanyFieldDescriptor(fieldName), fieldValues,
                    operater, sortByFieldName);

        /// <summary>
        /// Builds one criterion per value, all joined with Or, so values "A" and "B" give field = A
        /// OR field = B. Returns null when fd is null, when no criteria column exists for it, or
        /// when fieldValues is empty.
        /// </summary>
        public CompanyList getCompanies(CompanyFieldDescriptor fd, string[] fieldValues,
            OperatorEnum operater = OperatorEnum.Equals, string sortByFieldName = null)
        {
            CriteriaColumn column = null;
            List<Criteria> criteria_list = null;
            if (fd != null)
            {
                column = base.actfwk.Lookups.GetCriteriaColumn(fd);
                if (column == null) return null;
                criteria_list = new List<Criteria>();
                foreach (string v in fieldValues)
                    criteria_list.Add(new Criteria(LogicalOperator.Or, 0, 0, column, operater, v));
                if (criteria_list.Count > 0)
                {
                    SortCriteria[] sort = sortByFieldName != null ? new SortCriteria[] { new SortCriteria(this.getFieldDescriptor(sortByFieldName), System.ComponentModel.ListSortDirection.Ascending) } : this.SortBy_CompanyName;
                    // The last criterion gets LogicalOperator.None, since no further criterion
                    // follows it.
                    criteria_list[criteria_list.Count - 1].LogicalOperator = LogicalOperator.None;
                    return ((CompanyList)base.actfwk.Lookups.LookupCompaniesReplace(criteria_list.ToArray()).GetCompanies(sort));
                }
            }
            return null;
        }

        public CompanyList lookupCompanies_DateRange(string fieldName, DateTime? fromDate, DateTime? toDate,
            string sortByFieldName = null) =>
            lookupCompanies_DateRange(getCompanyFieldDescriptor(fieldName),
                fromDate, toDate, sortByFieldName);

        /// <summary>
        /// Only the date part is compared, because every bound is formatted as yyyy-MM-dd. From
        /// alone gives field &gt;= from; to alone gives field &lt; to, so the to day is excluded.
        /// Both bounds on the same day give equality on that day. Different days give &gt;= from
        /// AND &lt; to, so a range from day 1 to day 5 covers days 1 to 4. With neither bound, or a
        /// null fd, the result is null.
        /// </summary>
        public CompanyList lookupCompanies_DateRange(CompanyFieldDescriptor fd, DateTime? fromDate,
            DateTime? toDate, string sortByFieldName = null)
        {
            if (fd != null)
            {
                CriteriaColumn column = actfwk.Lookups.GetCriteriaColumn(fd);
                Criteria[] criteria = null;
                if (fromDate.HasValue && !toDate.HasValue)
                    criteria = new Criteria[] { new Criteria(LogicalOperator.None, 0, 0,
                        column, OperatorEnum.GreaterThanEquals, fromDate.Value.ToString("yyyy-MM-dd")) };
                else if (!fromDate.HasValue && toDate.HasValue)
                    criteria = new Criteria[] { new Criteria(LogicalOperator.None, 0, 0,
                        column, OperatorEnum.LessThan, toDate.Value.ToString("yyyy-MM-dd")) };
                else if (fromDate.HasValue && toDate.HasValue)
                    if (fromDate.Value.Date == toDate.Value.Date)
                        criteria = new Criteria[] { new Criteria(LogicalOperator.None, 0, 0,
                            column, OperatorEnum.Equals, fromDate.Value.ToString("yyyy-MM-dd")) };
                    else
                        criteria = new Criteria[] {
                            new Criteria(LogicalOperator.And, 0, 0, column, OperatorEnum.GreaterThanEquals, fromDate.Value.ToString("yyyy-MM-dd")),
                            new Criteria(LogicalOperator.None, 0, 0, column, OperatorEnum.LessThan, toDate.Value.ToString("yyyy-MM-dd"))
                        };

                if (criteria != null)
                    return actfwk.Lookups.LookupCompaniesReplace(criteria).GetCompanies(
                        sortByFieldName != null ? new SortCriteria[] { new SortCriteria(this.getFieldDescriptor(
                            sortByFieldName), System.ComponentModel.ListSortDirection.Ascending)} : this.SortBy_CompanyName);
            }
            return null;
        }

        /// <summary>
        /// Because the bound is only a date, companies edited earlier on the same day as editDate
        /// are included too; results are sorted by CompanyName.
        /// </summary>
        public CompanyList getCompanies_EditedAfter(DateTime editDate) =>
            lookupCompanies_DateRange(getCompanyFieldDescriptor("LastModified"), editDate, null, "CompanyName");

        /// <summary>
        /// Update is called right after setting the name, so the returned company has already been
        /// saved with it.
        /// </summary>
        public Company new_Company(string _CompanyName)
        {
            Company c = (Company)base.actfwk.Companies.CreateCompany();
            c.Name = _CompanyName;
            c.Update();
            return (c);
        }

        /// <summary>
        /// Each read builds a new one-element array, so callers may modify it without affecting
        /// later reads.
        /// </summary>
        public SortCriteria[] SortBy_CompanyName
        {
            get
            {
                CompanyFieldDescriptor fd = this.fdCompanyName;
                return new SortCriteria[] { new SortCriteria(fd, System.ComponentModel.ListSortDirection.Ascending) };
            }
        }

        /// <summary>
        /// Sorts ascending on the CRMCreateDate field, which is looked up through
        /// getFieldDescriptor on each read.
        /// </summary>
        public SortCriteria[] SortBy_CreateDate
        {
            get { return (new SortCriteria[] { new SortCriteria(this.getFieldDescriptor("CRMCreateDate"), System.ComponentModel.ListSortDirection.Ascending) }); }
        }
    }
}
