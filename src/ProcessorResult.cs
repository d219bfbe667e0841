/*
 * Pass or fail outcome returned by IDAActionProcessor.Process.
 */
namespace SelviTix.Modeler.Core
{
    public enum ProcessorResult
    {
        Success,Failure
    }
}
