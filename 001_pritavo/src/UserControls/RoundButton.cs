/*
 * Button whose template holds a round part that is filled while IsCheck is true; the AppBar uses
 * that part for its pop-up animation.
 */
using System.Windows;
using System.Windows.Controls;

namespace pritavo.UserControls
{
    /// <summary>
    /// 圆形图标按钮（AppBar 的按钮），DataContext 为对应的 AppBarButton
    /// </summary>
    public class RoundButton : Button
    {
        public RoundButton()
        {
            // Makes the control take the default style keyed to RoundButton rather than Button's.
            this.DefaultStyleKey = typeof(RoundButton);
        }

        /// <summary>
        /// 模板中的圆形部分（RoundBtn），AppBar 用它做弹出动画
        /// </summary>
        public FrameworkElement RoundPart { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // If the part is missing or of another type, RoundPart is null and the check state has
            // no visible effect.
            RoundPart = GetTemplateChild(ButtonBaseConstants.RoundPartName) as FrameworkElement;
            // IsCheck may change before the template exists, while RoundPart is still null.
            // Applying it again here makes that early value show up.
            SetCheckState();
        }

        /// <summary>
        /// 是否选中（分组模式下只有一个选中）
        /// </summary>
        public static readonly DependencyProperty IsCheckProperty =
            DependencyProperty.Register("IsCheck", typeof(bool), typeof(RoundButton), new PropertyMetadata(false, OnIsCheckChanged));
        public bool IsCheck
        {
            get { return (bool)GetValue(IsCheckProperty); }
            set { SetValue(IsCheckProperty, value); }
        }

        private static void OnIsCheckChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as RoundButton).SetCheckState();
        }

        /// <summary>
        /// 选中时圆形部分填充为边框的颜色
        /// </summary>
        private void SetCheckState()
        {
            var round = RoundPart as Border;
            if (round != null)
            {
                // Only a Border part is handled. Unchecking sets the background to null, which
                // leaves it unfilled.
                round.Background = IsCheck ? round.BorderBrush : null;
            }
        }
    }
}
