using System.Windows;
using System.Windows.Threading;

namespace Norrano.Shell
{
    public enum SingleInstanceModes
    {
        /// <summary>
        /// Declared first, so NotInited is this enum's default value.
        /// </summary>
        NotInited, //CurrentUser mode  !!!
        ForEveryUser // Not Available
    };
}
