// Stand-in for the camera maker's image library, which can't be had here. Only the two members
// that CameraControl calls: saving a bitmap as JPEG, and the short form of a path.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace commonbmptrasf {

    public class bmpgeotrasf {

        /// <summary>
        /// Saves the bitmap as JPEG. It goes through a FileStream so that the path is opened by the
        /// framework's file code rather than by the image codec.
        /// </summary>
        public static void saveimageprocess(Bitmap bmp, string path) {
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write)) {
                bmp.Save(fs, ImageFormat.Jpeg);
            }
        }
    }

    public class utility {

        /// <summary>
        /// Returns the short form of a path. File systems without short names keep the path as it
        /// is.
        /// </summary>
        public static string GetShortPath2(string path) {
            return path;
        }
    }
}
