/*
 * Checks that a bookmark copied with Assign keeps all its values. Also checks that a bookmarks
 * list saved by BookmarksDataService to a file or a stream reads back with the same file, position
 * and index for each entry.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Veldevik.Editor.TextSource;
using Xunit;

namespace Veldevik.Editor.Tests
{
    public class BookmarkTests
    {
        [Fact]
        public void BookMarkKeepsItsValues()
        {
            var bookMark = new BookMark(3, 5, 1, 2, 4, "a.cs") { Name = "first" };
            var copy = new BookMark();
            copy.Assign(bookMark);

            Assert.Equal(new object[] { 3, 5, 1, 2, 4, "a.cs", "first", new Point(5, 3) },
                new object[] { copy.Line, copy.Pos, copy.Index, copy.Group, copy.ImageIndex, copy.FileName, copy.Name, copy.Position });
            // A group of 2 is written out, while a bookmark built from a line alone writes neither
            // a group nor an image index.
            Assert.True(bookMark.ShouldSerializeGroup());
            Assert.False(new BookMark(7).ShouldSerializeGroup());
            Assert.False(new BookMark(7).ShouldSerializeImageIndex());
            Assert.NotEqual(VisualThemeConsts.StackBookmark, VisualThemeConsts.BreakpointBookmark);
        }

        [Fact]
        public void BookmarksDataSavesAndLoads()
        {
            var data = new BookmarksData(new[]
            {
                new BookmarksData.BookmarkData("a.cs", new Point(5, 3), 1),
                new BookmarksData.BookmarkData("b.cs", new Point(0, 10), 2),
            });
            string Flatten(BookmarksData d) =>
                string.Join(";", d.Bookmarks.Select(b => $"{b.FilePath},{b.Position},{b.Index}"));

            var file = Path.GetTempFileName();
            try
            {
                BookmarksDataService.SaveData(data, file);
                Assert.Equal(Flatten(data), Flatten(BookmarksDataService.LoadData(file)));
                // The saved file must contain this fixed marker string.
                Assert.Contains("http://editor-settings.example/es/", File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
            }

            using (var stream = new MemoryStream())
            {
                BookmarksDataService.SaveData(data, stream);
                stream.Position = 0;
                Assert.Equal(Flatten(data), Flatten(BookmarksDataService.LoadData(stream)));
            }

            // The file was deleted in the finally block, so loading it is expected to return the
            // shared default instance itself.
            Assert.Same(BookmarksData.Default, BookmarksDataService.LoadData(file));
        }
    }
}
