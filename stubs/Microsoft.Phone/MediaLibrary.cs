// Stand-in for the phone's XNA MediaLibrary: the picture library is the user's Pictures folder.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Media {
    public class MediaLibrary : IDisposable {
        public void SavePicture(string name, Stream source) {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), name);
            using (var file = File.Create(path))
                source.CopyTo(file);
        }

        public void Dispose() {
        }
    }
}
