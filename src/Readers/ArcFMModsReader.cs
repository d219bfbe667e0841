/*
 * Declares an empty class; its constructor does nothing and it holds no state.
 */
namespace SelviTix.Modeler.Core.Readers
{
    class ArcFMModsReader    {
        public ArcFMModsReader()
        {

        }
    }
}
