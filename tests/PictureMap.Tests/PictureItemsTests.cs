/*
 * Checks that photos read by ExifReader and wrapped in PictureItems come out as the app uses them:
 * signed coordinates, orientation, camera details, frame size and thumbnail place. Every fact but
 * the last loads a JPEG from the test data folder through one helper, so they share one path from
 * stream to JpegInfo to PictureItems. Later facts also cover the settings serializer and streams
 * that are not whole JPEGs.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using ExifLibrary;
using Xunit;

namespace PictureMap.Tests
{
    public class PictureItemsTests
    {
        // As MainPage.DoWork joins them: the photo's EXIF is read and handed to a PictureItems.
        private static PictureItems Load(string name)
        {
            // ExifReader reads everything in its constructor, so the stream can be disposed as
            // soon as info is taken.
            using (var stream = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "data", name)))
                return new PictureItems { FileName = name, ExifInfo = new ExifReader(stream).info };
        }

        // DoWork lists a photo only when this sum is not zero.
        private static bool HasGps(JpegInfo info)
        {
            // Degrees, minutes and seconds are summed without the hemisphere, so a southern or
            // western photo still counts; only all-zero GPS data is skipped.
            return info.GpsLatitude[0] + info.GpsLatitude[1] + info.GpsLatitude[2] != 0;
        }

        [Fact]
        public void GeotaggedPhotoIsListedAtItsPlaceAndTurnedAsItWasTaken()
        {
            var item = Load("north_east_ii.jpg");

            Assert.True(HasGps(item.ExifInfo));
            // The third argument rounds both values to six decimal places before comparing.
            Assert.Equal(35.51, item.Lat, 6);
            Assert.Equal(139.7, item.Lon, 6);
            Assert.Equal(ExifOrientation.TopRight, item.ExifInfo.Orientation);
        }

        [Fact]
        public void PhotoDetailsAreReadForThePictPage()
        {
            var info = Load("north_east_ii.jpg").ExifInfo;

            Assert.True(info.IsValid);
            Assert.Equal("PictureMapTest", info.Make);
            Assert.Equal("II", info.Model);
            Assert.Equal("2026:12:13 10:20:30", info.DateTime);
            Assert.Equal("tokyo", info.UserComment);
            Assert.Equal(0.004, info.ExposureTime, 6);
            Assert.Equal(2.8, info.FNumber, 6);
            Assert.Equal(16, info.Width);
            Assert.Equal(12, info.Height);
            Assert.True(info.IsColor);
            Assert.Equal(1029, info.FileSize);
            // Counted from the start of the TIFF header inside the EXIF segment, not from the
            // start of the file.
            Assert.Equal(514, info.ThumbnailOffset);
            Assert.Equal(159, info.ThumbnailSize);
        }

        [Fact]
        public void SouthAndWestAreNegativeInMotorolaByteOrder()
        {
            var item = Load("south_west_mm.jpg");

            Assert.Equal("MM", item.ExifInfo.Model);
            // The stored rationals are unsigned, so these negative values must come from the South
            // and West references.
            Assert.Equal(-33.87, item.Lat, 6);
            Assert.Equal(-151.21, item.Lon, 6);
            Assert.Equal(ExifOrientation.BottomLeft, item.ExifInfo.Orientation);
        }

        [Fact]
        public void PhotoWithoutGpsIsSkippedAndKeepsZeroCoordinates()
        {
            var item = Load("no_gps.jpg");

            Assert.False(HasGps(item.ExifInfo));
            Assert.Equal(0, item.Lat);
            Assert.Equal(0, item.Lon);
            Assert.False(item.ExifInfo.IsColor);
        }

        [Fact]
        public void SelectedPicturesSurviveTheSettingsSerializer()
        {
            // The phone's settings store MySelectedPictures with a data contract serializer;
            // no_gps.jpg carries a mirrored orientation, which has no ExifOrientation member.
            var selected = new ObservableCollection<PictureItems> { Load("south_west_mm.jpg"), Load("no_gps.jpg") };
            var serializer = new DataContractSerializer(selected.GetType());
            var stored = new MemoryStream();
            serializer.WriteObject(stored, selected);
            stored.Position = 0;
            var read = (ObservableCollection<PictureItems>)serializer.ReadObject(stored);

            Assert.Equal(-33.87, read[0].Lat, 6);
            // The reader left this orientation at Undefined, a named member, so the serializer can
            // write and read it back.
            Assert.Equal(ExifOrientation.Undefined, read[1].ExifInfo.Orientation);
        }

        [Fact]
        public void StreamThatIsNotAWholeJpegDoesNotThrow()
        {
            // The first byte is not 0xFF, so ReadSegments returns before IsValid is set.
            var text = new ExifReader(new MemoryStream(Encoding.UTF8.GetBytes("not a photo"))).info;
            Assert.False(text.IsValid);
            Assert.False(HasGps(text));

            // A JPEG whose EXIF points its first directory past the end of the segment.
            byte[] broken = { 0xFF, 0xD8, 0xFF, 0xE1, 0, 16, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0,
                              (byte)'I', (byte)'I', 42, 0, 0xFF, 0xFF, 0, 0 };
            // APP1 length 16 leaves 14 bytes, 8 of them TIFF; the little-endian first-directory
            // offset reads as 65535, reading there runs past the array and throws, and the
            // constructor swallows it after IsValid was already set.
            var info = new ExifReader(new MemoryStream(broken)).info;
            Assert.True(info.IsValid);
            Assert.False(HasGps(info));
        }
    }
}
