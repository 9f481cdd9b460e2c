/*
 * Holds the view model for one geotagged picture in the selectable list, plus a simple name/value
 * pair class. Every property setter raises PropertyChanged so bound thumbnails, opacities and
 * labels update. Most setters skip the event when the value is unchanged, while Lat and Lon raise
 * it on every set. Setting ExifInfo derives signed decimal Lat and Lon from the EXIF GPS fields.
 * Checked, ImageOpacity and CheckImgOpacity together carry the selection state that MainPage
 * toggles.
 */
using System;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Device.Location;
using ExifLibrary;
using System.ComponentModel;

namespace PictureMap
{
    public class PictureItems : INotifyPropertyChanged
    {
        /// <summary>
        /// MainPage matches items by this name when a thumbnail is tapped.
        /// </summary>
        private string _filename;
        public string FileName
        {
            get
            {
                return _filename;
            }
            set
            {
                // Strings compare by value, so assigning an equal name raises no event.
                if (_filename != value)
                {
                    _filename = value;
                    NotifyPropertyChanged("FileName");
                }
            }
        }
        private string _albumname;
        public string AlbumName
        {
            get
            {
                return _albumname;
            }
            set
            {
                if (_albumname != value)
                {
                    _albumname = value;
                    NotifyPropertyChanged("AlbumName");
                }
            }
        }

        private DateTime _picturedate;
        public DateTime PictureDate
        {
            get
            {
                return _picturedate;
            }
            set
            {
                if (_picturedate != value)
                {
                    _picturedate = value;
                    NotifyPropertyChanged("PictureDate");
                }
            }
        }
        private string _mapaddress = "";
        public string MapAddress
        {
            get
            {
                return _mapaddress;
            }
            set
            {
                if (_mapaddress != value)
                {
                    _mapaddress = value;
                    NotifyPropertyChanged("MapAddress");
                }
            }
        }

        private ExifLibrary.JpegInfo _exifinfo;
        public ExifLibrary.JpegInfo ExifInfo
        {
            get
            {
                return _exifinfo;
            }
            set
            {
                // This is a reference comparison, so assigning the same JpegInfo again skips the
                // recalculation; the new value must be non-null because its GPS arrays are read at
                // once.
                if (_exifinfo != value)
                {
                    _exifinfo = value;
                    var lat = _exifinfo.GpsLatitude;
                    var lon = _exifinfo.GpsLongitude;
                    // Each coordinate is degrees + minutes/60 + seconds/3600, negated unless the
                    // ref's text contains N (or E). For example, 35, 30 and 0 with a ref
                    // containing N give 35.5, otherwise -35.5. When all latitude parts are zero,
                    // Lat and Lon keep their earlier values, which are 0 on a new item.
                    if (lat[0] + lat[1] + lat[2] != 0)
                    {
                        Lat = (lat[0] + lat[1] / 60 + lat[2] / 60 / 60) * (_exifinfo.GpsLatitudeRef.ToString().IndexOf("N") >= 0 ? 1 : -1);
                        Lon = (lon[0] + lon[1] / 60 + lon[2] / 60 / 60) * (_exifinfo.GpsLongitudeRef.ToString().IndexOf("E") >= 0 ? 1 : -1);
                    }
                    NotifyPropertyChanged("ExifInfo");
                }
            }
        }
        private double _lat;
        public double Lat
        {
            get
            {
                return _lat;
            }
            set
            {
                // Lat and Lon notify on every assignment, even of the same value; ExifInfo assigns
                // both together.
                _lat = value;
                NotifyPropertyChanged("Lat");
            }
        }

        private double _lon;
        public double Lon
        {
            get
            {
                return _lon;
            }
            set
            {
                _lon = value;
                NotifyPropertyChanged("Lon");
            }
        }
        /// <summary>
        /// This is the selection flag MainPage counts against max_select_count; it is changed
        /// together with ImageOpacity (0.5 checked, 1 unchecked) and CheckImgOpacity (1 checked, 0
        /// unchecked).
        /// </summary>
        private bool _checked;
        public bool Checked
        {
            get
            {
                return _checked;
            }
            set
            {
                if (_checked != value)
                {
                    _checked = value;
                    NotifyPropertyChanged("Checked");
                }
            }
        }
        /// <summary>
        /// Defaults of 1 here and 0 for CheckImgOpacity match the unchecked state, so new items
        /// start unselected.
        /// </summary>
        private double _imageopacity = 1;
        public double ImageOpacity
        {
            get
            {
                return _imageopacity;
            }
            set
            {
                if (_imageopacity != value)
                {
                    _imageopacity = value;
                    NotifyPropertyChanged("ImageOpacity");
                }
            }
        }
        private double _checkimgopacity = 0;

        public double CheckImgOpacity
        {
            get
            {
                return _checkimgopacity;
            }
            set
            {
                if (_checkimgopacity != value)
                {
                    _checkimgopacity = value;
                    NotifyPropertyChanged("CheckImgOpacity");
                }
            }
        }
        //conform INotifyPropertyChanged.PropertyChanged event
        public event PropertyChangedEventHandler PropertyChanged;

        // Utility function for propagating events
        public void NotifyPropertyChanged(String propertyName)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// A bindable name/value pair whose two setters notify only on a real change.
    /// </summary>
    public class ExifList : INotifyPropertyChanged
    {
        private string _itemname;
        public string ItemName
        {
            get
            {
                return _itemname;
            }
            set
            {
                if (_itemname != value)
                {
                    _itemname = value;
                    NotifyPropertyChanged("ItemName");
                }
            }
        }

        private string _itemvalue;
        public string ItemValue
        {
            get
            {
                return _itemvalue;
            }
            set
            {
                if (_itemvalue != value)
                {
                    _itemvalue = value;
                    NotifyPropertyChanged("ItemValue");
                }
            }
        }

        //conform INotifyPropertyChanged.PropertyChanged event
        public event PropertyChangedEventHandler PropertyChanged;

        // Utility function for propagating events
        public void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

}
