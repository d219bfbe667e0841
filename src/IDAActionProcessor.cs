using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.Representations;

namespace SelviTix.Modeler.Core
{
    /// <summary>
    /// Processors that modify the database in some way implement this interface.  Primarily used for Python Processors.
    /// </summary>
    public interface IDAActionProcessor : IDAProcessor
    {
        /// <summary>
        /// When Confirm is true, ConfirmMesssage is the text to show before the change runs.
        /// </summary>
        bool Confirm { get;  }
        string ConfirmMesssage { get; }

        /// <summary>
        /// Reports only success or failure; any details go through the environment's logger.
        /// </summary>
        ProcessorResult Process(DBRep dbRep, GDMProject project, GDMEnvironment environment);
    }
}
