/*
 * Holds a whole model as lists of tables, domains, annotations, relationships, datasets and
 * spatial references, plus edge and junction rule collections. The constructor makes every
 * collection an empty, non-null instance, so callers can add to them without null checks.
 * GeometricNetworks and AllTablesAndAnnos are computed on each read from those collections.
 * ValidateObjects checks three kinds of references: relationship tables and key fields, tables
 * that may also be annotations, and field subtypes against domains. It appends a readable message
 * to Errors for each broken reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelviTix.Modeler.Core.Framework;

namespace SelviTix.Modeler.Core.Representations
{
    [Serializable()]
    public class DBRep
    {
        public DBRep()
        {
            Tables = new List<TableRep>();
            Domains = new List<DomainRep>();
            Annotations = new List<AnnoRep>();
            Relationships = new List<RelationshipClassRep>();
            FeatureDatasets = new List<FeatureDatasetRep>();
            SpatialReferences = new List<SpatialReferenceRep>();
            Errors = new List<string>();
            GNEdgeRules = new EdgeRuleCollection();
            GNJunctionRules = new JunctionRuleCollection();
            GNJunctionDatasets = new List<string>();
            AttachmentDatasets = new List<string>();
        }

        /// <summary>
        /// Network names come from both edge and junction rules, deleted ones included. Union drops
        /// exact duplicates, and Distinct then merges names that differ only in case. For example,
        /// "GN1" from edges and "gn1" from junctions yield just "GN1", the first one seen.
        /// </summary>
        public IEnumerable<string> GeometricNetworks
        {
            get
            {
                return GNEdgeRules.Select(w => w.GeometricNetwork)
                    .Union(GNJunctionRules.Select(w => w.GeometricNetwork))
                    .Distinct(StringComparer.OrdinalIgnoreCase);
            }
        }

        public List<FeatureDatasetRep> FeatureDatasets { get; set; }
        public List<string> GNJunctionDatasets { get; set; }
        public List<string> AttachmentDatasets { get; set; }
        public List<TableRep> Tables { get; set; }
        public List<DomainRep> Domains { get; set; }
        public List<AnnoRep> Annotations { get; set; }
        public List<RelationshipClassRep> Relationships { get; set; }
        public List<SpatialReferenceRep> SpatialReferences { get; set; }
        public List<string> Errors { get; set; }
        public JunctionRuleCollection GNJunctionRules { get; set; }
        public EdgeRuleCollection GNEdgeRules { get; set; }
        public string ConnectionName { get; set; }
        public string ModelFileName { get; set; }

        /// <summary>
        /// Tables come first and then annotations, with duplicates dropped by BaseTableRep's
        /// default equality.
        /// </summary>
        public IEnumerable<BaseTableRep> AllTablesAndAnnos
        {
            get { return Tables.Cast<BaseTableRep>().Union(Annotations.Cast<BaseTableRep>()); }
        }

        /// <summary>
        /// Messages go to a local list and are appended at the end. Errors is never cleared, so
        /// calling this twice repeats every message.
        /// </summary>
        public void ValidateObjects()
        {
            List<string> errors = new List<string>();
            // Names are compared after ToUpper, so matching ignores case, and deleted
            // relationships and tables are skipped. Except yields each missing name only once. The
            // loop below then finds every relationship using that name, so each relationship gets
            // its own message.
            IEnumerable<string> badOriginTables = Relationships.Where(w => !w.IsDeletedAnyWay).Select(w => w.OriginTable.Value.ToUpper()).Except(Tables.Where(w => !w.IsDeletedAnyWay).Select(w => w.Name.ToUpper()));
            IEnumerable<string> badDestTables = Relationships.Where(w => !w.IsDeletedAnyWay).Select(w => w.DestinationTable.Value.ToUpper()).Except(Tables.Where(w => !w.IsDeletedAnyWay).Select(w => w.Name.ToUpper()));
            foreach (string badOriginTable in badOriginTables)
            {
                IEnumerable<RelationshipClassRep> badReps = Relationships.Where(w => !w.IsDeletedAnyWay && w.OriginTable.Value.ToUpper() == badOriginTable);
                foreach (RelationshipClassRep rep in badReps)
                    errors.Add(string.Format("Origin table {0} in relatioship {1} does not exist", rep.OriginTable, rep.Name));
            }
            foreach (string badDestTable in badDestTables)
            {
                IEnumerable<RelationshipClassRep> badReps = Relationships.Where(w => !w.IsDeletedAnyWay && w.DestinationTable.Value.ToUpper() == badDestTable);
                // A destination may also be a live annotation, so a name missing from the tables
                // is reported only if no non-deleted annotation has it. Origins get no such
                // allowance.
                foreach (RelationshipClassRep rep in badReps)
                    if (Annotations.Where(w => !w.IsDeletedAnyWay).Count(w => w.Name.ToUpper() == rep.DestinationTable.Value.ToUpper()) == 0)
                    errors.Add(string.Format("Destination table {0} in relatioship {1} does not exist", rep.DestinationTable, rep.Name));
            }
            
            // The key check applies only to live relationships whose table exists and is not
            // deleted. A missing table is already reported above.
            IEnumerable<RelationshipClassRep> badOriginKeyReps = Relationships.Where(
                w => !w.IsDeletedAnyWay && Tables.Count(p => !p.IsDeletedAnyWay && p.Name.ToUpper() == w.OriginTable.Value.ToUpper()) > 0 &&
                Tables.First(p => !p.IsDeletedAnyWay && p.Name.ToUpper() == w.OriginTable.Value.ToUpper()).AllFields.Count(q => q.Name.ToUpper() == w.OriginPrimaryKey.Value.ToUpper()) == 0);
            // The origin key check looks in the first matching live table's AllFields for
            // OriginPrimaryKey, ignoring case.
            foreach (RelationshipClassRep rep in badOriginKeyReps)
                errors.Add(string.Format("Origin table {0} in relationship {1} does not contain origin primary key field {2}",
                    rep.OriginTable, rep.Name, rep.OriginPrimaryKey));
            // The destination check looks in the destination table for OriginForeignKey, not a
            // destination key.
            IEnumerable<RelationshipClassRep> badDestKeyReps = Relationships.Where(
                w => !w.IsDeletedAnyWay && Tables.Count(p => !p.IsDeletedAnyWay && p.Name.ToUpper() == w.DestinationTable.Value.ToUpper()) > 0 &&
                Tables.First(p => !p.IsDeletedAnyWay && p.Name.ToUpper() == w.DestinationTable.Value.ToUpper()).AllFields.Count(q => q.Name.ToUpper() == w.OriginForeignKey.Value.ToUpper()) == 0);
            foreach (RelationshipClassRep rep in badDestKeyReps)
                errors.Add(string.Format("Destination table {0} in relationship {1} does not contain origin foreign key field {2}",
                    rep.DestinationTable, rep.Name, rep.OriginForeignKey));

            // This walks every table, deleted ones included, but only each table's Fields.
            // Subtypes with a null or empty domain are skipped. A named domain must match a
            // non-deleted domain, ignoring case.
            foreach (TableRep tableRep in Tables)
            {
                foreach (FieldRep fieldRep in tableRep.Fields)
                {
                    foreach (FieldSubtypeRep subtypeRep in fieldRep.SubtypeProperties.Where(w => !string.IsNullOrEmpty(w.Domain.Value)))
                    {
                        if (Domains.Where(w => !w.IsDeletedAnyWay).Count(w => w.Name.ToUpper() == subtypeRep.Domain.Value.ToUpper()) == 0)
                            errors.Add(string.Format("Domain {0} referenced in table {1}, field {2}, subtype {3} does not exist",
                                subtypeRep.Domain, tableRep.Name, fieldRep.Name, subtypeRep.SubtypeCode));
                    }
                }
            }

            Errors.AddRange(errors);
        }
    }
}
