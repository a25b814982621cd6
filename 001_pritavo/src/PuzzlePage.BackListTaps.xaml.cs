/*
 * Handles taps on items in three background-picker lists (model, splice and free) on the puzzle
 * page. Each handler acts only when the tapped item is its list's current selection, then hides
 * that list's grid and shows the matching puzzle or splice grid.
 */
using pritavo.UserControls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Media.PhoneExtensions;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using Microsoft.Phone;
using Microsoft.Xna.Framework;

namespace pritavo
{
    public partial class PuzzlePage : PhoneApplicationPage
    {
        private void ModelListBoxItem_Tapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;
            // The tapped element's DataContext is compared by reference with SelectedItem, so
            // nothing changes if the tap lands on an item other than the current selection or the
            // sender is not a FrameworkElement.
            if (frameworkElement != null && frameworkElement.DataContext == this.modelbackplistbox.SelectedItem)
            {
                // The application bar is made visible together with the model puzzle grid.
                this.MyApplicationBar.Visibility = System.Windows.Visibility.Visible;
                this.GridModelListBox.Visibility = System.Windows.Visibility.Collapsed;
                this.GridModelPuzzle.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void SpliceListBoxItem_Tapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;

            // This uses the same selection check as the model list.
            if (frameworkElement != null && frameworkElement.DataContext == this.splicebackplistbox.SelectedItem)
            {
                this.MyApplicationBar.Visibility = Visibility.Visible;
                GridSpliceListBox.Visibility = System.Windows.Visibility.Collapsed;
                GridPhotoSplice.Visibility = Visibility.Visible;
            }
        }

        private void FreeListBoxItem_Tapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;

            if (frameworkElement != null && frameworkElement.DataContext == this.freebackplistbox.SelectedItem)
            {
                // Unlike the other two handlers, this one leaves MyApplicationBar's visibility
                // unchanged.
                GridFreeListBox.Visibility = System.Windows.Visibility.Collapsed;
                GridFreePuzzle.Visibility = Visibility.Visible;
            }
        }
    }
}
