/*
 * Holds process-wide static state, the environment and the current project. Assigning
 * CurrentProject always raises ProjectChanged with the new project as sender, even when the value
 * is null or unchanged.
 */
using System;

namespace SelviTix.Modeler.Core.API
{
    public static class GDMApp
    {
        public static event EventHandler ProjectChanged;

        public static GDMEnvironment Environment { get; set; }

        private static GDMProject _currentProject;

        public static GDMProject CurrentProject
        {
            get { return _currentProject; }
            set
            {
                _currentProject = value;
                if (ProjectChanged != null)
                    ProjectChanged(_currentProject, new EventArgs());
            }
        }
    }
}
