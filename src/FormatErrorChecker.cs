/*
 * Checks a verification field's text against its template and value type, and returns true or
 * false with a localized message that is empty on success. CheckField first applies the template's
 * emptiness rule, when the template field can be found, and then dispatches on ValueType. Text,
 * currency and checkmark-group values always pass, numbers must parse as double, and dates and
 * times must match one of the exact formats from the string resources. Empty text passes every
 * type check, so an empty field can only fail through CheckEmptiness. Each *Tip field is the first
 * format of its list and is inserted into the error messages.
 */
using System;
using System.Globalization;
using System.Linq;
using Torlatix.WelleLia.WebStations.DataVerification.Resources;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public static class FormatErrorChecker
    {
        /// <summary>
        /// The order of each list matters: entry 0 becomes the tip shown to the user, and
        /// checkDateTime tries the formats in order.
        /// </summary>
        public static string[] DateTimeFormatList =
        {
            StringRes.DateTimeFormatPrimary
        };

        public static string[] DateFormatList =
        {
            StringRes.DateFormatPrimary,
            StringRes.DateFormatSecondary
        };

        public static string[] TimeFormatList =
        {
            StringRes.TimeFormatPrimary,
            StringRes.TimeFormatSecondary
        };

        /// <summary>
        /// Static initializers run in textual order, so these must stay below the lists. Placed
        /// above them, they would index a null array when the type is initialized.
        /// </summary>
        public static string DateTimeFormatTip = DateTimeFormatList[0];
        public static string DateFormatTip     = DateFormatList[0];
        public static string TimeFormatTip     = TimeFormatList[0];

        public static bool CheckField( ContextVerificationObject field, out string errorMessage )
        {
            // When no template field matches the reference string, the emptiness check is skipped
            // entirely.
            var fieldInfo = DocumentTemplate.FindTemplateField( field.ReferenceString );
            if ( fieldInfo != null && !CheckEmptiness( field.Text, fieldInfo.CanBeEmpty, out errorMessage ) )
                return false;

            switch ( field.ValueType ) {
            case FieldValueType.Text:
            case FieldValueType.Currency:
            case FieldValueType.CheckmarkGroup:
                errorMessage = string.Empty;
                return true;
            case FieldValueType.Number:
                return IsStringNumber( field.Text, out errorMessage );
            case FieldValueType.DateTime:
            case FieldValueType.Date:
            case FieldValueType.Time:
                return IsStringDateTime( field.ValueType, field.Text, out errorMessage );
            // Reports an invalid argument and then fails with an empty message.
            default:
                Assertions.ArgumentValid( false );
                errorMessage = String.Empty;
                return false;
            }
        }

        public static bool CheckEmptiness( string fieldText, bool canBeEmpty, out string errorMessage )
        {
            // Only null or "" count as empty; whitespace such as "  " passes.
            if ( string.IsNullOrEmpty( fieldText ) && !canBeEmpty ) {
                errorMessage = StringRes.FieldCanNotBeEmpty;
                return false;
            } else {
                errorMessage = string.Empty;
                return true;
            }
        }

        public static bool IsStringNumber( string numberString, out string errorMessage )
        {
            if ( string.IsNullOrEmpty( numberString ) ) {
                errorMessage = string.Empty;
                return true;
            }

            double convertedNum;
            // double.TryParse without a provider uses the current culture, so whether "1,5" is
            // accepted depends on that culture's separators.
            if ( !double.TryParse( numberString, out convertedNum ) ) {
                errorMessage = StringRes.NumberFormatError;
                return false;
            }
            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// A DateTime field accepts a full date-time, a date-only or a time-only value. A Date
        /// field accepts only date formats, and a Time field accepts only time formats. For
        /// example, a DateTime field whose text matches TimeFormatSecondary passes at the third
        /// check.
        /// </summary>
        public static bool IsStringDateTime( FieldValueType fieldType, string value, out string errorMessage )
        {
            if ( string.IsNullOrEmpty( value ) ) {
                errorMessage = string.Empty;
                return true;
            }
            if ( ( fieldType == FieldValueType.DateTime ) && checkDateTime( value, DateTimeFormatList ) ) {
                errorMessage = string.Empty;
                return true;
            }
            if ( ( fieldType == FieldValueType.DateTime || fieldType == FieldValueType.Date )
              && checkDateTime( value, DateFormatList ) ) {
                errorMessage = string.Empty;
                return true;
            }
            if ( ( fieldType == FieldValueType.DateTime || fieldType == FieldValueType.Time )
              && checkDateTime( value, TimeFormatList ) ) {
                errorMessage = string.Empty;
                return true;
            }

            switch ( fieldType ) {
                case FieldValueType.DateTime:
                    // The DateTime message lists all three tips, because any of the three kinds of
                    // value would have been accepted.
                    errorMessage = String.Format( StringRes.DateTimeFormatError, DateTimeFormatTip, DateFormatTip, TimeFormatTip );
                    break;
                case FieldValueType.Date:
                    errorMessage = String.Format( StringRes.DateFormatError, DateFormatTip );
                    break;
                case FieldValueType.Time:
                    errorMessage = String.Format( StringRes.TimeFormatError, TimeFormatTip );
                    break;
                default:
                    Assertions.ArgumentValid( false );
                    errorMessage = String.Empty;
                    break;
            }
            return false;
        }

        /// <summary>
        /// Parses with CurrentUICulture and DateTimeStyles.None, so leading or trailing spaces make
        /// a value fail. Returns at the first matching format, and returns false for an empty list.
        /// </summary>
        private static bool checkDateTime( string value, string[] formats )
        {
            DateTime data;
            for ( int formatsCounter = 0; formatsCounter < formats.Count(); formatsCounter++ ) {
                if ( DateTime.TryParseExact( value, formats[formatsCounter], CultureInfo.CurrentUICulture, DateTimeStyles.None, out data ) )
                    return true;
            }
            return false;
        }
    }
}
