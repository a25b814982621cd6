/*
 * Finds a descendant of a given type in the Silverlight visual tree. GetChild walks the children
 * of obj depth-first, in child order, descending into each child before moving to its next
 * sibling. It stops at the first element whose runtime type equals T exactly, so that test does
 * not match subclasses of T. A null obj gives default(T).
 */
using System.Windows;
using System.Windows.Media;

using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Tasks;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json;
using pritavo.CommonCs;

namespace pritavo
{
    public class ApplicationHelper
    {
        public static T GetChild<T>(DependencyObject obj) where T : DependencyObject
        {
            if (obj == null)
                return default(T);

            DependencyObject retobj = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                retobj = VisualTreeHelper.GetChild(obj, i);
                if (retobj != null && retobj.GetType() == typeof(T))
                    break;
                else if (retobj != null)
                {
                    retobj = GetChild<T>(retobj);
                    if (retobj != null && retobj.GetType() == typeof(T))
                        break;
                }
            }
            return retobj as T;
        }
    }
}
