/*
 * Provides a thin static wrapper over the app's isolated storage. One part is a key/value settings
 * dictionary used to pass data between pages, the other the per-app file store for streams and
 * JPEG images. Both stores are opened once, in static field initialisers, and shared by every
 * method. Every method catches all exceptions, so failures show up only as false, null or no
 * effect, and callers must check results.
 */
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows.Media.Imaging;
using System;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Resources;


namespace PictureMap
{
    public class Storage
    {
        static IsolatedStorageSettings isolateStore = IsolatedStorageSettings.ApplicationSettings;
        static IsolatedStorageFile isolateStoreFile = IsolatedStorageFile.GetUserStoreForApplication();
        #region "isolateStore functions"
        /// <summary>
        /// Also returns false when the lookup itself fails.
        /// </summary>
        public static bool IsExistsKey(string key)
        {
            bool exists = false;
            try
            {
                exists = isolateStore.Contains(key);
            }
            catch (Exception) { }
            return exists;
        }

        /// <summary>
        /// Returns null both when the key is absent and when reading fails, so a stored null cannot
        /// be told apart from a missing key.
        /// </summary>
        public static object Read(string key)
        {
            object obj = null;
            try
            {
                if (isolateStore.Contains(key))
                {
                    obj = isolateStore[key];
                }
            }
            catch (Exception) { }
            return obj;
        }

        /// <summary>
        /// Adds or replaces the value under key. The settings dictionary is not saved here, so the
        /// value reaches disk only when the settings are saved elsewhere or when the app exits.
        /// </summary>
        public static void Write(string key, object value)
        {
            try
            {
                if (isolateStore.Contains(key))
                {
                    isolateStore[key] = value;
                }
                else
                {
                    isolateStore.Add(key, value);
                }
            }
            catch (Exception) { }
        }

        public static void Remove(string key)
        {
            try
            {
                if (isolateStore.Contains(key))
                {
                    isolateStore.Remove(key);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Removes every key in the settings dictionary.
        /// </summary>
        public static void Clear()
        {
            try
            {
                isolateStore.Clear();
            }
            catch (Exception) { }
        }
        #endregion

        #region "isolate stored file functions"
        public static bool IsExistsFile(string filename)
        {
            bool exists = false;

            try
            {
                exists = isolateStoreFile.FileExists(filename);
            }
            catch (Exception) { }
            return exists;
        }
        /// <summary>
        /// 指定したファイル名のファイルストリームを取得する
        /// </summary>
        /// <param name="fname">ファイル名</param>
        /// <param name="fmode">ファイルモード</param>
        /// <param name="accesstype">アクセスタイプ</param>
        /// <returns>ファイルストリーム</returns>
        public static IsolatedStorageFileStream GetFileStream(string fname, FileMode fmode = FileMode.Open, FileAccess accesstype = FileAccess.Read)
        {
            IsolatedStorageFileStream fileStream = null;

            try
            {
                //実行できるのは開く,新規で作る
                if (fmode == FileMode.Open || fmode == FileMode.OpenOrCreate)
                {
                    // Any other mode, such as Create or Append, returns null without touching the
                    // store; the caller owns and must dispose the returned stream.
                    fileStream = isolateStoreFile.OpenFile(fname, fmode, accesstype);
                }
            }
            catch (Exception) { }
            return fileStream;
        }

        /// <summary>
        /// 指定したファイル名のビットマップイメージを戻す
        /// </summary>
        /// <param name="fname">ファイル名</param>
        /// <param name="fmode">ファイルモード</param>
        /// <param name="accesstype">アクセスタイプ</param>
        /// <returns>ビットマップイメージ</returns>
        public static BitmapImage GetBitmapImage(string fname, FileMode fmode = FileMode.Open, FileAccess accesstype = FileAccess.Read)
        {
            BitmapImage btmimg = null;

            try
            {
                // The image is constructed before the stream is opened, so if opening or SetSource
                // fails the caller still gets this image without a source rather than null.
                btmimg = new BitmapImage();
                using (var fileStream = Storage.GetFileStream(fname, fmode, accesstype))
                    btmimg.SetSource(fileStream);
            }
            catch (Exception) { }
            return btmimg;
        }

        private static IsolatedStorageFileStream CreateFileStream(string fname)
        {
            IsolatedStorageFileStream fileStream = null;
            try
            {
                // FileMode.Create replaces an existing file of the same name with an empty one.
                fileStream = new IsolatedStorageFileStream(fname, FileMode.Create, isolateStoreFile);
            }
            catch (Exception) { }
            return fileStream;
        }

        /// <summary>
        /// ビットマップイメージをjpgファイルへ保存する
        /// </summary>
        /// <param name="fname">ファイル名</param>
        /// <param name="btmimage">ビットマップイメージ</param>
        /// <param name="quality">品質(0-100)</param>
        public static void SaveJpeg(string fname, BitmapImage btmimage, int width, int height, int orientation, int quality)
        {
            try
            {
                var writeableBitmap = new WriteableBitmap(btmimage);
                // A failure to create the file leaves fileStream null and writes nothing; width,
                // height, orientation and quality pass straight through to
                // WriteableBitmap.SaveJpeg.
                var fileStream = CreateFileStream(fname);
                if (fileStream != null)
                {
                    // The stream is closed whether SaveJpeg succeeds or throws.
                    using (fileStream)
                        writeableBitmap.SaveJpeg(fileStream, width, height, orientation, quality);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// ファイルを削除する
        /// </summary>
        /// <param name="fname"></param>
        public static void DeleteFile(string fname)
        {
            try
            {
                // A null name is skipped; deleting a missing file throws inside the store and is
                // ignored.
                if (fname != null)
                {
                    isolateStoreFile.DeleteFile(fname);
                }
            }
            catch (Exception) { }
        }
        #endregion
    }
}
