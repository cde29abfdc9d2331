/*
 * Runs a reverse image search for App.CroppedImage and shows the matches. On initialization the
 * picture is scaled down, encoded as JPEG and posted through IStuService, with retries. The
 * querysign value in the returned URL then drives GetData, which pages through three result
 * sources in a fixed order (exact, then like, then other) and appends new images to ImagesList. A
 * source is dropped once it returns a short or empty page, and GetData then calls itself to move
 * on to the next source. FeachMoreData asks for the next page when the list reaches the bottom,
 * guarded by IsBusy and IsAll. The remaining public methods open a result in the browser or in
 * ShowImagePage.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using Caliburn.Micro;
using System.Linq.Expressions;
using System.Windows.Media.Imaging;
using Stu.Models;
using Stu.Services;
using Microsoft.Phone.Tasks;
using Stu.Utilities;
using System.Text.RegularExpressions;
using Coding4Fun.Toolkit.Controls;

namespace Stu.ViewModels {
    public class ResultPageViewModel : Screen, INotifyPropertyChanged {
        /// <summary>
        /// Number of retries allowed after the first post. tryTimes starts at 0 and a retry happens
        /// while tryTimes &lt; MAX_POST, so up to six posts are made before the user is asked.
        /// </summary>
        const int MAX_POST = 5;
        private readonly INavigationService navigationService;
        private readonly IStuService stuService;

        private BindableCollection<ImageResult> imagesList = new BindableCollection<ImageResult>();
        /// <summary>
        /// Left at its default value, Visibility.Visible, so the progress indicator shows from the
        /// start until a fetch ends or fails.
        /// </summary>
        private Visibility isProgressVisible;
        /// <summary>
        /// Starts Collapsed so that the first scroll to the bottom is allowed to fetch.
        /// </summary>
        private Visibility isBusy = Visibility.Collapsed;

        private string keyword = String.Empty;
        private string sizeText = String.Empty;

        private WriteableBitmap mainimage;

        public ResultPageViewModel(INavigationService navigationService, IStuService stuService) {
            this.navigationService = navigationService;
            this.stuService = stuService;
        }

        protected override async Task OnInitializeAsync(CancellationToken cancellationToken) {
            // The page shows the picture at full size; only the uploaded copy is scaled.
            MainImage = App.CroppedImage;

            using (var ms = new MemoryStream()) {
                var newWidth = App.CroppedImage.PixelWidth;
                var newHeight = App.CroppedImage.PixelHeight;

                // Width is capped at 480 first, and height at 800 only when the width fits.
                // Integer math truncates. For example, 960x1280 becomes 480x640, and 400x1000
                // becomes 320x800. Only one bound is applied, so 960x2000 gives 480x1000.
                if (newWidth > 480) {
                    newWidth = 480;
                    newHeight = newHeight * newWidth / App.CroppedImage.PixelWidth;

                } else if (newHeight > 800) {
                    newHeight = 800;
                    newWidth = newHeight * newWidth / App.CroppedImage.PixelHeight;
                }

                // Reports the uploaded dimensions, not those of MainImage.
                SizeText = newWidth + "x" + newHeight;
                // Quality 80; every retry reuses the stream PostImage is given, so it gets a copy
                // that outlives this block.
                App.CroppedImage.SaveJpeg(ms, newWidth, newHeight, 0, 80);

                // Call image services here
                PostImage(new MemoryStream(ms.ToArray()), 0);
            }
        }

        /// <summary>
        /// Posts the JPEG and handles the reply on the UI thread. A failed post, or a URL without
        /// querysign, is posted again with tryTimes + 1. After the last failed post the user
        /// chooses between starting over and leaving the page.
        /// </summary>
        private void PostImage(MemoryStream ms, int tryTimes) {
            stuService.PostImage(ms, (it, success) => {
                Execute.OnUIThread(() => {
                    if (success) {
                        MainUrl = it;
                        if (!String.IsNullOrEmpty(MainUrl)) {
                            // Get QuerySign
                            var match = Regex.Match(MainUrl, @"[?&]querysign=(?<querysign>[^&]+)", RegexOptions.IgnoreCase);

                            // If querysign is still missing after the last retry, GetData runs
                            // anyway and shows its error, because QuerySign is then empty.
                            if (match.Success) {
                                QuerySign = match.Groups["querysign"].Value;

                                GetData();
                            } else if (tryTimes < MAX_POST)
                                PostImage(ms, ++tryTimes);
                            else
                                GetData();
                        }
                    } else if (tryTimes < MAX_POST)
                        PostImage(ms, ++tryTimes);
                    else {
                        IsProgressVisible = Visibility.Collapsed;
                        var prompt = new MessagePrompt { Title = "提示：", Message = "网络似乎出现了问题,是否重新提交？", IsCancelVisible = true };
                        prompt.Completed += (str, e) => {
                            if (e.PopUpResult == PopUpResult.Ok) {
                                // Accepting the prompt starts a full new cycle of retries with the
                                // same stream.
                                tryTimes = 0;
                                PostImage(ms, tryTimes);
                            } else
                                navigationService.GoBack();
                        };
                        prompt.Show();
                    }
                });
            });
        }

        public BindableCollection<ImageResult> ImagesList {
            get { return imagesList; }
            set {
                imagesList = value;
                NotifyOfPropertyChange(() => ImagesList);
            }
        }


        /// <summary>
        /// Set from every successful post; VisitMainUrl opens it.
        /// </summary>
        public string MainUrl { get; set; }
        public string QuerySign { get; set; }
        public Visibility IsProgressVisible {
            get { return isProgressVisible; }
            set {
                isProgressVisible = value;
                NotifyOfPropertyChange(() => IsProgressVisible);
            }
        }
        public Visibility IsBusy {
            get { return isBusy; }
            set {
                isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        /// <summary>
        /// Next page number per result source; exact and like are incremented only when a
        /// response succeeds, so a retry asks for the same page again.
        /// </summary>
        int pageExact = 0;
        int pageLike = 0;
        /// <summary>
        /// Unlike the other two counters, this one advances on every response, whether or not it
        /// succeeded.
        /// </summary>
        int pageOther = 0;

        /// <summary>
        /// Each flag is set once its source returns a short or empty page, and nothing here clears
        /// it. When all three are set, GetData returns false.
        /// </summary>
        bool emptyExact = false;
        bool emptyLike = false;
        bool emptyOther = false;

        /// <summary>
        /// Made visible once the other source is exhausted or GetData refuses to run. While
        /// visible, FeachMoreData does nothing.
        /// </summary>
        Visibility isAll = Visibility.Collapsed;
        public Visibility IsAll {
            get { return isAll; }
            set {
                isAll = value;
                NotifyOfPropertyChange(() => IsAll);
            }
        }

        public string Keyword {
            // The getter wraps the raw keyword in a fixed label, so binding shows the label and
            // never the bare value.
            get { return String.Format("识图猜测: \"{0}\"", keyword); }
            set {
                keyword = value;
                NotifyOfPropertyChange(() => Keyword);
            }
        }

        public WriteableBitmap MainImage {
            get {
                return mainimage;
            }
            set {
                mainimage = value;
                NotifyOfPropertyChange(() => MainImage);
            }
        }

        public string SizeText {
            get { return sizeText; }
            set {
                sizeText = value;
                NotifyOfPropertyChange(() => SizeText);
            }
        }

        public void GoToBrowserPage(string url) {
            if (String.IsNullOrEmpty(url)) {
                MessageBox.Show("无效链接");
                return;
            }
            new WebBrowserTask { Uri = new Uri(url) }.Show();
        }

        public void VisitMainUrl() {
            GoToBrowserPage(MainUrl);
        }

        /// <summary>
        /// Gives results that have a blank source title a fixed link text, so every item has
        /// something to tap.
        /// </summary>
        private void CheckImage(ImageResult img) {
            if (String.IsNullOrWhiteSpace(img.fromPageTitleEnc))
                img.fromPageTitleEnc = "点击查看";
        }

        /// <summary>
        /// Requests one page from the first source not yet marked empty. It returns true once a
        /// request is started, and false with indicators cleared when QuerySign is missing or every
        /// source is exhausted. Callbacks that mark a source empty call GetData again, so a short
        /// page immediately chains into the next source.
        /// </summary>
        private bool GetData() {
            if (String.IsNullOrEmpty(QuerySign)) {
                MessageBox.Show("网络出现错误");
                IsProgressVisible = Visibility.Collapsed;
                return false;
            }

            if (emptyExact && emptyLike && emptyOther) {
                IsProgressVisible = Visibility.Collapsed;
                IsBusy = Visibility.Collapsed;
                return false;
            }

            if (!emptyExact) {
                // pageExact advances only on success. A failed call with no data returns without
                // marking the source empty, so the next scroll asks for the same page again.
                stuService.GetExactData(pageExact, QuerySign, (data, success) => {
                    if (success)
                        pageExact++;

                    if (data != null && data.data != null && data.data.Count > 0) {
                        // pageExact is 1 here only on the first successful exact page, so the
                        // keyword is taken once.
                        if (pageExact == 1)
                            Keyword = data.keyword;

                        // The query is deferred, so each All check re-reads the list, including
                        // items added earlier in this loop. Duplicates are caught only within the
                        // last PageSize entries.
                        var lastItems = ImagesList.Reverse().Take(stuService.PageSize);
                        foreach (var item in data.data) {
                            // Results with an empty width or a width of "0" are dropped.
                            if (!String.IsNullOrEmpty(item.width) && item.width != "0" && lastItems.All(it => it.objId != item.objId)) {
                                CheckImage(item);
                                ImagesList.Add(item);
                            }
                        }

                        // A page with fewer than PageSize items means no more exact results. For
                        // example, with PageSize 30, a page of 12 items moves on to the like
                        // source.
                        if (data.data.Count < stuService.PageSize) {
                            emptyExact = true;
                            GetData();
                        } else {
                            IsProgressVisible = Visibility.Collapsed;
                            IsBusy = Visibility.Collapsed;
                        }
                    } else {
                        if (!success) {
                            MessageBox.Show("网络连接失败");
                            IsProgressVisible = Visibility.Collapsed;
                            IsBusy = Visibility.Collapsed;
                            return;
                        }

                        emptyExact = true;
                        GetData();
                    }
                });

            } else if (!emptyLike) {
                // Same flow as the exact source, except that a short page with success false still
                // shows the failure message and moves on.
                stuService.GeLikeData(pageLike, QuerySign, (data, success) => {
                    if (success)
                        pageLike++;

                    if (data != null && data.data != null && data.data.Count > 0) {
                        var lastItems = ImagesList.Reverse().Take(stuService.PageSize);
                        foreach (var item in data.data)
                            if (!String.IsNullOrEmpty(item.width) && item.width != "0" && lastItems.All(it => it.objId != item.objId)) {
                                CheckImage(item);
                                ImagesList.Add(item);
                            }

                        if (data.data.Count < stuService.PageSize) {
                            if (!success)
                                MessageBox.Show("网络连接失败");

                            emptyLike = true;
                            GetData();

                        } else {
                            IsProgressVisible = Visibility.Collapsed;
                            IsBusy = Visibility.Collapsed;
                        }

                    } else {
                        if (!success) {
                            MessageBox.Show("网络连接失败");
                            IsProgressVisible = Visibility.Collapsed;
                            IsBusy = Visibility.Collapsed;
                            return;
                        }

                        emptyLike = true;
                        GetData();
                    }
                });

            } else if (!emptyOther) {
                // The last source. It never chains further. It sets IsAll when exhausted and
                // always clears both indicators when its response arrives.
                stuService.GeOtherData(pageOther, QuerySign, (data, success) => {
                    pageOther++;
                    if (data != null && data.data != null && data.data.Count > 0) {
                        var lastItems = ImagesList.Reverse().Take(stuService.PageSize);
                        foreach (var item in data.data)
                            if (!String.IsNullOrEmpty(item.width) && item.width != "0" && lastItems.All(it => it.objId != item.objId)) {
                                CheckImage(item);
                                ImagesList.Add(item);
                            }

                        if (data.data.Count < stuService.PageSize) {
                            emptyOther = true;
                            IsAll = Visibility.Visible;
                        }

                    } else {
                        if (!success)
                            MessageBox.Show("网络连接失败");

                        emptyOther = true;
                        IsAll = Visibility.Visible;
                    }

                    IsBusy = Visibility.Collapsed;
                    IsProgressVisible = Visibility.Collapsed;
                });
            }
            return true;
        }

        /// <summary>
        /// Called from the view with the list control. It fetches only when no fetch is running,
        /// results remain, and the inner ScrollViewer is within one pixel of its bottom.
        /// </summary>
        public void FeachMoreData(FrameworkElement list) {
            if (IsBusy == Visibility.Visible || IsAll == Visibility.Visible)
                return;

            var scrollViewer = list.FindChildOfType<ScrollViewer>();
            if (scrollViewer != null && Math.Abs(Convert.ToDecimal(scrollViewer.VerticalOffset - scrollViewer.ScrollableHeight)) < 1) {
                IsBusy = Visibility.Visible;
                // A false result means nothing is left to fetch, so the end state is shown right
                // away.
                if (!GetData()) {
                    IsAll = Visibility.Visible;
                    IsBusy = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Loads a result's thumbnail into the Image that raised the action. An Image that already
        /// has a Source is skipped.
        /// </summary>
        public void SetImage(ActionExecutionContext ctx, ImageResult image) {
            var imageUI = (Image)ctx.Source;
            if (imageUI.Source != null)
                return;

            try {
                stuService.GetImage(image.thumbURL, (data, success) => {
                    if (success) {
                        var bi = new BitmapImage();
                        bi.SetSource(data);

                        imageUI.Source = bi;
                        return;
                    }
                    // A failed download, or an exception while starting it, shows the bundled
                    // /Background.png instead.
                    imageUI.Source = new BitmapImage { UriSource = new Uri("/Background.png", UriKind.Relative) };

                });
            } catch (Exception) {
                imageUI.Source = new BitmapImage { UriSource = new Uri("/Background.png", UriKind.Relative) };
            }
        }

        /// <summary>
        /// Passes the three URLs of the result to ShowImagePage as navigation parameters.
        /// </summary>
        public void CheckPicture(ImageResult source) {
            navigationService.UriFor<ShowImagePageViewModel>()
                .WithParam(x => x.ThumbURL, source.thumbURL)
                .WithParam(x => x.ObjURL, source.objURL)
                .WithParam(x => x.LargeTnImageUrl, source.largeTnImageUrl)
                .Navigate();
        }

        public void VisitWeb(ImageResult source) {
            GoToBrowserPage(source.fromURLEnc);
        }
    }
}
