/*
 * Counts the changes the compare marked on fields, tables and annotation classes, relationship
 * classes, domains and feature datasets, logs their total, then makes two passes with one
 * GeodatabaseUpdator and ends with the geometric network rules. The first pass gets the annotation
 * class names to leave out; the second pass gets an empty name list. The properties say this
 * processor works with a database or spreadsheet compare but not with a baseline, and asks the
 * user to confirm first.
 */
using System.Linq;
using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.Properties;
using SelviTix.Modeler.Core.Representations;

namespace SelviTix.Modeler.Core.Processors.Core
{
    /// <summary>
    /// Applies the differences found by the compare to the project's geodatabase: domains, feature
    /// datasets, tables, fields, subtypes and relationship classes, then annotation classes, then
    /// the geometric network rules.
    /// </summary>
    class UpdateDatabase : IDAActionProcessor
    {
        public string Name => "Update Database";

        public bool RequiresArcFM => false;

        public ProcessorResult Process(DBRep dbRep, GDMProject project, GDMEnvironment environment)
        {
            ILogger logger = environment.Logger;
            // A changed field counts even when its table also counts: one changed table holding
            // two changed fields adds 3 to the total.
            int fields = dbRep.AllTablesAndAnnos.SelectMany(w => w.Fields).Count(w => w.HasChanges());
            int tables = dbRep.AllTablesAndAnnos.Count(w => w.HasChanges());
            int relationships = dbRep.Relationships.Count(w => w.HasChanges());
            int domains = dbRep.Domains.Count(w => w.HasChanges());
            int featureDatasets = dbRep.FeatureDatasets.Count(w => w.HasChanges());
            logger.AddMessage(string.Format(Resources.MSG_U_DBCHANGECOUNT, fields + tables + relationships + domains + featureDatasets,
                fields, tables, relationships, domains, featureDatasets));

            logger.AddMessage(Resources.MSG_U_UPDATINGDB);
            GeodatabaseUpdator updator = new GeodatabaseUpdator(dbRep, project, environment, logger);
            // Annotation classes are left out of the first pass and updated on their own after it.
            updator.ProcessChanges(dbRep.Annotations.Select(w => w.Name).ToArray());
            logger.AddMessage(Resources.MSG_U_UPDATINGANNO);
            updator.ProcessAnnotation(new string[0]);
            GNUpdatorFunctions.UpdateRules(logger, project.DatabaseConnection, dbRep, project.Owner);

            // This is the updator's own count across both passes, not the compare's count logged
            // at the start.
            logger.AddMessage(updator.ChangeCount + " changes made.");
            return ProcessorResult.Success;
        }

        public bool SupportsBaseline => false;

        public bool SupportsDBCompare => true;

        public bool SupportsSSCompare => true;

        public bool Confirm => true;

        public string ConfirmMesssage => "This will apply updates to your database. Are you sure you want to continue?";

        public int DisplayPriority => 2;

        public string Description => "Applies the differences to the database";

        public bool UsesArcFM => false;
    }
}
