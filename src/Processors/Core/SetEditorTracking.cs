/*
 * Turns on editor tracking in the database through GeodatabaseUpdator, after logging a starting
 * message, passing the project owner. It reports Success or Failure rather than throwing. Confirm
 * is set, with a warning message, because it applies changes to the database.
 */
using ESRI.ArcGIS.Geodatabase;
using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.Properties;
using SelviTix.Modeler.Core.Representations;
using System;
namespace SelviTix.Modeler.Core.Processors.Core
{
    class SetEditorTracking : IDAActionProcessor
    {
        public bool RequiresArcFM => false;

        public ProcessorResult Process(DBRep dbRep, GDMProject project, GDMEnvironment environment)
        {
            environment.Logger.AddMessage(Resources.MSG_ET_ENABLINGEDITORTRACKING);
            // The updator is built outside the try, so an exception from its constructor is not
            // turned into Failure.
            GeodatabaseUpdator updator = new GeodatabaseUpdator(dbRep, project, environment, environment.Logger);
            // Any exception from enabling tracking is logged and reported as Failure.
            try
            {
                updator.EnableEditorTracking(project.Owner);
                return ProcessorResult.Success;
            }
            catch (Exception ex)
            {
                // The exception itself is passed to the logger along with the extracted message
                // text.
                environment.Logger.AddError(Utils.GetExceptionMessage(ex), ex);
                return ProcessorResult.Failure;
            }
        }

        public string Name => "Set Editor Tracking";

        public bool SupportsBaseline => false;

        public bool SupportsDBCompare => true;

        public bool SupportsSSCompare => true;

        public bool Confirm => true;

        public string ConfirmMesssage => "This will apply updates to your database. Are you sure you want to continue?";

        public int DisplayPriority => 3;

        public string Description => "";

        public bool UsesArcFM => false;
    }
}
