/*
 * Declares an empty class with no members or behavior.
 */
using System.ComponentModel.Design;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.VisualStudio.PlatformUI;

namespace Selbedex.AdvInstExtUtils
{
    public class VsThemeUtil
    {
    }
}
