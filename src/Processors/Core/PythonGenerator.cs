/*
 * Writes a Python script named upgrade_python.py into the project's output folder, built by
 * PythonGeodatabaseUpdator from the database representation. Exceptions from the updator are not
 * caught here, so they reach the caller.
 */
using ESRI.ArcGIS.Geodatabase;
using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.Representations;

namespace SelviTix.Modeler.Core.Processors.Core
{
    class PythonGenerator: IDAActionProcessor
    {
        public string Name => "Generate Python";

        public bool RequiresArcFM => false;

        public ProcessorResult Process(DBRep dbRep, GDMProject project, GDMEnvironment environment)
        {
            var source = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Resources\\BasePython.py");
            var target = System.IO.Path.Combine(project.OutputFolder, "upgrade_python.py");
            
            PythonGeodatabaseUpdator updator = new PythonGeodatabaseUpdator(dbRep, project, environment, environment.Logger);
            updator.WritePythonFile(target);
            // Success is returned whenever WritePythonFile finishes without throwing.
            return ProcessorResult.Success;
            

        }

        /// <summary>
        /// Only the comparison modes are flagged as supported; baselines are not.
        /// </summary>
        public bool SupportsBaseline => false;

        public bool SupportsDBCompare => true;

        public bool SupportsSSCompare => true;

        public bool Confirm => false;

        public string ConfirmMesssage => "";

        public int DisplayPriority => 3;

        public string Description => "";

        public bool UsesArcFM => false;
    }
}
