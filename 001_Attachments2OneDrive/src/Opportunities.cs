/*
 * Reads, writes and creates the product lines attached to opportunities, and looks up
 * opportunities, their notes, contacts, companies, sales processes and stages. Field access goes
 * through field descriptors. Each name-based overload first finds a descriptor, by display name or
 * by a "Table_Column" key, and passes it to a descriptor-based overload. That overload reads the
 * raw value, converts it to the requested type, and falls back to a default when the value is
 * missing or cannot be converted. Writes go through setField, which converts the incoming object
 * according to the field's Act type before storing it. Framework lookups use the inherited actfwk
 * and ac members.
 */
using System;
using System.Windows.Forms;
using Act.Shared.Collections;
using Act.Framework;
using Act.Framework.CustomEntities;
using Act.Framework.ComponentModel;
using Act.Framework.Database;
using Act.Framework.SupplementalFiles;
using Act.Framework.Users;
using Act.Framework.Groups;
using Act.Framework.Opportunities;
using Act.Framework.Notes;
using Act.Framework.Contacts;
using Act.Framework.Companies;
using Act.Framework.Lookups;
using Act.Framework.MutableEntities;
using Act.Framework.Phones;
using System.ComponentModel;

namespace IxviVex
{
    /// <summary>
    /// Holds no fields of its own, so every result is read from the framework at call time. Methods
    /// that take a field name throw when no descriptor matches. Most descriptor overloads instead
    /// treat a null descriptor as an empty or default result.
    /// </summary>
    public class Opportunities : MutableEntities
    {
        public Opportunities(ActLibrary actLibrary) : base(actLibrary, RecordType.Opportunity) { }

        /// <summary>
        /// TotalDiscount - Sum of product's (Price - DiscountPrice) * Quantity for all products associated with an opportunity.
        /// </summary>
        /// <param name="opportunity">Opportunity object.</param>
        /// <returns>Total discount amount.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public decimal TotalDiscount(Opportunity opportunity)
        {
            // Starts at zero, so a null opportunity, a null product list or an empty one yields 0.
            decimal discount = 0;
            if (opportunity != null)
            {
                CustomEntityList<OpportunityProduct> products = opportunity.GetProducts();
                if (products != null && products.Count > 0)
                {
                    foreach (OpportunityProduct p in products)
                    {
                        // Each line adds the per-unit difference times quantity. Price 100,
                        // DiscountPrice 80 and Quantity 3 add 60. A DiscountPrice above Price
                        // makes the term negative and lowers the total.
                        discount += (p.Price - p.DiscountPrice) * p.Quantity;
                    }
                }

            }
            return discount;
        }

        /// <summary>
        /// Gets opportunity by id
        /// </summary>
        /// <param name="_ID">Id (Guid)</param>
        /// <returns>Opportunity object</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Opportunity getOppportunity(Guid _ID)
        {
            // Asks for one id with no sort criteria and casts the first entry of the returned
            // list. Callers are expected to pass an id that exists.
            return (Opportunity)actfwk.Opportunities.GetOpportunitiesByID(null, new Guid[] { _ID })[0];
        }

        /// <summary>
        /// getProduct - Gets product object by product name.
        /// </summary>
        /// <param name="_Name">productName</param>
        /// <returns>Product object</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Product getProduct(String _Name)
        {
            return actfwk.Products.GetProductByName(_Name);
        }

        /// <summary>
        /// getProductByItemNumber - Gets product object by itemNumber.
        /// </summary>
        /// <param name="_ItemNumber">Product ItemNumber</param>
        /// <returns>Product object, if product not found then null is returned.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Product getProductByItemNumber(string _ItemNumber)
        {
            return actfwk.Products.GetProductByItemNumber(_ItemNumber);
        }

        /// <summary>
        /// getOpportunityProductFieldDescriptor - Gets DBFieldDescriptor (data type) for any OpportunityProduct field.
        /// </summary>
        /// <param name="_FieldName">FieldName is the field to search for in the OpportunityProduct object.</param>
        /// <returns>CustomFieldDescriptor</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CustomEntityFieldDescriptor getOpportunityProductFieldDescriptor(String _FieldName)
        {
            try
            {
                // The array is typed as DBFieldDescriptor, so the display-name branch below tests
                // for CustomEntityFieldDescriptor before comparing names.
                DBFieldDescriptor[] descriptors = actfwk.Products.OpportunityProductManager.GetFieldDescriptors();
                for (int i = 0; i < descriptors.Length; i++)
                {
                    DBFieldDescriptor d = descriptors[i];
                    // A descriptor matches in one of two ways. The first is the exact,
                    // case-sensitive "Table_Column" key, such as "Products_CompanyName". The
                    // second is a case-insensitive display name, checked only on
                    // CustomEntityFieldDescriptor entries. The first match in array order wins.
                    if ((_FieldName == d.TableName + "_" + d.ColumnName) || ((d.DisplayName != null) && (d is CustomEntityFieldDescriptor) && (_FieldName.ToLower() == d.DisplayName.ToLower())))
                    {
                        // A match on the "Table_Column" key is cast without a type test. If that
                        // descriptor is not a CustomEntityFieldDescriptor, the cast throws and the
                        // catch below turns it into the not-found exception.
                        return (CustomEntityFieldDescriptor)d;
                    }
                }
                // Reached when nothing matched. The catch below rethrows it with the same message.
                throw new Exception(string.Format("Could not locate field descriptor for field '{0}'.", _FieldName));
            }
            catch
            {
                // Every failure in the try ends as this one message with no inner exception
                // attached. That includes a null _FieldName reaching ToLower and any exception
                // from the framework call.
                throw new Exception(string.Format("Could not locate field descriptor for field '{0}'.", _FieldName));
            }
        }

        /// <summary>
        /// getProductFieldDescriptor - Gets DBFieldDescriptor (data type) for any product field (alias for getSuperProductFieldDescriptor).
        /// </summary>
        /// <param name="_FieldName">FieldName is the field to search for in the OpportunityProduct object.</param>
        /// <returns>CustomFieldDescriptor</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CustomEntityFieldDescriptor getProductFieldDescriptor(String _FieldName)
        {
            // Name-based product overloads in this class resolve through display names only, by
            // way of getSuperProductFieldDescriptor.
            return getSuperProductFieldDescriptor(_FieldName);
        }

