/*
 * Looks up an Act contact's associations and filters them by the role text stored in each
 * association's ContactRelationshipAddGroup field. Each method asks the framework reached through
 * the ActLibrary passed to the constructor for an association manager, passing the contact as both
 * entities, and then lists that contact's associations. Matching varies by method: exact equality,
 * plain containment, or equality plus containment of the role joined with fixed strings before or
 * after it. Results come back as a flag, the first related contact, or lists of contacts or
 * associations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Act.Framework.Associations;
using Act.Framework.Contacts;

namespace IxviVex
{
  public class Relationships
  {
    private readonly ActLibrary ev;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Relationships(ActLibrary actLibrary)
    {
      this.ev = actLibrary;
    }

    private ActLibrary al
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return ev; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool relationshipExists(Contact _Contact, string _Role)
    {
      var associations = al.actfwk.Associations.GetAssociationManager(_Contact, _Contact).GetAssociations(_Contact);
      for (var num = 0; num < associations.Length; num++)
      {
        var association = associations[num];
        var fields = association.Fields;
        var associationRoleField = StandardField.ContactRelationshipAddGroup;
        // The as cast yields null for a non-string field value, so such entries never match a
        // non-null role, and only exact, case-sensitive equality counts.
        if ((fields[associationRoleField] as string) == _Role)
        {
          return true;
        }
      }

      return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Association[] getRelatedContacts(Contact _Contact)
    {
      // Returns every association, unfiltered; the other methods here take EntityTwo of each as
      // the related contact.
      return al.actfwk.Associations.GetAssociationManager(_Contact, _Contact).GetAssociations(_Contact);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Contact getRelatedContact(Contact _Contact, string _Role2)
    {
      var associations = al.actfwk.Associations.GetAssociationManager(_Contact, _Contact).GetAssociations(_Contact);
      for (var num = 0; num < associations.Length; num++)
      {
        var association = associations[num];
        try
        {
          // This is a plain substring test, so a role inside a longer role text also matches; the
          // first match in array order wins, and an exception on one association skips it instead
          // of ending the search.
          if (association.Fields[StandardField.ContactRelationshipAddGroup] != null &&
              association.Fields[StandardField.ContactRelationshipAddGroup].ToString().Contains(_Role2))
          {
            // as Contact gives null when EntityTwo is not a Contact, which callers cannot tell
            // apart from no match.
            return association.EntityTwo as Contact;
          }
        }
        catch
        {
        }
      }

      return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<Contact> getRelatedContacts(Contact _Contact, string _Role2)
    {
      var list = new List<Contact>();
      foreach (var association in al.actfwk.Associations.GetAssociationManager(_Contact, _Contact)
        .GetAssociations(_Contact))
      {
        if (association.Fields[StandardField.ContactRelationshipAddGroup] != null)
        {
          // Three tests: the whole field equals the role, or contains the role preceded by one
          // fixed string, or contains it followed by another; unlike getRelatedContact, a bare
          // substring alone does not match.
          if (association.Fields[StandardField.ContactRelationshipAddGroup].ToString() == _Role2 ||
              association.Fields[StandardField.ContactRelationshipAddGroup].ToString().Contains(
                eibMRcQ0Ks0IoRspGg.e4C95TCrIaf4yGe7oL.e6ehhpDAp(11700) + _Role2) ||
              association.Fields[StandardField.ContactRelationshipAddGroup].ToString().Contains(_Role2 +
                eibMRcQ0Ks0IoRspGg.e4C95TCrIaf4yGe7oL.e6ehhpDAp(11706)))
          {
            // A non-Contact EntityTwo adds a null entry to the list.
            list.Add(association.EntityTwo as Contact);
          }
        }
      }

      return list;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<Association> getRelationships(Contact _Contact, string _Role2)
    {
      var list = new List<Association>();
      foreach (var association in al.actfwk.Associations.GetAssociationManager(_Contact, _Contact)
        .GetAssociations(_Contact))
      {
        if (association.Fields[StandardField.ContactRelationshipAddGroup] != null)
        {
          // Same filter as getRelatedContacts, but whole associations are kept so callers can read
          // their other fields.
          if (association.Fields[StandardField.ContactRelationshipAddGroup].ToString() == _Role2 ||
              association.Fields[StandardField.ContactRelationshipAddGroup].ToString().Contains(
                eibMRcQ0Ks0IoRspGg.e4C95TCrIaf4yGe7oL.e6ehhpDAp(11712) + _Role2) ||
              association.Fields[StandardField.ContactRelationshipAddGroup].ToString().Contains(_Role2 +
                eibMRcQ0Ks0IoRspGg.e4C95TCrIaf4yGe7oL.e6ehhpDAp(11718)))
          {
            list.Add(association);
          }
        }
      }

      return list;
    }
  }
}
