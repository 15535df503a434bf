/*
 * Defines a table field, a group of child fields that differs from TemplateGroup only by carrying
 * the Table field type.
 */
using System.Collections.Generic;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    // Template field table
    public class TemplateTable : TemplateGroup
    {
        public TemplateTable(int id, string name, bool isRepetetive,
            IEnumerable<TemplateFieldBase> children) :
            base(id, TemplateFieldType.Table, name, isRepetetive, children)
        {
        }
    }
}
