using System;

namespace Norrano.MultiLanguage
{
    /// <summary>
    /// The groups of strings in a language file, each named as its element.
    /// </summary>
    public enum MessageType
    {
        normal,
        warning,
        error,
        CONFIRM,
        BUTTON,
        WARNING
    }

    public class MultiLanguageChangedEventArg : EventArgs
    {
    }
}
