using System.Collections.Generic;

namespace Stu.Models {
    /// <summary>One result of the image search, named as the server's JSON names its fields.</summary>
    public class ImageResult {
        public string objId { get; set; }
        public string width { get; set; }
        public string thumbURL { get; set; }
        public string objURL { get; set; }
        public string largeTnImageUrl { get; set; }
        public string fromURLEnc { get; set; }
        public string fromPageTitleEnc { get; set; }
    }

    /// <summary>One page of results with the server's keyword guess.</summary>
    public class ImageResultPage {
        public string keyword { get; set; }
        public List<ImageResult> data { get; set; }
    }
}
