/*
 * Wraps Act! framework calls for opportunities and their product line items: fetching
 * opportunities and products, finding product field descriptors, reading field values as DateTime,
 * string, decimal, int or bool, and writing values converted by field type. It also creates
 * products and links them to an opportunity, reads and writes the eight opportunity user fields,
 * handles Opportunity Book notes, runs lookups, and resolves processes, stages and status values.
 * Readers that take a field name first resolve a descriptor through one of the finder methods and
 * then call the overload that takes a descriptor. As a result, an unknown name throws before any
 * value is read. Writers go from setProductField into setField, which switches on the descriptor's
 * Act field type. Creation goes through new_OpportunityProduct, and add_OpportunityProduct links
 * the new product to the opportunity and saves it with Update.
 */
using System;

using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Companies;
using Act.Framework.Opportunities;
using Act.Framework.SupplementalFiles;
using Act.Framework.Phones;
using Act.Framework.Notes;
using Act.Framework.Lookups;
using Act.Framework.ComponentModel;
using Act.Framework.CustomEntities;
using Act.Framework.MutableEntities;
using Act.Framework.MutableFields;


using Act.Shared;
using Act.Shared.Collections;
using System.Windows.Forms;
using System.Data;
using Act.Framework.Users;

namespace IxviVex
{
    /// <summary>
    /// The members actfwk, ac and getFieldDescriptor used throughout are not declared in this
    /// class, so they come from the MutableEntities base.
    /// </summary>
    public class Opportunities : MutableEntities
    {
        /// <summary>
        /// Sums, over every product on the opportunity, the gap between list price and discounted
        /// price times the quantity. A null opportunity, a null product list or an empty one gives
        /// 0. A product whose DiscountPrice exceeds its Price lowers the total.
        /// </summary>
        public decimal TotalDiscount(Act.Framework.Opportunities.Opportunity opportunity)
        {
            decimal wTotal = 0;
            // need to go through each product on this opp adding discounts
            if (opportunity != null)
            {
                CustomEntityList<Act.Framework.Opportunities.OpportunityProduct> oPs = null;
                oPs = opportunity.GetProducts(null);

                if (oPs != null)
                {
                    if (oPs.Count > 0)
                    {
                        foreach (Act.Framework.Opportunities.OpportunityProduct oP in oPs) 
                        {
                            // Example: Price 100, DiscountPrice 80 and Quantity 3 add (100 - 80) *
                            // 3 = 60 to the running total.
                            wTotal = wTotal + ((oP.Price - oP.DiscountPrice) * oP.Quantity);
                        }
                    }
                }
            }

            return wTotal;
        } // end function TotalDiscount


        #region "Opportunities"
        /// <summary>
        /// Wraps the single ID in a one-element array for the batch lookup and returns element 0 of
        /// the result.
        /// </summary>
        public Act.Framework.Opportunities.Opportunity getOppportunity(Guid _ID)
        {
            return actfwk.Opportunities.GetOpportunitiesByID(null, new Guid[] { _ID })[0];
        }
        #endregion "Opportunities"
        #region Products
        /// <summary>
        /// Passes the name straight to the framework's product lookup by name.
        /// </summary>
        public Act.Framework.Opportunities.Product getProduct(string _Name)
        {
            return actfwk.Products.GetProductByName(_Name);
        }

        /// <summary>
        /// Passes the item number straight to the framework's product lookup by item number.
        /// </summary>
        public Act.Framework.Opportunities.Product getProductByItemNumber(string _ItemNumber)
        {
            return actfwk.Products.GetProductByItemNumber(_ItemNumber);
        }

        #endregion Products
        #region OppProducts

        /// <summary>
        /// Searches every DB field descriptor of the opportunity-product manager. A descriptor
        /// matches if its "Table.Column" text equals the argument exactly and case-sensitively, or
        /// if it is a custom entity descriptor whose display name equals the argument ignoring
        /// case. The first match wins. Exceptions inside the loop are discarded. These include a
        /// failed cast when a table.column match is not a custom entity descriptor, and a null
        /// argument reaching ToLower. Every one of them ends in the "not recognized" exception
        /// below, as does an empty descriptor list.
        /// </summary>
        public CustomEntityFieldDescriptor getOpportunityProductFieldDescriptor(string _FieldName)
        {
            // find by table and column name or by display name
            CustomEntityFieldDescriptor foundit = null;
            try
            {
                DBFieldDescriptor[] cfds = actfwk.Products.OpportunityProductManager.GetFieldDescriptors();
                for (int i = 0; i < cfds.Length; i++)
                {
                    DBFieldDescriptor thefd = cfds[i];
                    // The key is built as TableName + "." + ColumnName, so "Table.Column" matches
                    // only with that exact spelling and case.
                    if (thefd.TableName + "." + thefd.ColumnName == _FieldName)
                    {
                        foundit = (CustomEntityFieldDescriptor)thefd;
                        break;
                    }
                    else
                    {
                        // Only descriptors that have a display name and are custom entity
                        // descriptors are compared by display name, so the cast inside cannot
                        // fail.
                        if ((thefd.DisplayName != null) && (thefd is CustomEntityFieldDescriptor) && (_FieldName.ToLower() == thefd.DisplayName.ToLower()))
                        {
                            foundit = (CustomEntityFieldDescriptor)thefd;
                            break;
                        }
                    }

                }
            }
            catch
            {
            }
            // Reached both when nothing matched and when the loop threw, so callers cannot tell
            // the two cases apart.
            if (foundit == null)
            {
                throw new Exception(string.Format("Product Custom Card field {0} not recognized.", _FieldName));
            }

            return foundit;
        }

        /// <summary>
        /// Forwards to getSuperProductFieldDescriptor. Every reader and writer here that takes a
        /// field name, except getProductField_String, therefore matches by display name only and
        /// never by "Table.Column".
        /// </summary>
        public CustomEntityFieldDescriptor getProductFieldDescriptor(string _FieldName)
        {
            return getSuperProductFieldDescriptor(_FieldName);
        }

