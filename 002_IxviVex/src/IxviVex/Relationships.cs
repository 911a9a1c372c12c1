/*
 * Answers role-based questions about a contact's associations, fetching a fresh list from the
 * framework held by the shared ActLibrary on each call. Matching differs by method:
 * relationshipExists needs the whole role text to equal the given role, getRelatedContact accepts
 * any substring, and the list methods accept either an exact role or one entry in a
 * comma-and-space separated role list.
 */
using System.Collections.Generic;
using Act.Framework.Associations;
using Act.Framework.Contacts;

namespace IxviVex {
	public class Relationships {
		private readonly ActLibrary actLibrary;

		private ActLibrary al => this.actLibrary;

		public Relationships ( ActLibrary actLibrary ) {
			this.actLibrary = actLibrary;
		}

		public bool relationshipExists ( Contact _Contact, string _Role ) {
			Association[] associationArray;
			int num;

			associationArray = this.al.actfwk.Associations.GetAssociationManager(_Contact, _Contact).GetAssociations(_Contact);

			for ( num = 0; num < associationArray.Length; num++ ) {
				Association association = associationArray[ num ];

				// A role stored as "Manager, Owner" does not match "Owner" here, unlike in
				// getRelationships.
				if ( ((string)association.Fields[ StandardField.Role ]) == _Role ) {
					return true;
				}
			}

			return false;
		}

		public Association[] getRelatedContacts ( Contact _Contact ) {
			return this.al.actfwk.Associations.GetAssociationManager(_Contact, _Contact).GetAssociations(_Contact);
		}

		public Contact getRelatedContact ( Contact _Contact, string _Role2 ) {
			Association[] associationArray;
			int num;
			Association association;
			Contact contact;

			associationArray = this.al.actfwk.Associations.GetAssociationManager(_Contact, _Contact).GetAssociations(_Contact);

			for ( num = 0; num < associationArray.Length; num++ ) {
				// An exception while reading one association skips it, and the scan continues with
				// the next.
				try {
					association = associationArray[ num ];

					if ( association.Fields[ StandardField.Role ] != null ) {
						// EntityTwo as Contact gives null when that side is not a contact, and
						// that null is returned on a match.
						contact = association.EntityTwo as Contact;

						if ( association.Fields[ StandardField.Role ].ToString().Contains(_Role2) ) {
							return contact;
						}
					}
				} catch {
				}
			}

			return null;
		}

		public List<Contact> getRelatedContacts ( Contact _Contact, string _Role2 ) {
			List<Contact> list = new List<Contact>();

			foreach ( Association association in
					  this.al.actfwk.Associations.GetAssociationManager(_Contact, _Contact)
					      .GetAssociations(_Contact) ) {
				if ( association.Fields[ StandardField.Role ] != null ) {
					// For role "Manager, Owner" and _Role2 "Owner", the equality test fails and
					// the ", Owner" test matches, so the contact is added.
					if ( association.Fields[ StandardField.Role ].ToString() == _Role2 ||
					     association.Fields[ StandardField.Role ].ToString().Contains(", " + _Role2) ||
					     association.Fields[ StandardField.Role ].ToString().Contains(_Role2 + ", ") ) {
						list.Add(association.EntityTwo as Contact);
					}
				}
			}

			return list;
		}

		public List<Association> getRelationships ( Contact _Contact, string _Role2 ) {
			List<Association> list = new List<Association>();

			foreach ( Association association in
					  this.al.actfwk.Associations.GetAssociationManager(_Contact, _Contact)
					      .GetAssociations(_Contact) ) {
				if ( association.Fields[ StandardField.Role ] != null ) {
					if ( association.Fields[ StandardField.Role ].ToString() == _Role2 ||
					     association.Fields[ StandardField.Role ].ToString().Contains(", " + _Role2) ||
					     association.Fields[ StandardField.Role ].ToString().Contains(_Role2 + ", ") ) {
						// Uses the same matching as getRelatedContacts, but keeps the association
						// itself so callers can read its fields.
						list.Add(association);
					}
				}
			}

			return list;
		}
	}
}
