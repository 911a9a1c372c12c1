/*
 * Plain data classes that hold records exchanged with a web API: company, group and opportunity
 * records that extend ActRecord, plus addresses, attachments and the response that wraps one,
 * drop-down lists with their items, and pick-list field settings. Each property only stores and
 * returns its backing field, with no validation, so any value, null included, is accepted.
 * Nullable value types let a record carry no value for a number, date or flag instead of a default
 * such as zero or false. The only computed member is Address.suburbstate, which builds city and
 * state text each time it is read. Instances share no state and need no call order; each class is
 * created through its parameterless constructor and then filled through its setters.
 */
using System;
using System.Collections.Generic;

namespace IxviVex.WebApi
{
    /// <summary>
    /// Company declares no members of its own, so everything it holds comes from ActRecord.
    /// </summary>
    public class Company : ActRecord {
        public Company() {
        }
    }
    /// <summary>
    /// Group adds only a name on top of what it inherits from ActRecord.
    /// </summary>
    public class Group : ActRecord {
        private string _name;
        public string name {
            get {
                return _name;
            }
            set {
                _name = value;
            }
        }
        public Group() {
        }
    }
    /// <summary>
    /// Opportunity, like Company, declares nothing beyond its base class.
    /// </summary>
    public class Opportunity : ActRecord {
        public Opportunity() {
        }
    }
    /// <summary>
    /// Latitude and longitude are nullable decimals, so an address without coordinates holds null
    /// rather than a zero position.
    /// </summary>
    public class Address {
        private string _line1;
        private string _line2;
        private string _line3;
        private string _city;
        private string _state;
        private string _postalCode;
        private string _country;
        private Decimal? _latitude;
        private Decimal? _longitude;
        public string line1 {
            get {
                return _line1;
            }
            set {
                _line1 = value;
            }
        }
        public string line2 {
            get {
                return _line2;
            }
            set {
                _line2 = value;
            }
        }
        public string line3 {
            get {
                return _line3;
            }
            set {
                _line3 = value;
            }
        }
        public string city {
            get {
                return _city;
            }
            set {
                _city = value;
            }
        }
        public string state {
            get {
                return _state;
            }
            set {
                _state = value;
            }
        }
        public string postalCode {
            get {
                return _postalCode;
            }
            set {
                _postalCode = value;
            }
        }
        public string country {
            get {
                return _country;
            }
            set {
                _country = value;
            }
        }
        public Decimal? latitude {
            get {
                return _latitude;
            }
            set {
                _latitude = value;
            }
        }
        public Decimal? longitude {
            get {
                return _longitude;
            }
            set {
                _longitude = value;
            }
        }
        /// <summary>
        /// Read-only and recomputed on every read, so it always reflects the current city and state
        /// values.
        /// </summary>
        public string suburbstate
        {
            get
            {
                // string.Concat treats a null city or state as empty, so with city null and state
                // set, the result starts with the text returned by e6ehhpDAp(49862); the trim
                // below strips any whitespace that a missing part leaves at either end.
                string a = string.Concat(city, eibMRcQ0Ks0IoRspGg.e4C95TCrIaf4yGe7oL.e6ehhpDAp(49862), state);
                // An empty or whitespace-only result is returned as it is, so callers can get back
                // whitespace rather than an empty string.
                if (!string.IsNullOrWhiteSpace(a)) {
                    a = a.Trim();
                }
                return a;
            }
        }
        public Address() {
        }
    }
    /// <summary>
    /// Holds attachment metadata; every property is independent and none is computed from another.
    /// </summary>
    public class Attachment {
        private string _displayName;
        private string _fileExtension;
        private string _fileName;
        private Int32? _fileSize;
        private string _fileSizeDisplay;
        private string _fileType;
        private DateTime? _lastModified;
        private Boolean? _personal;
        public string displayName {
            get {
                return _displayName;
            }
            set {
                _displayName = value;
            }
        }
        public string fileExtension {
            get {
                return _fileExtension;
            }
            set {
                _fileExtension = value;
            }
        }
        public string fileName {
            get {
                return _fileName;
            }
            set {
                _fileName = value;
            }
        }
        /// <summary>
        /// Nullable Int32, so a size above 2,147,483,647 cannot be stored here, and an unknown size
        /// is null rather than zero.
        /// </summary>
        public Int32? fileSize {
            get {
                return _fileSize;
            }
            set {
                _fileSize = value;
            }
        }
        /// <summary>
        /// Not derived from fileSize in this class, so code that changes one must also set the
        /// other for the two to agree.
        /// </summary>
        public string fileSizeDisplay {
            get {
                return _fileSizeDisplay;
            }
            set {
                _fileSizeDisplay = value;
            }
        }
        public string fileType {
            get {
                return _fileType;
            }
            set {
                _fileType = value;
            }
        }
        public DateTime? lastModified {
            get {
                return _lastModified;
            }
            set {
                _lastModified = value;
            }
        }
        public Boolean? personal {
            get {
                return _personal;
            }
            set {
                _personal = value;
            }
        }
        public Attachment() {
        }
    }
    /// <summary>
    /// Pairs an id with an attachment; attachment stays null until it is assigned, so readers must
    /// check it before reading its fields.
    /// </summary>
    public class AttachmentResponse {
        private string _id;
        private Attachment _attachment;
        public string id {
            get {
                return _id;
            }
            set {
                _id = value;
            }
        }
        public Attachment attachment {
            get {
                return _attachment;
            }
            set {
                _attachment = value;
            }
        }
        public AttachmentResponse() {
        }
    }
    /// <summary>
    /// Drop-down definition; the nullable created and edited dates keep whatever DateTime kind they
    /// were given, with no conversion here.
    /// </summary>
    public class DropDown {
        private string _id;
        private string _name;
        private Boolean? _isEditable;
        private Boolean? _isAutoInsert;
        private string _description;
        private DateTime? _created;
        private DateTime? _edited;
        /// <summary>
        /// Not initialised, so items is null on a new DropDown until a list is assigned; calling
        /// Add on it first would throw NullReferenceException.
        /// </summary>
        private List < DropDownItem > _items;
        public string id {
            get {
                return _id;
            }
            set {
                _id = value;
            }
        }
        public string name {
            get {
                return _name;
            }
            set {
                _name = value;
            }
        }
        public Boolean? isEditable {
            get {
                return _isEditable;
            }
            set {
                _isEditable = value;
            }
        }
        public Boolean? isAutoInsert {
            get {
                return _isAutoInsert;
            }
            set {
                _isAutoInsert = value;
            }
        }
        public string description {
            get {
                return _description;
            }
            set {
                _description = value;
            }
        }
        public DateTime? created {
            get {
                return _created;
            }
            set {
                _created = value;
            }
        }
        public DateTime? edited {
            get {
                return _edited;
            }
            set {
                _edited = value;
            }
        }
        public List<DropDownItem> items {
            get {
                return _items;
            }
            set {
                _items = value;
            }
        }
        public DropDown() {
        }
    }
    /// <summary>
    /// One entry of a DropDown items list, holding an id, value and description as plain strings.
    /// </summary>
    public class DropDownItem {
        private string _id;
        private string _value;
        private string _description;
        public string id {
            get {
                return _id;
            }
            set {
                _id = value;
            }
        }
        public string value {
            get {
                return _value;
            }
            set {
                _value = value;
            }
        }
        public string description {
            get {
                return _description;
            }
            set {
                _description = value;
            }
        }
        public DropDownItem() {
        }
    }
    /// <summary>
    /// Each flag is a nullable Boolean with three states, so readers must decide how to treat null;
    /// for example, isMultiSelect null is neither true nor false.
    /// </summary>
    public class FieldPickList {
        private string _id;
        private string _name;
        private string _description;
        private Boolean? _isLimitToList;
        private Boolean? _isMultiSelect;
        private Boolean? _isTypeAhead;
        private Boolean? _showDescription;
        public string id {
            get {
                return _id;
            }
            set {
                _id = value;
            }
        }
        public string name {
            get {
                return _name;
            }
            set {
                _name = value;
            }
        }
        public string description {
            get {
                return _description;
            }
            set {
                _description = value;
            }
        }
        public Boolean? isLimitToList {
            get {
                return _isLimitToList;
            }
            set {
                _isLimitToList = value;
            }
        }
        public Boolean? isMultiSelect {
            get {
                return _isMultiSelect;
            }
            set {
                _isMultiSelect = value;
            }
        }
        public Boolean? isTypeAhead {
            get {
                return _isTypeAhead;
            }
            set {
                _isTypeAhead = value;
            }
        }
        public Boolean? showDescription {
            get {
                return _showDescription;
            }
            set {
                _showDescription = value;
            }
        }
        public FieldPickList() {
        }
    }
}
