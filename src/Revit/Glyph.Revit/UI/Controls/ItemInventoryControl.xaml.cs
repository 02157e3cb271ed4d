/*
 * Code-behind for a WPF panel with an outer inventory list and inner per-bundle task lists. A
 * selection in either list clears the other list's selection, marks the matching view models
 * selected and slides in a properties pane. The pane opens and closes by animating a grid column
 * and the host window's width together, with delays timed to the animations. The
 * PropertiesPaneShowing flag stops a second open while one is running and gates the collapse
 * button's hover effects, which are attached on open and detached on close. Static fields keep the
 * dialog host and a sheet-mapper template so other code can open that dialog through a static
 * method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using RalveZo.Common.UI.Animation;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.UI.Tasks;
using MaterialDesignThemes.Wpf;
using RalveZo.Glyph.UI.ViewModel;
using RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Sheets;

namespace RalveZo.Glyph.UI.Controls
{
    /// <summary>
    /// Interaction logic for ItemInventoryControl.xaml
    /// </summary>
    public partial class ItemInventoryControl : UserControl
    {
        /// <summary>
        /// Read once at construction; its Width, MinWidth and MaxWidth are changed by the open and
        /// close sequences.
        /// </summary>
        private Window mainWindow { get; }
        /// <summary>
        /// Set to true as soon as the open storyboard starts and back to false only at the end of
        /// the close sequence, so any open request in between returns early.
        /// </summary>
        private bool PropertiesPaneShowing { get; set; }

        /// <summary>
        /// The closing call at the end is async void and is not awaited, so the constructor returns
        /// while the close sequence runs; once it finishes, the window is pinned to 517 px wide.
        /// </summary>
        public ItemInventoryControl()
        {
            InitializeComponent();
            this.mainWindow = MainWindow.GetWindow();

            //Default set selected index to none
            this.itemInventoryItemsControl.SelectedIndex = -1;

            //Default set min with of properites pane to 0
            this.AnimatePropertiesGridOut();

        }

        /// <summary>
        /// Handles the outer list; it clears the flag of every task inside every bundle so that an
        /// outer selection and an inner task selection are never both active.
        /// </summary>
        public void ItemInventoryItemsControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // With no selection (index -1) the clearing is skipped, but the pane still opens
                // below.
                if (sender is ListView lsView && lsView.SelectedIndex != -1)
                {
                    //Unselect all tasks from task and bundles lists
                    foreach (var item in this.itemInventoryItemsControl.Items)
                    {
                        //select bundles
                        if (!(item is GlyphBundleViewModel bundle))
                        {
                            // Items that are not bundles have no inner tasks to clear.
                            continue;
                        }

                        foreach (GlyphTaskViewModel glyphTaskViewModel in bundle.TaskViewModels)
                        {
                            glyphTaskViewModel.IsSelected = false;
                        }
                    }
                }

                // Runs even when nothing is selected; AnimatePropertiesGridIn returns at once if
                // the pane is already showing.
                AnimatePropertiesGridIn();
                // The direct cast throws for a sender that is not a ListView, and the empty catch
                // swallows the exception after the pane has already opened.
                UpdateSelectedProperty((ListView)sender);
            }
            catch { }
        }

        /// <summary>
        /// Handles a bundle's inner task list: it resets every selection, marks only the chosen
        /// bundle and task, and makes that task the active item.
        /// </summary>
        public void TaskBundleInventory_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //Reset Item inventory
                ItemInventoryControlViewModel.Instance.UnselectAllTasksAndBundles();
                // Clears the outer list so only the inner task stays selected.
                itemInventoryItemsControl.SelectedIndex = -1;

                if (!(sender is ListView lsView))
                {
                    return;
                }

                //Get bundle and task
                GlyphBundleViewModel bundle = lsView.DataContext as GlyphBundleViewModel;
                GlyphTaskViewModel task = lsView.SelectedItem as GlyphTaskViewModel;
                // The inner list's DataContext is the bundle and its SelectedItem is the task; if
                // either is missing, for example when a selection was just cleared, nothing is
                // selected and the pane stays as it was.
                if (bundle == null || task == null)
                {
                    return;
                }

                //Dirty HACK to make the item viewmodels item, since the list box is not directly item
                //So go to the item control (listview) and get its datacontext, which will get the item viewmodel
                bundle.IsSelected = true;
                task.IsSelected = true;
                // Exposes the chosen task as the active item on the shared view-model instance.
                ItemInventoryControlViewModel.Instance.ActiveGlyphItemViewModel =
                    task;

                AnimatePropertiesGridIn();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Runs the full close sequence without checking PropertiesPaneShowing.
        /// </summary>
        private void PropertiesPaneButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.AnimatePropertiesGridOut();
        }

        /// <summary>
        /// Widens the collapse button from 24 to 32 px over 0.3 s on hover, but only while the pane
        /// is showing.
        /// </summary>
        private void PropertiesPaneButton_OnMouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                if (!PropertiesPaneShowing)
                {
                    return;
                }

                DoubleAnimation expandButtonWidth = new DoubleAnimation
                {
                    Duration = new Duration(TimeSpan.FromSeconds(.3)),
                    From = 24,
                    To = 32,

                    DecelerationRatio = 0.9
                };

                Storyboard.SetTarget(expandButtonWidth, collapsePropertiesButton);
                // Animates the button's own Width, not the control's.
                Storyboard.SetTargetProperty(expandButtonWidth, new PropertyPath(WidthProperty));

                Storyboard sb = new Storyboard
                {
                    Children = { expandButtonWidth }
                };

                // A new storyboard is created on each hover. Under the default HoldEnd fill the
                // width stays at 32 until the leave animation replaces it.
                sb.Begin();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Mirror of the hover-in handler: it shrinks the button from 32 back to 24 px.
        /// </summary>
        private void PropertiesPaneButton_OnMouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (!PropertiesPaneShowing)
                {
                    return;
                }

                DoubleAnimation expandButtonWidth = new DoubleAnimation
                {
                    Duration = new Duration(TimeSpan.FromSeconds(.3)),
                    From = 32,
                    To = 24,

                    DecelerationRatio = 0.9
                };

                Storyboard.SetTarget(expandButtonWidth, collapsePropertiesButton);
                Storyboard.SetTargetProperty(expandButtonWidth, new PropertyPath(WidthProperty));

                Storyboard sb = new Storyboard
                {
                    Children = { expandButtonWidth }
                };

                // The new storyboard takes over the button's Width from the hover-in animation.
                sb.Begin();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Animates the properties column from 0 to 500 px and the window from its current width to
        /// 950 px, both over 0.3 s. After a 350 ms wait it sets minimum widths and reveals the
        /// collapse button.
        /// </summary>
        private async void AnimatePropertiesGridIn()
        {
            try
            {
                // Stops a second open while the pane is already showing or still animating.
                if (PropertiesPaneShowing)
                {
                    return;
                }

                //Ensure window is resizable
                this.mainWindow.MaxWidth = double.PositiveInfinity;

                //Expand Task Inventory
                Duration duration = new Duration(TimeSpan.FromSeconds(.3));

                //Create a grid length animation
                GridLengthAnimation gla = new GridLengthAnimation
                {
                    Duration = duration,
                    From = new GridLength(0, GridUnitType.Pixel),
                    To = new GridLength(500, GridUnitType.Pixel),

                    DecelerationRatio = 0.9
                };

                Storyboard.SetTarget(gla, propertiesColumn);
                // Targets the column's Width with a GridLength value, so the width animates in
                // pixels rather than as a double.
                Storyboard.SetTargetProperty(gla, new PropertyPath("Width", new object[0]));

                // Starts from the window's actual width, so a 517 px window grows by 433 px to
                // 950.
                DoubleAnimation expandTask = new DoubleAnimation()
                {
                    Duration = duration,
                    From = this.mainWindow.ActualWidth,
                    To = 950,
                    DecelerationRatio = 0.9
                };

                Storyboard.SetTarget(expandTask, this.mainWindow);
                Storyboard.SetTargetProperty(expandTask, new PropertyPath(WidthProperty));


                Storyboard sb = new Storyboard
                {
                    Children = { gla, expandTask }
                };

                sb.Begin();

                // Set before the wait so that calls made during the animation return early.
                PropertiesPaneShowing = true;

                // 350 ms outlasts the 0.3 s animations, so the minimums below apply to the final
                // widths.
                await Task.Delay(350);

                // Stops the user from shrinking the pane below 200 px; the close sequence resets
                // this to 0 before collapsing.
                propertiesColumn.MinWidth = 200;

                //Set windows min width:
                this.mainWindow.MinWidth = 750;

                // The returned task is not awaited, so the button's 0.3 s growth runs on its own.
                this.AnimateCollapseButtonIn();
            }
            catch { }

        }

        /// <summary>
        /// Sets each item's IsSelected to whether the list currently selects it; with A, B and C
        /// listed and only B selected, A and C become false and B true.
        /// </summary>
        private void UpdateSelectedProperty(ListView lsView)
        {
            try
            {
                // This query is lazy, so each Contains call below enumerates SelectedItems again.
                IEnumerable<GlyphItemViewModel> items = lsView.SelectedItems.OfType<GlyphItemViewModel>();
                foreach (var item in lsView.Items)
                {
                    if (!(item is GlyphItemViewModel glyphItemViewModel))
                    {
                        continue;
                    }

                    // When nothing is selected, every item is skipped, so existing flags are left
                    // as they are rather than cleared.
                    if (lsView.SelectedIndex == -1)
                    {
                        continue;
                    }

                    var x = items.Contains(glyphItemViewModel);
                    if (x)
                    {
                        glyphItemViewModel.IsSelected = true;
                    }
                    else
                    {
                        glyphItemViewModel.IsSelected = false;
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Hides the collapse button, collapses the column to 0 and then shrinks the window by the
        /// column's width, finally pinning the window to 517 px.
        /// </summary>
        private async void AnimatePropertiesGridOut()
        {
            try
            {
                //Collapse Properties Grid
                AnimateCollapseButtonOut();
                // Without this, the 200 px minimum set on open would stop the column animation
                // from reaching 0.
                propertiesColumn.MinWidth = 0;

                // Wait to animate the rest
                await Task.Delay(100);

                //Expand Task Inventory
                Duration duration = new Duration(TimeSpan.FromSeconds(.3));

                //Create a grid length animation
                GridLengthAnimation gla = new GridLengthAnimation
                {
                    Duration = duration,
                    From = propertiesColumn.Width,
                    To = new GridLength(0),
                    DecelerationRatio = 0.9,
                };

                Storyboard.SetTarget(gla, propertiesColumn);
                Storyboard.SetTargetProperty(gla, new PropertyPath("Width", new object[0]));

                // Window animation: the 500 ms BeginTime makes the window shrink only after the
                // column's 0.3 s collapse, which itself starts 100 ms later.
                DoubleAnimation expandTask = new DoubleAnimation()
                {
                    BeginTime = TimeSpan.FromMilliseconds(500),
                    Duration = duration,
                    From = this.mainWindow.ActualWidth,
                    To = this.mainWindow.ActualWidth - propertiesColumn.ActualWidth,
                    DecelerationRatio = 0.9
                };

                Storyboard.SetTarget(expandTask, this.mainWindow);
                Storyboard.SetTargetProperty(expandTask, new PropertyPath(WidthProperty));

                Storyboard sb = new Storyboard()
                {
                    Children = { gla, expandTask }
                };

                sb.Begin();

                // Waits 600 ms from the storyboard start before pinning the width and clearing the
                // flag.
                await Task.Delay(600);

                //Reset Minimu window size
                this.mainWindow.MinWidth = 517;
                // MinWidth and MaxWidth both equal 517, so the window cannot be resized while the
                // pane is hidden.
                this.mainWindow.MaxWidth = 517;

                // Cleared only here, so open requests made during the whole close sequence return
                // early.
                PropertiesPaneShowing = false;
            }
            catch { }
        }

        /// <summary>
        /// Grows the collapse button from 0 to 24 px and attaches the hover handlers. It is reached
        /// only through an open that passed the PropertiesPaneShowing check, so the handlers are
        /// not added twice between closes.
        /// </summary>
        private async Task AnimateCollapseButtonIn()
        {
            try
            {
                DoubleAnimation expandTask = new DoubleAnimation()
                {
                    Duration = new Duration(TimeSpan.FromSeconds(.3)),
                    From = 0,
                    To = 24,
                    DecelerationRatio = 0.9
                };

                Storyboard.SetTarget(expandTask, this.collapsePropertiesButton);
                Storyboard.SetTargetProperty(expandTask, new PropertyPath(WidthProperty));

                Storyboard sb = new Storyboard
                {
                    Children = { expandTask }
                };

                sb.Begin();

                // Paired with the removal in AnimateCollapseButtonOut, so the button reacts to
                // hover only while the pane is open.
                this.collapsePropertiesButton.MouseEnter += this.PropertiesPaneButton_OnMouseEnter;
                this.collapsePropertiesButton.MouseLeave += this.PropertiesPaneButton_OnMouseLeave;
            }
            catch
            {
                // ignored
            }

        }

        /// <summary>
        /// Detaches the hover handlers and shrinks the button from its current width to 0.
        /// </summary>
        private async Task AnimateCollapseButtonOut()
        {
            try
            {
                // Removing the handlers first stops a hover animation from starting during the
                // collapse; removing a handler that is not attached does nothing.
                this.collapsePropertiesButton.MouseEnter -= this.PropertiesPaneButton_OnMouseEnter;
                this.collapsePropertiesButton.MouseLeave -= this.PropertiesPaneButton_OnMouseLeave;

                DoubleAnimation expandTask = new DoubleAnimation()
                {
                    Duration = new Duration(TimeSpan.FromSeconds(.3)),
                    From = this.collapsePropertiesButton.ActualWidth,
                    To = 0,
                    FillBehavior = FillBehavior.Stop,
                    DecelerationRatio = 0.9
                };

                Storyboard.SetTarget(expandTask, this.collapsePropertiesButton);
                Storyboard.SetTargetProperty(expandTask, new PropertyPath(WidthProperty));

                Storyboard sb = new Storyboard
                {
                    Children = { expandTask }
                };

                sb.Begin();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// When the ItemsSource binding transfers a value, selects the last item; with three items
        /// that is index 2.
        /// </summary>
        public void ItemInventoryItemsControl_OnSourceUpdated(object sender, DataTransferEventArgs e)
        {
            try
            {
                if (e.Property.Name.Equals("ItemsSource"))
                {
                    var itemCollection = itemInventoryItemsControl.Items;
                    // On an empty collection the index is -1, the indexer throws, and the catch
                    // leaves the selection unchanged.
                    itemInventoryItemsControl.SelectedItem =
                        itemCollection[itemCollection.Count - 1];
                }
            }
            catch { }
        }

        private void SearchToggle_OnChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shows the search box and gives it keyboard focus so the user can type straight
                // away.
                if (sender is ToggleButton tBtn && tBtn.IsChecked == true)
                {
                    this.SearchTaskTextBox.Visibility = Visibility.Visible;
                    this.SearchTaskTextBox.Focus();
                }
            }
            catch { }
        }

        private void SearchToggle_OnUnchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is ToggleButton tBtn && tBtn.IsChecked == false)
                {
                    // Collapsed rather than hidden, so the box takes no layout space.
                    this.SearchTaskTextBox.Visibility = Visibility.Collapsed;
                }
            }
            catch { }
        }

        /// <summary>
        /// Static, so it is shared by every instance of this control; the most recently loaded
        /// dialog host sets it.
        /// </summary>
        public static DataTemplate SheetMapperDataTemplate { get; set; }

        /// <summary>
        /// Stored by DialogHost_OnLoaded and used by OpenDialogHostSheetMapper as the target for
        /// opening the dialog.
        /// </summary>
        public static DialogHost WindowDialogHost { get; set; }

        /// <summary>
        /// Stores the dialog host and the sheet-mapper template for static use, then opens an
        /// update dialog if one is flagged.
        /// </summary>
        private void DialogHost_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(sender is DialogHost dialogHost))
                {
                    return;
                }

                // FindResource throws if the key is missing. The catch then skips the remaining
                // steps, and both static fields keep their earlier values.
                SheetMapperDataTemplate =
                    this.FindResource("SheetMapperDataTemplate") as DataTemplate;

                WindowDialogHost = dialogHost;

                //If an update is available then display the update grid
                if (RevitState.IsUpdateAvailable)
                {
                    DataTemplate updateDataTemplate =
                        this.FindResource("UpdateAvailableDataTemplate") as DataTemplate;

                    // Shows the dialog host's own DataContext through the update template.
                    ContentControl contentControl = new ContentControl
                    {
                        DataContext = dialogHost.DataContext,
                        ContentTemplate = updateDataTemplate,
                        Content = dialogHost.DataContext,
                    };

                    // Executes the library's open command with this dialog host as the target and
                    // the content control as the dialog content.
                    DialogHost.OpenDialogCommand.Execute(contentControl, dialogHost);
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns without doing anything until a DialogHost_OnLoaded call has stored both the
        /// template and the host.
        /// </summary>
        public static void OpenDialogHostSheetMapper(TaskSheetPackSettingsViewModel settingViewModel)
        {
            try
            {
                if (SheetMapperDataTemplate == null ||
                    WindowDialogHost == null)
                {
                    return;
                }

                ContentControl contentControl = new ContentControl
                {
                    DataContext = settingViewModel,
                    ContentTemplate = SheetMapperDataTemplate,
                    Content = settingViewModel,
                };

                // Opens the sheet-mapper dialog on the stored host, bound to the given settings
                // view model.
                DialogHost.OpenDialogCommand.Execute(contentControl, WindowDialogHost);
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
