/*
 * Checks that an image URL already listed in the cache index file is reported through
 * DownloadStatus with its stored local path, while GetImageLocalPath itself returns an empty
 * string and no download is needed.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using MessengerNotification.DataModel;
using Xunit;

namespace MessengerNotification.Tests
{
    public class ImageDownloadModelTests
    {
        [Fact]
        public void CachedPictureIsReportedWithItsPathWithoutDownload()
        {
            string folder = Path.Combine(Path.GetTempPath(), "MessengerNotification");
            Directory.CreateDirectory(folder);
            string picture = Path.Combine(folder, Guid.NewGuid() + ".png");
            File.WriteAllBytes(picture, new byte[] { 1 });
            // The host cannot be reached, so only the cache can answer.
            string url = "https://pictures.invalid/" + Guid.NewGuid() + ".png";
            // The index line written here pairs the URL and the local path, separated by a space.
            File.AppendAllText(Path.Combine(folder, "keyFileToStoreImageData"), url + " " + picture + Environment.NewLine);

            ImageDownloadModel model = new ImageDownloadModel();
            BlockingCollection<ImageData> reported = new BlockingCollection<ImageData>();
            // A BlockingCollection lets the test thread wait for the event, whichever thread
            // raises it.
            model.DownloadStatus += status => reported.Add((ImageData)status);

            // The cached path arrives only through the event, so the test waits up to ten seconds
            // for it.
            Assert.Equal("", model.GetImageLocalPath(new ImageData { PreviewURL = url, ID = "42" }));
            Assert.True(reported.TryTake(out ImageData data, 10000));
            Assert.Equal("42", data.ID);
            Assert.Equal(picture, data.LocalPath);
        }
    }
}
