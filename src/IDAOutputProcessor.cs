/*
 * Processor variant whose Process takes a database representation, a project and an environment
 * and returns an OutputProcessorResult.
 */
using SelviTix.Modeler.Core.API;
using SelviTix.Modeler.Core.Representations;

namespace SelviTix.Modeler.Core
{
    public interface IDAOutputProcessor : IDAProcessor
    {
        OutputProcessorResult Process(DBRep dbRep, GDMProject project, GDMEnvironment environment);
    }
}
