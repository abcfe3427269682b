using System.Configuration;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Configuration;

namespace PELTANIX.Common.DataMapper
{
    /// <summary>
    /// Base class of the data-access classes: holds the configured Database and serializes entities
    /// for the stored procedures.
    /// </summary>
    public abstract class BaseData
    {
        /// <summary>
        /// Initializes a new instance on the defaultDatabase of the "dataConfiguration" section.
        /// </summary>
        protected BaseData()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance on the database of the given instance name, or on the
        /// defaultDatabase of the "dataConfiguration" section when the name is empty.
        /// </summary>
        /// <param name="instancename">The instancename.</param>
        protected BaseData(string instancename)
        {
            AppInstanceKey = instancename;
            string databaseName = instancename;
            if (string.IsNullOrWhiteSpace(databaseName))
                databaseName = ((DatabaseSettings)ConfigurationManager.GetSection("dataConfiguration")).DefaultDatabase;
            Database = DatabaseFactory.CreateDatabase(databaseName);
        }

        /// <summary>
        /// Gets the instance name given at construction.
        /// </summary>
        public string AppInstanceKey { get; private set; }

        /// <summary>
        /// Gets the database the commands run on.
        /// </summary>
        protected Database Database { get; private set; }

        /// <summary>
        /// Serializes the entity to XML with no declaration and no namespaces.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The XML text</returns>
        public static string SqlSerializeEntity(object entity)
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            using (StringWriter text = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                    new XmlSerializer(entity.GetType()).Serialize(writer, entity, namespaces);
                return text.ToString();
            }
        }
    }
}
