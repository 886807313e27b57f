/*
 * Holds bookmark records (file path, point, index) and saves or loads them as XML through the
 * static service. Saving copies each record into the nested XML data classes and writes them with
 * XmlSerializer. Loading reads those classes and maps them back into BookmarksData. The file-name
 * overloads open a FileStream and pass it to the stream overloads. A missing file on load yields
 * the shared empty Default instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Veldevik.Editor.TextSource
{
    public class BookmarksData
    {
        /// <summary>
        /// The sequence is kept as passed, so a lazy query is evaluated again on every enumeration
        /// of Bookmarks.
        /// </summary>
        public BookmarksData(IEnumerable<BookmarkData> bookmarks) => Bookmarks = bookmarks;

        public IEnumerable<BookmarkData> Bookmarks { get; private set; }

        /// <summary>
        /// One shared empty instance, returned by LoadData whenever the file does not exist.
        /// </summary>
        public static readonly BookmarksData Default = new BookmarksData(Enumerable.Empty<BookmarkData>());

        public class BookmarkData
        {
            public BookmarkData(string filePath, Point position, int index)
            {
                FilePath = filePath;
                Position = position;
                Index = index;
            }

            public string FilePath { get; set; }

            public Point Position { get; set; }

            public int Index { get; set; }
        }
    }

    public static class BookmarksDataService
    {
        public static string RootPath { get; set; } = string.Empty;

        public static void SaveData(BookmarksData data, string fileName)
        {
            // FileMode.Create truncates an existing file or creates a new one, and the stream is
            // closed when the method returns.
            using var fs = new FileStream(fileName, FileMode.Create);
            SaveData(data, fs);
        }

        public static void SaveData(BookmarksData data, Stream stream)
        {
            Serializer.Serialize(data, stream);
        }

        public static BookmarksData LoadData(string fileName)
        {
            // A missing file yields Default rather than a FileNotFoundException.
            if(!File.Exists(fileName))
                return BookmarksData.Default;
            using var fs = new FileStream(fileName, FileMode.Open);
            return LoadData(fs);
        }

        public static BookmarksData LoadData(Stream stream)
        {
            return Serializer.Deserialize(stream);
        }

        public static class Serializer
        {
            public static void Serialize(BookmarksData data, Stream stream)
            {
                var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(BookmarksXmlData));
                xmlSerializer.Serialize(stream, GetSettingsData(data));
            }

            public static BookmarksData Deserialize(Stream stream)
            {
                var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(BookmarksXmlData));
                return LoadData((BookmarksXmlData)xmlSerializer.Deserialize(stream));
            }

            private static BookmarksData LoadData(BookmarksXmlData data)
            {
                var bookMarks = data.Bookmarks?.Select(x => new BookmarksData.BookmarkData(x.FilePath, x.Position, x.Index)).ToArray();
                return new BookmarksData(bookMarks ?? new BookmarksData.BookmarkData[0]);
            }

            private static BookmarksXmlData GetSettingsData(BookmarksData data)
            {
                return new BookmarksXmlData
                {
                    Bookmarks = data.Bookmarks.Select(x => new BookmarksXmlData.Bookmark
                    {
                        FilePath = x.FilePath,
                        Position = x.Position,
                        Index = x.Index
                    }).ToArray()
                };
            }

            /// <summary>
            /// A simple data class to support serialization functionality
            /// </summary>
            [Serializable, System.Xml.Serialization.XmlRoot(ElementName = "Bookmarks", Namespace = "http://editor-settings.example/es/")]
            public class BookmarksXmlData
            {
                public Bookmark[] Bookmarks { get; set; }

                /// <summary>
                /// XmlSerializer calls this by naming convention, so a null or empty array writes
                /// no Bookmarks element at all.
                /// </summary>
                public bool ShouldSerializeBookmarks()
                {
                    return Bookmarks != null && Bookmarks.Any();
                }

                [Serializable, System.Xml.Serialization.XmlRoot("Bookmark")]
                public class Bookmark
                {
                    public string FilePath { get; set; }

                    /// <summary>
                    /// XmlSerializer writes Point through its public settable X and Y properties.
                    /// </summary>
                    public Point Position { get; set; }

                    public int Index { get; set; }
                }
            }
        }
    }
}
