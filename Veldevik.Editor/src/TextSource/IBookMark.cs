using System.Drawing;

namespace Veldevik.Editor.TextSource
{
	/// <summary>
	/// Represents a bookmark in the text; see <see cref="BookMark"/>.
	/// </summary>
	public interface IBookMark
	{
		/// <summary>
		/// Gets the line of the bookmark.
		/// </summary>
		int Line { get; }

		/// <summary>
		/// Gets the position of the bookmark within its line.
		/// </summary>
		int Pos { get; }

		/// <summary>
		/// Gets the ordinal index of the bookmark.
		/// </summary>
		int Index { get; }

		/// <summary>
		/// Gets the position of the bookmark (X is <see cref="Pos"/>, Y is <see cref="Line"/>).
		/// </summary>
		Point Position { get; }

		/// <summary>
		/// Gets the name of the bookmark.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Gets the description of the bookmark.
		/// </summary>
		string Description { get; }

		/// <summary>
		/// Gets the url of the bookmark.
		/// </summary>
		string Url { get; }

		/// <summary>
		/// Gets the file name of the bookmark.
		/// </summary>
		string FileName { get; }

		/// <summary>
		/// Gets the image index of the bookmark.
		/// </summary>
		int ImageIndex { get; }

		/// <summary>
		/// Gets the group of the bookmark.
		/// </summary>
		int Group { get; }

		/// <summary>
		/// Gets the z-order of the bookmark.
		/// </summary>
		int ZIndex { get; }

		/// <summary>
		/// Gets the user data of the bookmark.
		/// </summary>
		object Tag { get; }
	}
}
