/*
 * Shows one picture from the device media library, with its Exif details in an overlay panel. When
 * the page loads, it reads the stored picture collection, takes the first item and passes it to
 * SetImage. SetImage finds the matching library picture, rotates it by its Exif orientation and
 * fills the detail list. The picture and detail sizes live in dependency properties and are
 * recomputed both in SetImage and on every orientation change. The orientation handler tells a
 * rotated picture from an unrotated one by the render transform origin that SetImage sets. A
 * double tap switches between the plain picture and a dimmed picture with the details shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Media;
using System.Device.Location;

namespace PictureMap
{
    public partial class Pict : PhoneApplicationPage
    {     
        public Pict()
        {
            InitializeComponent();
            // Any failure skips hiding the progress bar and goes back when there is a page to
            // return to. This covers an empty stored collection (First throws), a stored value of
            // another type, or an error inside SetImage.
            Loaded += (sender, e) =>
            {
                try
                {   
                    var vp = Storage.Read(App.MyViewPictureKey);
                    if (vp != null)
                    {
                        PictureItems t =  ((ObservableCollection<PictureItems>)vp).First();
                        // TargetPict must be set before SetImage, because SetImage builds the Exif
                        // rows from TargetPict rather than from its argument.
                        TargetPict = t;
                        SetImage(t);
                    }

                    progressBar1.IsIndeterminate = false;
	                progressBar1.Visibility = System.Windows.Visibility.Collapsed ;
                    ContentPanel.Visibility = System.Windows.Visibility.Visible;

                }
                catch
                {
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                }
            };

            // Recomputes sizes for the new orientation. A non-zero origin sum means SetImage
            // rotated the picture about its centre (0.5, 0.5); an unrotated picture has origin (0,
            // 0). For example, a rotated picture in portrait gets 680 by 680, while an unrotated
            // one in landscape gets 680 wide by 456 high. Errors are ignored, so the sizes keep
            // their previous values.
            OrientationChanged += (sender, e) =>
            {
                try
                {
                    Point op = imgPhoto.RenderTransformOrigin;
                    if (e.Orientation == PageOrientation.PortraitUp || e.Orientation == PageOrientation.PortraitDown)
                    {
                        if (op.X + op.Y != 0.0)
                        {
                            PictWidth = PictHeight = 680;
                        }
                        else
                        {
                            PictWidth = 456;
                            PictHeight = 680;
                        }

                        // The detail panel swaps width and height between portrait and landscape,
                        // and its offset moves from the top in portrait to mainly the left in
                        // landscape.
                        DetailWidth = 420;
                        DetailHeight = 650;
                        spDetail.Margin = new Thickness {Left=0, Top=80, Right=0, Bottom=0 };

                    }
                    else if (e.Orientation == PageOrientation.LandscapeLeft || e.Orientation == PageOrientation.LandscapeRight)
                    {
                        if (op.X + op.Y != 0.0)
                        {
                            PictWidth = 456;
                            PictHeight = 680;
                        }
                        else
                        {
                            PictWidth = 680;
                            PictHeight = 456;
                        }

                        DetailWidth = 650;
                        DetailHeight = 420;
                        spDetail.Margin = new Thickness { Left = 80, Top = 20, Right = 0, Bottom = 0 };
                    }
                    // テストの結果、PictureItemsを継承してBindingやNotifyPropertyChangedをすると、
                    // ページ表示時にOrientationChanged時の計算が上手く動作しない。
                    // なので、計算用なプロパティを別に用意して計算した値をimgPhotoにバインドする方式に変更。
                    // 原因はわからない。
                }
                catch (Exception)
                {
                }
            };
        }

        /// <summary>
        /// This 680 default and the 456 width default match the portrait, unrotated size that
        /// SetImage and the orientation handler assign.
        /// </summary>
        private static readonly DependencyProperty PictHeightProperty = DependencyProperty.Register(
            "PictHeight", typeof(double), typeof(Pict), new PropertyMetadata(680.0));

        public double PictHeight
        {
            get { return (double)GetValue(PictHeightProperty); }
            set { SetValue(PictHeightProperty, value); }
        }

        private static readonly DependencyProperty PictWidthProperty = DependencyProperty.Register(
            "PictWidth", typeof(double), typeof(Pict), new PropertyMetadata(456.0));

        public double PictWidth
        {
            get { return (double)GetValue(PictWidthProperty); }
            set { SetValue(PictWidthProperty, value); }
        }

        /// <summary>
        /// Holds the picture whose image and Exif values are shown; SetImage reads its ExifInfo and
        /// FileName.
        /// </summary>
        private static readonly DependencyProperty TargetPictProperty = DependencyProperty.Register(
            "TargetPict", typeof(PictureItems), typeof(Pict), new PropertyMetadata(null));

        public PictureItems TargetPict
        {
            get { return (PictureItems)GetValue(TargetPictProperty); }
            set { SetValue(TargetPictProperty, value); }
        }

        /// <summary>
        /// Holds the name and value rows for the detail panel. The collection is created on the
        /// first SetImage call and cleared and refilled on later calls.
        /// </summary>
        private static readonly DependencyProperty TargetExifListProperty = DependencyProperty.Register(
            "TargetExifList", typeof(ObservableCollection<ExifList>), typeof(Pict), new PropertyMetadata(null));

        public ObservableCollection<ExifList> TargetExifList
        {
            get { return (ObservableCollection<ExifList>)GetValue(TargetExifListProperty); }
            set { SetValue(TargetExifListProperty, value); }
        }

        /// <summary>
        /// The defaults of 650 high and 420 wide equal the portrait values set by the orientation
        /// handler.
        /// </summary>
        private static readonly DependencyProperty DetailHeightProperty = DependencyProperty.Register(
            "DetailHeight", typeof(double), typeof(Pict), new PropertyMetadata(650.0));

        public double DetailHeight
        {
            get { return (double)GetValue(DetailHeightProperty); }
            set { SetValue(DetailHeightProperty, value); }
        }

        private static readonly DependencyProperty DetailWidthProperty = DependencyProperty.Register(
            "DetailWidth", typeof(double), typeof(Pict), new PropertyMetadata(420.0));

        public double DetailWidth
        {
            get { return (double)GetValue(DetailWidthProperty); }
            set { SetValue(DetailWidthProperty, value); }
        }

        /// <summary>
        /// A fully opaque picture is dimmed to 0.3 and the details are shown. Any other picture
        /// opacity restores the picture to 1.0 and hides the details.
        /// </summary>
        private void ContentPanel_DoubleTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (this.imgPhoto.Opacity == 1.0)
            {
                this.imgPhoto.Opacity = 0.3;
                this.spDetail.Opacity = 1.0;
            }
            else
            {
                this.imgPhoto.Opacity = 1.0;
                this.spDetail.Opacity = 0.0;
            }
        }

        /// <summary>
        /// Loads every library picture whose file name, album name and date all equal those of p,
        /// in turn, so with several matches the last one stays shown. With no match the image is
        /// left unchanged, but the Exif rows are still rebuilt.
        /// </summary>
        private void SetImage(PictureItems p)
        {
            MediaLibrary ml = new MediaLibrary();
            BitmapImage bi = new BitmapImage();
            ml.Pictures.Where(x => x.Name == p.FileName && x.Album.Name == p.AlbumName && x.Date == p.PictureDate).ToList().ForEach(y =>
            {
                Stream strm = y.GetImage();

                int degree = 0;
                // Maps the Exif orientation to a rotation angle: TopRight gives 90, BottomRight
                // 180 and BottomLeft 270. TopLeft, Undefined and any other value give 0.
                switch (p.ExifInfo.Orientation)
                {
                    case ExifLibrary.ExifOrientation.TopLeft:
                    case ExifLibrary.ExifOrientation.Undefined:
                        degree = 0;
                        break;
                    case ExifLibrary.ExifOrientation.TopRight:
                        degree = 90;
                        break;
                    case ExifLibrary.ExifOrientation.BottomRight:
                        degree = 180;
                        break;
                    case ExifLibrary.ExifOrientation.BottomLeft:
                        degree = 270;
                        break;
                }

                if (0 < degree)
                {
                    // Only Portrait and PortraitUp count as portrait here. PortraitDown and the
                    // landscape values take the else branch, which gives 456 wide by 680 high.
                    if (Orientation == PageOrientation.Portrait || Orientation == PageOrientation.PortraitUp) 
                        PictHeight = PictWidth = 680;
                    else
                    {
                        PictHeight = 680;
                        PictWidth = 456;
                    }
                    CompositeTransform ct = new CompositeTransform();
                    ct.Rotation = degree;


                    bi.SetSource(strm);
                    // Rotating about the centre keeps the picture in place, and the orientation
                    // handler relies on this non-zero origin to know that the picture is rotated.
                    imgPhoto.RenderTransformOrigin = new Point(0.5, 0.5);
                    imgPhoto.RenderTransform = ct;
                    imgPhoto.Source = bi;

                    imgPhoto.UpdateLayout();
                }
                else
                {
                    if (Orientation == PageOrientation.Portrait || Orientation == PageOrientation.PortraitUp)
                    {
                        PictHeight = 680;
                        PictWidth = 456;
                    }
                    else
                    {
                        PictHeight = 456;
                        PictWidth = 680;
                    }

                    bi.SetSource(strm);
                    // Origin (0, 0) and a new identity MatrixTransform replace any rotation left
                    // from an earlier picture. They also mark the picture as unrotated for the
                    // orientation handler.
                    imgPhoto.RenderTransformOrigin = new Point(0.0, 0.0);
                    MatrixTransform mt = new MatrixTransform();
                    imgPhoto.RenderTransform = mt;
                    imgPhoto.Source = bi;
                    imgPhoto.UpdateLayout();
                }
                strm.Close();
            });
            // The library is disposed only after every matching picture has been loaded and its
            // stream closed.
            ml.Dispose();

            // Reusing and clearing the existing collection keeps repeated calls from adding
            // duplicate rows.
            if (TargetExifList == null)
                TargetExifList = new ObservableCollection<ExifList>();
            else
                TargetExifList.Clear();

            // The rows read TargetPict, not p, so TargetPict must already be set. The ToString
            // calls on its ExifInfo members assume those values are not null.
            TargetExifList.Add(new ExifList{ItemName="Artist", ItemValue= TargetPict.ExifInfo.Artist});
            TargetExifList.Add(new ExifList { ItemName = "Copyright", ItemValue = TargetPict.ExifInfo.Copyright });
            TargetExifList.Add(new ExifList { ItemName = "DateTime", ItemValue = TargetPict.ExifInfo.DateTime });
            TargetExifList.Add(new ExifList { ItemName = "Description", ItemValue = TargetPict.ExifInfo.Description });
            TargetExifList.Add(new ExifList { ItemName = "ExposureTime", ItemValue = TargetPict.ExifInfo.ExposureTime.ToString() });
            TargetExifList.Add(new ExifList { ItemName = "FileName", ItemValue = TargetPict.FileName });
            TargetExifList.Add(new ExifList { ItemName = "FileSize", ItemValue = TargetPict.ExifInfo.FileSize.ToString() });
            TargetExifList.Add(new ExifList { ItemName = "Flash", ItemValue = TargetPict.ExifInfo.Flash.ToString() });
            TargetExifList.Add(new ExifList { ItemName = "FNumber", ItemValue = TargetPict.ExifInfo.FNumber.ToString() });
            // refLetter keeps the latitude reference if the longitude reference is empty, so the
            // longitude line can show the latitude's letter.
            string refLetter = "";
            // Only the first character of the reference's text form is kept.
            if (TargetPict.ExifInfo.GpsLatitudeRef.ToString().Length > 0)
                refLetter = TargetPict.ExifInfo.GpsLatitudeRef.ToString().Substring(0, 1);
            // Joins the first three elements of the coordinate and the reference letter with dots.
            // For example, elements 35, 41 and 22 with the letter N give 35.41.22.N. A coordinate
            // with fewer than three elements makes the indexing throw.
            TargetExifList.Add(new ExifList { ItemName = "GpsLatitude", ItemValue = string.Format("{0}.{1}.{2}.{3}",TargetPict.ExifInfo.GpsLatitude[0],TargetPict.ExifInfo.GpsLatitude[1],TargetPict.ExifInfo.GpsLatitude[2],refLetter) });
            if (TargetPict.ExifInfo.GpsLongitudeRef.ToString().Length > 0)
                refLetter = TargetPict.ExifInfo.GpsLongitudeRef.ToString().Substring(0, 1);
            TargetExifList.Add(new ExifList { ItemName = "GpsLongitude", ItemValue = string.Format("{0}.{1}.{2}.{3}", TargetPict.ExifInfo.GpsLongitude[0], TargetPict.ExifInfo.GpsLongitude[1], TargetPict.ExifInfo.GpsLongitude[2], refLetter) });
            TargetExifList.Add(new ExifList { ItemName = "Height", ItemValue = TargetPict.ExifInfo.Height.ToString() });
            TargetExifList.Add(new ExifList { ItemName = "IsColor", ItemValue = TargetPict.ExifInfo.IsColor.ToString() });
            TargetExifList.Add(new ExifList { ItemName = "IsValid", ItemValue = TargetPict.ExifInfo.IsValid.ToString() });
            TargetExifList.Add(new ExifList { ItemName = "LoadTime", ItemValue = TargetPict.ExifInfo.LoadTime.ToString() });
            TargetExifList.Add(new ExifList { ItemName = "Make", ItemValue = TargetPict.ExifInfo.Make });
            TargetExifList.Add(new ExifList { ItemName = "Model", ItemValue = TargetPict.ExifInfo.Model });
            TargetExifList.Add(new ExifList { ItemName = "Orientation", ItemValue = TargetPict.ExifInfo.Orientation.ToString() });
            TargetExifList.Add(new ExifList { ItemName = "ResolutionUnit", ItemValue = TargetPict.ExifInfo.ResolutionUnit.ToString() });
            TargetExifList.Add(new ExifList { ItemName = "Software", ItemValue = TargetPict.ExifInfo.Software });
            TargetExifList.Add(new ExifList { ItemName = "ThumbnailOffset", ItemValue = TargetPict.ExifInfo.ThumbnailOffset.ToString() });
            TargetExifList.Add(new ExifList { ItemName = "ThumbnailSize", ItemValue = TargetPict.ExifInfo.ThumbnailSize.ToString() });
            TargetExifList.Add(new ExifList { ItemName = "UserComment", ItemValue = TargetPict.ExifInfo.UserComment });
            TargetExifList.Add(new ExifList { ItemName = "Width", ItemValue = TargetPict.ExifInfo.Width.ToString() });
            TargetExifList.Add(new ExifList { ItemName = "XResolution", ItemValue = TargetPict.ExifInfo.XResolution.ToString() });
            TargetExifList.Add(new ExifList { ItemName = "YResolution", ItemValue = TargetPict.ExifInfo.YResolution.ToString() });

        }
    }
}
