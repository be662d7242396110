/*
 * Builds a WPF image from a file name. By default it turns the name into a pack URI inside the
 * running assembly, using that assembly's simple name.
 */
using System.Reflection;
using System.Windows.Media;

namespace ZenlaLix.ConnectWin.GUI.Helpers
{

    public static class BitmapHelper
    {
        public static ImageSource GetLocalImage(string filename, bool appendPackURI = true)
        {
            var converter = new ImageSourceConverter();
            
            var possiblePath = appendPackURI 
                ? $"pack://application:,,,/{Assembly.GetExecutingAssembly().FullName.Split(',')[0]};component/" + filename
                : filename;

            return converter.ConvertFromString(possiblePath) as ImageSource;
        }
    }
}
