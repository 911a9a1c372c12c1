/*
 * Wraps the Act! framework's company API with lookup, ID-generation and creation helpers built on
 * the MutableEntities base class. Most lookups build a criteria set from a field descriptor that
 * the base class resolves by field name, run it through the framework's lookup service, and read
 * the matching companies with sort criteria attached. Unless a sort field name is passed, results
 * are sorted by company name ascending. Helpers that find nothing return null rather than an empty
 * list, so callers must check for null before iterating.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Act.Framework;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Entities;
using Act.Framework.Lookups;
using Act.Framework.MutableEntities;
using Act.Shared.Collections;
using Operator = Act.Framework.Lookups.OperatorEnum;

namespace IxviVex;

public class Companies : MutableEntities
{
    public static string MenuURN;

    /// <summary>
    /// Binds the base entity helpers to the Company record type, which the inherited
    /// getFieldDescriptor calls then resolve fields against.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Companies(ActLibrary actLibrary)
        : base(actLibrary, RecordType.Company)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public CompanyFieldDescriptor getCompanyFieldDescriptor(string fieldName)
    {
        return (CompanyFieldDescriptor)getFieldDescriptor(fieldName);
    }

    public CompanyFieldDescriptor fdCompanyName
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return (CompanyFieldDescriptor)getFieldDescriptor("Name");
        }
    }

    /// <summary>
    /// Reads all companies sorted descending on the field and takes the first value that parses as
    /// an int, so non-numeric or blank values are skipped. For example, if the first parseable
    /// value is 41, with padding 5 and '0', the result is "00042". If nothing parses, the result is
    /// defaultValue + 1. PadLeft never truncates, so a number longer than paddingCount is returned
    /// in full.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string nextID(string fieldName, int defaultValue, int paddingCount, char paddingCharacter)
    {
        CompanyList companyList = (CompanyList)actfwk.Companies.GetCompanies(new SortCriteria[]
        {
            new SortCriteria(ac.Companies.getCompanyFieldDescriptor(fieldName), ListSortDirection.Descending)
        });
        int result = defaultValue;

        if (companyList != null && companyList.Count > 0)
        {
            foreach (Company item in companyList)
            {
                // A read failure on one company is swallowed, and the loop moves on to the next
                // company.
                try
                {
                    if (int.TryParse(ac.Companies.getField_String(item, fieldName, null, ""), out int parsed))
                    {
                        result = parsed;
                        break;
                    }
                }
                catch
                {
                }
            }
        }

        int nextID = result + 1;
        return nextID.ToString().PadLeft(paddingCount, paddingCharacter);
    }


    [MethodImpl(MethodImplOptions.NoInlining)]
    public Company getCompanyBy_Id(string idStr)
    {
        return getCompanyBy_Id(new Guid(idStr));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Company getCompanyBy_Id(Guid id)
    {
        // Any exception, from the lookup or from reading element 0 of the result, becomes a null
        // return.
        try
        {
            return actfwk.Companies.GetCompaniesByID(null, new Guid[1] { id })[0];
        }
        catch
        {
            return null;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Company getCompany(string companyName)
    {
        getCompanyFieldDescriptor("Name");

        // Exact match on the company name only; when several companies share the name, the first
        // returned is used.
        CompanyList companyList = actfwk.Lookups.LookupCompaniesReplace(companyName, Operator.Equal, fdCompanyName)
            .GetCompanies(null);

        if (companyList != null && companyList.Count > 0)
        {
            return companyList[0];
        }

        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Company getCompany(CompanyFieldDescriptor fd, string fieldValue)
    {
        CompanyList companyList =
            (CompanyList)actfwk.Lookups.LookupCompaniesReplace(fieldValue, Operator.Equal, fd).GetCompanies(null);

        if (companyList != null && companyList.Count > 0)
        {
            return companyList[0];
        }

        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Company getLinkedCompany(Contact c)
    {
        Company result = null;
        // An empty CompanyID marks a contact with no linked company, and null is returned without
        // a query.
        if (c.CompanyID != Guid.Empty)
        {
            CompanyList companyList =
                (CompanyList)actfwk.Companies.GetCompaniesByID(SortBy_CompanyName, new Guid[1] { c.CompanyID });
            if (companyList != null && companyList.Count > 0)
            {
                return companyList[0];
            }
        }

        return result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ContactList getLinkedContacts(CompanyList companies)
    {
        if (companies == null || companies.Count == 0)
        {
            return null;
        }

        List<Guid> companyIDs = new List<Guid>();
        foreach (Company company in companies)
        {
            ContactList contacts = company.GetContacts(null);
            if (contacts == null || contacts.Count <= 0)
            {
                continue;
            }

            foreach (Contact contact in contacts)
            {
                // List.Contains is a linear scan, so de-duplication costs grow with the square of
                // the contact count.
                if (companyIDs.Contains(contact.ID))
                {
                    continue;
                }

                companyIDs.Add(contact.ID);
            }
        }

        if (companyIDs.Count > 0)
        {
            return (ContactList)actfwk.Contacts.GetContactsByID(null, companyIDs.ToArray());
        }

        return null;
    }

    /// <summary>
    /// Resolves the field name to a descriptor and passes every other argument to the descriptor
    /// overload unchanged.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public CompanyList lookupCompanies(string fieldName, string fieldValue,
        OperatorEnum operater = OperatorEnum.Equal, string sortByFieldName = null)
    {
        return lookupCompanies(getCompanyFieldDescriptor(fieldName), fieldValue, operater, sortByFieldName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public CompanyList lookupCompanies(CompanyFieldDescriptor fd, string fieldValue,
        OperatorEnum operater = OperatorEnum.Equal, string sortByFieldName = null)
    {
        // A named sort field is sorted ascending; otherwise the sort falls back to company name.
        SortCriteria[] sortCriteria = ((sortByFieldName == null) ? SortBy_CompanyName : new SortCriteria[1]
        {
            new SortCriteria(getFieldDescriptor(sortByFieldName), ListSortDirection.Ascending)
        });

        return (CompanyList)actfwk.Lookups
            .LookupCompaniesReplace(fieldValue, operater, fd)
            .GetCompanies(sortCriteria);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public CompanyList getCompanies(string fieldName, string[] fieldValues,
        OperatorEnum operater = OperatorEnum.Equal, string sortByFieldName = null)
    {
        return getCompanies(getCompanyFieldDescriptor(fieldName), fieldValues, operater, sortByFieldName);
    }

    /// <summary>
    /// Matches companies whose field equals any of the given values, by building one criterion per
    /// value and chaining them with OR. Returns null when fd is null, has no criteria column, or
    /// fieldValues is empty.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public CompanyList getCompanies(CompanyFieldDescriptor fd, string[] fieldValues,
        OperatorEnum operater = OperatorEnum.Equal, string sortByFieldName = null)
    {
        if (fd != null)
        {
            CriteriaColumn criteriaColumn = actfwk.Lookups.GetCriteriaColumn(fd);
            if (criteriaColumn != null)
            {
                List<Criteria> list = new List<Criteria>();
                string[] array = fieldValues;
                foreach (string fieldValue in array)
                {
                    list.Add(new Criteria(LogicalOperator.Or, 0, 0, criteriaColumn, operater, fieldValue));
                }

                if (list.Count > 0)
                {
                    SortCriteria[] sortCriteria = ((sortByFieldName != null)
                        ? new SortCriteria[1]
                        {
                            new SortCriteria(getFieldDescriptor(sortByFieldName), ListSortDirection.Ascending)
                        }
                        : SortBy_CompanyName);

                    // The last criterion closes the chain, so its operator is set to NA. For
                    // ["A","B"] this gives A OR B, with B carrying NA.
                    list[list.Count - 1].LogicalOperator = LogicalOperator.NA;

                    return (CompanyList)actfwk.Lookups.LookupCompaniesReplace(list.ToArray())
                        .GetCompanies(sortCriteria);
                }
            }
        }

        return null;
    }


    [MethodImpl(MethodImplOptions.NoInlining)]
    public CompanyList lookupCompanies_DateRange(string fieldName, DateTime? fromDate, DateTime? toDate,
        string sortByFieldName = null)
    {
        return lookupCompanies_DateRange(getCompanyFieldDescriptor(fieldName), fromDate, toDate, sortByFieldName);
    }

    /// <summary>
    /// Builds a date criterion from whichever bounds are set; both bounds are inclusive. With no
    /// bounds set, array stays null and the method returns null.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public CompanyList lookupCompanies_DateRange(CompanyFieldDescriptor fd, DateTime? fromDate, DateTime? toDate,
        string sortByFieldName = null)
    {
        CompanyList result = null;
        if (fd != null)
        {
            CriteriaColumn criteriaColumn = actfwk.Lookups.GetCriteriaColumn(fd);
            Criteria[] array = null;

            if (fromDate.HasValue && !toDate.HasValue)
            {
                array = new Criteria[1]
                {
                    new Criteria(LogicalOperator.NA, 0, 0, criteriaColumn, OperatorEnum.GreaterThanEqual,
                        fromDate.Value.ToString("d"))
                };
            }
            else if (!fromDate.HasValue && toDate.HasValue)
            {
                array = new Criteria[1]
                {
                    new Criteria(LogicalOperator.NA, 0, 0, criteriaColumn, OperatorEnum.LessThanEqual,
                        toDate.Value.ToString("d"))
                };
            }
            else if (fromDate.HasValue && toDate.HasValue)
            {
                // When both bounds fall on the same calendar day, a single Equal test replaces the
                // two-sided range.
                if (fromDate.Value.Date == toDate.Value.Date)
                {
                    array = new Criteria[1]
                    {
                        new Criteria(LogicalOperator.NA, 0, 0, criteriaColumn, OperatorEnum.Equal,
                            fromDate.Value.ToString("d"))
                    };
                }
                else
                {
                    // For a real range, the lower bound is joined to the upper bound with And, and
                    // the upper bound ends the chain with NA.
                    array = new Criteria[2]
                    {
                        new Criteria(LogicalOperator.And, 0, 0, criteriaColumn, OperatorEnum.GreaterThanEqual,
                            fromDate.Value.ToString("d")),
                        new Criteria(LogicalOperator.NA, 0, 0, criteriaColumn, OperatorEnum.LessThanEqual,
                            toDate.Value.ToString("d"))
                    };
                }
            }

            // Dates are passed as the current culture's short-date string ("d"), so the time of
            // day is dropped from each bound.
            if (array != null)
            {
                SortCriteria[] array2 = ((sortByFieldName == null)
                    ? SortBy_CompanyName
                    : new SortCriteria[1]
                    {
                        new SortCriteria(getFieldDescriptor(sortByFieldName), ListSortDirection.Ascending),
                    });

                return actfwk.Lookups.LookupCompaniesReplace(array).GetCompanies(array2);
            }
        }

        return result;
    }


    [MethodImpl(MethodImplOptions.NoInlining)]
    public CompanyList getCompanies_EditedAfter(DateTime editDate)
    {
        // Uses an inclusive lower bound on the last-edit date and no upper bound. Results are
        // sorted oldest edit first.
        return lookupCompanies_DateRange("Date Last Edited", editDate, null, "Date Last Edited");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Company new_Company(string _CompanyName)
    {
        // The new company is saved at once by Update, so a caller's later field changes need
        // another Update.
        Company company = actfwk.Companies.CreateCompany();
        company.Name = _CompanyName;
        company.Update();
        return company;
    }

    /// <summary>
    /// Each get builds a new one-element array, so callers may modify the result without affecting
    /// other lookups.
    /// </summary>
    public SortCriteria[] SortBy_CompanyName
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            CompanyFieldDescriptor fd = fdCompanyName;
            return new SortCriteria[1]
            {
                new SortCriteria(fd, ListSortDirection.Ascending)
            };
        }
    }

    /// <summary>
    /// Sorts ascending on the "Create Date" field, resolved through the base descriptor lookup on
    /// each call.
    /// </summary>
    public SortCriteria[] SortBy_CreateDate
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return new SortCriteria[1]
            {
                new SortCriteria(getFieldDescriptor("Create Date"), ListSortDirection.Ascending)
            };
        }
    }
}