        /// <summary>
        /// Looks through the custom entity field descriptors of the opportunity-product manager for
        /// the first whose display name equals the argument ignoring case. Descriptors without a
        /// display name are skipped. Both a miss and any failure during the search end in the same
        /// "not recognized" exception. The catch replaces even the method's own not-found exception
        /// with a new one, so the original exception's details never reach the caller.
        /// </summary>
        public CustomEntityFieldDescriptor getSuperProductFieldDescriptor(string _FieldName)
        {
            try
            {
                actfwk.Products.GetFieldDescriptors();
                CustomEntityFieldDescriptor[] cfds = actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptors();
                CustomEntityFieldDescriptor foundit = null;
                for (int i = 0; i < cfds.Length; i++)
                {
                    CustomEntityFieldDescriptor thefd = cfds[i];
                    if (thefd.DisplayName != null)
                    {
                        if (_FieldName.ToLower() == thefd.DisplayName.ToLower())
                        {
                            foundit = thefd;
                            break;
                        }
                    }
                }
                if (foundit == null)
                {
                    throw new Exception(string.Format("Product Custom Card field {0} not recognized.", _FieldName));
                }

                return foundit;
            }
            catch {
                throw new Exception(string.Format("Product Custom Card field {0} not recognized.", _FieldName));
            }
        }

        /// <summary>
        /// Matches only custom entity descriptors, by the exact, case-sensitive "Table.Column"
        /// text, and never by display name. Exceptions during the search are discarded, and a miss
        /// throws the "not recognized" exception.
        /// </summary>
        public CustomEntityFieldDescriptor getProductFieldDescriptor_ByColumnName(string _FieldName)
        {

            // need to find by column name
            CustomEntityFieldDescriptor foundit = null;
            try
            {
                CustomEntityFieldDescriptor[] cfds = actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptors();
                for (int i = 0; i < cfds.Length; i++)
                {
                    CustomEntityFieldDescriptor thecfd = cfds[i];
                    if (_FieldName == string.Format("{0}.{1}", thecfd.TableName, thecfd.ColumnName))
                    {
                        foundit = thecfd;
                        break;
                    }

                }
            }
            catch
            {
            }
            if (foundit == null)
            {
                throw new Exception(string.Format("Product Custom Card field {0} not recognized.", _FieldName));
            }

            return foundit;
        }

        /// <summary>
        /// Resolves the descriptor by display name first, so an unknown name throws here before any
        /// value is read.
        /// </summary>
        public DateTime getProductField_DateTime(OpportunityProduct _OppProduct, string _FieldName)
        {
            MutableEntityFieldDescriptor mefd = getProductFieldDescriptor(_FieldName);
            return getProductField_DateTime(_OppProduct, mefd);
        }
        /// <summary>
        /// Returns a stored DateTime as is and parses a stored string with DateTime.TryParse under
        /// the current culture. A null descriptor or product, a null or DBNull value, an
        /// unparseable string or any other type all give DateTime.MinValue. Callers test against
        /// MinValue to detect "no date".
        /// </summary>
        public DateTime getProductField_DateTime(OpportunityProduct _OppProduct, MutableEntityFieldDescriptor _FieldDescriptor)
        {
            object wValue = null;
            if ((_FieldDescriptor != null) && (_OppProduct != null))
            {
                wValue = _FieldDescriptor.GetValue(_OppProduct);
                if (wValue != null)
                {
                    if (wValue != System.DBNull.Value)
                    {
                        if (wValue.GetType() == typeof(DateTime))
                        {
                            return (System.DateTime)wValue;
                        }
                        if (wValue.GetType() == typeof(string))
                        {
                            DateTime dt;
                            if (DateTime.TryParse(wValue.ToString(), out dt))
                            {
                                return dt;
                            }
                        }

                    }
                }
            }
            return DateTime.MinValue;
        }
        /// <summary>
        /// The only reader by name that uses getOpportunityProductFieldDescriptor, so it accepts
        /// "Table.Column" as well as a display name. With a null product it returns empty at once,
        /// without resolving the name, so an unknown name throws only when a product is given.
        /// </summary>
        public string getProductField_String(OpportunityProduct _OppProduct, string _FieldName, bool _LongDateFormat = false)
        {
            if (_OppProduct != null)
            {

                CustomEntityFieldDescriptor wCEFD = getOpportunityProductFieldDescriptor(_FieldName);
                object wValue = wCEFD.GetValue(_OppProduct);
                _FieldName = wCEFD.DisplayName;
                if (wValue != null)
                {
                    // Date and AnnualEvent fields holding a DateTime are formatted as a long or
                    // short date, depending on _LongDateFormat, in the current culture. A date
                    // field holding any other type falls to the generic ToString below.
                    if (((wCEFD.ACTFieldType == Act.Framework.Database.FieldDataType.Date) || (wCEFD.ACTFieldType == Act.Framework.Database.FieldDataType.AnnualEvent)) && (wValue.GetType() == typeof(System.DateTime)))
                    {
                        if (_LongDateFormat)
                        {
                            return ((DateTime)wValue).ToLongDateString();
                        }
                        else
                        {
                            return ((DateTime)wValue).ToShortDateString();
                        }
                    }
                    else
                    {
                        // Currency decimals use the "c" format of the current culture, for example
                        // 12.5 becomes "$12.50" under en-US. A currency field holding a
                        // non-decimal falls through to ToString.
                        if (wCEFD.ACTFieldType == Act.Framework.Database.FieldDataType.Currency)
                        {
                            if (wValue.GetType() == typeof(decimal))
                            {
                                decimal dec = (decimal)wValue;
                                return dec.ToString("c");
                            }
                        }

                        // DBNull gives an empty string rather than DBNull's own text.
                        if ((wValue != System.DBNull.Value) && (wValue != null))
                        {
                            return wValue.ToString();
                        }

                    }
                }
                return "";
            }
            else
            {
                return string.Empty;
            }

        }
        /// <summary>
        /// Formats the value with the descriptor-based getProductField_String, then marks line
        /// breaks for HTML. Each Environment.NewLine is kept and followed by "&lt;br/&gt;", so "a"
        /// + NewLine + "b" becomes "a" + NewLine + "&lt;br/&gt;b". The literal "%13" to "%10"
        /// substitution runs only when the text has no Environment.NewLine. Null or empty text is
        /// returned unchanged.
        /// </summary>
        public string getProductField_StringHTML(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor, string _StringFormat = null)
        {
            string wVal = getProductField_String(_OppProduct, _FieldDescriptor, _StringFormat);
            if (string.IsNullOrEmpty(wVal))
                return wVal;
            if (wVal.Contains(System.Environment.NewLine))
                wVal = wVal.Replace(System.Environment.NewLine, System.Environment.NewLine + "<br/>");
            else if (wVal.Contains("%13"))
                wVal = wVal.Replace(@"%13", @"%10");
            return wVal;
        }
        /// <summary>
        /// Chooses a format from the descriptor's Act field type. Date and AnnualEvent give a short
        /// date, Time gives a short time, DateTime gives the full default ToString, and Currency
        /// decimals use the "c" format. Each format applies only when the stored value has the
        /// matching CLR type. Otherwise the value's ToString is used. A null descriptor or product,
        /// a null value or DBNull gives an empty string.
        /// </summary>
        public string getProductField_String(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor, string _StringFormat = null)
        {
            if ((_FieldDescriptor == null) || (_OppProduct == null))
            {
                return string.Empty;
            }
            object obj = _FieldDescriptor.GetValue(_OppProduct);
            if (obj != null)
            {
                if ((_FieldDescriptor.ACTFieldType == Act.Framework.Database.FieldDataType.Date) || (_FieldDescriptor.ACTFieldType == Act.Framework.Database.FieldDataType.AnnualEvent))
                {
                    if (obj.GetType() == typeof(System.DateTime))
                    {
                        System.DateTime dt = (System.DateTime)obj;
                        return dt.ToShortDateString();
                    }
                }
                if ((_FieldDescriptor.ACTFieldType == Act.Framework.Database.FieldDataType.Time) && (obj is System.DateTime))
                {
                    System.DateTime dt = (System.DateTime)obj;
                    return dt.ToShortTimeString();
                }
                if ((_FieldDescriptor.ACTFieldType == Act.Framework.Database.FieldDataType.DateTime) && (obj is System.DateTime))
                {
                    System.DateTime dt = (System.DateTime)obj;
                    return dt.ToString();
                }
                if ((_FieldDescriptor.ACTFieldType == Act.Framework.Database.FieldDataType.Currency) && (obj.GetType() == typeof(decimal)))
                {
                    decimal dectesting = (decimal)obj;
                    return dectesting.ToString("c");
                }
            }
            if ((obj != System.DBNull.Value) && (obj != null))
            {
                return obj.ToString();
            }
            return "";
        }

