using System;
using System.IO;
using Stu.Models;

namespace Stu.Services {
    /// <summary>The image search server: upload a picture, then page through its results.</summary>
    public interface IStuService {
        /// <summary>Results asked for in one page.</summary>
        int PageSize { get; }

        /// <summary>Uploads the JPEG; the callback gets the result page's URL, which carries querysign.</summary>
        void PostImage(MemoryStream stream, Action<string, bool> callback);

        void GetExactData(int page, string querySign, Action<ImageResultPage, bool> callback);
        void GeLikeData(int page, string querySign, Action<ImageResultPage, bool> callback);
        void GeOtherData(int page, string querySign, Action<ImageResultPage, bool> callback);

        void GetImage(string url, Action<Stream, bool> callback);
    }
}
