/*
 * Shared fixed values for the verification client: sizes for symbols and their borders, text
 * tokens for checkmark states, and attribute names the hosting page is queried with. It also holds
 * dialog settings, keys and values sent with server actions, image paths and timer intervals.
 * GetFieldSymbolSize maps each VerificationSymbolSize member to a size from 30 to 70 in steps of
 * 10.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public static class Constants
    {
        /// <summary>
        /// Same value as GetFieldSymbolSize returns for Normal.
        /// </summary>
        public const int SymbolBitmapSize = 50;
        public const int SymbolSpacingSize = 20;
        public const int SymbolStateBorderThickness = 4;
        public const int SymbolFocusBorderThickness = 6;
        /// <summary>
        /// Text tokens for a checkmark's postponed, deleted, checked and unchecked states. Any code
        /// comparing stored values with them needs the exact text, including case.
        /// </summary>
        public const string PostponedSymbol = "?";
        public const string DeletedSymbol = "deleted";
        public const string CheckedSymbol = "true";
        public const string UncheckedSymbol = "false";

        // Параметры, задающие смещение окна контрольного поля относительно верхнего левого угла отображаемого
        // вычитанного варианта контрольного поля.
        public const int HorizontalFieldOnPageOffset = 50;
        public const int VerticalFieldOnPageOffset = 20;

        // Имена атрибутов, в которых хранятся параметры сессии верификации
        public const string ProjectNameAttribute = "projectName";
        /// <summary>
        /// TaskInformation passes these names to the page's gsGetAttribute script function. The id
        /// attributes among them are parsed there with int.Parse, so a missing or non-numeric value
        /// throws, except for userRole, which has a fallback.
        /// </summary>
        public const string UserNameAttribute = "userName";
        public const string ProjectIdAttribute = "projectId";
        public const string BatchIdAttribute = "batchId";
        public const string TaskIdAttribute = "taskId";
        public const string TaskCommentAttribute = "taskComment";
        public const string ApplicationServerUrlAttribute = "applicationServer";
        public const string SessionIdAttribute = "sessionId";
        public const string ProjectGuidAttribute = "projectGuid";
        public const string UserMachineAttribute = "userMachine";
        public const string UserIdAttribute = "userId";
        public const string UserRoleAttribute = "userRole";

        public const string LanguageAttribute = "language";

        public const string UserLoginAttribute = "login";
        public const string UserPasswordAttribute = "prn";
        public const string UserDomainAttribute = "domain";

        /// <summary>
        /// TaskInformation reads this flag, CheckClientFormatErrorsAttribute and the Show...Button
        /// flags below with bool.Parse. The page must return True or False, in any letter case;
        /// anything else, including null, throws.
        /// </summary>
        public const string UseCustomAuthenticationAttribute = "useCustomAuthentication";

        public const string CheckClientFormatErrorsAttribute = "CheckClientFormatErrors";
        public const string DateTimeFormatsAttribute = "DateTimeFormats";
        public const string DateFormatsAttribute = "DateFormats";
        public const string TimeFormatsAttribute = "TimeFormats";
        public const string DateTimeFormatsSeparatorAttribute = "DateTimeFormatsSeparator";
        public const string DatabaseGuidAttribute = "DatabaseGuid";

        // Параметры настройки диалога верификации
        public const string ShowPosponeButtonAttribute = "ShowPosponeButton";
        public const string ShowSaveChangesButtonAttribute = "ShowSaveChangesButton";
        public const string ShowSendToExceptionButtonAttribute = "ShowSendToExceptionButton";
        public const string ShowDiscardButtonAttribute = "ShowDiscardButton";
        public const string DiscardButtonCaptionAttribute = "DiscardButtonCaption";
        public const string DiscardButtonToolTipAttribute = "DiscardButtonToolTip";
        public const string DiscardButtonPromptAttribute = "DiscardButtonPrompt";
        public const string RejectButtonCaptionAttribute = "RejectButtonCaption";
        public const string RejectButtonToolTipAttribute = "RejectButtonToolTip";
        public const string RejectButtonPromptAttribute = "RejectButtonPrompt";

        /// <summary>
        /// ActionKey is paired with one of the four ...Value constants that follow. ConfirmedKey,
        /// PostponedKey and CorrectedKey name further entries.
        /// </summary>
        public const string ActionKey = "action";
        public const string SaveStatValue = "saveStat";
        public const string CancelTaskValue = "cancelTask";
        public const string SendTaskToExceptionsValue = "sendTaskToExceptions";
        public const string NothingToVerifyValue = "nothingToVerify";
        public const string ConfirmedKey = "confirmed";
        public const string PostponedKey = "postponed";
        public const string CorrectedKey = "corrected";

        // Пути к картинкам
        public const string ExpandImagePath = "Images/Expand.png";
        public const string CollapseImagePath = "Images/Collapse.png";

        // Таймаут обновления ДТ в мс.
        public const int UpdateTimerInterval = 800;

        // Отступ таблицы сгруппированных полей от правой границы области просмотра изображения
        public const int GroupVerificationTableHorMargin = 10;

        // Отступ таблицы сгруппированных полей от нижней границы области просмотра изображения
        public const int GroupVerificationTableVertMargin = 10;

        // Интервал времени, по истечении которого выполняется проверка значения только что введенного контрольного поля
        public const int EnterTimerIntervalInMilliSeconds = 500;

        // По истечении этого интервала тикет будет обновлен на сервере
        public const int UpdateTicketIntervalInMinutes = 10;

        // Идентификатор наблюдателя, проверяющие данные, в таблице Usrs
        public const int DataVerificatorRoleId = 2;

        /// <summary>
        /// Example: Smaller gives 40 and TheLargest gives 70. Normal gives 50, which matches
        /// SymbolBitmapSize.
        /// </summary>
        public static int GetFieldSymbolSize(VerificationSymbolSize size)
        {
            switch (size)
            {
                case VerificationSymbolSize.TheSmallest:
                    return 30;
                case VerificationSymbolSize.Smaller:
                    return 40;
                case VerificationSymbolSize.Normal:
                    return 50;
                case VerificationSymbolSize.Larger:
                    return 60;
                case VerificationSymbolSize.TheLargest:
                    return 70;
            }

            // Any value outside the five named members, such as an integer cast to the enum, falls
            // through the switch and throws ArgumentException with an empty message. The return 0
            // is never reached but is required because every path must return a value.
            Assertions.ArgumentValid(false);
            return 0;
        }
    }
}