        /// <summary>
        /// getSuperProductFieldDescriptor - Gets DBFieldDescriptor (data type) for any super product field.
        /// </summary>
        /// <param name="_FieldName">FieldName is the field to search for in the OpportunityProduct object.</param>
        /// <returns>CustomFieldDescriptor</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CustomEntityFieldDescriptor getSuperProductFieldDescriptor(String _FieldName)
        {
            try
            {
                actfwk.Products.GetFieldDescriptors();
                // Only CustomEntityFieldDescriptor entries are searched, and only by display name.
                // The "Table_Column" key used by the two other lookups does not match here.
                CustomEntityFieldDescriptor[] descriptors = actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptors();
                for (int i = 0; i < descriptors.Length; i++)
                {
                    CustomEntityFieldDescriptor d = descriptors[i];
                    if (d.DisplayName != null)
                    {
                        // Compares both sides lowercased with the current culture, so "unit price"
                        // finds a field displayed as "Unit Price". Entries without a display name
                        // are skipped.
                        if (_FieldName.ToLower() == d.DisplayName.ToLower())
                        {
                            return d;
                        }
                    }
                }
                // Raised when no display name matches. The catch below rethrows it, and any other
                // failure, with this same message.
                throw new Exception(String.Format("Could not locate field descriptor for field '{0}'.", _FieldName));
            }
            catch 
            {
                throw new Exception(String.Format("Could not locate field descriptor for field '{0}'.", _FieldName));
            }
        }

        /// <summary>
        /// getProductFieldDescriptor_ByColumnName - Gets DBFieldDescriptor (data type) for product
        /// </summary>
        /// <param name="_FieldName">FieldNames is the field to search for the descriptor by the fields columnm name (i.e. "Products_CompanyName").</param>
        /// <returns>CustomFieldDescriptor</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CustomEntityFieldDescriptor getProductFieldDescriptor_ByColumnName(String _FieldName)
        {
            try
            {
                // Searches the same custom-entity descriptor set as the display-name lookup, but
                // by column key only.
                CustomEntityFieldDescriptor[] descriptors = actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptors();
                for (int i = 0; i < descriptors.Length; i++)
                {
                    CustomEntityFieldDescriptor d = descriptors[i];
                    // Exact, case-sensitive match against TableName + "_" + ColumnName with no
                    // display-name fallback. "products_companyname" would not find
                    // "Products_CompanyName".
                    if (_FieldName == d.TableName + "_" + d.ColumnName)
                    {
                        return d;
                    }
                }
                throw new Exception("Could not locate field descriptor for field '" + _FieldName + "'.");
            }
            catch 
            {
                // Not-found and any other failure in the try, such as an exception from the
                // framework call, both surface as this message.
                throw new Exception("Could not locate field descriptor for field '" + _FieldName + "'.");
            }
        }

        /// <summary>
        /// getProductField_DateTime
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldName"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DateTime getProductField_DateTime(OpportunityProduct _OppProduct, string _FieldName)
        {
            // Resolves by display name and throws when none matches. The descriptor overload, by
            // contrast, returns DateTime.MinValue for a null descriptor.
            MutableEntityFieldDescriptor fieldDescriptor = this.getProductFieldDescriptor(_FieldName);
            return getProductField_DateTime(_OppProduct, fieldDescriptor);
        }

