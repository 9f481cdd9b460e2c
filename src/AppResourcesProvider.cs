/*
 * Declares an empty resource provider class with only a parameterless constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
 
namespace PictureMap
{
    public class AppResourcesProvider
    {
        public AppResourcesProvider() { 
        }
    }
}
