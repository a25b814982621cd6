/*
 * Hosts the main image editor built around the shared App.mainEditor. On a fresh navigation the
 * query string picks the image source: camera capture, photo chooser, a return from save-and-share
 * (which trims the back stack down to MainPage), or a media-library token. The chooser completion
 * handlers load the bitmap into the editor and call InitLayout. InitLayout sizes the editor's
 * client area and hands the shown bitmap to a ScaleManager, which then serves pinch zoom, drag and
 * the snap-back on release. The undo and redo buttons follow the editor's UndoEnable state, and
 * the menu items open tool pages, some after resetting that tool's undo folder. PritavoDefine
 * flags carry saved and changed state between pages, and Back asks before an unsaved image is
 * discarded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Pritavo.Phone.WpDsp;
using System.Windows.Navigation;
using System.Windows.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using pritavo.Models;
using System.Threading;
using pritavo.UserControls;

namespace pritavo
{
    public partial class PritavoFramePage : PhoneApplicationPage
    {
        public PritavoFramePage()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded covers the case where the bitmap already exists; the chooser handlers call
            // InitLayout again once their photo has been set.
            InitLayout();
        }

        private void InitLayout()
        {
            if (this.ImgMidWnd != null)
            {

                // The editor gets the full content width and the height minus 170, e.g. 480x800
                // content gives a 480x630 client size.
                int w = (int)Application.Current.Host.Content.ActualWidth;
                int h = (int)Application.Current.Host.Content.ActualHeight - 170;
                App.mainEditor.ClientSize = new Size(w, h);
                if (App.mainEditor.ShowBitmap != null)
                {
                    // A new ScaleManager is built on each call that has a bitmap, replacing any
                    // earlier one. FreeDrag is added to the enabled gestures so
                    // ShowImage_ManipulationDelta can read drag deltas from TouchPanel.
                    _scaleManager = new ScaleManager();
                    _scaleManager.Initialize(this.ShowClipGrid, this.ImgMidWnd);
                    TouchPanel.EnabledGestures |= GestureType.FreeDrag;
                    _scaleManager.SetShowImage(App.mainEditor.ShowBitmap);
                }
            }
            this.SetRedoUndoBtnStauts();
        }

        /// <summary>
        /// Records whether the previous ManipulationDelta carried a pinch; zooming starts only from
        /// the second pinch delta in a row.
        /// </summary>
        private bool _isPinch = false;
        private ScaleManager _scaleManager;


        protected override void OnNavigatedTo(NavigationEventArgs e)
        {

            if (e.NavigationMode == NavigationMode.New)
            {
                String param1 = "";
                if (base.NavigationContext.QueryString.ContainsKey("Param1"))
                {
                    param1 = base.NavigationContext.QueryString["Param1"];
                }
                // A Param1 value of "OK" means a sub-page finished, so the edited bitmap is shown
                // again. On a new page _scaleManager does not exist yet, and Loaded shows it.
                if (param1 == "OK" && App.mainEditor.ShowBitmap != null && this._scaleManager != null)
                {
                    this._scaleManager.SetShowImage(App.mainEditor.ShowBitmap);
                }
                IDictionary<string, string> param = base.NavigationContext.QueryString;

                string isFrom;
                string token;

                // isFrom is checked before token, so a query carrying both takes the isFrom
                // branch.
                if (param.TryGetValue("isFrom", out isFrom))
                {
                    if (string.Equals(isFrom, "Camera"))
                    {
                        CameraCaptureTask cameraCapturetask = new CameraCaptureTask();
                        cameraCapturetask.Completed += new EventHandler<PhotoResult>(cameraCapturetask_Completed);
                        // The chooser result arrives later through cameraCapturetask_Completed. A
                        // fresh camera photo is unsaved, so IsSaved is false, and Back will ask
                        // before discarding it.
                        cameraCapturetask.Show();

                        App.IsFromChooserTask = true;
                        PritavoDefine.IsSaved = false;
                    }
                    else if (string.Equals(isFrom, "Beautify"))
                    {
                        // The editor is cleared before picking. A library photo already exists on
                        // the phone, so IsSaved is true.
                        App.mainEditor.ClearMemoryData();
                        PhotoChooserTask photoChooserTask = new PhotoChooserTask();
                        photoChooserTask.Completed += new EventHandler<PhotoResult>(photoChooserTask_Completed);
                        photoChooserTask.Show();

                        App.IsFromChooserTask = true;
                        PritavoDefine.IsSaved = true;
                    }
                    else if (string.Equals(isFrom, "SaveAndShare"))
                    {
                        // The back stack lists the most recent page first, so this counts the
                        // pages above the first MainPage entry and removes them. For example,
                        // [SaveSharePage, EffectPage, MainPage] gives a count of 2, and Back then
                        // lands on MainPage. If no entry matches, the whole stack is removed.
                        int count = 0;
                        foreach (var item in NavigationService.BackStack)
                        {
                            if (item.Source.OriginalString.Contains("MainPage"))
                                break;
                            count++;
                        }
                        for (int i = 0; i < count; i++)
                        {
                            NavigationService.RemoveBackEntry();
                        }
                        App.mainEditor.SetMainBitmap(App.mainEditor.MainBitmap, true);
                    }
                }
                else if (param.TryGetValue("token", out token))
                {
                    // 从第三方获取的照片：图片库中该 id 的图片，如同相册选取的一样已保存
                    Picture picture = new MediaLibrary().GetPictureFromToken(token);
                    // The library picture's own name becomes the save name, and its JPEG stream is
                    // decoded straight into the main bitmap.
                    PritavoDefine.SaveFileName = picture.Name;
                    App.mainEditor.SetMainBitmap(PictureDecoder.DecodeJpeg(picture.GetImage()), true);
                    PritavoDefine.IsSaved = true;
                }


               
                // These two flags are reset on every fresh navigation, whatever the image source.
                PritavoDefine.IsRecentlyChanged = true;
                PritavoDefine.IsOriginalImageSaved = false;
            }
            else if (e.NavigationMode == NavigationMode.Back || e.NavigationMode == NavigationMode.Refresh || e.NavigationMode == NavigationMode.Forward)
            {
                // Returning here with no main bitmap loaded sends the user straight back, because
                // there is nothing to edit.
                if (App.mainEditor.MainBitmap == null)
                {
                    NavigationService.GoBack();
                }
            }
        }


        private void cameraCapturetask_Completed(object sender, PhotoResult e)
        {
            try
            {
                // Only an OK result with a stream changes the editor. IO and null-reference
                // exceptions are swallowed, so a failed load leaves the previous state and shows
                // no message.
                if (e != null && e.TaskResult == TaskResult.OK && e.ChosenPhoto != null)
                {
                    WriteableBitmap bitmap = PictureDecoder.DecodeJpeg(e.ChosenPhoto);
                    PritavoDefine.SaveFileName = "WP.jpg";
                    // Camera photos get the fixed save name "WP.jpg". ResetMainImage receives both
                    // the raw stream and the decoded bitmap, and its result becomes the main
                    // bitmap.
                    App.mainEditor.SetMainBitmap(App.mainEditor.ResetMainImage(e.ChosenPhoto, bitmap, true), true);

                    InitLayout();
                }
            }
            catch (IOException)
            {
            }
            catch (NullReferenceException)
            {
            }
        }

        private void photoChooserTask_Completed(object sender, PhotoResult e)
        {

            try
            {
                if (e != null && e.TaskResult == TaskResult.OK && e.ChosenPhoto != null)
                {
                    // The save name comes from the photo's original path. The stream goes through
                    // a BitmapImage and is converted to a WriteableBitmap before being handed to
                    // the editor.
                    PritavoDefine.SaveFileName = PritavoDefine.GetFileNameFromPath(e.OriginalFileName);
                    BitmapImage mLogo = new BitmapImage();
                    mLogo.SetSource(e.ChosenPhoto);
                    WriteableBitmap logoBitmap = mLogo.ToWriteableBimtap();
                    App.mainEditor.SetMainBitmap(logoBitmap, true);
                    InitLayout();
                }
            }
            catch (IOException)
            {
            }
            catch (NullReferenceException)
            {
            }
        }
        /// <summary>
        /// 单击快速编辑菜单撤销
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMainPageUndo_Click(object sender, RoutedEventArgs e)
        {
            // The display is refreshed only when Undo reports success; the button states are
            // updated in every case.
            if (App.mainEditor.Undo() && App.mainEditor.ShowBitmap != null)
            {
                this._scaleManager.SetShowImage(App.mainEditor.ShowBitmap);
            }
            SetRedoUndoBtnStauts();
        }

        /// <summary>
        /// 单击快速编辑菜单重做
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMainPageRedo_Click(object sender, RoutedEventArgs e)
        {
            if (App.mainEditor.Redo() && App.mainEditor.ShowBitmap != null)
            {
                this._scaleManager.SetShowImage(App.mainEditor.ShowBitmap);
            }
            SetRedoUndoBtnStauts();
        }

        /// <summary>
        /// 根据数据设置快速菜单撤销与重做的状态
        /// </summary>
        private void SetRedoUndoBtnStauts()
        {
            // UB_NULL disables both buttons, UB_UNDO enables only undo, UB_REDO enables only redo,
            // and UB_ALL enables both. A button that is null is left untouched.
            switch (App.mainEditor.UndoEnable)
            {
                case eUndoStatus.UB_NULL:
                    {
                        if (BtnMainPageRedo != null) { BtnMainPageRedo.IsEnabled = false; }
                        if (BtnMainPageUndo != null) { BtnMainPageUndo.IsEnabled = false; }
                    }
                    break;
                case eUndoStatus.UB_UNDO:
                    {
                        if (BtnMainPageRedo != null) { BtnMainPageRedo.IsEnabled = false; }
                        if (BtnMainPageUndo != null) { BtnMainPageUndo.IsEnabled = true; }
                    }
                    break;
                case eUndoStatus.UB_REDO:
                    {
                        if (BtnMainPageRedo != null) { BtnMainPageRedo.IsEnabled = true; }
                        if (BtnMainPageUndo != null) { BtnMainPageUndo.IsEnabled = false; }
                    }
                    break;
                case eUndoStatus.UB_ALL:
                    {
                        if (BtnMainPageRedo != null) { BtnMainPageRedo.IsEnabled = true; }
                        if (BtnMainPageUndo != null) { BtnMainPageUndo.IsEnabled = true; }
                    }
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// 主页面返回
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The default Back is cancelled. The decision is queued to the dispatcher from a new
            // thread, so the prompt and the navigation run after this handler has returned.
            e.Cancel = true;
            Thread thread = new Thread(new ThreadStart(() =>
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    if (!PritavoDefine.IsSaved)
                    {
                        var result = MessageBox.Show("确定放弃该图片？", "", MessageBoxButton.OKCancel);
                        // Cancel keeps the page and the image as they are; only OK navigates away
                        // and clears the editor.
                        if (result == MessageBoxResult.OK)
                        {
                            if (NavigationService.CanGoBack)
                            {
                                NavigationService.GoBack();
                            }
                            else
                            {
                                // With no page to go back to, MainPage is opened explicitly so the
                                // user is not left without a way out.
                                NavigationService.Navigate(new System.Uri("/MainPage.xaml", System.UriKind.Relative));
                            }
                            App.mainEditor.ClearMemoryData();
                        }
                    }
                    else
                    {
                        if (NavigationService.CanGoBack)
                        {
                            NavigationService.GoBack();
                        }
                        else
                        {
                            NavigationService.Navigate(new System.Uri("/MainPage.xaml", System.UriKind.Relative));
                        }
                        App.mainEditor.ClearMemoryData();
                    }
                });
            }));
            thread.Start();
        }

        /// <summary>
        /// 编辑菜单中编辑点击函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemEdit_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new System.Uri("/View/Beautify/EditPage.xaml", System.UriKind.Relative));
        }

        /// <summary>
        /// 编辑菜单中美化点击函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemEffect_Click(object sender, EventArgs e)
        {
            try
            {
                // Recreating the folder empties the effect tool's undo history before that page
                // opens. Errors are ignored so that navigation still happens.
                DirAndFile.DeleteDirectory_Isolated("UndoList/EffectUndo");
                DirAndFile.CreateDirectory_Isolated("UndoList/EffectUndo");
            }
            catch (Exception)
            { }
            NavigationService.Navigate(new System.Uri("/View/Beautify/EffectPage.xaml", System.UriKind.Relative));
        }

        /// <summary>
        /// 编辑菜单中边框点击函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemBorder_Click(object sender, EventArgs e)
        {
            try
            {
                // The border tool's undo folder is reset the same way as the effect tool's.
                DirAndFile.DeleteDirectory_Isolated("UndoList/BorderUndo");
                DirAndFile.CreateDirectory_Isolated("UndoList/BorderUndo");
            }
            catch (Exception)
            { }
            NavigationService.Navigate(new System.Uri("/View/Beautify/BorderPage.xaml", System.UriKind.Relative));
        }
        /// <summary>
        /// 编辑菜单中保存点击的函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemSave_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new System.Uri("/View/SaveSharePage.xaml", System.UriKind.Relative));
            // When no undo step is available, the image carries no edits to undo, so it is flagged
            // as the original having been saved.
            if (App.mainEditor.UndoEnable == eUndoStatus.UB_NULL || App.mainEditor.UndoEnable == eUndoStatus.UB_REDO)
            {
                PritavoDefine.IsOriginalImageSaved = true;
            }
        }
        /// <summary>
        /// 编辑菜单中文字点击函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menu_Words_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new System.Uri("/View/Beautify/TextPage.xaml", System.UriKind.Relative));
        }
        /// <summary>
        /// 编辑菜单中调色点击函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menu_AdjustColor_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new System.Uri("/View/Beautify/AdjustColor.xaml", System.UriKind.Relative));
        }

        private void ShowImage_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Scaling happens only when both this delta and the previous one are pinches, so the
            // first pinch delta only sets _isPinch. Pending drag gestures are then applied as
            // translations around the pinch centre.
            bool tempPinch = _isPinch;
            _isPinch = (e.PinchManipulation != null) ? true : false;
            if (tempPinch == true && _isPinch == true)
            {
                _scaleManager.ScaleChange(e.PinchManipulation.DeltaScale, e.PinchManipulation.Current.Center);
                while (TouchPanel.IsGestureAvailable)
                {
                    var gs = TouchPanel.ReadGesture();
                    Point delta = new Point(gs.Delta.X, gs.Delta.Y);
                    this._scaleManager.TranslationChange(delta, e.PinchManipulation.Current.Center, 0.0, 0.0, 0.0, 0.0);
                }
            }
            else
            {
                // Outside a pinch, queued gestures are read and thrown away, so stale drags are
                // not applied when a later pinch drains the queue.
                while (TouchPanel.IsGestureAvailable)
                {
                    TouchPanel.ReadGesture();
                }
            }
        }
        private void ShowImage_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // On release, ScaleManager runs its settling animation from the point where the
            // manipulation started.
            this._scaleManager.SuitAnimation(e.ManipulationOrigin);
        }
    }
}