        /// <summary>
        /// getProductField_DateTime
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldDescriptor"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DateTime getProductField_DateTime(OpportunityProduct _OppProduct, MutableEntityFieldDescriptor _FieldDescriptor)
        {
            // A null descriptor or null product gives DateTime.MinValue without reading anything.
            if ((_FieldDescriptor != null) && (_OppProduct != null))
            {
                // Reads the raw value. Only string and DateTime values are converted.
                object _value = _FieldDescriptor.GetValue(_OppProduct);
                if (_value != null)
                {
                    // Strings are parsed with DateTime.TryParse under the current culture. Text
                    // that does not parse falls through to the MinValue return.
                    if (_value.GetType() == typeof(String))
                    {
                        DateTime dt;
                        if (DateTime.TryParse(_value.ToString(), out dt))
                        {
                            return dt;
                        }
                    }
                    else if (_value.GetType() == typeof(DateTime))
                    {
                        // A DateTime value is returned unchanged, including its time of day.
                        return (DateTime)_value;
                    }
                    // DBNull and every other unhandled type, such as a number, also end at
                    // DateTime.MinValue. Callers should treat that value as "no date".
                    if (_value == System.DBNull.Value)
                    {
                        return DateTime.MinValue;
                    }
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// getProductField_String
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldName"></param>
        /// <param name="_LongDateFormat"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string getProductField_String(OpportunityProduct _OppProduct, String _FieldName, Boolean _LongDateFormat = false)
        {
            // A null product returns before the descriptor lookup, so an unknown field name with a
            // null product gives "" instead of throwing.
            if (_OppProduct == null)
            {
                return String.Empty;
            }
            // Resolves by "Table_Column" key or by display name, and throws when neither matches.
            CustomEntityFieldDescriptor _FieldDescriptor = getOpportunityProductFieldDescriptor(_FieldName);
            _FieldName = _FieldDescriptor.DisplayName;
            object _value = _FieldDescriptor.GetValue(_OppProduct);
            if (_value != null)
            {
                // A date or annual-event field holding something other than a DateTime skips this
                // formatting and reaches the ToString at the end.
                if ((_FieldDescriptor.ACTFieldType == FieldDataType.Date) || (_FieldDescriptor.ACTFieldType == FieldDataType.AnnualEvent))
                {
                    if (_value.GetType() == typeof(DateTime))
                    {
                        if (_LongDateFormat)
                        {
                            // The "f" pattern gives the long date plus the short time in the
                            // current culture.
                            return ((DateTime)_value).ToString("f");
                        }
                        else
                        {
                            // By default only the short date is shown, with no time.
                            return ((DateTime)_value).ToShortDateString();
                        }
                    }
                }
                if (_FieldDescriptor.ACTFieldType == FieldDataType.Currency)
                {
                    if (_value.GetType() == typeof(decimal))
                    {
                        // Uses a fixed dollar pattern, not the culture's currency format. 1234.5
                        // gives "$1,234.50" and 0.5 gives "$.50", because the # placeholders add
                        // no leading zero.
                        return ((decimal)_value).ToString("$#,###,###.00");
                    }
                }
            }
            // DBNull and null both become the empty string. Any other value falls back to its
            // ToString.
            if (_value == System.DBNull.Value || _value == null)
            {
                return "";
            }
            return _value.ToString();
        }

        /// <summary>
        /// getProductField_StringHTML
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldDescriptor"></param>
        /// <param name="_StringFormat"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string getProductField_StringHTML(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor, string _StringFormat = null)
        {
            // Delegates to the descriptor overload, so currency, date and time formatting match
            // that method before encoding.
            string value = getProductField_String(_OppProduct, _FieldDescriptor, _StringFormat);

            // Null or empty text is returned as is, without encoding.
            if ((string.IsNullOrEmpty(value)))
            {
                return value;
            }
            // Encodes before the replacements below. Characters such as <, >, & and ' in the data
            // are escaped, while the "<br />" and anchor markup added afterwards is not.
            value = System.Net.WebUtility.HtmlEncode(value);
            // Address fields In HTML requires breaks where carriage returns are.
            if ((value.Contains(Environment.NewLine)))
            {
                // Line breaks take precedence. A value with both a newline and an https link gets
                // "<br />" tags only, no anchors.
                value = value.Replace(Environment.NewLine, "<br />");
            }
            else if ((value.Contains("https://")))
            {
                // Wraps only https links. A match stops at whitespace, a quote or an angle
                // bracket, and $0 reuses the matched text as both href and link text. An & in the
                // link is already encoded as &amp;, which browsers read back as &.
                value = System.Text.RegularExpressions.Regex.Replace(value, @"https://[^\s'<>]+", "<a href='$0'>$0</a>");
            }
            return value;
        }

        /// <summary>
        /// getProductField_String
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldDescriptor"></param>
        /// <param name="_StringFormat"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string getProductField_String(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor, String _StringFormat = null)
        {
            // A null descriptor, product or value returns the empty string. DBNull is not null, so
            // it reaches the final ToString, which yields the empty string for DBNull.
            if ((_FieldDescriptor != null) && (_OppProduct != null))
            {
                object _value = _FieldDescriptor.GetValue(_OppProduct);

                if (_value != null)
                {
                    // Checks the field's Act type first, then the runtime type. A value whose
                    // runtime type does not fit its field type skips to plain ToString.
                    if (_FieldDescriptor.ACTFieldType == FieldDataType.Currency)
                    {
                        if (_value.GetType() == typeof(decimal))
                        {
                            decimal dt = (decimal)_value;
                            // Same fixed pattern as the name overload: 1234.5 becomes "$1,234.50".
                            return dt.ToString("$#,###,###.00");
                        }
                    }
                    if (_FieldDescriptor.ACTFieldType == FieldDataType.Date || _FieldDescriptor.ACTFieldType == FieldDataType.AnnualEvent)
                    {
                        if (_value.GetType() == typeof(DateTime))
                        {
                            DateTime dt = (DateTime)_value;
                            // Date and annual-event fields show only the date part, unlike
                            // DateTime fields below.
                            return dt.ToShortDateString();
                        }
                    }
                    if (_FieldDescriptor.ACTFieldType == FieldDataType.DateTime)
                    {
                        if (_value is DateTime)
                        {
                            DateTime dt = (DateTime)_value;
                            // DateTime fields show the full date and time in the current culture's
                            // general format.
                            return dt.ToString();

                        }

                    }
                    if (_FieldDescriptor.ACTFieldType == FieldDataType.Time)
                    {
                        if (_value is DateTime)
                        {
                            DateTime dt = (DateTime)_value;
                            // Time fields show only the short time of day.
                            return dt.ToShortTimeString();

                        }

                    }
                    // Other field types, and values that failed the type checks above, use their
                    // own ToString.
                    return _value.ToString();
                } 
            }
            return string.Empty;
        }

        /// <summary>
        /// getProductField - gets value of a product.
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldDescriptor"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public object getProductField(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor)
        {
            // Returns the raw value with no conversion, so callers may receive DBNull or other
            // framework types. A null descriptor or product gives null.
            if ((_FieldDescriptor != null) && (_OppProduct != null))
            {
                return _FieldDescriptor.GetValue(_OppProduct);
            }
            return null;
        }

        /// <summary>
        /// getProductField_IntN
        /// </summary>
        /// <param name="oppProduct"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int? getProductField_IntN(OpportunityProduct oppProduct, string fieldName)
        {
            // Resolves by display name and throws when none matches.
            return getProductField_IntN(oppProduct, getProductFieldDescriptor(fieldName));
        }

        /// <summary>
        /// getProductField_IntN
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldDescriptor"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int? getProductField_IntN(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor)
        {
            if ((_FieldDescriptor != null) && (_OppProduct != null))
            {
                object _value = _FieldDescriptor.GetValue(_OppProduct);

                // The checks below are skipped for null. DBNull reaches the parse step but is
                // excluded there.
                if (_value != null)
                {
                    // Number fields holding an int return it directly.
                    if (_FieldDescriptor.ACTFieldType == FieldDataType.Number && _value is int)
                    {
                        return (int)_value;
                    }
                    if (_FieldDescriptor.ACTFieldType == FieldDataType.Currency ||
                        _FieldDescriptor.ACTFieldType == FieldDataType.Decimal)
                    {
                        if (_value is decimal)
                        {
                            // Convert.ToInt32 rounds to the nearest integer, with halves going to
                            // even: 2.5 gives 2, 3.5 gives 4 and 2.6 gives 3. A value beyond the
                            // int range throws OverflowException.
                            return Convert.ToInt32((decimal)_value);
                        }
                    }
                }

                // Any other value goes through its text, such as a string or a decimal in a Number
                // field. "42" gives 42. "4.2" and "abc" fail to parse and give null, as do DBNull
                // and null.
                if (_value != System.DBNull.Value && _value != null)
                {
                    int parsed;
                    if (int.TryParse(_value.ToString(), out parsed))
                        return parsed;
                }
                
            }
            return null;
        }

        /// <summary>
        /// getProductField_Decimal
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldName"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public decimal getProductField_Decimal(OpportunityProduct _OppProduct, string _FieldName)
        {
            // Resolves by display name, throwing when none matches. Values that cannot be read or
            // parsed give zero.
            CustomEntityFieldDescriptor _FieldDescriptor = this.getProductFieldDescriptor(_FieldName);
            return getProductField_Decimal(_OppProduct, _FieldDescriptor);
        }

        /// <summary>
        /// getProductField_DecimalN
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldName"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public decimal? getProductField_DecimalN(OpportunityProduct _OppProduct, string _FieldName)
        {
            CustomEntityFieldDescriptor _FieldDescriptor = this.getProductFieldDescriptor(_FieldName);
            // Calls the non-nullable overload, so the decimal? returned always has a value: zero
            // where nothing could be read.
            return getProductField_Decimal(_OppProduct, _FieldDescriptor);
        }

        /// <summary>
        /// getProductField_Decimal
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldName"></param>
        /// <param name="_DefaultValue"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public decimal getProductField_Decimal(OpportunityProduct _OppProduct, string _FieldName, decimal _DefaultValue)
        {
            // Same display-name lookup. _DefaultValue is used where the descriptor overload below
            // returns it.
            CustomEntityFieldDescriptor _FieldDescriptor = this.getProductFieldDescriptor(_FieldName);
            return getProductField_Decimal(_OppProduct, _FieldDescriptor, _DefaultValue);
        }

        /// <summary>
        /// getProductField_Decimal
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldDescriptor"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public decimal getProductField_Decimal(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor)
        {
            // A null descriptor or product returns zero.
            if ((_FieldDescriptor != null) && (_OppProduct != null))
            {
                object _value = _FieldDescriptor.GetValue(_OppProduct);

                if (_value != null)
                {
                    // Currency or Decimal fields holding a decimal return it directly. Everything
                    // else goes through text parsing.
                    if ((_FieldDescriptor.ACTFieldType == FieldDataType.Currency || _FieldDescriptor.ACTFieldType == FieldDataType.Decimal) && _value is decimal)
                    {
                        return Convert.ToDecimal(_value);
                    }
                    if (_value != System.DBNull.Value)
                    {
                        decimal parsed;
                        // Parses with the current culture, so "12.50" gives 12.50 where "." is the
                        // decimal separator.
                        if (decimal.TryParse(_value.ToString(), out parsed))
                            return parsed;
                    }
                }
            }
            // Unparsable text, DBNull and null all give zero.
            return decimal.Zero;
        }

        /// <summary>
        /// getProductField_Decimal
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldDescriptor"></param>
        /// <param name="_DefaultValue"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public decimal getProductField_Decimal(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor, decimal _DefaultValue)
        {
            // A null descriptor or product returns _DefaultValue, while a null or DBNull value
            // returns zero, not the default.
            if ((_FieldDescriptor != null) && (_OppProduct != null))
            {
                object _value = _FieldDescriptor.GetValue(_OppProduct);

                if (_value != null)
                {
                    if ((_FieldDescriptor.ACTFieldType == FieldDataType.Currency || _FieldDescriptor.ACTFieldType == FieldDataType.Decimal) && _value is decimal)
                    {
                        return Convert.ToDecimal(_value);
                    }
                    if (_value != System.DBNull.Value)
                    {
                        decimal parsed;
                        // Text that does not parse returns _DefaultValue. "n/a" with a default of
                        // 5 gives 5.
                        if (decimal.TryParse(_value.ToString(), out parsed))
                            return parsed;
                        return _DefaultValue;
                    }
                }
                // Reached for a null or DBNull value.
                return decimal.Zero;
            }
            return _DefaultValue;
        }

        /// <summary>
        /// getProductField_Bool
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldName"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Boolean getProductField_Bool(OpportunityProduct _OppProduct, string _FieldName)
        {
            // An empty or null name returns false before any lookup. A non-empty name that matches
            // no display name throws.
            if (string.IsNullOrEmpty(_FieldName))
            {
                return false;
            }
            CustomEntityFieldDescriptor _FieldDescriptor = this.getProductFieldDescriptor(_FieldName);
            // A null product returns false once the descriptor has been found.
            if (_FieldDescriptor == null || _OppProduct == null)
            {
                return false;
            }
            object _value = _FieldDescriptor.GetValue(_OppProduct);
            if (_value != null)
            {
                // Yes/No fields holding a bool return it directly.
                if (_FieldDescriptor.ACTFieldType == FieldDataType.YesNo && _value is Boolean)
                {
                    return (Boolean)_value;
                }
                Boolean output;
                // Other values go through Boolean.TryParse, which accepts only "True" or "False"
                // in any case. "1", "yes" and DBNull give false.
                if (Boolean.TryParse(_value.ToString(), out output))
                {
                    return output;
                }
            }
            return false;
        }

        /// <summary>
        /// getProductField_Bool
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldDescriptor"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Boolean getProductField_Bool(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor)
        {
            // Same rules as the name overload, but a null descriptor or product gives false
            // instead of a lookup failure.
            if ((_FieldDescriptor != null) && (_OppProduct != null))
            {
                object _value = _FieldDescriptor.GetValue(_OppProduct);
                if (_value != null)
                {
                    if (_FieldDescriptor.ACTFieldType == FieldDataType.YesNo && _value is bool)
                    {
                        return (Boolean)_value;
                    }
                    Boolean output;
                    if (Boolean.TryParse(_value.ToString(), out output))
                    {
                        return output;
                    }
                }
                
            }
            return false;
        }

        /// <summary>
        /// getProductField_Int
        /// </summary>
        /// <param name="oppProduct"></param>
        /// <param name="fieldname"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int getProductField_Int(OpportunityProduct oppProduct, String fieldname, int defaultValue)
        {
            var value = this.getProductField_IntN(oppProduct, fieldname);
            // getProductField_IntN returns null for missing, DBNull or unparsable values, and that
            // becomes defaultValue. A real 0 is kept as 0.
            return (value.HasValue) ? value.Value : defaultValue;

        }

        /// <summary>
        /// getProductField_Int
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldDescriptor"></param>
        /// <param name="_DefaultValue"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int getProductField_Int(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor, int _DefaultValue)
        {
            var value = this.getProductField_IntN(_OppProduct, _FieldDescriptor);
            // Same fallback as the name form, with the descriptor supplied by the caller.
            return (value.HasValue) ? value.Value : _DefaultValue;
        }

        /// <summary>
        /// setProductField
        /// </summary>
        /// <param name="_Product"></param>
        /// <param name="_FieldName"></param>
        /// <param name="_FieldValue"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void setProductField(OpportunityProduct _Product, String _FieldName, object _FieldValue)
        {
            try
            {
                // A non-empty "Created By" value sets the record manager instead of a field. A
                // null or empty value skips this branch, takes the descriptor path below, and is
                // cleared by setField.
                if ((_FieldName == "Created By") && _FieldValue != null && !string.IsNullOrEmpty(_FieldValue.ToString()))
                {
                    // The text goes to ac.Users.getUser. A null result leaves the product
                    // unchanged, and the method returns without error.
                    User aUser = ac.Users.getUser(null, _FieldValue.ToString(), false);
                    if ((aUser != null))
                    {
                        _Product.SetRecordManager(aUser);
                    }
                    return;
                }
                else
                {
                    // Handle Custom Entity Fields
                    CustomEntityFieldDescriptor _FieldDescriptor = this.getSuperProductFieldDescriptor(_FieldName);
                    // getSuperProductFieldDescriptor throws rather than returning null, so an
                    // unknown name reaches the catch below.
                    if ((_FieldDescriptor != null))
                    {
                        if (_FieldValue != null)
                        {
                            setField(_Product, _FieldDescriptor, _FieldValue);
                        }
                        else
                        {
                            // Null is passed on as "", which setField stores as an empty value.
                            setField(_Product, _FieldDescriptor, "");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with the field name and the inner message only, whether
                // from the lookup or from parsing or conversion inside setField.
                throw new Exception(string.Format("Could not set field {0} on product object. {1}", _FieldName, ex.Message));
            }

        }

        /// <summary>
        /// setProductField
        /// </summary>
        /// <param name="_Product"></param>
        /// <param name="_FieldDescriptor"></param>
        /// <param name="_FieldValue"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void setProductField(OpportunityProduct _Product, CustomEntityFieldDescriptor _FieldDescriptor, object _FieldValue)
        {
            try
            {
                // A null descriptor makes this a no-op. The "Created By" user handling still
                // applies, inside setField.
                if ((_FieldDescriptor != null))
                {
                    if (_FieldValue != null)
                    {
                        setField(_Product, _FieldDescriptor, _FieldValue);
                    }
                    else
                    {
                        // Null is stored as "" in the same way as the name overload.
                        setField(_Product, _FieldDescriptor, "");
                    }
                }
            }
            catch (Exception ex)
            {
                // Same wrapping as the name overload, but without the field name.
                throw new Exception(string.Format("Could not set field on product object. {0}", ex.Message));
            }
        }

        /// <summary>
        /// setField
        /// </summary>
        /// <param name="_Product"></param>
        /// <param name="_FieldDescriptor"></param>
        /// <param name="_FieldValue"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void setField(OpportunityProduct _Product, CustomEntityFieldDescriptor _FieldDescriptor, object _FieldValue)
        {
            // A null descriptor writes nothing.
            if (_FieldDescriptor == null)
            {
                return;
            }
            // Null and values whose text is empty clear the field by storing "", whatever the
            // field type.
            if (_FieldValue == null || _FieldValue.ToString() == string.Empty)
            {
                _FieldDescriptor.SetValue(_Product, "");
                return;
            }
            String strValue = _FieldValue.ToString();
            // Matches "Created By" by display name, case-sensitively. The value's text goes to
            // ac.Users.getUser, and a non-null result becomes the record manager. The field itself
            // is not written.
            if (_FieldDescriptor.DisplayName == "Created By")
            {
                User aUser = ac.Users.getUser(null, strValue, false);
                if ((aUser != null))
                {
                    _Product.SetRecordManager(aUser);
                }
                return;
            }
            // Converts by the field's Act type. The default branch stores the text. The Yes/No
            // case placed after default is still reached, because case order in a C# switch does
            // not affect matching.
            switch (_FieldDescriptor.ACTFieldType)
            {
                case FieldDataType.Date:
                case FieldDataType.DateTime:
                case FieldDataType.AnnualEvent:
                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-us", true);
                    try
                    {
                        // A DateTime is stored as is unless it equals DateTime.MinValue. A
                        // MinValue date continues to the text parsing below.
                        if ((typeof(DateTime).Equals(_FieldValue.GetType())) && (DateTime)_FieldValue != DateTime.MinValue)
                        {
                            _FieldDescriptor.SetValue(_Product, _FieldValue);
                            return;
                        }
                        if (_FieldValue is double)
                        {
                            // Doubles are read as OLE Automation dates. The whole part counts days
                            // and the fraction gives the time of day, so a value ending in .5
                            // lands at noon.
                            _FieldDescriptor.SetValue(_Product, DateTime.FromOADate((double)_FieldValue));
                            return;
                        }
                        else if (_FieldValue is decimal)
                        {
                            // Decimals take the same OLE Automation path after conversion to
                            // double.
                            _FieldDescriptor.SetValue(_Product, DateTime.FromOADate(Convert.ToDouble((decimal)_FieldValue)));
                            return;
                        }
                        // Anything else is parsed from its text by ac.parseDate, including a
                        // MinValue DateTime. A result with no value clears the field.
                        var _dt = ac.parseDate(strValue);
                        if (_dt.HasValue)
                        {
                            _FieldDescriptor.SetValue(_Product, _dt.Value);
                            return;
                        }
                        _FieldDescriptor.SetValue(_Product, "");
                        return;
                    }
                    catch
                    {
                    // Nothing to worry about. it was just an empty date time field.
                    }
                    // Exceptions from conversion or storing are swallowed by the catch above. The
                    // method then returns here, so setProductField reports no error for a bad
                    // date.
                    return;
                case FieldDataType.Number:
                    // The text "NaN" clears the field.
                    if (strValue == "NaN")
                    {
                        _FieldDescriptor.SetValue(_Product, "");
                        return;
                    }
                    if ((typeof(int).Equals(_FieldValue.GetType())))
                    {
                        // Int32.MinValue and Int32.MaxValue are treated as "no value" and clear
                        // the field. Any other int is stored unchanged.
                        if ((int)_FieldValue == Int32.MinValue || (int)_FieldValue == Int32.MaxValue)
                        {
                            _FieldDescriptor.SetValue(_Product, "");
                            return;
                        }
                        else
                        {
                            _FieldDescriptor.SetValue(_Product, _FieldValue);
                            return;
                        }
                    }
                    // Other input loses a trailing '%', is converted to decimal in the current
                    // culture, and is truncated toward zero. "12.9%" stores 12 and "-3.7" stores
                    // -3. Non-numeric text throws FormatException, and a value beyond the int
                    // range throws OverflowException.
                    _FieldDescriptor.SetValue(_Product, (int)Convert.ToDecimal(strValue.TrimEnd('%')));
                    return;
                case FieldDataType.Phone:
                    // Convert the product's country to an address format ID, to use in formatting.
                    PhoneNumberFieldDescriptor descriptor = actfwk.PhoneManager.GetPhoneNumberFieldDescriptor((String)(_FieldDescriptor.TableName + "_" + _FieldDescriptor.ColumnName));
                    // The country read from the product is passed with the text to ac.formatPhone,
                    // and its result is stored.
                    string country = actfwk.PhoneManager.CountryNameFromEntity(_Product);

                    descriptor.SetValue(_Product, ac.formatPhone(strValue, country, false));
                    return;
                case FieldDataType.Character:
                case FieldDataType.InitialCaps:
                case FieldDataType.Lowercase:
                case FieldDataType.Uppercase:
                    // Text fields are cut to the size in StringSizeAttribute. With Size 10, a
                    // 15-character value keeps its first 10 characters, and shorter values are
                    // stored whole. No case conversion is done here for the InitialCaps, Lowercase
                    // or Uppercase types.
                    StringSizeAttribute attribute = (StringSizeAttribute)_FieldDescriptor.Attributes[typeof(StringSizeAttribute)];
                    if (attribute.Size < strValue.Length)
                    {
                        _FieldDescriptor.SetValue(_Product, strValue.Substring(0, attribute.Size));
                    }
                    else
                    {
                        _FieldDescriptor.SetValue(_Product, strValue);
                    }
                    return;
                case FieldDataType.Currency:
                case FieldDataType.Decimal:
                    // Currency and Decimal share one path. "NaN" clears the field, a decimal is
                    // stored as is, and a double is converted with Convert.ToDecimal.
                    if (strValue == "NaN")
                    {
                        _FieldDescriptor.SetValue(_Product, "");
                        return;
                    }
                    else if ((typeof(decimal).Equals(_FieldValue.GetType())))
                    {
                        _FieldDescriptor.SetValue(_Product, _FieldValue);
                        return;
                    }
                    else if ((typeof(Double).Equals(_FieldValue.GetType())))
                    {
                        _FieldDescriptor.SetValue(_Product, Convert.ToDecimal(_FieldValue));
                        return;
                    }
                    // Remaining text loses every "$" and "€" and any trailing '%', then is parsed
                    // in the current culture. "$1,250.00" stores 1250.00 where "," groups
                    // thousands. Text such as "USD 5" throws FormatException.
                    strValue = strValue.Replace("$", "").Replace("€", "").TrimEnd('%');
                    _FieldDescriptor.SetValue(_Product, Convert.ToDecimal(strValue));
                    return;
                default:
                    // Other field types store the value's text unchanged.
                    _FieldDescriptor.SetValue(_Product, strValue);
                    return;
                case FieldDataType.YesNo:
                    bool bValue = false;
                    // Text accepted by bool.TryParse ("true" or "false", any case) is stored as
                    // parsed.
                    if (bool.TryParse(strValue, out bValue))
                    {
                        _FieldDescriptor.SetValue(_Product, bValue);
                        return;
                    }
                    // The literal "checkbox1", in any case, counts as checked. Every other text
                    // stores false, so "yes" and "1" become false.
                    if (strValue.ToLower() == "checkbox1")
                    {
                        _FieldDescriptor.SetValue(_Product, true);
                        return;
                    }
                    else
                    {
                        _FieldDescriptor.SetValue(_Product, false);
                        return;
                    }
            }
        }

        /// <summary>
        /// new_OpportunityProduct
        /// </summary>
        /// <param name="_Cost"></param>
        /// <param name="_Price"></param>
        /// <param name="_Quantity"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public OpportunityProduct new_OpportunityProduct(String _Name, decimal _Cost, decimal _Price, decimal _Quantity, Opportunity opportunity = null)
        {
            // Shorthand with an empty item number and zero discount. See the full overload for
            // when the product is saved.
            return new_OpportunityProduct(_Name, "", _Cost, _Price, _Quantity, decimal.Zero, opportunity);
        }

        /// <summary>
        /// newOpportunityProduct
        /// </summary>
        /// <param name="_Cost"></param>
        /// <param name="_Price"></param>
        /// <param name="_Quantity"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public OpportunityProduct new_OpportunityProduct(String _Name, string _ItemNumber, decimal _Cost, decimal _Price, decimal _Quantity, decimal _Discount, Opportunity opportunity = null)
        {
            // Creates the product through the opportunity-product manager, then fills it from the
            // arguments.
            OpportunityProduct oppProduct = actfwk.Products.OpportunityProductManager.CreateCustomEntity();

            oppProduct.Name = _Name;
            oppProduct.ItemNumber = _ItemNumber;
            oppProduct.Cost = _Cost;
            oppProduct.Price = _Price;
            oppProduct.Quantity = _Quantity;
            oppProduct.Discount = _Discount;
            // Update is called only when an opportunity is given, after linking to it. Without
            // one, the product comes back with its values set but not updated, for the caller to
            // link and save.
            if (opportunity != null)
            {
                oppProduct.SetOpportunities(actfwk.Opportunities.GetOpportunityAsOpportunityList(opportunity));
                oppProduct.Update();
            }
            return oppProduct;
        }

        /// <summary>
        /// add_OpportunityProduct
        /// </summary>
        /// <param name="_Opp"></param>
        /// <param name="_Name"></param>
        /// <param name="_Cost"></param>
        /// <param name="_Price"></param>
        /// <param name="_Quantity"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public OpportunityProduct add_OpportunityProduct(Opportunity _Opp, String _Name, decimal _Cost, decimal _Price, decimal _Quantity)
        {
            // Goes through the retrying overload below with an empty item number, so this form can
            // show message boxes and return null.
            return add_OpportunityProduct(_Opp, _Name, "", _Cost,_Price, _Quantity);
        }

        /// <summary>
        /// add_OpportunityProduct_Retry
        /// </summary>
        /// <param name="_Opp"></param>
        /// <param name="_Name"></param>
        /// <param name="_Cost"></param>
        /// <param name="_Price"></param>
        /// <param name="_Quantity"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public OpportunityProduct add_OpportunityProduct(Opportunity _Opp, String _Name, String _ItemNumber, decimal _Cost, decimal _Price, decimal _Quantity)
        {
            // Makes up to five attempts. Failures 1 to 4 each show an "Error saving" box and try
            // again. The fifth shows "Error adding" and returns null. Each box is modal, so the
            // loop waits for the user between tries.
            int retryCount = 0;
            while (true)
            {
                try
                {
                    // Passes a zero discount to the seven-argument overload, which does no
                    // retrying of its own.
                    OpportunityProduct oppProduct = add_OpportunityProduct(_Opp, _Name, _ItemNumber, _Cost, _Price, _Quantity, decimal.Zero);
                    return oppProduct;
                }
                catch (Exception ex)
                {
                    retryCount++;
                    if (retryCount < 5)
                    {
                        MessageBox.Show("Error saving product to activities. " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        continue;
                    }
                    else
                    {
                        MessageBox.Show("Error adding product to activities. " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// add_OpportunityProduct
        /// </summary>
        /// <param name="_Opp"></param>
        /// <param name="_Name"></param>
        /// <param name="_Cost"></param>
        /// <param name="_Price"></param>
        /// <param name="_Quantity"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public OpportunityProduct add_OpportunityProduct(Opportunity _Opp, String _Name, decimal _Cost, decimal _Price, decimal _Quantity, decimal _Discount)
        {
            // Goes straight to the seven-argument overload. Unlike the form without a discount, it
            // neither retries nor shows message boxes, and exceptions reach the caller.
            return add_OpportunityProduct(_Opp, _Name, "", _Cost, _Price, _Quantity, _Discount);
        }

        /// <summary>
        /// add_OpportunityProduct
        /// </summary>
        /// <param name="_Opp"></param>
        /// <param name="_Name"></param>
        /// <param name="_Cost"></param>
        /// <param name="_Price"></param>
        /// <param name="_Quantity"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public OpportunityProduct add_OpportunityProduct(Opportunity _Opp, String _Name, String _ItemNumber, decimal _Cost, decimal _Price, decimal _Quantity, decimal _Discount)
        {

            // Created without an opportunity, so new_OpportunityProduct does not update it. The
            // single Update below saves the name, prices, quantity, link, discount and item number
            // together. Each call creates a new product line, even if one with the same name is
            // already linked.
            OpportunityProduct oppProduct = new_OpportunityProduct(_Name, _Cost, _Price, _Quantity);
            oppProduct.SetOpportunities(actfwk.Opportunities.GetOpportunityAsOpportunityList(_Opp));
            oppProduct.Discount = _Discount;
            oppProduct.ItemNumber = _ItemNumber;
            oppProduct.Update();
            return oppProduct;
        }

        /// <summary>
        /// getUserFieldValue
        /// </summary>
        /// <param name="_Opportunity"></param>
        /// <param name="_UserFieldNumber"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private object getUserFieldValue(Opportunity _Opportunity, int _UserFieldNumber)
        {

            // Maps 1 to 8 onto User1 to User8. Any other number returns null.
            switch (_UserFieldNumber)
            {
                case 1:
                    return _Opportunity.User1;
                case 2:
                    return _Opportunity.User2;
                case 3:
                    return _Opportunity.User3;
                case 4:
                    return _Opportunity.User4;
                case 5:
                    return _Opportunity.User5;
                case 6:
                    return _Opportunity.User6;
                case 7:
                    return _Opportunity.User7;
                case 8:
                    return _Opportunity.User8;

            }
            return null;
        }

        /// <summary>
        /// getUserField_Decimal
        /// </summary>
        /// <param name="_Opportunity"></param>
        /// <param name="_UserFieldNumber"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public decimal getUserField_Decimal(Opportunity _Opportunity, int _UserFieldNumber)
        {
            object _value = getUserFieldValue(_Opportunity, _UserFieldNumber);
            if (_value != null)
            {
                // Only a value whose runtime type is exactly decimal is returned. Strings, other
                // numeric types, null, DBNull and field numbers outside 1 to 8 give zero.
                if (_value.GetType() == typeof(Decimal))
                {
                    return (Decimal)_value;
                }
            }
            return decimal.Zero;
        }

        /// <summary>
        /// getUserField_DateTime
        /// </summary>
        /// <param name="_Opportunity"></param>
        /// <param name="_UserFieldNumber"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DateTime getUserField_DateTime(Opportunity _Opportunity, int _UserFieldNumber)
        {
            object _value = getUserFieldValue(_Opportunity, _UserFieldNumber);
            if (_value != null)
            {
                // A DateTime is returned as is, and a string is parsed in the current culture.
                // Everything else gives DateTime.MinValue, including unparsable text, DBNull and
                // field numbers outside 1 to 8.
                if (_value.GetType() == typeof(DateTime))
                {
                    return (DateTime)_value;
                }
                else if (_value.GetType() == typeof(String))
                {
                    DateTime dt;
                    if (DateTime.TryParse(_value.ToString(), out dt))
                    {
                        return dt;
                    }
                }
                if (_value == System.DBNull.Value)
                {
                    return DateTime.MinValue;
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// setUserField
        /// </summary>
        /// <param name="_Opportunity"></param>
        /// <param name="_UserFieldNumber"></param>
        /// <param name="_FieldValue"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void setUserField(Opportunity _Opportunity, int _UserFieldNumber, object _FieldValue)
        {
            // Numbers outside 1 to 8 are ignored without error. The value is assigned as given and
            // nothing is saved here, so the caller must update the opportunity.
            switch (_UserFieldNumber)
            {
                case 1:
                    _Opportunity.User1 = _FieldValue;
                    return;
                case 2:
                    _Opportunity.User2 = _FieldValue;
                    return;
                case 3:
                    _Opportunity.User3 = _FieldValue;
                    return;
                case 4:
                    _Opportunity.User4 = _FieldValue;
                    return;
                case 5:
                    _Opportunity.User5 = _FieldValue;
                    return;
                case 6:
                    _Opportunity.User6 = _FieldValue;
                    return;
                case 7:
                    _Opportunity.User7 = _FieldValue;
                    return;
                case 8:
                    _Opportunity.User8 = _FieldValue;
                    return;
            }
        }

        /// <summary>
        /// GetDetailsText - gets the text of the first note.
        /// </summary>
        /// <param name="opportunity"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetDetailsText(Opportunity opportunity)
        {
            // Sorts notes by creation date, ascending, so index 0 is the oldest note on the
            // opportunity.
            var sortCriteria = new NoteSortCriteria[]
                {
                    new NoteSortCriteria(new NoteFieldDescriptor(NoteField.CreateDate), ListSortDirection.Ascending)
                };

            var notes = actfwk.Notes.GetNotes(sortCriteria, opportunity, null, false);
            if (notes != null)
            {
                if (notes.Count == 0)
                {
                    return string.Empty;
                }
                // The oldest note's text passes through Converters.ToPlainText before it is
                // returned. No notes, or a null list, give the empty string.
                return Converters.ToPlainText(notes[0].NoteText);
            } 
            return string.Empty;
        }

        /// <summary>
        /// GetDetailsNote
        /// </summary>
        /// <param name="opportunity"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Act.Framework.Notes.Note GetDetailsNote(Opportunity opportunity)
        {
            // Same query and ordering as GetDetailsText. Returns the oldest Note itself, or null
            // when there are none.
            var sortCriteria = new NoteSortCriteria[]
                {
                    new NoteSortCriteria(new NoteFieldDescriptor(NoteField.CreateDate), ListSortDirection.Ascending)
                };

            NoteList notes = actfwk.Notes.GetNotes(sortCriteria, opportunity, null, false);
            if (notes != null)
            {
                if (notes.Count == 0)
                {
                    return null;
                }
                return notes[0];
            }
            return null;
        }

        /// <summary>
        /// AddDetailsNote
        /// </summary>
        /// <param name="opportunity"></param>
        /// <param name="noteDetails"></param>
        /// <param name="noteDateTime"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddDetailsNote(Opportunity opportunity, string noteDetails, DateTime? noteDateTime = null)
        {
            if (noteDateTime == null)
            {
                // A missing date becomes the current local time.
                noteDateTime = DateTime.Now; 
            }
            // Links the note only to this opportunity, passed as a one-item list.
            OpportunityList opportunites = actfwk.Opportunities.GetOpportunityAsOpportunityList(opportunity);
             var noteType = new NoteType(SystemNoteType.Note);
            // Creates the note with the standard Note type and the current user's ID in both user
            // positions. The other link lists are left null.
            Note note = actfwk.Notes.CreateNote(noteType, noteDetails, noteDateTime.Value, false, null, null, null, opportunites, null, actfwk.CurrentUser.ID, actfwk.CurrentUser.ID);
            // Update stores the note. Each call adds a new note, so calling twice gives two notes.
            note.Update();
        }

        /// <summary>
        /// get_OpportunitiesEditedAfter
        /// </summary>
        /// <param name="_EditDate"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public OpportunityList getOpportunitiesEditedAfter(DateTime _EditDate)
        {
            // Looks up the "EditDate" field through the inherited getFieldDescriptor.
            MutableEntityFieldDescriptor _FieldDescriptor_EditDate = this.getFieldDescriptor("EditDate");
            if ((_FieldDescriptor_EditDate != null))
            {
               // Turns the date into text with DateTime.ToString in the current culture and
               // compares with greater_than. A record edited exactly at _EditDate is therefore not
               // included.
               Criteria[] _OppCriteria = { new Criteria(LogicalOperator.And, 0, 0, actfwk.Lookups.GetCriteriaColumn(_FieldDescriptor_EditDate), OperatorEnum.greater_than, _EditDate.ToString()) };
               // No sort criteria are passed, so the result comes in the lookup's own order.
               return actfwk.Lookups.LookupOpportunitiesReplace(_OppCriteria).GetOpportunities(null);
            }
            // A missing "EditDate" descriptor gives null rather than an empty list.
            return null;
        }

        /// <summary>
        /// get_OpportunitiesByField
        /// </summary>
        /// <param name="_SearchFieldName"></param>
        /// <param name="_SearchValue"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public OpportunityList getOpportunitiesByField(String _SearchFieldName, object _SearchValue)
        {
            // If getFieldDescriptor returns null for the name, the overload below returns null.
            MutableEntityFieldDescriptor _FieldDescriptor = getFieldDescriptor(_SearchFieldName);
            return getOpportunitiesByField(_FieldDescriptor, _SearchValue);
        }

        /// <summary>
        /// get_OpportunitiesByField
        /// </summary>
        /// <param name="_SearchField"></param>
        /// <param name="_SearchValue"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public OpportunityList getOpportunitiesByField(MutableEntityFieldDescriptor _SearchField, object _SearchValue)
        {
            if (_SearchField != null)
            {
                // Builds a single equals criterion on the field, with _SearchValue passed as
                // given. Results are sorted oldest first by creation time.
                Criteria[] _OppCriteria = { new Criteria(LogicalOperator.And, 0, 0, actfwk.Lookups.GetCriteriaColumn(_SearchField), OperatorEnum.equals, _SearchValue) };
                return actfwk.Lookups.LookupOpportunitiesReplace(_OppCriteria).GetOpportunities(SortByCreateDate);
            }
            // A null descriptor gives null rather than an empty list.
            return null;
        }

        /// <summary>
        /// sortByField
        /// </summary>
        /// <param name="_FieldName"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public SortCriteria[] SortByField(String _FieldName)
        {
            // Builds a one-element ascending sort on the named field. The name goes to the
            // inherited getFieldDescriptor, and its result is used without a null check.
            return new SortCriteria[] { new SortCriteria(this.getFieldDescriptor(_FieldName), ListSortDirection.Ascending) };
        }

        /// <summary>
        /// sortByCreateDate
        /// </summary>
        /// <returns></returns>
        public SortCriteria[] SortByCreateDate
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Builds a new array on every read, so callers may keep or change it without
                // affecting later reads.
                return new SortCriteria[] { new SortCriteria(this.getFieldDescriptor("CreationTime"), ListSortDirection.Ascending) };
            }
        }

        /// <summary>
        /// getContact
        /// </summary>
        /// <param name="_Opportunity"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Contact getContact(Opportunity _Opportunity)
        {
            ContactList contacts;
            // Sorts contacts by contact name, so the result is the first contact by name, not the
            // first one linked. A null or empty list gives null.
            contacts = _Opportunity.GetContacts(ac.Contacts.SortBy_ContactName);
            if (contacts != null)
            {
                if (contacts.Count > 0)
                {
                    return contacts[0];
                }
            }
            return null;
        }

        /// <summary>
        /// getCompany
        /// </summary>
        /// <param name="_Opportunity"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Company getCompany(Opportunity _Opportunity)
        {
            CompanyList companies;
            // Same rule for companies, sorted by company name.
            companies = _Opportunity.GetCompanies(ac.Companies.SortBy_CompanyName);
            if (companies != null)
            {
                if (companies.Count > 0)
                {
                    return companies[0];
                }
            }
            return null;
        }

        /// <summary>
        /// getProcess
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Process GetProcess(string processName)
        {
            // Searches only the active processes.
            Process[] processes = actfwk.StageManager.ActiveProcesses;
            for (int x = 0; x < processes.Length; x++)
            {
                Process process = processes[x];
                // Trims the stored name but not processName. A stored " Sales " matches "Sales",
                // while an argument with surrounding spaces finds nothing. The comparison is
                // case-sensitive and the first match wins.
                if (process.Name.Trim() == processName)
                {
                    return process;
                }
            }
            // An unknown process name throws instead of returning null.
            throw new Exception("Could not find process " + processName + ".");
        }

        /// <summary>
        /// getStage
        /// </summary>
        /// <param name="processStageNames"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Stage GetStage(string processStageNames)
        {
            // Expects "Process/Stage", such as "Sales/Qualify". Parts after the second are
            // ignored. Input without a '/' returns null, while an unknown name in either part
            // throws.
            string[] _Names = processStageNames.Split('/');
            if (_Names.Length > 1)
            {
                return GetStage(_Names[0], _Names[1]);
            }
            return null;
        }

        /// <summary>
        /// getStage
        /// </summary>
        /// <param name="processName"></param>
        /// <param name="stageName"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Stage GetStage(string processName, string stageName)
        {
            // Throws when the process is not found, before any stage search.
            Process process = GetProcess(processName);
            return GetStage(process, stageName);
        }

        /// <summary>
        /// getStage
        /// </summary>
        /// <param name="process"></param>
        /// <param name="stageName"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Stage GetStage(Process process, string stageName)
        {
            Stage[] stages = process.Stages;
            for (int x = 0; x < stages.Length; x++)
            {
                Stage stage = stages[x];
                // Exact, case-sensitive name comparison. The first match in the process's stage
                // order is returned.
                if (stage.Name == stageName)
                {
                    return stage;
                }
            }
            // The message lists the stage first through index {1}, though the arguments give the
            // process first.
            throw new Exception(string.Format("Could not find stage {1} within process {0}.", process.Name, stageName));
        }

        /// <summary>
        /// getStage
        /// </summary>
        /// <param name="processName"></param>
        /// <param name="stageNumber"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Stage GetStage(string processName, int stageNumber)
        {
            Process process = GetProcess(processName);
            return GetStage(process, stageNumber);
        }

        /// <summary>
        /// getStage
        /// </summary>
        /// <param name="process"></param>
        /// <param name="stageNumber"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Stage GetStage(Process process, int stageNumber)
        {
            Stage[] stages = process.Stages;
            for (int x = 0; x < stages.Length; x++)
            {
                Stage stage = stages[x];
                // Matches on the stage's Number property, not its position in the array.
                if (stage.Number == stageNumber)
                {
                    return stage;
                }
            }
            // Not-found message for a stage number.
            throw new Exception(string.Format("Could not find stage {1} within process {0}.", process.Name, stageNumber));
        }

        /// <summary>
        /// StatusNumberToString
        /// </summary>
        /// <param name="statusNumber"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string StatusNumberToString(int statusNumber)
        {
            // Maps 0 to Open, 1 to Won, 2 to Lost and 3 to Terminated. Any other number gives "".
            switch (statusNumber)
            {
                case 0:
                    return "Open";
                case 1:
                    return "Won";
                case 2:
                    return "Lost";
                case 3:
                    return "Terminated";
            }
            return "";
        }

        /// <summary>
        /// GetStatus
        /// </summary>
        /// <param name="statusString"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public OpportunityStatus GetOpportunityStatus(string statusString)
        {
            // Exact, case-sensitive comparisons. "Terminated" maps to OpportunityStatus.Inactive.
            // Any other text maps to Open, including "won", "" and null. StatusNumberToString(3)
            // gives "Terminated", which comes back here as Inactive.
            if (statusString == "Won")
            {
                return OpportunityStatus.Won;
            }
            if (statusString == "Lost")
            {
                return OpportunityStatus.Lost;
            }
            if (statusString == "Terminated")
            {
                return OpportunityStatus.Inactive;
            }
            return OpportunityStatus.Open;
        }
    }
}
