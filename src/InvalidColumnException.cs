/*
 * An exception that carries only the fixed message "Invalid Column".
 */
using SelviTix.Modeler.Core.Utilities;
using System;

namespace SelviTix.Modeler.Core
{
    public class InvalidColumnException:Exception
    {
        public InvalidColumnException():base("Invalid Column")
        {
            
        }
    }
}
