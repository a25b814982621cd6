/*
 * Menu entry type for AppBar; it adds nothing to AppBarItemBase and exists as a separate type for
 * ApplicationBarMenuItems.
 */
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace pritavo.UserControls
{
    public class AppBarMenuItem : AppBarItemBase
    {

    }
}
