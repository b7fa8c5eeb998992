/*
 * Tests PhotoArchive against a BestPhotos folder under the test data folder. It covers how Ordered
 * filters and sorts entries, how Record writes images and the manifest and replaces the weakest
 * photo once full, and how a newer manifest makes the archive read-only. Shot builds an 8×8 image
 * with one ship subject at the shot's price.
 */
using System;
using System.IO;
using System.Linq;
using LighthouseGame;
using UnityEngine;
using Xunit;

namespace Program.Tests.Lighthouse
{
    public class PhotoArchiveTests : EngineTest
    {
        private string Folder => Path.Combine(DataFolder, "BestPhotos");
        private string Manifest => Path.Combine(Folder, "archive.json");

        private static BlockoutShot Shot(int price, string label = "Снимок") =>
            new() { Label = label, Price = price, Image = new Texture2D(8, 8, TextureFormat.RGB24, false), Subjects = { new PhotoSubject { Key = "ship", Label = "Судно", Price = price } } };

        [Fact]
        public void OrderIsByPriceThenCaptureThenIdKeepingTwentyValidPhotos()
        {
            // Builds 25 valid photos priced 10 to 34, where each later one was captured earlier
            // (Captured runs from 100 down to 76).
            var photos = Enumerable.Range(0, 25).Select(i => new ArchivedPhoto { Id = Guid.NewGuid().ToString("N"), Price = 10 + i, Captured = 100 - i }).ToList();
            // A non-GUID id, a zero price and a repeated id priced 1 are all dropped.
            photos.Add(new ArchivedPhoto { Id = "not-a-guid", Price = 999 });
            photos.Add(new ArchivedPhoto { Id = Guid.NewGuid().ToString("N"), Price = 0 });
            photos.Add(new ArchivedPhoto { Id = photos[24].Id, Price = 1 });
            // The tie shares the top price, 34, with photos[24], but it was captured at 1, earlier
            // than 76, so it comes first.
            var tie = new ArchivedPhoto { Id = Guid.NewGuid().ToString("N"), Price = 34, Captured = 1 };
            photos.Add(tie);

            var ordered = PhotoArchive.Ordered(photos);

            // The list is cut to Capacity, with the highest prices first.
            Assert.Equal(PhotoArchive.Capacity, ordered.Count);
            Assert.Equal(34, ordered[0].Price);
            Assert.Same(tie, ordered[0]);
            Assert.DoesNotContain(ordered, p => p.Id == "not-a-guid" || p.Price <= 1);
            Assert.Equal(ordered.OrderByDescending(p => p.Price).Select(p => p.Price), ordered.Select(p => p.Price));
        }

        [Fact]
        public void RecordWritesTheImageAndManifestAndAFullArchiveOnlyTakesABetterShot()
        {
            var archive = new PhotoArchive(Folder, 40);
            // Without isRun, nothing is recorded.
            Assert.False(archive.Record(Shot(100), 100, isRun: false));
            // Fills the archive to Capacity with prices 10, 20 and so on.
            for (int i = 1; i <= PhotoArchive.Capacity; i++) Assert.True(archive.Record(Shot(i * 10), 500, isRun: true));
            Assert.Equal(PhotoArchive.Capacity, Directory.GetFiles(Folder, "*.jpg").Length);

            // A 5-point shot leaves the bottom unchanged: the lowest price is still 10.
            Assert.True(archive.Record(Shot(5), 700, isRun: true));
            Assert.Equal(10, archive.Data.Photos.Last().Price);
            // The 1000-point shot displaces the 10-point photo. After reopening, the lowest price
            // is 20 and the best is 900, the last run total.
            Assert.True(archive.Record(Shot(1000, "Левиафан"), 900, isRun: true));

            var reopened = new PhotoArchive(Folder, 0);
            Assert.Null(reopened.Error);
            Assert.Equal(900, reopened.Data.Best);
            Assert.Equal("Левиафан", reopened.Data.Photos[0].Label);
            Assert.Equal(20, reopened.Data.Photos.Last().Price);
            // The dropped photo's image stays while the backup manifest still lists it.
            Assert.Equal(PhotoArchive.Capacity + 1, Directory.GetFiles(Folder, "*.jpg").Length);
            Assert.NotNull(reopened.LoadImage(reopened.Data.Photos[0]));
        }

        [Fact]
        public void NewerManifestMakesTheArchiveReadOnly()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Manifest, "{ \"Version\": 2, \"Best\": 50, \"Photos\": [] }");
            var archive = new PhotoArchive(Folder, 0);
            Assert.False(archive.Record(Shot(100), 100, isRun: true));
            // The newer manifest is left untouched on disk.
            Assert.Contains("\"Version\": 2", File.ReadAllText(Manifest));
        }
    }
}
