using System;
using System.ComponentModel;
using System.Drawing;

namespace Veldevik.Editor.TextSource
{
	/// <include file='Doc/Common.xml' path='CE_Doc/Common_Classes/Bookmark_Properties/class_bull_a[@name="Bookmark1"]/*' />
	public class BookMark : IBookMark
	{
		private int line;
		private int pos;
		private int index;
		private string name = String.Empty;
		private string description = string.Empty;
		private string url = string.Empty;
		private string fileName = string.Empty;
		private int imageIndex = -1;
		private int group = 0;
		private int zIndex = 0;
		private object tag = null;

        /// <summary>
        /// Creates instance of BookMark
        /// </summary>
        public BookMark(int line)
        {
            this.line = line;
        }

        /// <include file='Doc/Common.xml' path='CE_Doc/Common_Classes/Bookmark_BookMark/class_bull_a[@name="BookMark1_BookMark"]/*' />
        public BookMark(int line, int pos, int index)
		{
			this.line = line;
			this.pos = pos;
			this.index = index;
		}

		/// <include file='Doc/Common.xml' path='CE_Doc/Common_Classes/Bookmark_BookMark2/class_bull_a[@name="BookMark1_BookMark2"]/*' />
		public BookMark() : this(0, 0, 0, String.Empty, String.Empty, String.Empty)
		{
		}

		/// <include file='Doc/Common.xml' path='CE_Doc/Common_Classes/Bookmark_BookMark3/class_bull_a[@name="BookMark1_BookMark3"]/*' />
		public BookMark(int line, int pos, int index, string name, string description, string url) : this(line, pos, index)
		{
			this.name = name;
			this.description = description;
			this.url = url;
		}

		/// <include file='Doc/Common.xml' path='CE_Doc/Common_Classes/Bookmark_BookMark4/class_bull_a[@name="BookMark1_BookMark4"]/*' />
		public BookMark(int line, int pos, int index, string name,
			string description, string url, int imageIndex,
			string fileName, object tag)
			: this(line, pos, index)
		{
			this.name = name;
			this.description = description;
			this.url = url;
			this.imageIndex = imageIndex;
			this.fileName = fileName;
			this.tag = tag;
		}

		/// <include file='Doc/Common.xml' path='CE_Doc/Common_Classes/Bookmark_BookMark7/class_bull_a[@name="BookMark1_BookMark7"]/*' />
		public BookMark(int line, int pos, int index, int group,
			int imageIndex, string fileName) : this(line, pos, index, string.Empty,
			string.Empty, string.Empty)
		{
			FileName = fileName;
			ImageIndex = imageIndex;
			Group = group;
		}

		/// <include file='Doc/Common.xml' path='CE_Doc/Common_Classes/Bookmark_BookMark8/class_bull_a[@name="BookMark1_BookMark8"]/*' />
		public BookMark(int line, int pos, int group, int index,
			int imageIndex, string name, string description, string url,
			string fileName, object tag)
			: this(line, pos, index, name, description, url, -1, fileName, tag)
		{
			FileName = fileName;
			Group = group;
			ImageIndex = imageIndex;
		}

		/// <include file='Doc/Common.xml' path='CE_Doc/Common_Classes/Bookmark_BookMark5/class_bull_a[@name="BookMark1_BookMark5"]/*' />
		public BookMark(int line, string fileName) :
			this(line, 0, 0, String.Empty, String.Empty, String.Empty)
		{
			FileName = fileName;
		}

		/// <summary>
		/// Gets position of the bookmark within the text.
		/// 0 corresponds to the first line, 1 to second the line, and so on.
		/// </summary>
		[Description("Gets position of the bookmark within the text. 0 corresponds to the first line, 1 to second the line, and so on.")]
		virtual public int Line
		{
			get
			{
				return line;
			}
		}

		/// <summary>
		/// Gets position of the bookmark within the text line.
		/// 0 corresponds to the first character in a line, 1 to the second character,
		/// and so on.
		/// </summary>
		[Description("Gets position of the bookmark within the text line. 0 corresponds to the first character in a line, 1 to the second character, and so on.")]
		virtual public int Pos
		{
			get
			{
				return pos;
			}
		}

		/// <summary>
		/// Gets an integer value that specifies an ordinal index of the bookmark.
		/// </summary>
        [Description("Gets an integer value that specifies an ordinal index of the bookmark.")]
		virtual public int Index
		{
			get
			{
				return index;
			}
		}

		/// <summary>
		/// Gets or sets position of the bookmark within the text (index of
		/// character and line). Corresponds to "Pos" and "Line" properties.
		/// </summary>
		[Description("Gets or sets position of the bookmark within the text (index of character and line). Corresponds to \"Pos\" and \"Line\" properties.")]
		virtual public Point Position
		{
			get
			{
				return new Point(pos, line);
			}
			set
			{
				pos = value.X;
				line = value.Y;
			}
		}

