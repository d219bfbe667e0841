/*
 * Metadata shared by every processor: display name and description, whether ArcFM is required or
 * used, support for baseline, database and spreadsheet comparison, and a display priority.
 */
namespace SelviTix.Modeler.Core
{
    public interface IDAProcessor
    {
        string Name { get; }
        string Description { get; }
        bool RequiresArcFM { get; }
        bool UsesArcFM {get;}
        bool SupportsBaseline { get; }
        bool SupportsDBCompare { get; }
        bool SupportsSSCompare { get; }
        int DisplayPriority { get;  }
    }
}
