/*
 * Shows one search result at full size and lets the user save it or search with it again.
 * Initialization downloads ObjURL (passed in by the result page) with a Referer header for its
 * host. The download is accepted only when the response content type starts with "image".
 * Otherwise it falls back to LargeTnImageUrl and then ThumbURL through IStuService. CanSaveImage
 * and CanSearch enable their actions only when an image is set and the progress indicator is
 * collapsed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using Caliburn.Micro;
using Microsoft.Xna.Framework.Media;
using System.IO;
using System.Net;
using Stu.Services;
using Coding4Fun.Toolkit.Controls;

namespace Stu.ViewModels {
    public class ShowImagePageViewModel : Screen {
        private readonly INavigationService navigationService;
        private BitmapImage bi;
        private readonly IStuService stuService;

        private BitmapImage mainImage;
        private bool saveAgain = false;
        private Visibility isProgressVisible;
        public ShowImagePageViewModel(INavigationService navigationService, IStuService stuService) {
            this.navigationService = navigationService;
            this.stuService = stuService;
        }

        private void ShowToast(string info) {
            new ToastPrompt { Message = info }.Show();
        }

        protected override async Task OnInitializeAsync(CancellationToken cancellationToken) {
            IsProgressVisible = Visibility.Visible;

            // A missing or malformed ObjURL throws here. The outer catch then reports the failure
            // and navigates back.
            var uri = new Uri(ObjURL);

            bi = new BitmapImage();

            try {
                var wc = new WebClient();
                // Some image hosts serve files only when the Referer header names their own site.
                wc.Headers[HttpRequestHeader.Referer] = "http://" + uri.Host;
                wc.OpenReadAsync(uri);

                Boolean success = false;

                wc.OpenReadCompleted += (s, e) => {

                    try {
                        // The Content-Type check rejects responses such as HTML error pages that
                        // are not images.
                        if (e.Result != null && wc.ResponseHeaders != null && wc.ResponseHeaders[HttpRequestHeader.ContentType].StartsWith("image")) {
                            bi.SetSource(e.Result);

                            MainImage = bi;
                            success = true;
                            IsProgressVisible = Visibility.Collapsed;
                        } else
                            throw new Exception("No result");
                    } catch {
                        // A toast reports the failure; the finally block below still tries the
                        // fallbacks.
                        ShowToast("原图已被删或者网络连接失败");
                    } finally {
                        // The fallback calls are asynchronous, so success is usually still false
                        // when the next fallback is checked, and both may be requested; the small
                        // thumbnail is shown only if the large one has not arrived first.
                        try {
                            if (!success && !String.IsNullOrEmpty(LargeTnImageUrl))
                                stuService.GetImage(LargeTnImageUrl, (data, s2) => {
                                    if (s2) {
                                        bi.SetSource(data);

                                        MainImage = bi;
                                        success = true;
                                        IsProgressVisible = Visibility.Collapsed;
                                    } else
                                        throw new Exception("No result");
                                });
                        } catch { } finally {
                            try {
                                if (!success && !String.IsNullOrEmpty(ThumbURL))
                                    stuService.GetImage(ThumbURL, (data2, s3) => {
                                        if (s3 && !success) {
                                            bi.SetSource(data2);

                                            MainImage = bi;
                                            success = true;
                                        }
                                    });
                            } catch { } finally {
                                // Collapses progress as soon as fallbacks are requested; saving and
                                // searching wait for an image as well.
                                IsProgressVisible = Visibility.Collapsed;
                            }
                        }
                    }
                };
            } catch {
                IsProgressVisible = Visibility.Collapsed;
                MessageBox.Show("图片加载失败，请重试");
                navigationService.GoBack();
            }
        }

        public string ObjURL { get; set; }
        public string LargeTnImageUrl { get; set; }
        public string ThumbURL { get; set; }

        /// <summary>
        /// CanSaveImage and CanSearch depend on this value, so they are refreshed too.
        /// Caliburn.Micro reads these Can properties to enable the matching actions.
        /// </summary>
        public BitmapImage MainImage {
            get { return mainImage; }
            set {
                mainImage = value;

                NotifyOfPropertyChange(() => MainImage);
                NotifyOfPropertyChange(() => CanSaveImage);
                NotifyOfPropertyChange(() => CanSearch);
            }
        }

        /// <summary>
        /// The setter also refreshes CanSaveImage and CanSearch, which depend on this value.
        /// </summary>
        public Visibility IsProgressVisible {
            get { return isProgressVisible; }
            set {
                isProgressVisible = value;
                NotifyOfPropertyChange(() => IsProgressVisible);
                NotifyOfPropertyChange(() => CanSaveImage);
                NotifyOfPropertyChange(() => CanSearch);
            }
        }

        /// <summary>
        /// Re-encodes the shown image as JPEG at quality 100 and saves it to the phone's media
        /// library. The picture is named after the last path segment of ObjURL, for example
        /// "cat.jpg" from ".../img/cat.jpg". The page then returns to the results.
        /// </summary>
        private void SaveToLibarary() {
            using (MediaLibrary library = new MediaLibrary()) {
                var wbitmap = new WriteableBitmap(MainImage);

                using (var stream = new MemoryStream()) {
                    wbitmap.SaveJpeg(stream, wbitmap.PixelWidth, wbitmap.PixelHeight, 0, 100);
                    stream.Seek(0, SeekOrigin.Begin);

                    library.SavePicture(ObjURL.Split('/').Last(), stream);
                }
            }
            IsProgressVisible = Visibility.Collapsed;
            MessageBox.Show("成功保存到手机相册");
            navigationService.GoBack();
        }

        /// <summary>
        /// True only once an image is set and loading has finished.
        /// </summary>
        public bool CanSaveImage {
            get {
                return IsProgressVisible == Visibility.Collapsed && MainImage != null;
            }
        }

        public bool CanSearch {
            get {
                return IsProgressVisible == Visibility.Collapsed && MainImage != null;
            }
        }

        public void SaveImage() {
            SaveToLibarary();
        }

        public void Search() {
            // Copies the shown image into App.MainImage for the crop page, which starts a new
            // search.
            App.MainImage = new WriteableBitmap(MainImage);
            navigationService.UriFor<CropPageViewModel>().Navigate();
        }
    }
}