		/// <summary>
		/// Gets or sets name of the bookmark.
		/// </summary>
		[Description("Gets or sets name of the bookmark.")]
		virtual public string Name
		{
			get
			{
				return name;
			}
			set
			{
				if (name != value)
				{
					name = value;
					OnNameChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets bookmark description.
		/// </summary>
		[Description("Gets or sets bookmark description.")]
		virtual public string Description
		{
			get
			{
				return description;
			}
			set
			{
				if (description != value)
				{
					description = value;
					OnDescriptionChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets bookmark url.
		/// </summary>
		[Description("Gets or sets bookmark url.")]
		virtual public string Url
		{
			get
			{
				return url;
			}
			set
			{
				if (url != value)
				{
					url = value;
					OnUrlChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets an FileName associated with this bookmark
		/// </summary>
		[Description("Gets or sets an FileName associated with this bookmark")]
		virtual public string FileName
		{
			get
			{
				return fileName;
			}
			set
			{
				if (fileName != value)
				{
					fileName = value;
					OnFileNameChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets an image index associated with this bookmark
		/// </summary>
		[Description("Gets or sets an image index associated with this bookmark")]
		virtual public int ImageIndex
		{
			get
			{
				return imageIndex;
			}
			set
			{
				if (imageIndex != value)
				{
					imageIndex = value;
					OnImageIndexChanged();
				}
			}
		}

		virtual public int Group
		{
			get
			{
				return group;
			}
			set
			{
				if (group != value)
				{
					group = value;
					OnGroupChanged();
				}
			}
		}

		virtual public int ZIndex
		{
			get
			{
				return zIndex;
			}
			set
			{
				if (zIndex != value)
				{
					zIndex = value;
					OnZIndexChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets user-defined data associated with this bookmark
		/// </summary>
		[Description("Gets or sets user-defined data associated with this bookmark")]
		virtual public object Tag
		{
			get
			{
				return tag;
			}
			set
			{
				if (tag != value)
				{
					tag = value;
					OnTagChanged();
				}
			}
		}

        /// <summary>
        /// Assigns one IBookMark to another.
        /// </summary>
        virtual public void Assign(IBookMark source)
		{
			line = source.Line;
			pos = source.Pos;
			index = source.Index;
			Name = source.Name;
			Description = source.Description;
			Url = source.Url;
			FileName = source.FileName;
			ImageIndex = source.ImageIndex;
			Group = source.Group;
			ZIndex = source.ZIndex;
			Tag = source.Tag;
		}

        /// <summary>
        /// Used for PropertyGrid
        /// </summary>
        public bool ShouldSerializeLine()
		{
			return (line != 0);
		}

		/// <summary>
		/// Used for PropertyGrid
		/// </summary>
		public bool ShouldSerializePos()
		{
			return (pos != 0);
		}

		/// <summary>
		/// Used for PropertyGrid
		/// </summary>
		public bool ShouldSerializeIndex()
		{
			return (index != 0);
		}

		/// <summary>
		/// Used for PropertyGrid
		/// </summary>
		public bool ShouldSerializeName()
		{
			return (name != string.Empty);
		}

		/// <summary>
		/// Used for PropertyGrid
		/// </summary>
		public bool ShouldSerializeDescription()
		{
			return (description != string.Empty);
		}

		/// <summary>
		/// Used for PropertyGrid
		/// </summary>
		public bool ShouldSerializeUrl()
		{
			return (url != string.Empty);
		}

		/// <summary>
		/// Used for PropertyGrid
		/// </summary>
		public bool ShouldSerializeGroup()
		{
			return (group != 0);
		}

		/// <summary>
		/// Used for PropertyGrid
		/// </summary>
		public bool ShouldSerializeImageIndex()
		{
			return (imageIndex != -1);
		}

		/// <summary>
		/// Used for PropertyGrid
		/// </summary>
		public bool ShouldSerializeFileName()
		{
			return (fileName != string.Empty);
		}

		/// <summary>
		/// Used for PropertyGrid
		/// </summary>
		public bool ShouldSerializeZIndex()
		{
			return (zIndex != 0);
		}

		/// <summary>
		/// Called when description is changed
		/// </summary>
		virtual protected void OnDescriptionChanged()
		{
		}

		/// <summary>
		/// Called when url is changed
		/// </summary>
		virtual protected void OnUrlChanged()
		{
		}

		/// <summary>
		/// Called when <see cref="Name"/> is changed
		/// </summary>
		virtual protected void OnNameChanged()
		{
		}

		/// <summary>
		/// Called when <see cref="FileName"/> is changed
		/// </summary>
		virtual protected void OnFileNameChanged()
		{
		}

		/// <summary>
		/// Called when <see cref="ImageIndex"/> is changed
		/// </summary>
		virtual protected void OnImageIndexChanged()
		{
		}

		/// <summary>
		/// Called when <see cref="Group"/> is changed
		/// </summary>
		virtual protected void OnGroupChanged()
		{
		}

		/// <summary>
		/// Called when <see cref="ZIndex"/> is changed
		/// </summary>
		virtual protected void OnZIndexChanged()
		{
		}

		/// <summary>
		/// Called when <see cref="Tag"/> is changed
		/// </summary>
		virtual protected void OnTagChanged()
		{
		}
	}
}
