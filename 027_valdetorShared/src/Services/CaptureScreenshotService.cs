/*
 * Captures page elements as base64 image data URLs through browser script functions, and shrinks
 * such images on the server. The dashboard and element capture pairs differ only in the script
 * function they call and in the default size. Each ElementReference overload forwards the element
 * id to its string overload. Every capture replaces the shared TokenSource first, so starting a
 * new capture cancels one still waiting on the browser, and Dispose cancels whatever is pending.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace valdetor.Shared.Services
{
    public class CaptureScreenshotService : IDisposable
    {
        private readonly IJSRuntime JSRuntime;
        /// <summary>
        /// Belongs to the most recent capture only: it is cancelled and replaced at the start of
        /// each capture, and cancelled again on Dispose.
        /// </summary>
        private CancellationTokenSource TokenSource;

        public CaptureScreenshotService(IJSRuntime jSRuntime)
        {
            this.JSRuntime = jSRuntime;
            TokenSource = new CancellationTokenSource();
        }

        public void Dispose()
        {
            TokenSource?.Cancel();
            TokenSource?.Dispose();
        }

        public async ValueTask<string> GetDashboardAsBase64Image(ElementReference elementReference, int? size = 1280)
        {
            // An element reference without an id yields an empty string without calling the
            // browser.
            if (!String.IsNullOrEmpty(elementReference.Id))
            {
                return await GetDashboardAsBase64Image(elementReference.Id, size);
            }

            return String.Empty;
        }

        /// <summary>
        /// Parameter size defines the maximum width and height of the captured image in pixels
        /// </summary>
        public async ValueTask<string> GetDashboardAsBase64Image(string elementId, int? size = 1280)
        {
            try
            {
                // Cancelling before disposing ends an earlier capture that is still waiting on the
                // browser with OperationCanceledException, which its catch logs and turns into a
                // null result.
                TokenSource.Cancel();
                TokenSource.Dispose();
                TokenSource = new CancellationTokenSource();
                var token = TokenSource.Token;
                var image = await JSRuntime.InvokeAsync<string>("captureDashboardAsBase64ImageById", token,
                    new object[]
                    {
                        elementId,
                        size,
                    });

                // A bare "data:," is a data URL with no payload, so it is reported as an empty
                // string, the same as a missing element id.
                return String.Equals("data:,", image) ? String.Empty : image;
            }
            catch (OperationCanceledException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // Reached only after an exception, so callers see three outcomes: an image data URL,
            // an empty string for no image, or null for a failed or superseded capture.
            return null;
        }

        /// <summary>
        /// Captures the referenced element as a base64 image.
        /// </summary>
        public async ValueTask<string> GetElementAsBase64Image(ElementReference elementReference, int size = 400)
        {
            Console.WriteLine("Taking screen shot " + elementReference.Id);
            if (!String.IsNullOrEmpty(elementReference.Id))
            {
                return await GetElementAsBase64Image(elementReference.Id, size);
            }

            return String.Empty;
        }

        /// <summary>
        /// Parameter size defines the maximum width and height of the captured image in pixels
        /// </summary>
        public async ValueTask<string> GetElementAsBase64Image(string elementId, int size = 400)
        {
            try
            {
                TokenSource.Cancel();
                TokenSource.Dispose();
                TokenSource = new CancellationTokenSource();
                var token = TokenSource.Token;
                var image = await JSRuntime.InvokeAsync<string>("captureElementAsBase64ImageById", token,
                    new object[]
                    {
                        elementId,
                        size,
                    });

                return String.Equals("data:,", image) ? String.Empty : image;
            }
            catch (OperationCanceledException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Scales the image so its longer side equals size and re-encodes it as a JPEG data URL,
        /// enlarging smaller images too: 1600x900 with size 400 gives ratio 0.25 and 400x225, while
        /// 200x100 gives ratio 2 and 400x200.
        /// </summary>
        public string ResizeImage(string base64Image, int size = 400)
        {
            try
            {
                // Taking the text after the last comma strips a "data:...;base64," prefix, input
                // without a comma is decoded whole, and null or an empty payload returns an empty
                // string.
                var encodedText = base64Image?.Split(",")?.LastOrDefault();

                if (String.IsNullOrEmpty(encodedText))
                {
                    return String.Empty;
                }

                var imageBytes = Convert.FromBase64String(encodedText);
                Bitmap image;

                // Drawing happens inside this block because an image loaded by Image.FromStream
                // needs its stream open for as long as it is used.
                using (var ms = new MemoryStream(imageBytes, 0, imageBytes.Length))
                {
                    var img = Image.FromStream(ms);

                    //Resize
                    var originalWidth = img.Width;
                    var originalHeight = img.Height;
                    float ratio = 0;

                    if (originalHeight >= originalWidth)
                    {
                        ratio = (float)size / (float)originalHeight;
                    }
                    else
                    {
                        ratio = (float)size / (float)originalWidth;
                    }
                    // The casts truncate: 1000x333 with size 400 gives ratio 0.4 and 400x133.
                    var newWidth = (int)(ratio * originalWidth);
                    var newHeight = (int)(ratio * originalHeight);

                    image = new Bitmap(newWidth, newHeight);
                    var graphics = Graphics.FromImage(image);
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(img, 0, 0, newWidth, newHeight);
                    graphics.Dispose();
                }

                var resizedImageStream = new MemoryStream();
                image.Save(resizedImageStream, ImageFormat.Jpeg);

                var resizedImageBytes = resizedImageStream.ToArray();
                var RetVal = "data:image/jpeg;base64," + Convert.ToBase64String(resizedImageBytes);

                return RetVal;
            }
            catch (Exception ex)
            {
                // Invalid base64, unreadable image data or a failed encode all end here and return
                // an empty string, the same value as for empty input.
                Console.WriteLine(ex.Message);
                return String.Empty;
            }
        }
    }
}
