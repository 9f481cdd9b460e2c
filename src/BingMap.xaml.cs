/*
 * Shows the stored pictures as pushpins on a Bing map page and lets the user step through them,
 * zoom, switch between road and aerial views, or open a tapped picture. BingMap_Loaded builds the
 * pins, view and application bar from Storage and the static App settings, and OnNavigatedFrom
 * writes the centre, zoom and mode back to App so the next load can restore them. Back/next
 * buttons and the back/zoom taps record a direction in IsNext and IsZoomIn, which the motion
 * sensor handler reuses when the phone is shaken. NextPin tracks the selected pin in TargetPin and
 * reorders the map's children so that pin comes last.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Input;
using System.Collections.ObjectModel;

using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Shell;
using Microsoft.Devices.Sensors;
using System.Device.Location;

namespace PictureMap
{
    public partial class BingMap : PhoneApplicationPage
    {

        // 使用 DependencyProperty 作為實作 MapHeight 的後置支援存放區。
        // 在 BingMap 的範圍中定義此項目可讓繫結存取它。
        public double MapHeight
        {
            get { return (double)GetValue(MapHeightProperty); }
            set { SetValue(MapHeightProperty, value); }
        }
        /// <summary>
        /// Defaults to 645, the portrait height used when the map holds more than one pin; the
        /// loaded and orientation handlers overwrite it.
        /// </summary>
        private static readonly DependencyProperty MapHeightProperty =
            DependencyProperty.Register("MapHeight", typeof(double), typeof(BingMap), new PropertyMetadata(645.0));

        // 使用 DependencyProperty 作為實作 MapWidth 的後置支援存放區。
        // 在 BingMap 的範圍中定義此項目可讓繫結存取它。
        public double MapWidth
        {
            get { return (double)GetValue(MapWidthProperty); }
            set { SetValue(MapWidthProperty, value); }
        }
        /// <summary>
        /// Defaults to 456, the portrait width that BingMap_OrientationChanged also restores.
        /// </summary>
        private static readonly DependencyProperty MapWidthProperty =
            DependencyProperty.Register("MapWidth", typeof(double), typeof(BingMap), new PropertyMetadata(456.0));

        private Motion motion;
        /// <summary>
        /// Direction of the last zoom button tap, reused when a Z-axis shake zooms the map.
        /// </summary>
        private bool IsZoomIn = true;
        /// <summary>
        /// Direction of the last back/next button press, reused when an X-axis shake moves between
        /// pins.
        /// </summary>
        private bool IsNext = true;
        /// <summary>
        /// The currently selected pin; NextPin searches the children for it to find where to move
        /// from.
        /// </summary>
        private Pushpin TargetPin;
        /// <summary>
        /// XTotal and ZTotal add up strong accelerations on each axis until one passes the shake
        /// threshold.
        /// </summary>
        private double XTotal = 0;
        private double ZTotal = 0;

        public BingMap()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(BingMap_Loaded);
            this.OrientationChanged += BingMap_OrientationChanged;
        }

        private void BingMap_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Children are cleared before pins are added, so running this handler again does
                // not duplicate pins; each stored picture supplies the pin's location and content.
                object value = Storage.Read(App.MySelectedPicturesKey);
                if (value != null)
                {
                    mapBing.Children.Clear();
                    List<PictureItems> pitems = ((ObservableCollection<PictureItems>)value).ToList();
                    pitems.ForEach(p =>
                        {
                            Pushpin pin = new Pushpin()
                            {
                                Location = new GeoCoordinate(p.Lat, p.Lon),
                                ContentTemplate = (DataTemplate)Application.Current.Resources["PushpinDataTemplate"],
                                Content = p
                            };
                            pin.Tap += new EventHandler<System.Windows.Input.GestureEventArgs>(pin_Tap);
                            mapBing.Children.Add(pin);
                            // TargetPin ends up as the last pin added, so the first next press
                            // wraps to index 0 and the first back press selects the second-to-last
                            // pin.
                            TargetPin = pin;
                        });
                }
                // A null MapCenter means no view has been saved yet, so one is computed from the
                // pins; otherwise the centre and zoom saved by OnNavigatedFrom are restored.
                if (App.MapCenter == null)
                {
                    switch (mapBing.Children.Count)
                    {
                        case 1:
                            Pushpin pin = (Pushpin)mapBing.Children[0];
                            mapBing.SetView(new GeoCoordinate { Latitude = pin.Location.Latitude, Longitude = pin.Location.Longitude }, App.ZoomLevelValue);
                            break;
                        case 0:
                            break;
                        default:
                            var poipoints = new ObservableCollection<GeoCoordinate>();
                            mapBing.Children.ToList().ForEach(x =>
                                {
                                    poipoints.Add(((Pushpin)x).Location);
                                });
                            // With two or more pins the view is fitted to the rectangle enclosing
                            // all their locations.
                            mapBing.SetView(LocationRect.CreateLocationRect(poipoints));
                            break;
                    }
                    // Saved at once, so later loads take the restore branch even before the page
                    // is left.
                    App.MapCenter = mapBing.Center;
                }
                else
                {
                    mapBing.SetView(App.MapCenter, App.ZoomLevelValue);
                }
                if (App.IsRoadMode)
                {
                    // The mode object is replaced only when its type differs from the saved
                    // setting.
                    if (mapBing.Mode.GetType() != typeof(RoadMode))
                    {
                        mapBing.Mode = new RoadMode();
                    }
                }
                else
                {
                    if (mapBing.Mode.GetType() != typeof(AerialMode))
                    {
                        mapBing.Mode = new AerialMode();
                    }
                }
                progressBar1.IsIndeterminate = false;
                progressBar1.Visibility = System.Windows.Visibility.Collapsed;

                // The bar is built only when none exists, so buttons and the menu item are added
                // just once.
                if (this.ApplicationBar == null)
                {
                    ApplicationBar = new ApplicationBar();
                    // Back and next buttons are only useful with at least two pins to cycle
                    // through.
                    if (mapBing.Children.Count() > 1)
                    {
                        ApplicationBarIconButton btnBack = new ApplicationBarIconButton { IconUri = new Uri("/icons/appbar.back.rest.png", UriKind.Relative), Text = "back" };
                        btnBack.Click += new EventHandler(iconbtnBackPin_Click);
                        ApplicationBarIconButton btnNext = new ApplicationBarIconButton { IconUri = new Uri("/icons/appbar.next.rest.png", UriKind.Relative), Text = "next" };
                        btnNext.Click += new EventHandler(iconbtnNextPin_Click);
                        ApplicationBar.Buttons.Add(btnBack);
                        ApplicationBar.Buttons.Add(btnNext);
                    }
                    else
                    {
                        ApplicationBar.Mode = ApplicationBarMode.Minimized;
                        if (Orientation == PageOrientation.PortraitUp || Orientation == PageOrientation.PortraitDown)
                        {
                            // Matches the 680 height BingMap_OrientationChanged gives a single-pin
                            // map in portrait.
                            MapHeight = 680.0;
                        }
                    }
                    // The text is paired with the mode as menuMapMode_Click sets it: road mode
                    // shows "aerial view on", aerial mode "aerial view off".
                    var menuItem = new ApplicationBarMenuItem() { Text = App.IsRoadMode ? "aerial view on" : "aerial view off" };
                    menuItem.Click += new EventHandler(menuMapMode_Click);
                    this.ApplicationBar.MenuItems.Add(menuItem);
                }
            }
            catch (Exception)
            {
            }
        }
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Without a motion sensor the page still works through buttons and taps only.
            if (!Motion.IsSupported)
            {
                return;
            }

            // The sensor object and its handler are created once; later navigations only restart
            // it.
            if (motion == null)
            {
                // 初始化感應器(Motion)
                motion = new Motion();
                motion.TimeBetweenUpdates = TimeSpan.FromMilliseconds(20);//每秒有 50 個讀數
                // 註冊感應數值(CurrentValueChanged)
                motion.CurrentValueChanged += new EventHandler<SensorReadingEventArgs<MotionReading>>(motion_CurrentValueChanged);
            }
            try
            {
                // 啟動感應器(Motion)
                motion.Start();
            }
            catch (Exception)
            {

            }
        }
        void motion_CurrentValueChanged(object sender, SensorReadingEventArgs<MotionReading> e)
        {
            // Sensor readings arrive off the UI thread, so the reading is passed to the overload
            // below through the dispatcher before it touches the map.
            Dispatcher.BeginInvoke(() => { motion_CurrentValueChanged(e.SensorReading); });//感應數值要跨進 UI Thread
        }
        void motion_CurrentValueChanged(MotionReading e)
        {
            // 當 X 軸有較大變化時移到下一個 pin
            if (e.DeviceAcceleration.X >= 0.4)
            {
                XTotal += e.DeviceAcceleration.X;
                // Only readings of at least 0.4 are added, and the move fires once the sum exceeds
                // 4: readings of 0.5 fire on the ninth (4.5), since eight reach only 4.0. Negative
                // accelerations never count, and the sum is not reset between separate gestures.
                if (XTotal > 4)
                {
                    XTotal = 0;
                    NextPin(IsNext);
                }
            }

            // 當 Z 軸有較大變化時地圖縮放
            if (e.DeviceAcceleration.Z >= 0.4)
            {
                ZTotal += e.DeviceAcceleration.Z;
                if (ZTotal > 4)
                {
                    ZTotal = 0;
                    // The zoom direction follows whichever zoom button was tapped last, zooming in
                    // if none was.
                    if (IsZoomIn)
                    { mapBing.ZoomLevel = mapBing.ZoomLevel + 1; }
                    else
                    { mapBing.ZoomLevel = mapBing.ZoomLevel - 1; }
                }
            }
        }
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Stopping the sensor here keeps shakes from acting while another page is shown.
            if (motion != null)
            {
                try
                {
                    motion.Stop();
                }
                catch (Exception)
                {
                }
            }
            // Stored in App so BingMap_Loaded can restore this view, zoom and mode on the next
            // visit.
            App.MapCenter = mapBing.Center;
            App.ZoomLevelValue = mapBing.ZoomLevel;
            if (mapBing.Mode is RoadMode)
            {
                App.IsRoadMode = true;
            }
            else
            {
                App.IsRoadMode = false;
            }
        }
        void iconbtnNextPin_Click(object sender, EventArgs e)
        {
            IsNext = true;
            // NextPin's parameter defaults to true, matching IsNext.
            NextPin();
        }
        private void iconbtnBackPin_Click(object sender, EventArgs e)
        {
            IsNext = false;
            NextPin(IsNext);
        }
        private void menuMapMode_Click(object sender, EventArgs e)
        {
            string text = "aerial view off";
            var mode = new RoadMode();
            // Toggles between road and aerial; the label describes the state using the same
            // pairing as BingMap_Loaded.
            if (mapBing.Mode.GetType() == mode.GetType())
            {
                mapBing.Mode = new AerialMode();
            }
            else
            {
                mapBing.Mode = mode;
                text = "aerial view on";
            }
            // MenuItems[0] is the single menu item BingMap_Loaded adds.
            if (this.ApplicationBar != null)
            {
                (this.ApplicationBar.MenuItems[0] as ApplicationBarMenuItem).Text = text;
            }
        }
        void pin_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            try
            {
                // Each pin's Content is the PictureItems object it was built from in
                // BingMap_Loaded.
                PictureItems picitem = (PictureItems)(sender as Pushpin).Content;
                ObservableCollection<PictureItems> items = new ObservableCollection<PictureItems>();
                items.Add(picitem);
                // The tapped picture is stored as a one-item collection under MyViewPictureKey
                // before navigating, so it is in place when the next page loads.
                Storage.Write(App.MyViewPictureKey, items);
                // Navigation goes through the application's root frame to the picture page.
                var rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
                if (null != rootFrame)
                {
                    rootFrame.Navigate(new Uri("/Pict.xaml", UriKind.Relative));
                }
            }
            catch (Exception)
            {
            }
        }
        private void BingMap_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            // If the phone is in portrait mode...
            if (e.Orientation == PageOrientation.PortraitUp || e.Orientation == PageOrientation.PortraitDown)
            {
                // ...use portrait-specific layout
                if (mapBing.Children.Count() == 1)
                {
                    // A single pin leaves the application bar minimized, giving the map the taller
                    // 680 height.
                    MapHeight = 680.0;
                }
                else
                {
                    MapHeight = 645.0;
                }
                MapWidth = 456.0;
                TitlePanel.Margin = new Thickness(12, 17, 0, 0);
                ContentPanel.HorizontalAlignment = HorizontalAlignment.Center;
            }
            else if (e.Orientation == PageOrientation.LandscapeLeft || e.Orientation == PageOrientation.LandscapeRight)
            {
                // ...use landscape-specific layout
                MapHeight = 440.0;
                MapWidth = 645.0;
                // The margin and alignment differ between the two landscape sides; other
                // orientation values leave the layout unchanged.
                if (e.Orientation == PageOrientation.LandscapeLeft)
                {
                    TitlePanel.Margin = new Thickness(0, 5, 0, 0);
                    ContentPanel.HorizontalAlignment = HorizontalAlignment.Left;
                }
                else
                {
                    TitlePanel.Margin = new Thickness(60, 5, 0, 0);
                    ContentPanel.HorizontalAlignment = HorizontalAlignment.Right;
                }
            }
        }
        private void NextPin(bool IsNextPin=true)
        {
            // With no pins there is nothing to select or centre on.
            if (mapBing.Children.Count() == 0)
            {
                return;
            }
            var idx = 0;
            // Stays -1 if TargetPin is not among the children; then next selects index 0 and back
            // selects the last pin.
            int targetidx = -1;
            mapBing.Children.Cast<Pushpin>().ToList().ForEach(x =>
                {
                    if (x.Equals(TargetPin))
                    {
                        targetidx = idx;
                    }
                    idx++;
                });
            if (IsNextPin)
            {
                // Next wraps from the last index to 0.
                if (mapBing.Children.Count() == targetidx + 1)
                {// 跳回第一個pin
                    targetidx = 0;
                }
                else
                {
                    targetidx++;
                }
            }
            else
            {
                // Back wraps from index 0 to the last index.
                if ((targetidx - 1) < 0)
                {// 跳到最後一個pin
                    targetidx = mapBing.Children.Count() - 1;
                }
                else
                {
                    targetidx--;
                }
            }
            // The children are re-added in order starting just after the selected pin, so the
            // selected pin ends up last in Children, drawn above the others. Only the order
            // changes; the same pins are kept.
            TargetPin = mapBing.Children[targetidx] as Pushpin;
            List<Pushpin> reorderstack = new List<Pushpin>();
            // Rotates the list so the chosen pin is last. Example: children A,B,C,D with targetidx
            // 1 (B) gives i = 2..5, collecting C, D, then A (i 4) and B (i 5): C,D,A,B. The cyclic
            // order is kept, so a later next from B (now at index 3) wraps to 0, which is C.
            for (int i = targetidx + 1; i <= mapBing.Children.Count() + targetidx; i++)
            {
                if (i < mapBing.Children.Count())
                {
                    reorderstack.Add(mapBing.Children[i] as Pushpin);
                }
                else
                {
                    reorderstack.Add(mapBing.Children[i - mapBing.Children.Count()] as Pushpin);
                }
            }
            // The list is filled before removal so no pin is lost; removing from the end keeps the
            // remaining indices valid.
            for (int i = (mapBing.Children.Count() - 1); i >= 0; i--)
            {
                mapBing.Children.RemoveAt(i);
            }
            reorderstack.ForEach(x => mapBing.Children.Add(x));
            // The view is centred on the last child after the rotation, which is TargetPin.
            var pin = (Pushpin)mapBing.Children[mapBing.Children.Count() - 1];
            mapBing.SetView(new GeoCoordinate { Latitude = pin.Location.Latitude, Longitude = pin.Location.Longitude }, mapBing.ZoomLevel);
        }
        private void gdZoomIn_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            IsZoomIn = true;
            // Recording the direction makes later Z-axis shakes keep zooming the same way.
            mapBing.ZoomLevel = mapBing.ZoomLevel + 1; 
        }

        private void gdZoomOut_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            IsZoomIn = false;
            mapBing.ZoomLevel = mapBing.ZoomLevel - 1; 
        }
    }
}
