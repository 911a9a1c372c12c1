/*
 * Plain data classes that Newtonsoft.Json maps to and from the web API's JSON. Each class is a set
 * of private fields, each exposed through a public get/set property whose lowercase name is
 * written as the JSON key. No class holds logic or checks values: a setter only stores, and a
 * getter returns the value unchanged, so nulls and empty strings pass straight through. Every
 * accessor is marked NoInlining, which keeps the JIT from inlining it but changes no result.
 * ErrorResponse nests a ModelState, and CustomEntity holds lists of Contact, Company, Group and
 * Opportunity objects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace IxviVex.WebApi
{
	/// <summary>
	/// Pairs an id with a name, both strings; no format is enforced on either.
	/// </summary>
	public class LinkedRecord
	{
		private string _id;

		private string _name;

		public string id
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _id;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_id = value;
			}
		}

		public string name
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _name;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_name = value;
			}
		}
	}

	/// <summary>
	/// Every field is a string except lastLogOnDate, so role and status are free text with no set
	/// of allowed values here.
	/// </summary>
	public class User
	{
		private string _id;

		private string _username;

		private string _role;

		private string _displayName;

		private string _email;

		private string _firstName;

		/// <summary>
		/// Nullable, so a user with no recorded log-on reads back as null rather than
		/// DateTime.MinValue.
		/// </summary>
		private DateTime? _lastLogOnDate;

		private string _lastName;

		private string _status;

		public string id
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _id;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_id = value;
			}
		}

		public string username
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _username;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_username = value;
			}
		}

		public string role
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _role;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_role = value;
			}
		}

		public string displayName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _displayName;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_displayName = value;
			}
		}

		public string email
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _email;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_email = value;
			}
		}

		public string firstName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _firstName;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_firstName = value;
			}
		}

		public DateTime? lastLogOnDate
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _lastLogOnDate;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_lastLogOnDate = value;
			}
		}

		public string lastName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _lastName;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_lastName = value;
			}
		}

		public string status
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _status;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_status = value;
			}
		}
	}

	/// <summary>
	/// Carries a message and an optional modelState. When the JSON has no modelState key, the
	/// property stays null, so check it before reading relationships.
	/// </summary>
	public class ErrorResponse
	{
		private string _message;

		private ModelState _modelState;

		public string message
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _message;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_message = value;
			}
		}

		public ModelState modelState
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _modelState;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_modelState = value;
			}
		}
	}

	public class ModelState
	{
		/// <summary>
		/// Array as received. It is null when the key is missing, and otherwise may hold any number
		/// of entries, including none.
		/// </summary>
		private string[] _relationships;

		public string[] relationships
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _relationships;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_relationships = value;
			}
		}
	}

	/// <summary>
	/// Despite the name, this class does not derive from Exception and cannot be thrown. It only
	/// holds the four text fields of an error body, with the stack trace kept as one string.
	/// </summary>
	public class AuthoriseException
	{
		private string _message;

		private string _exceptionMessage;

		private string _exceptionType;

		private string _stackTrace;

		public string message
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _message;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_message = value;
			}
		}

		public string exceptionMessage
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _exceptionMessage;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_exceptionMessage = value;
			}
		}

		public string exceptionType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _exceptionType;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_exceptionType = value;
			}
		}

		public string stackTrace
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _stackTrace;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_stackTrace = value;
			}
		}
	}

	/// <summary>
	/// Every field is nullable or a reference, so an entity read from partial JSON leaves its unset
	/// members null rather than zero, false or an empty GUID.
	/// </summary>
	public class CustomEntity
	{
		private Guid? _id;

		private bool? _isPrivate;

		private List<Contact> _contacts;

		private List<Company> _companies;

		private List<Group> _groups;

		private List<Opportunity> _opportunities;

		private DateTime? _created;

		private DateTime? _edited;

		private string _editedBy;

		private string _recordOwner;

		private string _recordManager;

		public Guid? id
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _id;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_id = value;
			}
		}

		/// <summary>
		/// C# reserves private as a keyword, so JsonProperty maps the JSON key "private" onto
		/// isPrivate in both directions. Renaming the property keeps the key, but changing this
		/// string changes the wire format.
		/// </summary>
		[JsonProperty("private")]
		public bool? isPrivate
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _isPrivate;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_isPrivate = value;
			}
		}

		/// <summary>
		/// The four lists are null, not empty, until they are set or deserialized, so code adding
		/// items must create the list first.
		/// </summary>
		public List<Contact> contacts
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _contacts;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_contacts = value;
			}
		}

		public List<Company> companies
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _companies;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_companies = value;
			}
		}

		public List<Group> groups
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _groups;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_groups = value;
			}
		}

		public List<Opportunity> opportunities
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _opportunities;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_opportunities = value;
			}
		}

		/// <summary>
		/// created and edited are separate nullable stamps; nothing here keeps edited at or after
		/// created.
		/// </summary>
		public DateTime? created
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _created;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_created = value;
			}
		}

		public DateTime? edited
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _edited;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_edited = value;
			}
		}

		/// <summary>
		/// editedBy, recordOwner and recordManager are plain strings with no typed link to User,
		/// and nothing here checks their contents.
		/// </summary>
		public string editedBy
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _editedBy;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_editedBy = value;
			}
		}

		public string recordOwner
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _recordOwner;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_recordOwner = value;
			}
		}

		public string recordManager
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _recordManager;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				_recordManager = value;
			}
		}
	}
}
