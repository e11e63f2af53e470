/*
 * Reads each requested key as an embedded icon resource, named by this class's namespace plus the
 * key, and returns the icons as bitmaps keyed by the requested name.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace DRARIVEL.Acctg.MIPSMO.Icons
{
    /// <summary>
    /// Loads the toolbar icons embedded in this assembly under DRARIVEL.Acctg.MIPSMO.Icons.
    /// </summary>
    public static class ImagesLoader
    {
        public static Dictionary<string, Image> LoadImages(List<string> imageKeys)
        {
            var images = new Dictionary<string, Image>();
            var assembly = typeof(ImagesLoader).Assembly;
            foreach (var key in imageKeys)
            {
                // A key with no matching resource gives a null stream and is left out, so the
                // result can hold fewer entries than keys were requested.
                using (Stream stream = assembly.GetManifestResourceStream(typeof(ImagesLoader).Namespace + "." + key))
                {
                    if (stream != null)
                    {
                        // A repeated key just overwrites its earlier entry.
                        images[key] = new Icon(stream).ToBitmap();
                    }
                }
            }
            return images;
        }
    }
}
