using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell; 
using System.Device.Location;
using System.Collections.ObjectModel;
 
namespace PictureMap
{
    public partial class App : Application
    {
        // 選択された画像のキー
        public const string MySelectedPicturesKey = "MySelectedPictures";

        // 表示する画像のキー
        public const string MyViewPictureKey = "MyViewPicture";

        /// <summary>
        /// Bing Mapの中心点
        /// </summary>
        private static GeoCoordinate _mapcenter = null;

        /// <summary>
        /// Starts as null until a page stores a center, so readers must handle a map with no saved
        /// center yet.
        /// </summary>
        public static GeoCoordinate MapCenter
        {
            get { return _mapcenter; }
            set { _mapcenter = value; }
        }

        /// <summary>
        /// Bing Mapのズームレベル
        /// </summary>
        private static double _zoomlevelvalue = 13.0;

        /// <summary>
        /// Static, so the zoom survives page navigation for the life of the process; it starts at
        /// 13.0.
        /// </summary>
        public static double ZoomLevelValue
        {
            get { return _zoomlevelvalue; }
            set { _zoomlevelvalue = value; }
        }

        /// <summary>
        /// Bing Mapのモード
        /// </summary>
        private static bool _isroadmode = true;

        /// <summary>
        /// True selects road mode; false is the other map mode. It starts as true.
        /// </summary>
        public static bool IsRoadMode
        {
            get { return _isroadmode; }
            set { _isroadmode = value; }
        }

        /// <summary>
        /// PicturesHubのコレクション
        /// </summary>
        private static ObservableCollection<PictureItems> camerarollitems = null;

        /// <summary>
        /// Lazily creates an empty collection on first read, so the getter never returns null
        /// unless a caller assigns null through the setter.
        /// </summary>
        public static ObservableCollection<PictureItems> CameraRollItems
        {
            get
            { 
                // The null check runs on every get, so assigning null resets the collection to a
                // fresh empty one on the next read.
                if (camerarollitems == null)
                {
                    camerarollitems = new ObservableCollection<PictureItems>();
                }
                return camerarollitems;
            }
            set { camerarollitems = value; }
        }

        /// <summary>
        /// Exists only so Quit can throw a distinct type that no other code path raises.
        /// </summary>
        public class QuitException : Exception { }

        #region 以下、プロジェクトテンプレートが用意するままのメソッドです。

        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {

        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        /// <summary>
        /// Ends the app by throwing QuitException out of the call stack. The unhandled exception
        /// handler only breaks into an attached debugger and does not mark the exception handled,
        /// so the exception propagates and the process ends.
        /// </summary>
        public static void Quit()
        {
            throw new QuitException();
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // Guards against a second call creating another frame and attaching duplicate
            // handlers.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            // RootVisual is assigned only after the first navigation completes, which keeps the
            // splash screen visible until then.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Set last, after both handlers are attached.
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
        #endregion
    }
}
