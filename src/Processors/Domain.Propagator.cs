/*
 * Copies each field's default-subtype domain into every subtype entry of that field whose domain
 * is empty, across all tables.
 */
using System.Linq;
using SelviTix.Modeler.Core.Representations;

namespace SelviTix.Modeler.Core.Processors
{
    public class DomainPropogator
    {
        public static void Process(DBRep db)
        {
            foreach (var table in db.Tables)
            {
                foreach (var field in table.Fields)
            {
                    var defaultSubtype = field.SubtypeProperties.FirstOrDefault(w => w.SubtypeCode == -1);

                    // Only empty domains are filled, so subtypes with their own domain keep it.
                    if (defaultSubtype.Domain.Value != "")
                    {
                        foreach (var subtype in field.SubtypeProperties)
                        {
                            if (subtype.Domain.Value == "")
                            {
                                subtype.Domain.UpdateValue(true, defaultSubtype.Domain.Value);
                            }
                        }
                    }
                }
            }
        }
    }
}
