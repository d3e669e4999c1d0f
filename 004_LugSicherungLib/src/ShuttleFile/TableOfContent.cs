/*
 * Data contracts for a shuttle file's table of contents and for the package metadata of each data
 * stream. DataSvcSession reads a TableOfContent and uses each ProductivityContent's StreamIndex to
 * open a sub-stream. Inside that, each DataStreamContent's StreamIndex opens the stream of one
 * table. Contract names and namespaces must match the XML exactly, and PackageMetadata uses a
 * different namespace from the table-of-contents types.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LugSicherungLib.ShuttleFile
{
    [DataContract(Name = "TableOfContent", Namespace = "http://xml.torderel.de/pws/basis/dbm")]
    public class TableOfContent
    {
        [DataMember(Name = "ProductivityContents")]
        public IList<ProductivityContent> ProductivityContents { get; set; }
    }

    [DataContract(Name = "ProductivityContent", Namespace = "http://xml.torderel.de/pws/basis/dbm")]
    public class ProductivityContent
    {
        [DataMember(Name = "DataStreamContents")]
        public IList<DataStreamContent> DataStreamContents { get; set; }

        [DataMember(Name = "Productivity")]
        public Torderel.Framework.ServiceBus.Contracts.Productivity Productivity { get; set; }

        [DataMember(Name = "StreamIndex")]
        public int StreamIndex { get; set; }

        [DataMember(Name = "Version")]
        public string Version { get; set; }
    }

    [DataContract(Name = "DataStreamContent", Namespace = "http://xml.torderel.de/pws/basis/dbm")]
    public class DataStreamContent
    {
        /// <summary>
        /// Caches the parsed Package, so a successful parse of AdditionalMetaInformation happens
        /// only once.
        /// </summary>
        private PackageMetadata package;

        [DataMember(Name = "AdditionalMetaInformation")]
        public string AdditionalMetaInformation { get; set; }

        [DataMember(Name = "PackageName")]
        public string PackageName { get; set; }

        [DataMember(Name = "StreamIndex")]
        public int StreamIndex { get; set; }

        /// <summary>
        /// On first access, parses AdditionalMetaInformation as PackageMetadata XML with
        /// DataContractSerializer. The property has no DataMember attribute, so it is not part of
        /// the data contract, and XmlIgnore also keeps it out of XML serialization.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public PackageMetadata Package
        {
            get
            {
                if (package != null)
                    return package;
                DataContractSerializer contractSerializer = new DataContractSerializer(typeof(PackageMetadata));

                using (var stringReader = new System.IO.StringReader(AdditionalMetaInformation))
                {
                    return package = contractSerializer.ReadObject(System.Xml.XmlReader.Create(stringReader)) as PackageMetadata;
                }
            }
        }
    }

    [DataContract(Name = "Package", Namespace = "http://xml.torderel.de/pws/lug/dbm")]
    public class PackageMetadata
    {
        [DataMember(Name = "MetadataVersion")]
        public string MetadataVersion { get; set; }

        [DataMember(Name = "DatabaseVersion")]
        public string DatabaseVersion { get; set; }

        [DataMember(Name = "PackageContentType")]
        public string PackageContentType { get; set; }

        [DataMember(Name = "PackageDescription")]
        public PackageDescription PackageDescription { get; set; }

        [DataMember(Name = "PackageType")]
        public CompositePackageType PackageType { get; set; }

        /// <summary>
        /// DataSvcSession skips the stream, and leaves its table untouched, when this count is
        /// below 1.
        /// </summary>
        [DataMember(Name = "ExportedRows")]
        public long ExportedRows { get; set; }

        [DataMember(Name = "PackageDefinition")]
        public string PackageDefinition { get; set; }
    }
}
