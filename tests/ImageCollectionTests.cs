/*
 * Tests for ImageCollection, each run in a new temp folder with a random name and a "sub"
 * subfolder. The constructor creates the folder and Dispose deletes it with all its contents.
 * Touch writes empty files, so only file names and extensions matter. Setting Location is what
 * fills Images and FirstImage.
 */
using System;
using System.IO;
using System.Linq;
using PhotoBook;
using Xunit;

namespace Tests
{
    public class ImageCollectionTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ImageCollectionTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string Touch(string name)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, new byte[0]);
            return path;
        }

        [Fact]
        public void LocationListsPicturesOfTheFolderAndItsSubfolders()
        {
            // Extensions match whatever their case and the subfolder is searched, while d.jpeg and
            // e.txt must be left out; both sides are sorted so listing order is not checked.
            var expected = new[] { Touch("a.jpg"), Touch("b.GIF"), Touch(Path.Combine("sub", "c.Png")) };
            Touch("d.jpeg");
            Touch("e.txt");

            var collection = new ImageCollection();
            collection.Location = folder;

            Assert.Equal(expected.OrderBy(p => p), collection.Images.OrderBy(p => p));
        }

        [Fact]
        public void FirstImageIsEmptyForAFolderWithNoPictures()
        {
            Touch("notes.txt");

            var collection = new ImageCollection();
            collection.Location = folder;

            Assert.Equal("", collection.FirstImage);
        }

        [Fact]
        public void MissingFolderEmptiesAListThatHeldPictures()
        {
            Touch("a.jpg");
            var collection = new ImageCollection();
            collection.Location = folder;
            Assert.Single(collection.Images);

            // A folder that doesn't exist must clear the earlier entry, not keep it.
            collection.Location = Path.Combine(folder, "missing");

            Assert.Empty(collection.Images);
        }
    }
}
