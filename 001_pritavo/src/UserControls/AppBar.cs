/*
 * Builds a templated bar of round buttons with a menu list under them, which the expander slides
 * into view by moving the whole bar up. It also hides the page's system ApplicationBar. On the
 * first real size change it finds the templated RoundButtons and menu TextBlocks and wires their
 * taps to the AppBarItemBase in each one's DataContext. It then measures the menu and builds three
 * storyboards, all driving the layout root's TranslateTransform.Y. _isAppBarOut and
 * _isAppBarFliping are shared by the tap, back-key and flip methods to track whether the menu is
 * open and whether a flip is running. OnApplyTemplate must run before that size change, since
 * setup needs the template parts and page it stores.
 */
using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Media.Animation;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace pritavo.UserControls
{
    /// <summary>
    /// The template must supply these parts; ContentProperty makes child elements written inside an
    /// AppBar in XAML go into ApplicationBarIconButtons.
    /// </summary>
    [TemplatePart(Name = ROOT, Type = typeof(Grid))]
    [TemplatePart(Name = EXPANDER, Type = typeof(StackPanel))]
    [TemplatePart(Name = ROUNDBUTTONS, Type = typeof(ItemsControl))]
    [TemplatePart(Name = MENUITEMS, Type = typeof(ScrollViewer))]
    [ContentProperty("ApplicationBarIconButtons")]
    public class AppBar : Control
    {
        /// <summary>
        /// Names looked up with GetTemplateChild; renaming one here needs the same name in the
        /// control's template.
        /// </summary>
        private const string ROOT = "AppBarLayout";
        private const string EXPANDER = "ExpandableIndicator";
        private const string ROUNDBUTTONS = "AppRoundButtons";
        private const string MENUITEMS = "AppBarMenuItems";

        #region Private Fields
        private Grid _layoutRoot = null;
        private Storyboard flipOutSb = null;
        private Storyboard flipInSb = null;
        private Storyboard appBarShownSb = null;
        /// <summary>
        /// Menu height plus RoundButtonPartHeight; the offset the slide-in starts from and the one
        /// Unloaded resets the root to.
        /// </summary>
        private double _totalHeight = 0.0;
        /// <summary>
        /// True only once a flip-out has completed; false again after a flip-in completes or the
        /// control unloads.
        /// </summary>
        private bool _isAppBarOut = false;
        /// <summary>
        /// Set while a flip storyboard runs, so expander taps are ignored until its Completed
        /// handler clears it.
        /// </summary>
        private bool _isAppBarFliping = false;
        private ItemsControl roundBtnContainer;
        /// <summary>
        /// Null until InitEventsAndAnimation fills it, which the group-check methods test for.
        /// </summary>
        private List<RoundButton> _appbarButtonControls = null;
        /// <summary>
        /// Stays null when the root frame shows no PhoneApplicationPage; AppBar_SizeChanged relies
        /// on its catch in that case.
        /// </summary>
        private PhoneApplicationPage _associatedPage = null;
        #endregion

        #region Dependcy properties
        /// <summary>
        /// Default is null here; the constructor gives each instance its own collection, because a
        /// collection set as the metadata default would be shared by every AppBar.
        /// </summary>
        public static readonly DependencyProperty ApplicationBarIconButtonsProperty =
            DependencyProperty.Register("ApplicationBarIconButtons",typeof(DependencyObjectCollection<AppBarButton>),
                                        typeof(AppBar),new PropertyMetadata(null));
        public DependencyObjectCollection<AppBarButton> ApplicationBarIconButtons
        {
            set
            {
                SetValue(ApplicationBarIconButtonsProperty, value);
            }
            get
            {
                return (DependencyObjectCollection<AppBarButton>)GetValue(ApplicationBarIconButtonsProperty);
            }
        }

        public static readonly DependencyProperty ApplicationBarMenuItemsProperty =
            DependencyProperty.Register("ApplicationBarMenuItems",typeof(DependencyObjectCollection<AppBarMenuItem>),
                                        typeof(AppBar),new PropertyMetadata(null));
        public DependencyObjectCollection<AppBarMenuItem> ApplicationBarMenuItems
        {
            set
            {
                SetValue(ApplicationBarMenuItemsProperty, value);
            }
            get
            {
                return (DependencyObjectCollection<AppBarMenuItem>)GetValue(ApplicationBarMenuItemsProperty);
            }
        }

        /// <summary>
        /// Defaults to true; the callback adds or removes the one-checked-button behaviour when the
        /// value changes.
        /// </summary>
        public static readonly DependencyProperty IsGroupSupportedProperty = DependencyProperty.Register("IsGroupSupported", typeof(bool),
                                                                    typeof(AppBar), new PropertyMetadata(true, new PropertyChangedCallback(IsGroupSupportedPropertyChanged)));
        public bool IsGroupSupported
        {
            set
            {
                SetValue(IsGroupSupportedProperty, value);
            }
            get
            {
                return (bool)GetValue(IsGroupSupportedProperty);
            }
        }

        /// <summary>
        /// When false, the default, a round-button click also runs the flip-in and the menu offset
        /// gets 26 extra; InitTemplateControls forces it false whenever scrolling is off.
        /// </summary>
        public static readonly DependencyProperty IsRoundButtonTextVisibleProperty = DependencyProperty.Register("IsRoundButtonTextVisible", typeof(bool),
                                                                    typeof(AppBar), new PropertyMetadata(false));
        public bool IsRoundButtonTextVisible
        {
            set
            {
                SetValue(IsRoundButtonTextVisibleProperty, value);
            }
            get
            {
                return (bool)GetValue(IsRoundButtonTextVisibleProperty);
            }
        }

        /// <summary>
        /// Scrollable mode shows a horizontal scroll bar and collapses the expander, so the menu
        /// cannot be flipped out by tap.
        /// </summary>
        public static readonly DependencyProperty IsRoundButtonsScrollableProperty = DependencyProperty.Register("IsRoundButtonsScrollable", typeof(bool),
                                                                    typeof(AppBar), new PropertyMetadata(false,
                                                                    new PropertyChangedCallback(IsRoundButtonsScrollableChanged)));
        public bool IsRoundButtonsScrollable
        {
            set
            {
                SetValue(IsRoundButtonsScrollableProperty, value);
            }
            get
            {
                return (bool)GetValue(IsRoundButtonsScrollableProperty);
            }
        }

        /// <summary>
        /// Height of the round-button row: used as the grid's first row height and added to the
        /// menu height for _totalHeight.
        /// </summary>
        public static readonly DependencyProperty RoundButtonPartHeightProperty = DependencyProperty.Register("RoundButtonPartHeight", typeof(double),
                                                                    typeof(AppBar), new PropertyMetadata(100.0));
        public double RoundButtonPartHeight
        {
            set
            {
                SetValue(RoundButtonPartHeightProperty, value);
            }
            get
            {
                return (double)GetValue(RoundButtonPartHeightProperty);
            }
        }
        #endregion


        /// <summary>
        /// Setup waits for SizeChanged because menu heights are read from ActualHeight, which is
        /// zero before layout.
        /// </summary>
        public AppBar()
        {
            this.DefaultStyleKey = typeof(AppBar);

            ApplicationBarIconButtons = new DependencyObjectCollection<AppBarButton>();
            ApplicationBarMenuItems = new DependencyObjectCollection<AppBarMenuItem>();

            Loaded += new RoutedEventHandler(AppBar_Loaded);
            Unloaded += new RoutedEventHandler(AppBar_Unloaded);
            SizeChanged += new SizeChangedEventHandler(AppBar_SizeChanged);
        }

        void AppBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A pass that reports an empty size is skipped; setup waits for a real one.
            if (e.NewSize == default(Size))
            {
                return;
            }

            // Runs before the system bar is hidden below, so InitEventsAndAnimation still sees it
            // visible and places the bar directly instead of sliding it in.
            InitEventsAndAnimation();

            // With no associated page the access throws, and the catch lets the method go on to
            // unsubscribe.
            try
            {
                if (_associatedPage.ApplicationBar != null &&
                    _associatedPage.ApplicationBar.IsVisible)
                {
                    _associatedPage.ApplicationBar.IsVisible = false;
                }
            }
            catch (NullReferenceException)
            {
            }

            // Unsubscribing makes setup run once; later resizes keep the measured heights and
            // animations.
            SizeChanged -= AppBar_SizeChanged;
        }



        /// <summary>
        /// Lowers the root to _totalHeight and marks the menu closed, so the state matches the
        /// start of the next slide-in.
        /// </summary>
        void AppBar_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_layoutRoot != null)
            {
                TranslateTransform transform = _layoutRoot.RenderTransform as TranslateTransform;
                transform.Y = _totalHeight;
                _isAppBarOut = false;
            }
        }

        /// <summary>
        /// Does nothing until CreateShownAnimation has built the storyboard; after that each load
        /// replays the slide-in.
        /// </summary>
        void AppBar_Loaded(object sender, RoutedEventArgs e)
        {
            ShowAppBar();
        }


        /// <summary>
        /// A missing template part raises NullReferenceException, which the catch swallows, leaving
        /// the remaining steps undone.
        /// </summary>
        private void InitEventsAndAnimation()
        {
            try
            {
                _appbarButtonControls = new List<RoundButton>();
                // Only buttons already in the ItemsControl's visual tree are found, which is why
                // this waits for layout.
                FindVisualChild<RoundButton>(roundBtnContainer, _appbarButtonControls);

                foreach(var btn in _appbarButtonControls)
                {
                    // Copy for the closure, so each handler reads the DataContext of its own
                    // button.
                    RoundButton item = btn;
                    btn.Click += (s, e) =>
                        {
                            var appBarBase = item.DataContext as AppBarItemBase;
                            if (appBarBase == null)
                            {
                                return;
                            }
                            appBarBase.Invoke();
                            // Without text labels a click also runs the flip-in, closing the menu
                            // if it is open.
                            if (!IsRoundButtonTextVisible)
                            {
                                AppBarFlipIn();
                            }
                        };
                }

                var menuItemsScrollViewer = GetTemplateChild(MENUITEMS) as ScrollViewer;
                var menuItemsContainer = menuItemsScrollViewer.Content as ItemsControl;

                var textBlocks = new List<TextBlock>();
                // Every TextBlock under the menu container gets the handlers, including ones
                // nested inside an item's template.
                FindVisualChild<TextBlock>(menuItemsContainer, textBlocks);

                foreach (var item in textBlocks)
                {
                    var textBlock = item;
                    item.MouseLeftButtonDown += new MouseButtonEventHandler(
                        (s, e) =>
                        {
                            // Press feedback: shifts the text 2 right and 5 up; MouseLeave puts it
                            // back.
                            textBlock.RenderTransform = new TranslateTransform()
                            {
                                X = 2,
                                Y = -5
                            };
                        }
                        );
                    item.MouseLeave += new MouseEventHandler(
                        (s, e) =>
                        {
                            textBlock.RenderTransform = new TranslateTransform();
                        }
                        );
                    item.Tap += new EventHandler<GestureEventArgs>(
                        (s, e) =>
                        {
                            // Invokes the item bound to the tapped text; a TextBlock without an
                            // AppBarItemBase context does nothing.
                            var appBarBase = item.DataContext as AppBarItemBase;
                            if (appBarBase == null)
                            {
                                return;
                            }
                            appBarBase.Invoke();
                        }
                        );
                }

                    // Closed-state offset: flip-in returns to it and the slide-in ends at it. E.g.
                    // menu ActualHeight 200 with text hidden gives 226.
                    double menuItemsHeight = menuItemsScrollViewer.ActualHeight;

                    // based on test! if not there is a blank lines below menu items.
                    if (!IsRoundButtonTextVisible)
                    {
                        menuItemsHeight += 26;
                    }

                    //Create animation
                    CreateFlipAnimations(menuItemsHeight);

                // Uses the unpadded height: menu 200 and RoundButtonPartHeight 100 give 300, the
                // root's height and the slide-in's start.
                _totalHeight = (menuItemsScrollViewer.ActualHeight + RoundButtonPartHeight);
                _layoutRoot.Height = _totalHeight;

                // Replaces row 0 so it matches RoundButtonPartHeight; the template's grid needs at
                // least one row definition.
                _layoutRoot.RowDefinitions[0] = new RowDefinition()
                {
                    Height = new GridLength(RoundButtonPartHeight)
                };

                // Must follow the _totalHeight assignment, since the storyboard takes its From
                // value from it.
                CreateShownAnimation(menuItemsHeight);

                // With no page or no system bar the slide-in plays at once; with a visible one,
                // the bar and buttons are placed directly.
                if (_associatedPage == null || _associatedPage.ApplicationBar == null)
                {
                    ShowAppBar();
                }
                else
                {
                    if (_associatedPage.ApplicationBar.IsVisible)
                    {
                        // Sets the closed offset at once and pushes every button's round part down
                        // by RoundButtonPartHeight; ResetPositionAndFlipOutButtons later raises
                        // them.
                        SetPosForAppBarChildren(menuItemsHeight);
                    }
                }

                // Setup-time wiring; later changes to IsGroupSupported go through
                // IsGroupSupportedPropertyChanged.
                if (IsGroupSupported == true)
                {
                    AddCheckStateActionEvents();
                }
            }
            catch (NullReferenceException)
            {
            }
        }

        private void SetPosForAppBarChildren(double defaultOffset)
        {
            // Expects the template to give the root a TranslateTransform; every storyboard here
            // animates that transform's Y.
            var transform = _layoutRoot.RenderTransform as TranslateTransform;
            transform.Y = defaultOffset;

            foreach(var btn in _appbarButtonControls)
            {
                btn.RoundPart.RenderTransform = new TranslateTransform()
                {
                    Y = RoundButtonPartHeight
                };
            }
        }

        /// <summary>
        /// Built once: later calls keep the first storyboard and its From and To values.
        /// </summary>
        private void CreateShownAnimation(double defaultOffset)
        {
            if (appBarShownSb != null)
            {
                return;
            }

            appBarShownSb = new Storyboard();
            // Slides the root from _totalHeight to the closed offset in 300 ms, e.g. from 300 to
            // 226.
            var menuShownAnimation = new DoubleAnimation()
            {
                Duration = TimeSpan.FromMilliseconds(300),
                From = _totalHeight,
                To = defaultOffset
            };

            Storyboard.SetTarget(menuShownAnimation, _layoutRoot);
            Storyboard.SetTargetProperty(menuShownAnimation, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));
            appBarShownSb.Children.Add(menuShownAnimation);
        }

        private void ShowAppBar()
        {
            if (appBarShownSb != null)
            {
                appBarShownSb.Begin();
            }
        }


        #region Public Method

        public override void OnApplyTemplate()
        {
            // Template parts are looked up before the base call.
            InitTemplateControls();
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Returns true when the menu was open and a flip-in started; false leaves everything as it
        /// was.
        /// </summary>
        public bool TryFlipIn()
        {
            if (_isAppBarOut)
            {
                AppBarFlipIn();
                return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Depth-first search that appends to results without clearing them and descends into
        /// matches too, so nested elements of type T are all collected in tree order.
        /// </summary>
        public static void FindVisualChild<T>(DependencyObject parent, List<T> results) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var maybeChild = child as T;
                if (maybeChild != null)
                {
                    results.Add(maybeChild);
                }
                FindVisualChild<T>(child, results);
            }
        }

        #region Private Methords
        private void InitTemplateControls()
        {
            // Text labels are only allowed in scrollable mode.
            if (!IsRoundButtonsScrollable)
            {
                IsRoundButtonTextVisible = false;
            }

            _layoutRoot = GetTemplateChild(ROOT) as Grid;
            roundBtnContainer = GetTemplateChild(ROUNDBUTTONS) as ItemsControl;

            // Takes the page the root frame shows now; without a Frame root or page content,
            // _associatedPage stays null.
            var frame = (System.Windows.Application.Current.RootVisual) as Frame;
            if (frame != null)
            {
                var page = frame.Content as PhoneApplicationPage;
                if (page != null)
                {
                    // A tap anywhere on the page closes an open menu; AppBar_Tap keeps taps on the
                    // bar itself from reaching this.
                    page.Tap += new EventHandler<GestureEventArgs>(page_Tap);

                    if (page.ApplicationBar != null &&
                        page.ApplicationBar.IsVisible)
                    {
                        // Shifts the whole control down 74 while the system bar is visible;
                        // ResetPositionAndFlipOutButtons sets it back to 0.
                        this.RenderTransform = new TranslateTransform()
                        {
                            Y = 74
                        };
                    }
                    _associatedPage = page;
                }
            }

            // Applies the current value now that the parts exist; a change before the template was
            // applied found no parts and did nothing.
            SetRoundButtonsScollableProperty(IsRoundButtonsScrollable);

            Tap += new EventHandler<GestureEventArgs>(AppBar_Tap);
        }

        void AppBar_Tap(object sender, GestureEventArgs e)
        {
            // Stops the routed Tap from bubbling to the page, whose handler would otherwise close
            // the menu on every tap inside the bar.
            e.Handled = true;
        }

        void page_Tap(object sender, GestureEventArgs e)
        {
            if (_isAppBarOut)
            {
                AppBarFlipIn();
            }
        }

        void page_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancels the back navigation only when it is used to close an open menu.
            if (_isAppBarOut)
            {
                AppBarFlipIn();
                e.Cancel = true;
            }
        }

        void expander_Tap(object sender, GestureEventArgs e)
        {
            // Taps during a running flip are dropped, so a second storyboard is not started from
            // here.
            if (_isAppBarFliping == true)
            {
                return;
            }

            if (!_isAppBarOut)
            {
                AppBarFlipOut();
            }
            else
            {
                AppBarFlipIn();
            }
        }

        /// <summary>
        /// Marks a flip as running until the storyboard completes; only then is the menu marked out
        /// and tilt turned on for the buttons.
        /// </summary>
        private void AppBarFlipOut()
        {
            flipOutSb.Begin();
            _isAppBarFliping = true;
            flipOutSb.Completed += new EventHandler((s, args) =>
            {
                _isAppBarOut = true;
                _isAppBarFliping = false;
                foreach(var btn in _appbarButtonControls)
                {
                    btn.SetValue(TiltEffect.IsTiltEnabledProperty, true);
                }
            });
        }

        /// <summary>
        /// Mirror of AppBarFlipOut: on completion the menu is marked closed and tilt is turned off
        /// for the buttons.
        /// </summary>
        private void AppBarFlipIn()
        {
            flipInSb.Begin();
            _isAppBarFliping = true;
            flipInSb.Completed += new EventHandler((s, args) =>
            {
                _isAppBarOut = false;
                _isAppBarFliping = false;
                
                foreach(var btn in _appbarButtonControls)
                {
                    TiltEffect.SetIsTiltEnabled(btn, false);
                }
            });
        }

        /// <summary>
        /// No From values, so each flip starts from the transform's current Y; out goes to 0 and in
        /// returns to the closed offset, each in 200 ms.
        /// </summary>
        private void CreateFlipAnimations(double defaultOffset)
        {
            //flipOutSb
            flipOutSb = new Storyboard();
            
            var animation1 = new DoubleAnimation()
            {
                To = 0,
                Duration = TimeSpan.FromMilliseconds(200)
            };

            Storyboard.SetTarget(animation1, _layoutRoot);
            Storyboard.SetTargetProperty(animation1, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));
            flipOutSb.Children.Add(animation1);

            //flipInSb
            flipInSb = new Storyboard();

            var animation2 = new DoubleAnimation()
            {
                To = defaultOffset,
                Duration = TimeSpan.FromMilliseconds(200)
            };

            Storyboard.SetTarget(animation2, _layoutRoot);
            Storyboard.SetTargetProperty(animation2, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));
            flipInSb.Children.Add(animation2);
        }

        /// <summary>
        /// Needs this control's RenderTransform to be a TranslateTransform and the buttons
        /// collected; undoes the 74 shift and animates every round part back to 0 in 400 ms with a
        /// slight BackEase overshoot.
        /// </summary>
        public void ResetPositionAndFlipOutButtons()
        {
            (RenderTransform as TranslateTransform).Y = 0;
            
            var storyboard = new Storyboard();

            DoubleAnimation animation;
            foreach(var btn in _appbarButtonControls)
            {
                animation = new DoubleAnimation()
                {
                    To = 0,
                    Duration = TimeSpan.FromMilliseconds(400),
                    EasingFunction = new BackEase()
                    {
                        Amplitude = 0.3
                    }
                };

                Storyboard.SetTarget(animation, btn.RoundPart);
                Storyboard.SetTargetProperty(animation, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));

                storyboard.Children.Add(animation);
            }
            storyboard.Begin();
        }

        /// <summary>
        /// Does nothing before buttons are collected or when there are none; otherwise checks the
        /// first button and makes clicks exclusive.
        /// </summary>
        private void AddCheckStateActionEvents()
        {
            if (_appbarButtonControls == null ||
                _appbarButtonControls.Count < 1)
            {
                return;
            }

            _appbarButtonControls[0].IsCheck = true;
            foreach (var roundButton in _appbarButtonControls)
            {
                roundButton.Click += new RoutedEventHandler(OnRoundButtonClicked);
            }
        }

        void OnRoundButtonClicked(object sender, RoutedEventArgs e)
        {
            var roundButton = (sender as RoundButton);

            // Clears every other button before checking the sender, leaving one checked.
            foreach (var otherRoundButton in _appbarButtonControls.Except(new List<RoundButton> { roundButton }))
            {
                otherRoundButton.IsCheck = false;
            }

            roundButton.IsCheck = true;
        }

        /// <summary>
        /// Unchecks all buttons, the first included, and detaches the exclusive-click handler.
        /// </summary>
        private void RemoveCheckStateActionEvents()
        {
            if (_appbarButtonControls != null)
            {
                foreach (var roundButton in _appbarButtonControls)
                {
                    roundButton.IsCheck = false;
                    roundButton.Click -= OnRoundButtonClicked;
                }
            }
        }

        /// <summary>
        /// The parameter shadows the property, so callers pass the value to apply; returns without
        /// change until the template supplies both parts.
        /// </summary>
        private void SetRoundButtonsScollableProperty(bool IsRoundButtonsScrollable)
        {
            var expander = GetTemplateChild(EXPANDER) as StackPanel;
            var roundBtnsscrollViewer = GetTemplateChild("ButtonsScrollViewer") as ScrollViewer;

            if (expander == null || roundBtnsscrollViewer == null)
            {
                return;
            }           

            if (IsRoundButtonsScrollable)
            {
                roundBtnsscrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                expander.Visibility = Visibility.Collapsed;
            }
            else
            {
                roundBtnsscrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                // Only non-scrollable mode wires the expander, which toggles the menu open and
                // closed.
                expander.Tap += new EventHandler<GestureEventArgs>(expander_Tap);
            }
        }
        #endregion

        #region proerty changed events
        /// <summary>
        /// Before setup the button list is null, so both branches return without effect.
        /// </summary>
        static private void IsGroupSupportedPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var s = sender as AppBar;

            if ((bool)e.NewValue == true)
            {
                s.AddCheckStateActionEvents();
            }
            else
            {
                s.RemoveCheckStateActionEvents();
            }
        }

        /// <summary>
        /// Forwards the new value; before OnApplyTemplate the part lookup fails and the call
        /// returns.
        /// </summary>
        static private void IsRoundButtonsScrollableChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var sdr = sender as AppBar;
            sdr.SetRoundButtonsScollableProperty((bool)e.NewValue);
        }

        #endregion
    }
}
