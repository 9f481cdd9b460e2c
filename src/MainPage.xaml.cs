/*
 * Lets the user pick geotagged photos from the media library and opens the map page for them, or,
 * when started with a photo token, for that single photo. On a normal start, Loaded binds the list
 * to the shared App.CameraRollItems and, when it is empty, runs DoWork on a thread-pool thread.
 * DoWork reads each picture's EXIF data and posts the geotagged ones back to the UI thread. Taps
 * toggle checks, and the map button follows the checked count. The chosen items reach BingMap.xaml
 * by being written to Storage under App.MySelectedPicturesKey just before navigating.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Threading;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;
using Microsoft.Phone.Info;
using ExifLibrary;
using System.Device.Location;
using System.Collections.ObjectModel;

namespace PictureMap
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Upper bound on checked pictures: imgPict_Tap ignores a tap that would check a 21st item,
        /// while unchecking is always allowed.
        /// </summary>
        public const int max_select_count = 20;
        /// <summary>
        /// Set by OnNavigatedFrom and cleared by OnNavigatedTo. DoWork's worker thread polls it
        /// every 100 ms before each picture, so the scan stalls while the page is not in front.
        /// </summary>
        private bool IsPause;
        /// <summary>
        /// Set while DoWork runs, so coming back to the page before it finds a photo does not
        /// queue a second scan.
        /// </summary>
        private bool IsScanning;

        // コンストラクター
        public MainPage()
        {
            InitializeComponent();
            // Page setup lives in the Loaded handler, which can run again each time the page is
            // shown, so it guards against building the application bar twice.
            Loaded += new RoutedEventHandler(MainPage_Loaded);
            MyPivot.SelectionChanged += new SelectionChangedEventHandler(MyPivot_SelectionChanged);
            btnBuy.Content = "Rate and Review";
            btnBuy.Click += (s, args) =>
                {
                    try
                    {
                        var mk = new MarketplaceReviewTask();
                        mk.Show();
                    }
                    catch { }
                };
            btnTaldador.Click += (s, args) =>
                {
                    try
                    {
                        var mk = new MarketplaceSearchTask();
                        mk.SearchTerms = "Taldador Inc.";
                        mk.Show();
                    }
                    catch { }
                };
        }

        //非表示で使用不可
        private void MyPivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire before Loaded has created the application bar, hence the
            // early return; after that the bar is visible only on the first pivot item.
            if (ApplicationBar == null) return;
            if (((Pivot)sender).SelectedIndex == 0)
                ApplicationBar.IsVisible = true;
            else
                ApplicationBar.IsVisible = false;
        }
        // XAMLとしてロードされると発生するイベント
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Three paths: without a "token" query string the page browses the camera roll; with a
            // token and no App.MapCenter it maps the one photo the token names; with a token and a
            // MapCenter set it quits.
            if (NavigationContext.QueryString.ContainsKey("token") == false)//通常起動
            {
                MyPivot.Visibility = Visibility.Visible;
                if (ApplicationBar == null)
                {
                    ApplicationBarIconButton iconbtnMap = new ApplicationBarIconButton() { IconUri = new Uri("/icons/appbar.world.rest.png", UriKind.Relative), Text = "map" };
                    iconbtnMap.Click += new EventHandler(iconbtnMap_Click);

                    ApplicationBar = new ApplicationBar();
                    ApplicationBar.Buttons.Add(iconbtnMap);
                }
                // The map button is usable only while at least one item is checked, re-evaluated
                // here because the shared list keeps its checked items across loads.
                if (App.CameraRollItems.Where(x => x.Checked).Count() == 0)
                {
                    ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = false;
                }
                else
                {
                    ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = true;
                }
                ApplicationBar.IsVisible = true;
                try
                {
                    //ビュー表示
                    lstCameraRoll.ItemsSource = App.CameraRollItems;
                    // The scan runs only when the shared list is empty and no scan is running, so
                    // returning to the page does not rescan or duplicate items. A null list already
                    // fails at the next Count and lands in the empty catch.
                    bool needsLoad = false;
                    if (App.CameraRollItems == null) { needsLoad = true; }
                    if (App.CameraRollItems.Count == 0) { needsLoad = true; }//画像データが読み込まれていない
                    if (needsLoad && !IsScanning)
                    {
                        IsScanning = true;
                        // The scan runs off the UI thread because it opens and parses every
                        // picture in the library; IsScanning is cleared again only by DoWork's
                        // final UI-thread callback.
                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            DoWork();
                        }
                        );
                    }
                }
                catch (Exception) { }
                return;
            }


            // Photo-token launch: the token identifies one media library picture, and its EXIF GPS
            // data decides between showing it on the map and quitting.
            if (App.MapCenter == null)//写真から起動した場合
            {
                try
                {
                    var ml = new Microsoft.Xna.Framework.Media.MediaLibrary();
                    Picture picture = ml.GetPictureFromToken(NavigationContext.QueryString["token"]);
                    Stream stream = picture.GetImage();
                    ExifLibrary.ExifReader reader = new ExifLibrary.ExifReader(stream);
                    stream.Close();
                    // All three latitude components being zero is treated as no GPS data; DoWork
                    // and PictureItems.ExifInfo use the same test.
                    if (reader.info.GpsLatitude[0] + reader.info.GpsLatitude[1] + reader.info.GpsLatitude[2] != 0)
                    {
                        App.MapCenter = null;
                        ObservableCollection<PictureItems> items = new ObservableCollection<PictureItems>();
                        items.Add(new PictureItems() { 
                                FileName = picture.Name, 
                                AlbumName = picture.Album.Name, 
                                PictureDate = picture.Date, 
                                ExifInfo = reader.info });
                        Storage.Write(App.MySelectedPicturesKey, items);
                        PhoneApplicationFrame frame = Application.Current.RootVisual as PhoneApplicationFrame;
                        frame.Navigate(new Uri("/BingMap.xaml", UriKind.Relative));
                        return;
                    }
                    else
                    {
                        MessageBox.Show("Location information not found.\nExit the application.", "Picture Map", MessageBoxButton.OK);
                        App.Quit();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // An App.QuitException is rethrown so this catch does not swallow it; any
                    // other failure is ignored and the page stays shown.
                    if (ex is App.QuitException)
                        throw;
                }
            }
            else
            {
                // With a token and an existing map center the app exits; any other error is shown
                // in a message box and then rethrown as a new generic exception.
                try
                {
                    App.Quit();
                }
                catch (Exception ex)
                {
                    if (ex is App.QuitException)
                        throw;
                    else
                    {
                        MessageBox.Show(ex.ToString(), "Picture Map Error...", MessageBoxButton.OK);
                        throw new Exception("Picture Map Error");
                    }
                }
            }
        }

        private void DoWork()
        {
            var ml = new Microsoft.Xna.Framework.Media.MediaLibrary();
            // Pictures are sorted newest first and copied with ToList before iterating, so items
            // appear in date order as they are found.
            ml.Pictures.OrderByDescending(y => y.Date).ToList().ForEach(z =>
            {
                while (IsPause)
                {
                    Thread.Sleep(100);
                }
                // The full image stream is opened only to parse its EXIF block and is closed
                // before the GPS check.
                var imageStream = z.GetImage();
                ExifLibrary.ExifReader reader = new ExifLibrary.ExifReader(imageStream);
                imageStream.Close();
                if (reader.info.GpsLatitude[0] + reader.info.GpsLatitude[1] + reader.info.GpsLatitude[2] != 0)
                {
                    // CameraRollItems is bound to lstCameraRoll, so additions are marshalled to
                    // the UI thread; each closure captures its own z and reader because both are
                    // declared inside the ForEach lambda.
                    lstCameraRoll.Dispatcher.BeginInvoke(() =>
                    {
                        App.CameraRollItems.Add(new PictureItems()
                        {
                            FileName = z.Name,
                            AlbumName = z.Album.Name,
                            PictureDate = z.Date,
                            ExifInfo = reader.info
                        });
                    });
                }
                // A 100 ms pause after every picture, geotagged or not; with 500 pictures this
                // adds about 50 seconds to the scan.
                Thread.Sleep(100);
            });

            //ビュー表示
            base.Dispatcher.BeginInvoke(() =>
            {
                // Queued on the UI thread after all the add callbacks, so the progress bar hides
                // and IsScanning clears only once the scan has finished; until then Loaded starts
                // no second scan.
                progressBar1.IsIndeterminate = false;
                progressBar1.Visibility = Visibility.Collapsed;
                IsScanning = false;
            });
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Stops the background scan at its next picture boundary while another page, such as
            // the map, is in front.
            this.IsPause = true;
            base.OnNavigatedFrom(e);
        }
        // このページが前景のアプリケーションのページになると呼び出されます
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            this.IsPause = false;
            base.OnNavigatedTo(e);
        }
        private void imgPict_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            try
            {
                var item = sender as Image;
                var fkey = item.Tag.ToString();
                if (App.CameraRollItems.Where(x => x.FileName == fkey).ToList().Count > 0)
                {
                    var resultItem = App.CameraRollItems.Where(x => x.FileName == fkey).First();
                    // ImageOpacity doubles as the checked flag here: 1 means unchecked, anything
                    // else means checked, and all three properties are switched together to keep
                    // them consistent.
                    if (resultItem.ImageOpacity == 1)
                    {
                        // Checking is refused silently at max_select_count; for example, with 20
                        // items already checked the tap changes nothing.
                        if (App.CameraRollItems.Where(x => x.Checked).Count() < max_select_count)
                        {
                            resultItem.ImageOpacity = 0.5;
                            resultItem.CheckImgOpacity = 1.0;
                            resultItem.Checked = true;
                        }
                    }
                    else
                    {
                        resultItem.ImageOpacity = 1;
                        resultItem.CheckImgOpacity = 0.0;
                        resultItem.Checked = false;
                    }
                        
                }

                if (App.CameraRollItems.Where(x => x.Checked).Count() == 0)
                {
                    ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = false;
                }
                else
                {
                    ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = true;
                }
            }
            catch (Exception) { }
        }

        private void iconbtnMap_Click(object sender, EventArgs e)
        {
            try
            {
                App.MapCenter = null;

                // The selection comes from lstCameraRoll.Items, which is the bound
                // App.CameraRollItems, and is stored under App.MySelectedPicturesKey for the map
                // page to read.
                ObservableCollection<PictureItems> selectedItems = new ObservableCollection<PictureItems>();
                (from PictureItems x in lstCameraRoll.Items where x.Checked == true select x).ToList().ForEach(y =>
                {
                    selectedItems.Add(y);

                });
                Storage.Write(App.MySelectedPicturesKey, selectedItems);
                PhoneApplicationFrame frame = Application.Current.RootVisual as PhoneApplicationFrame;
                frame.Navigate(new Uri("/BingMap.xaml", UriKind.Relative));
            }
            catch (Exception) { }
        }
        private void PivotItem_DoubleTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // A double tap on the pivot item clears every check and resets both opacities, which
            // leaves the map button disabled.
            App.CameraRollItems.ToList().ForEach(x =>
                {
                    if (x.Checked == true)
                    {
                        x.Checked = false;
                        x.ImageOpacity = 1;
                        x.CheckImgOpacity = 0;
                    }
                });

            if (App.CameraRollItems.Where(x => x.Checked).Count() == 0)
            {
                ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = false;
            }
            else
            {
                ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = true;
            }
        }

    }
}
