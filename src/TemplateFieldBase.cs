/*
 * Holds a template field's id, type, name and flags, which are fixed by the constructor. It also
 * has a public parent link and child fields that only subclasses can replace. Text conversions and
 * children are copied into arrays, so later changes to the caller's sequences do not affect the
 * field.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public abstract class TemplateFieldBase
    {
        private int _id;
        private TemplateFieldType _type;
        private string _name;
        private bool _isRepetetive;
        private bool _canBeEmpty;
        private bool _treatErrorsAsWarnings;
        private TextConversionType[] _textConversions;
        private bool _takesPartInServerRules;
        private TemplateFieldBase _parent;
        /// <summary>
        /// Starts as an empty array, so Children is never null for fields without children.
        /// </summary>
        private TemplateFieldBase[] _children = new TemplateFieldBase[]{};

        public int Id
        {
            get { return _id; }
        }

        public TemplateFieldType Type
        {
            get { return _type; }
        }

        public string Name
        {
            get { return _name; }
        }

        public bool IsRepetetive
        {
            get { return _isRepetetive; }
        }

        public bool CanBeEmpty
        {
            get { return _canBeEmpty; }
        }

        public bool TreatErrorsAsWarnings
        {
            get { return _treatErrorsAsWarnings; }
        }

        /// <summary>
        /// Relies on _textConversions being set from the constructor argument's ToArray.
        /// </summary>
        public bool HasTextConversions
        {
        	get { return _textConversions.Length > 0; }
        }
        
        public IEnumerable<TextConversionType> TextConversions
        {
            get { return _textConversions; }
        }

        public bool TakesPartInServerRules
        {
        	get { return _takesPartInServerRules; }
        }

        public TemplateFieldBase Parent
        {
            get { return _parent; }
            // Setting Parent does not add this field to the parent's Children; the two links are
            // kept separately.
            set { _parent = value; }
        }

        public IEnumerable<TemplateFieldBase> Children
        {
            get
            {
                return _children;
            }
            protected set
            {
                // Copies the sequence into an array; ToArray throws ArgumentNullException if value
                // is null.
                _children = value.ToArray();
            }
        }

        protected TemplateFieldBase(
            int id,
            TemplateFieldType type,
            string name,
            bool isRepetetive,
            bool canBeEmpty,
            bool treatErrorsAsWarnings,
            IEnumerable<TextConversionType> textConversions,
            bool takesPartInServerRules
        )
        {
            _id = id;
            _type = type;
            Assertions.ArgumentNotNull( name != null );
            _name = name;
            _isRepetetive = isRepetetive;
            _canBeEmpty = canBeEmpty;
            _treatErrorsAsWarnings = treatErrorsAsWarnings;
            Assertions.ArgumentNotNull( textConversions != null );
            // Copies the conversions, so the field is not affected if the caller later changes its
            // collection.
            _textConversions = textConversions.ToArray();
            _takesPartInServerRules = takesPartInServerRules;
         }
    }
}
