/*
 * Binds one key and modifier combination to an event handler and can show its prompt text in a
 * TextBlock. A HotKey is built either from a named Shortcut, which a switch turns into a key,
 * modifiers and a localized prompt, or from an explicit key, modifiers and prompt. Key events are
 * passed to OnKeyEvent, which runs the handler only on an exact match and reports whether it did.
 * A caller can therefore offer each event to several hot keys in turn and stop at the first one
 * that returns true.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Torlatix.WelleLia.WebStations.DataVerification.Resources;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class HotKey
    {
        public Key Key
        {
            get { return _key; }
        }

        public ModifierKeys Modifiers
        {
            get { return _modifiers; }
        }

        public string Prompt
        {
            get { return _prompt; }
        }

        public HotKey(Shortcut shortcut, TextBlock textBlock, EventHandler handler)
        {
            // The handler is checked before the shortcut is translated; an unknown Shortcut then
            // fails the argument check inside initShortcut.
            Assertions.ArgumentNotNull(handler != null);
            _handler = handler;
            initShortcut(shortcut);
            // The prompt is shown only after the keys are set, because showPrompt reads _prompt.
            showPrompt(textBlock);
        }

        public HotKey(Key key, ModifierKeys modifiers, string prompt, TextBlock textBlock, EventHandler handler)
        {
            Assertions.ArgumentNotNull(handler != null);
            _handler = handler;
            initKeysAndPrompt(key, modifiers, prompt);
            showPrompt(textBlock);
        }

        public bool OnKeyEvent(Key pressedKey, ModifierKeys pressedModifiers)
        {
            // Modifiers must match exactly: Ctrl+Shift+Down does not trigger a Ctrl+Down hot key,
            // and plain Down does not trigger while Shift is held.
            if (_key == pressedKey && _modifiers == pressedModifiers)
            {
                // The handler receives this HotKey as sender, so one handler can serve several
                // keys and tell them apart through Key, Modifiers or Prompt.
                _handler(this, EventArgs.Empty);
                return true;
            }
            else
                return false;
        }

        private void initShortcut(Shortcut shortcut)
        {
            // Each Shortcut maps to the key and modifiers in its name and to the resource prompt
            // of the same name; shortcuts without a modifier go through initKeyAndPrompt, which
            // sets ModifierKeys.None.
            switch (shortcut)
            {
                case Shortcut.CtrlA:
                    initKeysAndPrompt(Key.A, ModifierKeys.Control, StringRes.CtrlAHotKey);
                    break;

                case Shortcut.CtrlAltF:
                    // Several modifiers are combined with a bitwise OR, and OnKeyEvent compares
                    // the whole combined value, so Ctrl+Alt+F needs both keys and no others.
                    initKeysAndPrompt(Key.F, ModifierKeys.Control | ModifierKeys.Alt, StringRes.CtrlAltFHotKey);
                    break;

                case Shortcut.Backspace:
                    // The Backspace shortcut is Key.Back in the input API.
                    initKeyAndPrompt(Key.Back, StringRes.BackspaceHotKey);
                    break;

                case Shortcut.CtrlAltC:
                    initKeysAndPrompt(Key.C, ModifierKeys.Control | ModifierKeys.Alt, StringRes.CtrlAltCHotKey);
                    break;

                case Shortcut.Delete:
                    initKeyAndPrompt(Key.Delete, StringRes.DeleteHotKey);
                    break;

                case Shortcut.Down:
                    initKeyAndPrompt(Key.Down, StringRes.DownHotKey);
                    break;

                case Shortcut.CtrlDown:
                    initKeysAndPrompt(Key.Down, ModifierKeys.Control, StringRes.CtrlDownHotKey);
                    break;

                case Shortcut.ShiftDown:
                    initKeysAndPrompt(Key.Down, ModifierKeys.Shift, StringRes.ShiftDownHotKey);
                    break;

                case Shortcut.F2:
                    initKeyAndPrompt(Key.F2, StringRes.F2HotKey);
                    break;

                case Shortcut.Home:
                    initKeyAndPrompt(Key.Home, StringRes.HomeHotKey);
                    break;

                case Shortcut.ShiftHome:
                    initKeysAndPrompt(Key.Home, ModifierKeys.Shift, StringRes.ShiftHomeHotKey);
                    break;

                case Shortcut.End:
                    initKeyAndPrompt(Key.End, StringRes.EndHotKey);
                    break;

                case Shortcut.ShiftEnd:
                    initKeysAndPrompt(Key.End, ModifierKeys.Shift, StringRes.ShiftEndHotKey);
                    break;

                case Shortcut.Enter:
                    initKeyAndPrompt(Key.Enter, StringRes.EnterHotKey);
                    break;

                case Shortcut.CtrlEnter:
                    initKeysAndPrompt(Key.Enter, ModifierKeys.Control, StringRes.CtrlEnterHotKey);
                    break;

                case Shortcut.ShiftEnter:
                    initKeysAndPrompt(Key.Enter, ModifierKeys.Shift, StringRes.ShiftEnterHotKey);
                    break;

                case Shortcut.CtrlAltI:
                    initKeysAndPrompt(Key.I, ModifierKeys.Control | ModifierKeys.Alt, StringRes.CtrlAltIHotKey);
                    break;

                case Shortcut.Insert:
                    initKeyAndPrompt(Key.Insert, StringRes.InsertHotKey);
                    break;

                case Shortcut.Left:
                    initKeyAndPrompt(Key.Left, StringRes.LeftHotKey);
                    break;

                case Shortcut.CtrlLeft:
                    initKeysAndPrompt(Key.Left, ModifierKeys.Control, StringRes.CtrlLeftHotKey);
                    break;

                case Shortcut.ShiftLeft:
                    initKeysAndPrompt(Key.Left, ModifierKeys.Shift, StringRes.ShiftLeftHotKey);
                    break;

                case Shortcut.PageDown:
                    initKeyAndPrompt(Key.PageDown, StringRes.PageDownHotKey);
                    break;

                case Shortcut.PageUp:
                    initKeyAndPrompt(Key.PageUp, StringRes.PageUpHotKey);
                    break;

                case Shortcut.Right:
                    initKeyAndPrompt(Key.Right, StringRes.RightHotKey);
                    break;

                case Shortcut.CtrlRight:
                    initKeysAndPrompt(Key.Right, ModifierKeys.Control, StringRes.CtrlRightHotKey);
                    break;

                case Shortcut.ShiftRight:
                    initKeysAndPrompt(Key.Right, ModifierKeys.Shift, StringRes.ShiftRightHotKey);
                    break;

                case Shortcut.Space:
                    initKeyAndPrompt(Key.Space, StringRes.SpaceHotKey);
                    break;

                case Shortcut.CtrlAltT:
                    initKeysAndPrompt(Key.T, ModifierKeys.Control | ModifierKeys.Alt, StringRes.CtrlAltTHotKey);
                    break;

                case Shortcut.Up:
                    initKeyAndPrompt(Key.Up, StringRes.UpHotKey);
                    break;

                case Shortcut.CtrlUp:
                    initKeysAndPrompt(Key.Up, ModifierKeys.Control, StringRes.CtrlUpHotKey);
                    break;

                case Shortcut.ShiftUp:
                    initKeysAndPrompt(Key.Up, ModifierKeys.Shift, StringRes.ShiftUpHotKey);
                    break;

                default:
                    // A Shortcut value without a case here is rejected as an invalid argument.
                    Assertions.ArgumentValid(false);
                    break;
            }
        }

        private void initKeysAndPrompt(Key key, ModifierKeys modifiers, string prompt)
        {
            _key = key;
            _modifiers = modifiers;
            _prompt = prompt;
        }

        /// <summary>
        /// Shorthand for shortcuts that use no modifier keys.
        /// </summary>
        private void initKeyAndPrompt(Key key, string prompt)
        {
            initKeysAndPrompt(key, ModifierKeys.None, prompt);
        }

        private void showPrompt(TextBlock textBlock)
        {
            // The TextBlock is optional; with null the prompt is shown nowhere and stays readable
            // only through Prompt.
            _textBlock = textBlock;
            if (_textBlock != null)
                _textBlock.Text = _prompt;
        }

        private Key _key;
        private ModifierKeys _modifiers;
        private string _prompt;
        private TextBlock _textBlock;
        private EventHandler _handler;
    }
}
