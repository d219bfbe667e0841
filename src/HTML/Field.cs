/*
 * Declares Field, an empty class with no members or behaviour.
 */
namespace SelviTix.Modeler.Core.HTML
{
    class Field
    {
    }
}
