/*
 * Describes the database tables of a package as a data contract, keyed by entity type.
 * PackageDescription names the logical package and owns an EntityDescriptionCollection. AddEntity
 * and the collection's three-string Add create DatabaseEntityDescription items. DataSvcSession
 * looks up the entry whose EntityType is "Productive" to find the schema and table it fills.
 */
using Torderel.Framework.Diagnostics;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LugSicherungLib.ShuttleFile
{
    [DataContract(Name = "Package", Namespace = "http://xml.torderel.de/pws/lug/dbm")]
    public class PackageDescription
    {
        /// <summary>
        /// Das logische Package.
        /// </summary>
        [DataMember(Name = "LogicalName")]
        public string LogicalName { get; internal set; }

        [DataMember(Name = "Entities")]
        public EntityDescriptionCollection Entities { get; internal set; }

        internal PackageDescription()
        {
        }

        public PackageDescription(string logicalName)
        {
            LogicalName = logicalName;
            Entities = new EntityDescriptionCollection();
        }

        /// <summary>
        /// Returns this instance so that calls can be chained. A repeated entityType throws, as the
        /// collection's Add does.
        /// </summary>
        public PackageDescription AddEntity(string entityType, string schema, string name)
        {
            Entities.Add(entityType, schema, name);
            return this;
        }
    }

    [CollectionDataContract(Name = "EntityDescriptions", ItemName = "EntityDescription",
        Namespace = "http://xml.torderel.de/pws/lug/dbm")]
    public class EntityDescriptionCollection : ICollection<DatabaseEntityDescription>
    {
        /// <summary>
        /// Keyed by EntityType, so the collection holds at most one description per entity type.
        /// Dictionary.Add throws ArgumentException on a repeated type and ArgumentNullException on
        /// a null one.
        /// </summary>
        private readonly Dictionary<string, DatabaseEntityDescription> innerSet =
            new Dictionary<string, DatabaseEntityDescription>();

        public DatabaseEntityDescription Add(string entityType, string schema, string name)
        {
            var item = new DatabaseEntityDescription(entityType)
            {
                Schema = schema,
                TableName = name
            };
            Add(item);

            return item;
        }

        /// <summary>
        /// Returns null instead of throwing when no description has that entity type.
        /// </summary>
        public DatabaseEntityDescription FindByEntityType(string entityType)
        {
            DatabaseEntityDescription result;
            return innerSet.TryGetValue(entityType, out result)
                ? result
                : null;
        }

        public void Add(DatabaseEntityDescription item)
        {
            Guard.ArgumentNotNull(item, "item");
            innerSet.Add(item.EntityType, item);
        }

        public void Clear()
        {
            innerSet.Clear();
        }

        /// <summary>
        /// Compares by EntityType only, so an item with the same type counts as contained even if
        /// its schema or table differ. Remove follows the same rule.
        /// </summary>
        public bool Contains(DatabaseEntityDescription item)
        {
            Guard.ArgumentNotNull(item, "item");
            return innerSet.ContainsKey(item.EntityType);
        }

        public void CopyTo(DatabaseEntityDescription[] array, int arrayIndex)
        {
            innerSet.Values.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return innerSet.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(DatabaseEntityDescription item)
        {
            Guard.ArgumentNotNull(item, "item");
            return innerSet.Remove(item.EntityType);
        }

        /// <summary>
        /// Enumerates the dictionary's values, whose order Dictionary does not promise to match
        /// insertion order. CopyTo uses the same values.
        /// </summary>
        public IEnumerator<DatabaseEntityDescription> GetEnumerator()
        {
            return innerSet.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    [DataContract(Name = "DatabaseEntity", Namespace = "http://xml.torderel.de/pws/lug/dbm")]
    public class DatabaseEntityDescription
    {
        [DataMember(Name = "EntityType")]
        public string EntityType { get; set; }

        [DataMember(Name = "SchemaName")]
        public string Schema { get; set; }

        [DataMember(Name = "TableName")]
        public string TableName { get; set; }

        /// <summary>
        /// Because this constructor is internal, code outside this assembly can only create a
        /// description by giving an entity type.
        /// </summary>
        internal DatabaseEntityDescription()
        {
        }

        public DatabaseEntityDescription(string entityType)
        {
            EntityType = entityType;
        }
    }
}
