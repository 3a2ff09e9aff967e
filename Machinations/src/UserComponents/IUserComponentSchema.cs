using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using Machinations.FromFlash.graph;

namespace Machinations.UserComponents
{
    /// <summary>
    /// Represents user components for instances
    /// </summary>
    public interface IUserComponentSchema
    {
        /// <summary>
        /// Cards
        /// </summary>
        IEnumerable<InnerInOut> InnerInOuts { get; }

        /// <summary>
        /// Graph of this schema
        /// </summary>
        Graph Graph { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Date of Creation
        /// </summary>
        DateTime Created { get; set; }

        /// <summary>
        /// Id of schema
        /// </summary>
        int UcId { get; set; }

        /// <summary>
        /// Type of this schema
        /// </summary>
        UserComponentType Type { get; }

        /// <summary>
        /// Is this schema zipped ?
        /// </summary>
        bool IsZipped { get; }

        /// <summary>
        ///     Creates inner inout
        /// </summary>
        /// <param name="position">Intended position</param>
        /// <param name="input"></param>
        /// <param name="inOutNumber"></param>
        /// <returns>Created inner inout</returns>
        InnerInOut CreateInOut(Point position = default(Point), bool? input = null, int? inOutNumber = null);

        /// <summary>
        ///     Removes inner inout from graph
        /// </summary>
        /// <param name="inOut">Inout to remove</param>
        void RemoveInOut(InnerInOut inOut);

        /// <summary>
        ///     Unzips components
        /// </summary>
        void UnZip();

        /// <summary>
        /// (Re)zip components so that they can be displayed in compressed form
        /// </summary>
        void Zip();

        /// <summary>
        ///     Creates xml template
        /// </summary>
        /// <param name="document">Xml document</param>
        /// <returns>XmlElement of result</returns>
        XmlElement GenerateXmlTemplate(XmlDocument document);

        /// <summary>
        ///     Clones uc - used when saving uc to ucs
        /// </summary>
        /// <returns>Deep copy of uc</returns>
        IUserComponentSchema Clone();

        /// <summary>
        /// Remove it from the file system.
        /// </summary>
        void DeleteXmlTemplate();

        /// <summary>
        /// Save to and overwrite schema in the file system.
        /// </summary>
        void SaveToComponentsFolder();
        // --------------------------------------------- Makes new cards from schema---------------------------------

        /// <summary>
        ///     Creates new instance, when requested. Set same properties as the previous one
        /// </summary>
        /// <param name="previousInstance">Previous instance</param>
        /// <returns>New instance</returns>
        IUserComponentInstance GetNewUcInstance(IUserComponentInstance previousInstance = null);

        /// <summary>
        /// Gets UserComponentInstance from Registered values
        /// </summary>
        /// <param name="instanceNumber">number its represented index in list, which is card already made of this schema</param>
        /// <returns>Instance instance which can be inserted in graph</returns>
        IUserComponentInstance GetInstance(int instanceNumber = 0);

        /// <summary>
        /// Update the number of outerInouts in instances of this scheme
        /// </summary>
        void UpdateOuters();

        /// <summary>
        /// Get list of instances, for which this Scheme is the schema
        /// </summary>
        /// <returns>Instances which have this schema</returns>
        IEnumerable<IUserComponentInstance> GetInstances();
        /// <summary>
        /// Makes new version of current template
        /// </summary>
        void GenerateNewVersion();

        /// <summary>
        /// Check whether schemes are the same (same name, same Graph)
        /// </summary>
        /// <param name="otherSchema">The other schema to check</param>
        /// <returns>Schemas are identical. False also indicates that the method is used on saved version in .ucs file.</returns>
        bool SameSchema(IUserComponentSchema otherSchema);
        /// <summary>
        /// Get all user components in this 'scheme's graph. Does not include recursive search inside them.
        /// </summary>
        /// <returns>Components.</returns>
        IEnumerable<IUserComponentSchema> GetInnerComponents();
    }
}
