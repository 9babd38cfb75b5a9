/*
 * Animates the width of the main window's left side bar in response to the view model's side bar
 * flags. The constructor maximizes the window, takes the view model from DataContext and builds
 * three key-frame animations: collapse to zero, expand to a fixed width, and fill the space left
 * beside the menu bar, the right side bar and its toggle button. Property changes on the view
 * model and size changes of the main grid choose and start the matching animation. The fill width
 * is measured from the current layout when the animation starts, so that animation's key frame is
 * rebuilt each time.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;
using Serilog;
using Prirarel.RalriVex.Core.Browser;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.ViewModels;

namespace Prirarel.RalriVex.NordBord.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Set only in the constructor, and only when DataContext holds this type.
        /// </summary>
        private readonly MainWindowViewModel mainWindowViewModel;
        
        private DoubleAnimationUsingKeyFrames collapseWidthTo15Animation;
        private DoubleAnimationUsingKeyFrames expandWidthTo315Animation;
        private DoubleAnimationUsingKeyFrames expandWidthToFullAnimation;
        /// <summary>
        /// Target widths in device-independent pixels for the collapsed bar and the fixed-width
        /// expanded bar.
        /// </summary>
        private static readonly double MinSize = 0.0;
        private static readonly double ExpandSize = 405.0;
        private static readonly double DecelarationRatio = 0.5;
        /// <summary>
        /// Each animation reaches its target 500 ms after it begins; with a DecelerationRatio of
        /// 0.5 it slows down over the second half of that time.
        /// </summary>
        private static readonly TimeSpan KeyTimeSpan = TimeSpan.FromMilliseconds(500);
        private static readonly KeyTime KeyTime = KeyTime.FromTimeSpan(KeyTimeSpan);


        public MainWindow() 
        {
            this.WindowState = WindowState.Maximized;
            this.InitializeComponent();
            // Gives the interactive login this window as its owner.
            OidcInteractiveLogin.OwnerWindow = this;

            // Relies on InitializeComponent having set DataContext; if it holds another type,
            // there is no subscription and the side bar never animates.
            if (base.DataContext is MainWindowViewModel viewModel)
            {
                mainWindowViewModel = viewModel;
                InitializeLeftSideBarAnimation();
                mainWindowViewModel.PropertyChanged += MainWindowViewModel_PropertyChanged;
            }
        }

        private void InitializeLeftSideBarAnimation()
        {
            // No From value is set, so each animation runs from the bar's current width to the
            // value of its single key frame.
            collapseWidthTo15Animation = new DoubleAnimationUsingKeyFrames()
            {
                BeginTime = TimeSpan.Zero,
                DecelerationRatio = DecelarationRatio
            };
            var collapseAnimation = new SplineDoubleKeyFrame()
            {
                KeyTime = KeyTime,
                Value = MinSize
            };
            collapseWidthTo15Animation.KeyFrames.Add(collapseAnimation);

            expandWidthTo315Animation = new DoubleAnimationUsingKeyFrames()
            {
                BeginTime = TimeSpan.Zero,
                DecelerationRatio = DecelarationRatio
            };
            var expandWithTo315Animation = new SplineDoubleKeyFrame()
            {
                KeyTime = KeyTime,
                Value = ExpandSize
            };
            expandWidthTo315Animation.KeyFrames.Add(expandWithTo315Animation);

            // Left without key frames here; BeginAnimationToLeftSideBarToDesiredWidth fills it
            // with the width measured at that moment.
            expandWidthToFullAnimation = new DoubleAnimationUsingKeyFrames()
            {
                BeginTime = TimeSpan.Zero,
                DecelerationRatio = DecelarationRatio
            };
        }

        private void MainWindowViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both left bar flags share one path because the target width depends on their
            // combination; a right bar change only matters when the left bar fills the remaining
            // space.
            switch (e.PropertyName)
            {
                case nameof(MainWindowViewModel.IsLeftSideBarOpen):
                case nameof(MainWindowViewModel.IsLeftSideBarFullyExpanded):
                    {
                        PerformAnimationToLeftSideBar();
                    }
                    break;
                case nameof(MainWindowViewModel.IsRightSideBarOpen):
                    {
                        ReadjustAnimationLeftSideBar();
                    }
                    break;
                default: break;
            }
        }

        private void PerformAnimationToLeftSideBar()
        {
            // If the bar is open but not full, it goes to ExpandSize; if open and full, it fills
            // the remaining width; if closed, it collapses to MinSize.
            if (mainWindowViewModel.IsLeftSideBarOpen && !mainWindowViewModel.IsLeftSideBarFullyExpanded)
            {
                LeftSideBarGrid.BeginAnimation(FrameworkElement.WidthProperty, expandWidthTo315Animation);
            }
            else if (mainWindowViewModel.IsLeftSideBarOpen && mainWindowViewModel.IsLeftSideBarFullyExpanded)
            {
                // For example, a grid of 1920, a menu of 60, a right bar of 405 and a toggle of 20
                // give a left bar of 1435.
                var desiredWidth = MainGrid.ActualWidth - (MenuBar.ActualWidth + RightSideBarGrid.ActualWidth + ExpandRightSideBarToggleButton.ActualWidth);
                BeginAnimationToLeftSideBarToDesiredWidth(desiredWidth);
            }
            else if (!mainWindowViewModel.IsLeftSideBarOpen)
            {
                LeftSideBarGrid.BeginAnimation(FrameworkElement.WidthProperty, collapseWidthTo15Animation);
            }
        }

        private void BeginAnimationToLeftSideBarToDesiredWidth(double desiredWidth)
        {
            // Replaces the single key frame, so each start uses the newly measured width.
            expandWidthToFullAnimation.KeyFrames.Clear();
            var expandWidthToFullAnimationKeyFrame = new SplineDoubleKeyFrame()
            {
                KeyTime = KeyTime,
                Value = desiredWidth
            };
            expandWidthToFullAnimation.KeyFrames.Add(expandWidthToFullAnimationKeyFrame);

            LeftSideBarGrid.BeginAnimation(FrameworkElement.WidthProperty, expandWidthToFullAnimation);
        }

        private void ReadjustAnimationLeftSideBar()
        {
            if (mainWindowViewModel.IsLeftSideBarOpen && mainWindowViewModel.IsLeftSideBarFullyExpanded)
            {
                // Uses the right bar's target width from its flag rather than its measured width:
                // 405 when open, 0 when closed.
                var expandSize = mainWindowViewModel.IsRightSideBarOpen ? ExpandSize : 0.0;

                var desiredWidth = MainGrid.ActualWidth - (MenuBar.ActualWidth + expandSize + ExpandRightSideBarToggleButton.ActualWidth);
                BeginAnimationToLeftSideBarToDesiredWidth(desiredWidth);
            }

        }

        private void MainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The width the left bar would have when filling the space, computed from the new grid
            // width.
            var widthWithoutLeftSideBarExpandedOnly = e.NewSize.Width - (MenuBar.ActualWidth + RightSideBarGrid.ActualWidth + ExpandRightSideBarToggleButton.ActualWidth);
            var leftSideBarAcutalWidth = LeftSideBarGrid.ActualWidth;
            // Restarts only when the bar differs from that width by more than 5 pixels.
            // PerformAnimationToLeftSideBar then picks the target from the flags, so a closed or
            // fixed-width bar is animated again to its own target.
            if (Math.Abs(widthWithoutLeftSideBarExpandedOnly - leftSideBarAcutalWidth) > 5)
            {
                PerformAnimationToLeftSideBar();
            }
        }
    }
}
