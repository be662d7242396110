/*
 * Client entity that also acts as a node in a hierarchy, with a MasterCustomer as its parent and
 * Sites as its only children. The constructor starts every navigation collection empty, so code
 * can add to them straight away. The IHierarchyNode members are implemented explicitly, so they
 * are reachable only through the interface. They forward to the client's own Id, Name,
 * MasterCustomer and Sites. AddChildren and RemoveChildren act on Sites and cast each node to
 * Site.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenlaLix.Dal.Attributes;

namespace ZenlaLix.Dal
{
    using System;
    using System.Collections.Generic;
    
    [MetadataType(typeof(HierarchyNodeMetadata))]
    public class Client : IBaseClass, IHierarchyNode
    {
        /// <summary>
        /// Using HashSet means adding the same Site instance twice keeps only one copy, as long as
        /// the collection has not been replaced by another type.
        /// </summary>
        public Client()
        {
            ArchivedReports = new HashSet<ArchivedReport>();
            EmailHistories = new HashSet<EmailHistory>();
            Sites = new HashSet<Site>();
            UserHierarchyAccesses = new HashSet<UserHierarchyAccess>();
            Files = new HashSet< File>();
            UserHierarchyManagers = new HashSet<UserHierarchyManager>();
        }
    
        public System.Guid Id { get; set; }
        public int CustomerId { get; set; }
        public string Name { get; set; }
        public string ABN { get; set; }
        public string Address { get; set; }
        public string Notes { get; set; }
        public byte[] Image { get; set; }
        public string ContactName { get; set; }
        public string ContactName2 { get; set; }
        public string Phone { get; set; }
        public string Phone2 { get; set; }
        public string ContactRole { get; set; }
        public string ContactRole2 { get; set; }
        public string Mobile { get; set; }
        public string Mobile2 { get; set; }
        public string Fax { get; set; }
        public string Fax2 { get; set; }
        public string Email { get; set; }
        public string Email2 { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public string SortOrder { get; set; }

        public virtual ICollection<ArchivedReport> ArchivedReports { get; set; }
        public virtual ICollection<EmailHistory> EmailHistories { get; set; }
        public virtual ICollection<Site> Sites { get; set; }
        public virtual ICollection<UserHierarchyAccess> UserHierarchyAccesses { get; set; }
        public virtual ICollection< File> Files { get; set; }
        public virtual ICollection<UserHierarchyManager> UserHierarchyManagers { get; set; }
        public virtual MasterCustomer MasterCustomer { get; set; }

        // override to string to provide debug info to help diagnose problem
        public override string ToString() => Name == null ? "Unknown Client" : "Client \"" + Name + "\"";

        /// <summary>
        /// Forwards to the public Id, so the interface view and the entity read and write the same
        /// value.
        /// </summary>
        Guid IHierarchyNode.Id
        {
            get { return this.Id; }
            set { this.Id = value; }
        }

        /// <summary>
        /// Both accessors throw, so code that walks up the tree by ParentId must stop at Client and
        /// use Parent, which returns the MasterCustomer object.
        /// </summary>
        Guid IHierarchyNode.ParentId
        {
            get { throw new InvalidOperationException("Client has no guid parent item."); }
            set { throw new InvalidOperationException("Client has no guid parent item."); }
        }

        /// <summary>
        /// Site is the only type listed, and Children accepts only this type.
        /// </summary>
        IEnumerable<Type> IHierarchyNode.ChildTypes
        {
            get { return new[] { typeof(Site) }; }
        }

        /// <summary>
        /// Returns a new List copied from Sites, so adding to or removing from the result does not
        /// change Sites. Any other type throws; for a null type the message has an empty name.
        /// </summary>
        IList<IHierarchyNode> IHierarchyNode.Children(Type childType)
        {
            if (childType == typeof(Site))
                return Sites.ToList<IHierarchyNode>();
            throw new InvalidOperationException("This type does not have children of the requested type " + childType?.Name + ".");
        }

        IHierarchyNode IHierarchyNode.Parent => this.MasterCustomer;
        /// <summary>
        /// Sites is swapped for a List first when it has been set to an array, because an array is
        /// fixed-size and its Add throws. A child that is not a Site throws InvalidCastException
        /// partway through, and the Sites added before it stay added.
        /// </summary>
        public void AddChildren(IList<IHierarchyNode> children)
        {
            if (Sites.GetType().IsArray) Sites = Sites.ToList();
            foreach (var c in children)
            {
                this.Sites.Add((Site)c);
            }
        }

        /// <summary>
        /// Children not present in Sites are skipped without error, because Remove just returns
        /// false. A child that is not a Site throws partway through, as in AddChildren.
        /// </summary>
        public void RemoveChildren(IList<IHierarchyNode> children)
        {
            if (Sites.GetType().IsArray) Sites = Sites.ToList();
            foreach (var c in children)
            {
                this.Sites.Remove((Site)c);
            }
        }

        string IHierarchyNode.TypeName => "Client";
        /// <summary>
        /// Uses Name, so the identifier is null when the client has no name.
        /// </summary>
        string IHierarchyNode.Identifier => this.Name;
    }

}