        /// <summary>
        /// Returns the raw stored object, which may be null, DBNull or any CLR type. Null comes
        /// back when either argument is null.
        /// </summary>
        public object getProductField(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor)
        {
            if ((_FieldDescriptor != null) && (_OppProduct != null))
            {
                return _FieldDescriptor.GetValue(_OppProduct);
            }
            return null;
        }

        /// <summary>
        /// Resolves by display name, so an unknown name throws rather than returning null.
        /// </summary>
        public int? getProductField_IntN(OpportunityProduct oppProduct, string fieldName)
        {
            return getProductField_IntN(oppProduct, getProductFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Returns a Number field's int as is. A decimal in a Currency or Decimal field goes
        /// through Convert.ToInt32, which rounds to the nearest integer with ties to even, so 2.5
        /// gives 2 and 3.5 gives 4, and which throws OverflowException outside the int range. Any
        /// other non-null, non-DBNull value is parsed with int.TryParse from its text, so "12"
        /// gives 12 but "12.0" gives null. Missing arguments, null, DBNull and unparseable text
        /// give null.
        /// </summary>
        public int? getProductField_IntN(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor)
        {
            if ((_FieldDescriptor != null) && (_OppProduct != null))
            {
                object obj = _FieldDescriptor.GetValue(_OppProduct);
                if (obj != null)
                {
                    if ((_FieldDescriptor.ACTFieldType == Act.Framework.Database.FieldDataType.Number) && (obj is int))
                    {
                        return (int)obj;
                    }
                    if (((_FieldDescriptor.ACTFieldType == Act.Framework.Database.FieldDataType.Currency) || (_FieldDescriptor.ACTFieldType == Act.Framework.Database.FieldDataType.Decimal)))
                    {
                        if (obj is decimal)
                        {
                            return Convert.ToInt32(obj);
                        }
                    }
                }
                if (((obj != System.DBNull.Value) && (obj != null)))
                {
                    int parsed;
                    if (int.TryParse(obj.ToString(), out parsed))
                        return parsed;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Resolves by display name, then applies the descriptor overload's rule that every missing
        /// or unreadable value becomes 0.
        /// </summary>
        public decimal getProductField_Decimal(OpportunityProduct _OppProduct, string _FieldName)
        {

            CustomEntityFieldDescriptor wCEFD = getProductFieldDescriptor(_FieldName);
            return getProductField_Decimal(_OppProduct, wCEFD);

        }

        /// <summary>
        /// The value comes from the non-nullable descriptor overload, so empty or unreadable values
        /// arrive as 0 rather than null.
        /// </summary>
        public decimal? getProductField_DecimalN(OpportunityProduct _OppProduct, string _FieldName)
        {

            CustomEntityFieldDescriptor wCEFD = getProductFieldDescriptor(_FieldName);
            return getProductField_Decimal(_OppProduct, wCEFD);

        }

        /// <summary>
        /// Resolves by display name, then uses the descriptor overload that takes a default.
        /// </summary>
        public decimal getProductField_Decimal(OpportunityProduct _OppProduct, string _FieldName, decimal _DefaultValue)
        {
            CustomEntityFieldDescriptor wCEFD = null;
            decimal? wVal = null;
            wCEFD = getProductFieldDescriptor(_FieldName);
            wVal = getProductField_Decimal(_OppProduct, wCEFD, _DefaultValue);
            if (wVal.HasValue)
                return wVal.Value;
            return _DefaultValue;
        }
        /// <summary>
        /// A Decimal or Currency field holding a decimal returns it directly. Any other non-null,
        /// non-DBNull value is parsed with decimal.TryParse, and text that does not parse returns
        /// _DefaultValue. A null or DBNull value returns 0, not the default. A null descriptor or
        /// product returns the default. Example with default 5: "abc" gives 5, "7.25" gives 7.25,
        /// DBNull gives 0.
        /// </summary>
        public decimal getProductField_Decimal(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor, decimal _DefaultValue)
        {
            object wValue = null;

            if (_FieldDescriptor != null)
            {
                if (_OppProduct != null)
                {
                    wValue = _FieldDescriptor.GetValue(_OppProduct);
                    if (wValue != null)
                    {
                        if (_FieldDescriptor.ACTFieldType == Act.Framework.Database.FieldDataType.Decimal)
                        {
                            if (wValue is decimal)
                            {
                                return (decimal)wValue;
                            }
                        }
                        if (_FieldDescriptor.ACTFieldType == Act.Framework.Database.FieldDataType.Currency)
                        {
                            if (wValue is decimal)
                            {
                                return Convert.ToDecimal(wValue);
                            }
                        }
                    }
                    if (((wValue != System.DBNull.Value) && (wValue != null)))
                    {
                        decimal parsed;
                        if (decimal.TryParse(wValue.ToString(), out parsed))
                            return parsed;
                        return _DefaultValue;
                    }
                    return 0;
                }
            }
            return _DefaultValue;
        }

        /// <summary>
        /// Same conversion rules as the overload above, except that every failing case returns 0,
        /// including a null descriptor or product and unparseable text.
        /// </summary>
        public decimal getProductField_Decimal(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor)
        {
            object wValue = null;
            if ((_FieldDescriptor != null) && (_OppProduct != null))
            {
                wValue = _FieldDescriptor.GetValue(_OppProduct);
                if (wValue != null)
                {
                    if (((_FieldDescriptor.ACTFieldType == Act.Framework.Database.FieldDataType.Decimal) || (_FieldDescriptor.ACTFieldType == Act.Framework.Database.FieldDataType.Currency)))
                    {
                        if (wValue is decimal)
                        {
                            return (decimal)wValue;
                        }
                    }
                }
                if (((wValue != System.DBNull.Value) && (wValue != null)))
                {
                    decimal parsed;
                    if (decimal.TryParse(wValue.ToString(), out parsed))
                        return parsed;
                }
                return 0;
            }
            return 0;
        }
        /// <summary>
        /// A null or empty name skips the lookup and returns false. A non-empty unknown name throws
        /// from the finder. A YesNo field holding a bool returns it. Otherwise the text must parse
        /// with bool.TryParse, which accepts "true" or "false" in any case, so "1" or "yes" gives
        /// false.
        /// </summary>
        public bool getProductField_Bool(OpportunityProduct _OppProduct, string _FieldName)
        {
            CustomEntityFieldDescriptor wCEFD = null;
            object wValue = null;
            bool wReturn = false;

            if (!string.IsNullOrEmpty(_FieldName))
            {
                wCEFD = getProductFieldDescriptor(_FieldName);
            }
            if ((wCEFD != null) && (_OppProduct != null))
            {
                wValue = wCEFD.GetValue(_OppProduct);
            }
            if (wValue != null)
            {
                // wCEFD cannot be null here, because wValue is only set after the descriptor check
                // above.
                if (wCEFD.ACTFieldType == Act.Framework.Database.FieldDataType.YesNo)
                {
                    if (wValue is bool)
                    {
                        return (bool)wValue;
                    }
                }
                if (bool.TryParse(wValue.ToString(), out wReturn))
                {
                    return wReturn;
                }
            }

            return false;

        }
        /// <summary>
        /// Same rules as the overload by name, taking the descriptor directly. A null descriptor or
        /// product gives false.
        /// </summary>
        public bool getProductField_Bool(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor)
        {
            object wValue = null;
            bool wReturn = false;

            if ((_FieldDescriptor != null) && (_OppProduct != null))
            {
                wValue = _FieldDescriptor.GetValue(_OppProduct);
            }
            if (wValue != null)
            {
                if (_FieldDescriptor.ACTFieldType == Act.Framework.Database.FieldDataType.YesNo)
                {
                    if (wValue is bool)
                    {
                        return (bool)wValue;
                    }
                }
                if (bool.TryParse(wValue.ToString(), out wReturn))
                {
                    return wReturn;
                }
            }

            return false;
        }
        /// <summary>
        /// Uses the nullable reader, which resolves by display name, and returns defaultValue when
        /// that reader yields null.
        /// </summary>
        public int getProductField_Int(OpportunityProduct oppProduct, string fieldname, int defaultValue)
        {
            int? value = getProductField_IntN(oppProduct, fieldname);
            if (value.HasValue)
                return value.Value;
            return defaultValue;

        }
        /// <summary>
        /// Returns _DefaultValue for every case in which getProductField_IntN yields null, for
        /// example unparseable text or a null product.
        /// </summary>
        public int getProductField_Int(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor, int _DefaultValue)
        {
            int? wValue = getProductField_IntN(_OppProduct,_FieldDescriptor);
            if (wValue.HasValue)
                return wValue.Value;

            return _DefaultValue;

        }
        /// <summary>
        /// The name "ContactOwner" with a non-empty value is treated as a user name. The user is
        /// looked up through ac.Users.getUser and, if found, becomes the product's record manager.
        /// The method returns afterwards even when no user is found. Any other name, or
        /// "ContactOwner" with a null or empty value, is resolved by display name, and a null value
        /// is written as an empty string. Every exception, including "not recognized", is rethrown
        /// with the field name and the inner message.
        /// </summary>
        public void setProductField(OpportunityProduct _Product, string _FieldName, object _FieldValue)
        {
            try
            {
                if (_FieldName == "ContactOwner")
                {
                    Act.Framework.Users.User wUser = null;
                    if (_FieldValue != null)
                    {
                        if (!string.IsNullOrEmpty(_FieldValue.ToString()))
                        {
                            wUser = ac.Users.getUser(null, _FieldValue.ToString(), false);
                            if (wUser != null)
                            {
                                _Product.SetRecordManager(wUser);
                            }
                            return;
                        }
                    }
                }
                // getSuperProductFieldDescriptor throws rather than returning null, so the null
                // check below only guards against that contract changing.
                CustomEntityFieldDescriptor wCEFD = getSuperProductFieldDescriptor(_FieldName);
                if (wCEFD != null)
                {
                    if (_FieldValue != null)
                    {
                        setField(_Product, wCEFD, _FieldValue);
                    }
                    else
                    {
                        setField(_Product, wCEFD, "");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Can't set Product Field '{0}': {1}", _FieldName, ex.Message));
            }

        }
        /// <summary>
        /// A null descriptor makes this a silent no-op. A null value is written as an empty string.
        /// Exceptions from setField are rethrown with a generic prefix and the inner message.
        /// </summary>
        public void setProductField(OpportunityProduct _Product, CustomEntityFieldDescriptor _FieldDescriptor, object _FieldValue)
        {
            try
            {
                if (_FieldDescriptor != null)
                {
                    if (_FieldValue != null)
                    {
                        setField(_Product, _FieldDescriptor, _FieldValue);
                    }
                    else
                    {
                        setField(_Product, _FieldDescriptor, "");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Can't set Product Field descriptor: {0}", ex.Message));
            }
        }

        
        /// <summary>
        /// Writes one value by converting it according to the descriptor's Act field type. A null
        /// or empty value clears the field by writing "". The special display-name literal checked
        /// below routes the text to a user lookup and sets the record manager instead. Each case
        /// branch returns, so exactly one SetValue, or none, happens per call. Conversion
        /// exceptions escape to the caller, except those in the date branch, which are swallowed.
        /// </summary>
        public void setField(OpportunityProduct _Product, CustomEntityFieldDescriptor _FieldDescriptor, object _FieldValue)
        {
            #region Set Field
            string wString = null;
            User wUser = null;
            bool wBool = false;
            Act.Framework.MutableEntities.StringSizeAttribute wSizeAttribute = null;
            if (_FieldDescriptor == null)
                return;
            // A value whose ToString is empty is cleared the same way as null, before any
            // type-specific handling.
            if ((_FieldValue == null) || (_FieldValue.ToString() == string.Empty))
            {
                _FieldDescriptor.SetValue(_Product, "");
                return;
            }
            wString = _FieldValue.ToString();
            // Compared exactly and case-sensitively. When no user matches, the field is left
            // unchanged.
            if (_FieldDescriptor.DisplayName == "<record manager field>")
            {
                wUser = ac.Users.getUser(null, wString, false);
                if (wUser != null)
                {
                    _Product.SetRecordManager(wUser);
                }
                return;
            }
            switch (_FieldDescriptor.ACTFieldType)
            {
                // bool.TryParse accepts "True" or "false" in any case. Any other text, such as
                // "yes" or "1", stores false.
                case Act.Framework.Database.FieldDataType.YesNo:
                    {
                        if (bool.TryParse(wString, out wBool))
                        {
                            _FieldDescriptor.SetValue(_Product, wBool);
                        }
                        else
                        {
                            if (wString.ToLower() == "true")
                            {
                                _FieldDescriptor.SetValue(_Product, true);
                            }
                            else
                            {
                                _FieldDescriptor.SetValue(_Product, false);
                            }
                        }
                        return;
                    }
                case Act.Framework.Database.FieldDataType.Character:
                case Act.Framework.Database.FieldDataType.InitialCaps:
                case Act.Framework.Database.FieldDataType.Lowercase:
                case Act.Framework.Database.FieldDataType.Uppercase:
                    {
                        // Text longer than the StringSizeAttribute size is cut to that many
                        // characters. For example, size 10 and a 15-character value store the
                        // first 10 characters. Shorter text is stored whole.
                        wSizeAttribute = (Act.Framework.MutableEntities.StringSizeAttribute)_FieldDescriptor.Attributes[typeof(Act.Framework.MutableEntities.StringSizeAttribute)];
                        if (wSizeAttribute.Size < wString.Length)
                        {
                            _FieldDescriptor.SetValue(_Product, wString.Substring(0, wSizeAttribute.Size));
                        }
                        else
                        {
                            _FieldDescriptor.SetValue(_Product, wString);
                        }
                        return;
                    }
                case Act.Framework.Database.FieldDataType.Phone:
                    {
                        // Phone fields are written through the phone-number descriptor found by
                        // "Table.Column". The text goes to ac.formatPhone together with the
                        // country name that PhoneManager reports for this product.
                        object obj = actfwk.PhoneManager.GetPhoneNumberFieldDescriptor(_FieldDescriptor.TableName + "." + _FieldDescriptor.ColumnName);
                        string country = (string)actfwk.PhoneManager.CountryNameFromEntity(_Product);
                        ((System.ComponentModel.PropertyDescriptor)obj).SetValue(_Product, ac.formatPhone(wString, country, false));
                        return;
                    }
                case Act.Framework.Database.FieldDataType.Number:
                    {
                        // This literal text clears the field instead of being parsed.
                        if (wString == "<empty number value>")
                        {
                            _FieldDescriptor.SetValue(_Product, "");
                            return;
                        }
                        if (_FieldValue.GetType() == typeof(int))
                        {
                            // An int equal to int.MinValue or int.MaxValue clears the field
                            // instead of being stored.
                            if (((int)_FieldValue == int.MinValue) || ((int)_FieldValue == int.MaxValue))
                            {
                                _FieldDescriptor.SetValue(_Product, "");
                            }
                            else
                            {
                                _FieldDescriptor.SetValue(_Product, _FieldValue);
                            }
                        }
                        else
                        {
                            // Non-int values go through their text. Trailing '%' characters are
                            // removed, Convert.ToDecimal parses the rest under the current
                            // culture, and the cast to int truncates toward zero. For example,
                            // "42.9%" stores 42 and "-3.7" stores -3. Unparseable text throws
                            // FormatException, and values beyond the int range throw
                            // OverflowException.
                            _FieldDescriptor.SetValue(_Product, (int)Convert.ToDecimal(wString.TrimEnd('%')));
                        }
                        return;
                    }
                case Act.Framework.Database.FieldDataType.Date:
                case Act.Framework.Database.FieldDataType.DateTime:
                case Act.Framework.Database.FieldDataType.AnnualEvent:
                    {
                        try
                        {
                            // A DateTime equal to DateTime.MinValue is not stored directly. It
                            // falls to the text branch below, where ac.parseDate decides.
                            if ((_FieldValue.GetType() == typeof(DateTime)) && ((DateTime)_FieldValue != DateTime.MinValue))
                            {
                                _FieldDescriptor.SetValue(_Product, _FieldValue);
                            }
                            else if (_FieldValue is double)
                            {
                                // Doubles and decimals are read as OLE Automation dates: the whole
                                // part counts days and the fraction gives the time of day, so a
                                // value ending in .5 means noon.
                                _FieldDescriptor.SetValue(_Product, DateTime.FromOADate((double)_FieldValue));
                            }
                            else if (_FieldValue is decimal)
                            {
                                _FieldDescriptor.SetValue(_Product, DateTime.FromOADate(Convert.ToDouble((decimal)_FieldValue)));
                            }
                            else
                            {
                                DateTime? wDate = ac.parseDate(wString);
                                if (wDate.HasValue)
                                {
                                    _FieldDescriptor.SetValue(_Product, wDate.Value);
                                }
                                else
                                {
                                    // Text that ac.parseDate cannot turn into a date clears the
                                    // field.
                                    _FieldDescriptor.SetValue(_Product, "");
                                }
                            }
                        }
                        catch
                        {
                        }
                        // The empty catch above means a failed date write leaves the field as it
                        // was, and the caller gets no error.
                        return;
                    }
                case Act.Framework.Database.FieldDataType.Currency:
                case Act.Framework.Database.FieldDataType.Decimal:
                    {
                        // This literal text clears the field instead of being parsed.
                        if (wString == "<empty decimal value>")
                        {
                            _FieldDescriptor.SetValue(_Product, "");
                            return;
                        }
                        if (_FieldValue.GetType() == typeof(decimal))
                        {
                            _FieldDescriptor.SetValue(_Product, _FieldValue);
                        }
                        else if (_FieldValue.GetType() == typeof(double))
                        {
                            _FieldDescriptor.SetValue(_Product, Convert.ToDecimal(_FieldValue));
                        }
                        else
                        {
                            // The two placeholder literals are removed and trailing '%' characters
                            // are trimmed before Convert.ToDecimal parses under the current
                            // culture. For example, "12.50%" stores 12.50. Text that still fails
                            // to parse throws FormatException.
                            wString = wString.Replace("<currency symbol>", "").Replace("<group separator>", "").TrimEnd('%');
                            _FieldDescriptor.SetValue(_Product, Convert.ToDecimal(wString));
                        }
                        return;
                    }
                default:
                    {
                        // All remaining field types receive the value's text unchanged.
                        _FieldDescriptor.SetValue(_Product, wString);
                        return;
                    }
            }
            #endregion Set Field
        }

        /// <summary>
        /// Shorthand with an empty item number and a discount of 0.
        /// </summary>
        public Act.Framework.Opportunities.OpportunityProduct new_OpportunityProduct(string _Name, decimal _Cost, decimal _Price, decimal _Quantity, Opportunity opportunity = null)
        {
            return new_OpportunityProduct(_Name, "", _Cost, _Price, _Quantity, 0, opportunity);
        }
        /// <summary>
        /// Creates a new opportunity-product entity and copies the name, item number, cost, price,
        /// quantity and discount onto it. Update is called only when an opportunity is passed,
        /// after linking the product to that single opportunity. Without an opportunity, the entity
        /// is returned without Update being called here.
        /// </summary>
        public Act.Framework.Opportunities.OpportunityProduct new_OpportunityProduct(string _Name, string _ItemNumber, decimal _Cost, decimal _Price, decimal _Quantity, decimal _Discount, Opportunity opportunity = null)
        {
            #region new_OpportunityProduct
            Act.Framework.Opportunities.OpportunityProduct wNewOppProd = null;
            wNewOppProd = actfwk.Products.OpportunityProductManager.CreateCustomEntity();
            wNewOppProd.Name = _Name;
            wNewOppProd.ItemNumber = _ItemNumber;
            wNewOppProd.Cost = _Cost;
            wNewOppProd.Price = _Price;
            wNewOppProd.Quantity = _Quantity;
            wNewOppProd.Discount = _Discount;
            if (opportunity != null)
            {
                wNewOppProd.SetOpportunities(actfwk.Opportunities.GetOpportunityAsOpportunityList(opportunity));
                wNewOppProd.Update();
            }
            return wNewOppProd;
            #endregion new_OpportunityProduct
        }

        public Act.Framework.Opportunities.OpportunityProduct add_OpportunityProduct(Act.Framework.Opportunities.Opportunity _Opp, string _Name, decimal _Cost, decimal _Price, decimal _Quantity)
        {
            return add_OpportunityProduct(_Opp, _Name, "", _Cost, _Price, _Quantity);
        }
        /// <summary>
        /// Calls the seven-argument overload with a discount of 0. A failed attempt shows a modal
        /// error box and then tries again, up to five attempts in all. Each of the first four
        /// failures shows "Trying again", and the fifth shows "Stopping" and returns null. The
        /// message boxes block the calling thread until dismissed, so this overload needs a UI
        /// thread.
        /// </summary>
        public Act.Framework.Opportunities.OpportunityProduct add_OpportunityProduct(Act.Framework.Opportunities.Opportunity _Opp, string _Name, string _ItemNumber, decimal _Cost, decimal _Price, decimal _Quantity)
        {
            int retries = 0;
            while (true)
            {
                try
                {
                    return add_OpportunityProduct(_Opp, _Name, _ItemNumber, _Cost, _Price, _Quantity, 0);
                }
                catch(Exception ex)
                {
                    retries++;
                    if (retries < 5)
                    {
                        MessageBox.Show(string.Format(@"Error in add_OpportunityProduct:{0}, Trying again", ex.Message), @"Error in ACT Tday Helper", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        continue; // retry
                    }
                    else
                    {
                        MessageBox.Show(string.Format(@"Error in add_OpportunityProduct:{0}, Stopping", ex.Message), @"Error in ACT Tday Helper", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    }
                }
            }

            return null;
        }
        #endregion OppProducts
        #region "Add a Product" 
        public Act.Framework.Opportunities.OpportunityProduct add_OpportunityProduct(Act.Framework.Opportunities.Opportunity _Opp, string _Name, decimal _Cost, decimal _Price, decimal _Quantity, decimal _Discount)
        {
            return add_OpportunityProduct(_Opp, _Name, "", _Cost, _Price, _Quantity, _Discount);
        }
        /// <summary>
        /// Builds the product through new_OpportunityProduct without an opportunity, so nothing is
        /// saved there. It then links the product to _Opp and sets the discount and item number,
        /// and a single Update saves it with the link already in place. Exceptions from these calls
        /// propagate to the caller.
        /// </summary>
        public Act.Framework.Opportunities.OpportunityProduct add_OpportunityProduct(Act.Framework.Opportunities.Opportunity _Opp, string _Name, string _ItemNumber, decimal _Cost, decimal _Price, decimal _Quantity, decimal _Discount)
        {
            Act.Framework.Opportunities.OpportunityProduct wNewOP = new_OpportunityProduct(_Name, _Cost, _Price, _Quantity);
            wNewOP.SetOpportunities(actfwk.Opportunities.GetOpportunityAsOpportunityList(_Opp));
            wNewOP.Discount = _Discount;
            wNewOP.ItemNumber = _ItemNumber;
            wNewOP.Update();
            return wNewOP;
        }
        #endregion "Add a Product"
        #region "Opportunity User Fields"
        /// <summary>
        /// Numbers 1 to 8 select User1 to User8. Any other number returns null.
        /// </summary>
        private object getUserFieldValue(Act.Framework.Opportunities.Opportunity _Opportunity, int _UserFieldNumber)
        {
            object wField = null;
            switch (_UserFieldNumber)
            {
                case 1:
                    wField = _Opportunity.User1;
                    break;
                case 2:
                    wField = _Opportunity.User2;
                    break;
                case 3:
                    wField = _Opportunity.User3;
                    break;
                case 4:
                    wField = _Opportunity.User4;
                    break;
                case 5:
                    wField = _Opportunity.User5;
                    break;
                case 6:
                    wField = _Opportunity.User6;
                    break;
                case 7:
                    wField = _Opportunity.User7;
                    break;
                case 8:
                    wField = _Opportunity.User8;
                    break;
                default:
                    break;
            }
            return wField;

        }
        /// <summary>
        /// Only an exact decimal is returned. Null, an out-of-range field number and every other
        /// type give 0, without any parsing.
        /// </summary>
        public decimal getUserField_Decimal(Act.Framework.Opportunities.Opportunity _Opportunity, int _UserFieldNumber)
        {
            object wField = null;
            wField = getUserFieldValue(_Opportunity, _UserFieldNumber);
            if (wField != null)
            {
                if (wField.GetType() == typeof(decimal))
                {
                    return (decimal)wField;
                }
            }
            return 0;
        }
        /// <summary>
        /// A string is parsed with DateTime.TryParse under the current culture, and a DateTime is
        /// returned as is. Unparseable text, other types, null and out-of-range field numbers all
        /// give DateTime.MinValue.
        /// </summary>
        public System.DateTime getUserField_DateTime(Act.Framework.Opportunities.Opportunity _Opportunity, int _UserFieldNumber)
        {

            object wField = null;
            wField = getUserFieldValue(_Opportunity, _UserFieldNumber);
            if (wField != null)
            {
                if (wField.GetType() == typeof(string))
                {
                    DateTime dt;
                    if (DateTime.TryParse(wField.ToString(), out dt))
                        return dt;

                }
                else
                {
                    if (wField.GetType() == typeof(DateTime))
                    {
                        return (DateTime)wField;
                    }
                }
            }
            return DateTime.MinValue;
        }
        /// <summary>
        /// Assigns the value to User1 to User8 without conversion. Numbers outside 1 to 8 are
        /// ignored silently. No Update is called here.
        /// </summary>
        public void setUserField(Act.Framework.Opportunities.Opportunity _Opportunity, int _UserFieldNumber, object _FieldValue)
        {
            switch (_UserFieldNumber)
            {
                case 1:
                    _Opportunity.User1 = _FieldValue;
                    break;
                case 2:
                    _Opportunity.User2 = _FieldValue;
                    break;
                case 3:
                    _Opportunity.User3 = _FieldValue;
                    break;
                case 4:
                    _Opportunity.User4 = _FieldValue;
                    break;
                case 5:
                    _Opportunity.User5 = _FieldValue;
                    break;
                case 6:
                    _Opportunity.User6 = _FieldValue;
                    break;
                case 7:
                    _Opportunity.User7 = _FieldValue;
                    break;
                case 8:
                    _Opportunity.User8 = _FieldValue;
                    break;
                default:
                    break;
            }
        }
        #endregion "Opportunity User Fields"

        #region "Opportunity Book Notes"
        /// <summary>
        /// Returns the first Opportunity Book Note's Note Text with any rich text removed. If there are no Opportunity Book Notes, an empty string is returned.
        /// </summary>
        public string GetDetailsText(Act.Framework.Opportunities.Opportunity opportunity)
        {
            // The notes are sorted by date in ascending order, so index 0 is the earliest-dated
            // note linked to this opportunity.
            NoteSortCriteria[] sortCrit = new NoteSortCriteria[] { new NoteSortCriteria(new NoteFieldDescriptor(NoteField.Date), System.ComponentModel.ListSortDirection.Ascending) };
            NoteList notelist = (NoteList)actfwk.Notes.GetNotes(sortCrit, opportunity, null, false);
            if (notelist != null)
            {
                if (notelist.Count > 0)
                {
                    return Converters.ToPlainText(((Note)notelist[0]).NoteText);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the first Opportunity Book Note. If an Opportunity Book Note does not exist, null is returned.
        /// </summary>
        public Note GetDetailsNote(Act.Framework.Opportunities.Opportunity opportunity)
        {
            // Uses the same ascending date sort as GetDetailsText, so the note returned is the
            // earliest by date.
            NoteSortCriteria[] sortCrit = new NoteSortCriteria[] { new NoteSortCriteria(new NoteFieldDescriptor(NoteField.Date), System.ComponentModel.ListSortDirection.Ascending) };
            NoteList notelist = (NoteList)actfwk.Notes.GetNotes(sortCrit, opportunity, null, false);
            if (notelist != null)
            {
                if (notelist.Count > 0)
                {
                    return (Note)notelist[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Creates the specified Note in the Opportunity Book associated with the specified Opportunity.
        /// </summary>
        /// <param name="noteDetails">The details of the Opportunity Book Note.</param>
        /// <param name="noteDateTime">The date and time associated with the Note. If not specified, today's date and time will be used.</param>
        public void AddDetailsNote(Act.Framework.Opportunities.Opportunity opportunity, string noteDetails, DateTime? noteDateTime = null)
        {
            // A missing date defaults to DateTime.Now in local time.
            if (noteDateTime == null)
                noteDateTime = DateTime.Now;
            OpportunityList opportunityList = actfwk.Opportunities.GetOpportunityAsOpportunityList(opportunity);
            NoteType noteType = new NoteType(SystemNoteType.OpportunityBook);
            // The note is attached only to this opportunity, with the current user's ID passed for
            // both user arguments. Update saves it immediately.
            actfwk.Notes.CreateNote(noteType, noteDetails, (DateTime)noteDateTime, false, null, null, null, opportunityList, null, actfwk.CurrentUser.ID, actfwk.CurrentUser.ID).Update();
        }
        #endregion "Opportunity Book Notes"

        #region "Lookups Opportunities"
        /// <summary>
        /// Builds one criterion, ModifyDate greater than the date's ToString text in the current
        /// culture, and returns the matches unsorted. Returns null when getFieldDescriptor finds no
        /// "Opportunities.ModifyDate" descriptor.
        /// </summary>
        public OpportunityList getOpportunitiesEditedAfter(DateTime _EditDate)
        {
            MutableEntityFieldDescriptor mefd = getFieldDescriptor("Opportunities.ModifyDate");
            Criteria[] Criterias;
            if (mefd != null)
            {
                Criterias = new Criteria[]{
                    new Criteria(LogicalOperator.End, 0, 0, actfwk.Lookups.GetCriteriaColumn(mefd), OperatorEnum.GreaterThan, _EditDate.ToString()),
                };
                return (OpportunityList)actfwk.Lookups.LookupOpportunitiesReplace(Criterias).GetOpportunities(null);
            }
            return null;
        }

        public Act.Framework.Opportunities.OpportunityList getOpportunitiesByField(string _SearchFieldName, object _SearchValue)
        {
            // Resolves the field with getFieldDescriptor and lets the descriptor overload handle a
            // null result.
            MutableEntityFieldDescriptor mefd = getFieldDescriptor(_SearchFieldName);
            return getOpportunitiesByField(mefd, _SearchValue);
        }
        /// <summary>
        /// Builds a single equality criterion on the field and returns the matches sorted by
        /// creation date, oldest first. A null descriptor returns null without running a lookup.
        /// </summary>
        public Act.Framework.Opportunities.OpportunityList getOpportunitiesByField(MutableEntityFieldDescriptor _SearchField, object _SearchValue)
        {
            if (_SearchField != null)
            {
                Criteria[] Criterias = new Criteria[]
                        {
                            new Criteria(LogicalOperator.End, 0, 0, actfwk.Lookups.GetCriteriaColumn(_SearchField), OperatorEnum.EqualTo, _SearchValue),
                        };

                return (OpportunityList)((OpportunityLookup)actfwk.Lookups.LookupOpportunitiesReplace(Criterias)).GetOpportunities(SortByCreateDate);
            }
            return null;
        }
        #endregion "Lookups" 

        #region "Facet Lookups"
        /// <summary>
        /// Builds one ascending sort on the field that getFieldDescriptor finds for the name.
        /// </summary>
        public SortCriteria[] SortByField(string _FieldName)
        {
            return new SortCriteria[] { new SortCriteria(getFieldDescriptor(_FieldName), System.ComponentModel.ListSortDirection.Ascending) };
        }
        /// <summary>
        /// Builds a new one-element ascending sort on "Opportunities.CreateDate" on each access.
        /// </summary>
        public SortCriteria[] SortByCreateDate
        {
            get
            {
                return new SortCriteria[] { new SortCriteria(getFieldDescriptor("Opportunities.CreateDate"), System.ComponentModel.ListSortDirection.Ascending) };
            }
        }
        #endregion "Facet Lookups"

        #region "Opportunity Get Associated Contact, Company and Process/Stage/Status Information"
        /// <summary>
        /// Gets the contact associated with the specified opportunity.
        /// </summary>
        public Contact getContact(Opportunity _Opportunity)
        {
            ContactList cl = null;
            // Contacts come back in the order of ac.Contacts.SortBy_ContactName, and the first one
            // is returned. An opportunity without contacts gives null.
            cl = (ContactList)_Opportunity.GetContacts(ac.Contacts.SortBy_ContactName);
            if (cl != null)
            {
                if (cl.Count > 0)
                {
                    return (Contact)cl[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the company associated with the specified opportunity.
        /// </summary>
        public Company getCompany(Opportunity _Opportunity)
        {
            CompanyList cl = null;
            // Companies come back in the order of ac.Companies.SortBy_CompanyName, and the first
            // one is returned. An opportunity without companies gives null.
            cl = (CompanyList)_Opportunity.GetCompanies(ac.Companies.SortBy_CompanyName);
            if (cl != null)
            {
                if (cl.Count > 0)
                {
                    return (Company)cl[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the process with the specified name.
        /// </summary>
        public Process GetProcess(string processName)
        {
            // Only active processes are searched. The stored name is trimmed but the argument is
            // not, and the comparison is case-sensitive. A stored "Sales " therefore matches
            // "Sales", but an argument of " Sales" never matches. A miss throws rather than
            // returning null.
            foreach (Process process in actfwk.StageManager.ActiveProcesses)
            {
                if (process.Name.Trim() == processName)
                    return process;
            }
            throw new Exception(string.Format("Process '{0}' not found in active processes.", processName));
        }

        public Stage GetStage(string processStageNames)
        {
            // Splits "Process/Stage" on '/'. Text with no '/' returns null, and parts after the
            // second are ignored, so "Sales/Closing/X" looks up stage "Closing" in process
            // "Sales". Neither part is trimmed before the lookup, so "Sales /Closing" passes
            // "Sales " to GetProcess, which then throws. An unknown process or stage also throws
            // rather than returning null.
            string[] names = processStageNames.Split('/');
            if(names.Length > 1)
            {
                return GetStage(names[0], names[1]);
            }
            return null;
        }
        /// <summary>
        /// Gets the stage with the specified name in the specified process.
        /// </summary>
        public Stage GetStage(string processName, string stageName)
        {
            // GetProcess throws for an unknown process, so an exception here can come from either
            // the process or the stage lookup.
            Process process = GetProcess(processName);
            return GetStage(process, stageName);
        }

        /// <summary>
        /// Gets the stage with the specified name in the specified process.
        /// </summary>
        public Stage GetStage(Process process, string stageName)
        {
            // Stage names are compared exactly and case-sensitively, without trimming. The first
            // match in the process's stage order wins.
            foreach (Stage stage in process.Stages)
            {
                if (stage.Name == stageName)
                    return stage;
            }
            throw new Exception(string.Format("Stage '{1}' not found in active process '{0}'.", process.Name, stageName));
        }

        /// <summary>
        /// Gets the stage with the specified number in the specified process.
        /// </summary>
        public Stage GetStage(string processName, int stageNumber)
        {
            // Throws if the process is not active or if it has no stage with that number.
            Process process = GetProcess(processName);
            return GetStage(process, stageNumber);
        }

        /// <summary>
        /// Gets the stage with the specified number in the specified process.
        /// </summary>
        public Stage GetStage(Process process, int stageNumber)
        {
            // Returns the first stage whose Number equals stageNumber and throws if none does.
            foreach (Stage stage in process.Stages)
            {
                if (stage.Number == stageNumber)
                    return stage;
            }
            throw new Exception(string.Format("Stage number '{1}' not found in active process '{0}'.", process.Name, stageNumber));
        }
        #endregion "Opportunity Get Associated Contact, Company and Process/Stage/Status Information" 
        #region "Opportunity Status"
        /// <summary>
        /// Converts the specified Opportunity Status number to its corresponding string.
        /// </summary>
        public string StatusNumberToString(int statusNumber)
        {
            // Maps 0 to 3 to "New", "Active", "Concluded" and "Stalled". Any other number gives an
            // empty string.
            switch (statusNumber)
            {
                case 0:
                    return "New";
                case 1:
                    return "Active";
                case 2:
                    return "Concluded";
                case 3:
                    return "Stalled";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Gets the Opportunity Status based on the specified string.
        /// </summary>
        public OpportunityStatus GetOpportunityStatus(string statusString)
        {
            // Comparisons are exact and case-sensitive. Anything other than "Concluded", "Active"
            // or "Stalled", including "active", an empty string or null, gives
            // OpportunityStatus.New. Texts produced by StatusNumberToString therefore map back to
            // the matching status.
            if (statusString == "Concluded")
            {
                return OpportunityStatus.Concluded;
            }
            if (statusString == "Active")
            {
                return OpportunityStatus.Active;
            }
            if (statusString == "Stalled")
            {
                return OpportunityStatus.Stalled;
            }
            return OpportunityStatus.New;
        }
        #endregion "Opportunity Status"
    }
}
