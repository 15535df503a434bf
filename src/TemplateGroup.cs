/*
 * Defines a template field that holds child fields, and sets each child's Parent to the group as
 * the group is built.
 */
using System.Collections.Generic;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    // Template field group
    public class TemplateGroup : TemplateFieldBase
    {
        public TemplateGroup(int id, string name, bool isRepetetive,
            IEnumerable<TemplateFieldBase> children) :
            this(id, TemplateFieldType.Group, name, isRepetetive, children)
        {
        }

        /// <summary>
        /// Lets subclasses such as tables pass their own field type; every group passes fixed false
        /// flags and an empty text-conversion list to the base.
        /// </summary>
        protected TemplateGroup(int id, TemplateFieldType type, string name, bool isRepetetive,
            IEnumerable<TemplateFieldBase> children) :
            base(id, type, name, isRepetetive, false, false, new TextConversionType[0], false)
        {
            Assertions.ArgumentNotNull(children != null);
            Children = children;
            foreach (TemplateFieldBase field in Children)
            {
                field.Parent = this;
            }
        }
    }
}
