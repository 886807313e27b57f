/*
 * Lazily built cache of GDI+ drawing objects (brushes, pens, images, image lists and text styles),
 * each kind keyed by its own type parameter. A derived class supplies only descriptions through
 * the abstract Get*Description methods, usually built with the Make* helpers. A public Get* call
 * looks in that kind's dictionary, creates the object from its description on first request, and
 * returns the same instance afterwards. Images and image lists go through display-scaled holders
 * that load a normal and a high-DPI variant from embedded manifest resources. Fonts are cached
 * separately so text styles can share them, and DisposeManaged releases the cached objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Reflection;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Each dictionary maps a caller key to the object created for it; GetResource fills them, and
    /// DisposeManaged empties all of them except textStyles.
    /// </summary>
    public abstract class PainterResources<TBrushType, TPenType, TImageType, TImageListType, TTextStyleType> : DisposableObj
    {
        /// <summary>
        /// Immutable pair of a font and a colour; the Font comes from the shared fonts cache and is
        /// disposed with it, not through the text style.
        /// </summary>
        public sealed class TextStyle
        {
            public TextStyle(Font font, Color foreColor)
            {
                Font = font;
                ForeColor = foreColor;
            }

            public Font Font { get; private set; }
            public Color ForeColor { get; private set; }
        }

        private readonly Dictionary<TBrushType, Brush> brushes = new Dictionary<TBrushType, Brush>();
        private readonly Dictionary<TPenType, Pen> pens = new Dictionary<TPenType, Pen>();

        /// <summary>
        /// Holder per image key; its delegates fill images and imagesHighDpi lazily, so those two
        /// dictionaries only gain entries when a holder asks for them.
        /// </summary>
        private readonly Dictionary<TImageType, DisplayScaledImage> scaledImages =
            new Dictionary<TImageType, DisplayScaledImage>();

        private readonly Dictionary<TImageType, Image> images = new Dictionary<TImageType, Image>();
        /// <summary>
        /// May hold null values: CreateImage returns null when no high-DPI resource exists, and
        /// caching that null stops the resource lookup from repeating.
        /// </summary>
        private readonly Dictionary<TImageType, Image> imagesHighDpi = new Dictionary<TImageType, Image>();

        private readonly Dictionary<TImageListType, DisplayScaledAlphaImages> scaledImageLists =
            new Dictionary<TImageListType, DisplayScaledAlphaImages>();

        private readonly Dictionary<TImageListType, AlphaImageList> imageLists =
            new Dictionary<TImageListType, AlphaImageList>();

        private readonly Dictionary<TImageListType, AlphaImageList> imageListsHighDpi =
            new Dictionary<TImageListType, AlphaImageList>();

        private readonly Dictionary<TTextStyleType, TextStyle> textStyles = new Dictionary<TTextStyleType, TextStyle>();

        /// <summary>
        /// Keyed by family, size and style so text styles that differ only in colour share one
        /// Font.
        /// </summary>
        private readonly Dictionary<Tuple<FontFamily, float, FontStyle>, Font> fonts =
            new Dictionary<Tuple<FontFamily, float, FontStyle>, Font>();

        protected virtual string ImageResourceNameHighDpiSuffix
        {
            get => "_HighDpi";
        }

        protected virtual string ImageResourceFileExtension => ".png";

        /// <summary>
        /// Scales each side separately through the int overload.
        /// </summary>
        public static Padding AutoScale(Padding value)
            =>
                new Padding(AutoScale(value.Left), AutoScale(value.Top), AutoScale(value.Right), AutoScale(value.Bottom));

        public static int AutoScale(int value) => DisplayScaling.AutoScale(value);

        public Brush GetBrush(TBrushType type) =>
            GetResource(brushes, type, CreateBrush);

        /// <summary>
        /// The width is scaled once at creation, so the cached pen keeps the width that applied on
        /// its first request.
        /// </summary>
        public Pen GetPen(TPenType type) =>
            GetResource(pens, type, x => CreatePen(x, AutoScale));

        public TextStyle GetTextStyle(TTextStyleType type) =>
            GetResource(textStyles, type, CreateTextStyle);

        /// <summary>
        /// On first use the holder receives two loaders, for the normal and the high-DPI image; a
        /// null Image from it becomes InvalidOperationException.
        /// </summary>
        public Image GetImage(TImageType type) =>
            GetResource(scaledImages, type,
                    t =>
                        new DisplayScaledImage(
                            () => GetResource(images, t, x => CreateImage(x, false)),
                            () => GetResource(imagesHighDpi, t, x => CreateImage(x, true))))
                .Image ?? throw new InvalidOperationException();

        /// <summary>
        /// Same pattern as GetImage, with image lists loaded from embedded strips.
        /// </summary>
        public AlphaImageList GetImageList(TImageListType type) =>
            GetResource(scaledImageLists, type,
                    t =>
                        new DisplayScaledAlphaImages(
                            () => GetResource(imageLists, t, x => CreateImageList(x, false)),
                            () => GetResource(imageListsHighDpi, t, x => CreateImageList(x, true))))
                .Images ?? throw new InvalidOperationException();

        /// <summary>
        /// Reads the width from the description without creating a pen; the default AutoScale
        /// matches the width GetPen uses, while passing x =&gt; x returns the unscaled description
        /// width.
        /// </summary>
        public virtual int GetPenWidth(TPenType type, Func<int, int> scaleWidth = null)
        {
            if (scaleWidth == null)
                scaleWidth = AutoScale;

            return scaleWidth(GetPenDescriptionOrThrow(type).Width);
        }

        protected abstract BrushDescription GetBrushDescription(TBrushType type);

        protected abstract PenDescription GetPenDescription(TPenType type);

        protected abstract ImageDescription GetImageDescription(TImageType type);

        protected abstract ImageListDescription GetImageListDescription(TImageListType type);

        protected abstract TextStyleDescription GetTextStyleDescription(TTextStyleType type);

        /// <summary>
        /// Helpers for derived classes to build the descriptions their Get*Description methods
        /// return.
        /// </summary>
        protected static SolidBrushDescription MakeSolidBrush(Color color) =>
            new SolidBrushDescription(color);

        protected static TextStyleDescription MakeTextStyle(Font prototype, Color foreColor) =>
            new TextStyleDescription(prototype.FontFamily, prototype.Size, prototype.Style, foreColor);

        /// <summary>
        /// The int overloads convert through ColorHelper.FromRgb and then use the Color overload.
        /// </summary>
        protected static TextStyleDescription MakeTextStyle(Font prototype, int foreColorRgb)
            => MakeTextStyle(prototype, ColorHelper.FromRgb(foreColorRgb));

        protected static SolidBrushDescription MakeSolidBrush(int colorRgb)
            => MakeSolidBrush(ColorHelper.FromRgb(colorRgb));

        protected static SolidPenDescription MakeSolidPen(Color color, int width) =>
            new SolidPenDescription(color, width);

        protected static SolidPenDescription MakeSolidPen(int colorRgb, int width)
            => MakeSolidPen(ColorHelper.FromRgb(colorRgb), width);

        /// <summary>
        /// Null entries, such as missing high-DPI images, are skipped by DisposeDictionary; text
        /// styles are not disposed here because their fonts are released through the fonts
        /// dictionary.
        /// </summary>
        protected override void DisposeManaged()
        {
            DisposeDictionary(brushes);
            DisposeDictionary(pens);
            DisposeDictionary(scaledImages);
            DisposeDictionary(images);
            DisposeDictionary(imagesHighDpi);
            DisposeDictionary(scaledImageLists);
            DisposeDictionary(imageLists);
            DisposeDictionary(imageListsHighDpi);
            DisposeDictionary(fonts);
        }

        /// <summary>
        /// Only SolidBrushDescription is handled; any other BrushDescription subclass reaches the
        /// plain Exception.
        /// </summary>
        protected virtual Brush CreateBrush(TBrushType type)
        {
            var description = GetBrushDescription(type);
            if (description == null)
                throw new Exception("Couldn't find brush description for type:" + type);

            if (description is SolidBrushDescription solid)
                return new SolidBrush(solid.Color);

            throw new Exception();
        }

        /// <summary>
        /// The font is shared through GetCachedFont, so two styles with the same family, size and
        /// style but different colours hold the same Font.
        /// </summary>
        protected virtual TextStyle CreateTextStyle(TTextStyleType type)
        {
            var description = GetTextStyleDescription(type);
            if (description == null)
                throw new Exception("Couldn't find text style description for type:" + type);

            return new TextStyle(GetCachedFont(description), description.ForeColor);
        }

        protected PenDescription GetPenDescriptionOrThrow(TPenType type)
        {
            var description = GetPenDescription(type);
            if (description == null)
                throw new Exception("Couldn't find pen description for type:" + type);

            return description;
        }

        /// <summary>
        /// scaleWidth is applied to the description's Width; GetPen passes AutoScale, so a
        /// description width of 1 becomes whatever DisplayScaling.AutoScale returns for 1.
        /// </summary>
        protected virtual Pen CreatePen(TPenType type, Func<int, int> scaleWidth)

        {
            var description = GetPenDescriptionOrThrow(type);
            var solidDescription = description as SolidPenDescription;
            if (solidDescription != null)
                return new Pen(solidDescription.Color, scaleWidth(solidDescription.Width));

            throw new Exception("Couldn't create compatible pen description for type:" + type);
        }

        /// <summary>
        /// Builds the resource name from the description plus the optional suffix and extension,
        /// then reads it from the description's assembly.
        /// </summary>
        protected virtual Image CreateImage(TImageType type, bool highDpi)
        {
            var description = GetImageDescription(type);
            if (description == null)
                throw new Exception("Couldn't find image description for type:" + type);

            var resourceName = GetImageResourceName(description.ResourceName, highDpi);
            var stream = description.Assembly.GetManifestResourceStream(resourceName);
            // The high-DPI variant is optional: without it the normal image is scaled.
            if (stream == null && highDpi)
                return null;
            if (stream == null)
                throw new Exception(string.Format("Couldn't load embedded resource {0} from assembly {1}",
                    resourceName, description.Assembly.FullName));

            // The stream stays open because GDI+ needs it for the lifetime of an Image created
            // from it.
            return Image.FromStream(stream);
        }

        /// <summary>
        /// The high-DPI flag only changes the resource name passed to
        /// AlphaImageListHelper.LoadImageListFromStrip.
        /// </summary>
        protected virtual AlphaImageList CreateImageList(TImageListType type, bool highDpi)
        {
            var description = GetImageListDescription(type);
            if (description == null)
                throw new Exception("Couldn't find image list description for type:" + type);

            var resourceName = GetImageResourceName(description.ResourceName, highDpi);
            return AlphaImageListHelper.LoadImageListFromStrip(description.Assembly, resourceName);
        }

        /// <summary>
        /// Lookup-or-create: when load throws, nothing is stored and the next call tries again,
        /// while a null result is stored and returned from then on.
        /// </summary>
        private static TResource GetResource<TType, TResource>(IDictionary<TType, TResource> resources,
            TType type, Func<TType, TResource> load)
        {
            if (!resources.TryGetValue(type, out var ret))
            {
                ret = load(type);
                resources.Add(type, ret);
            }

            return ret;
        }

        /// <summary>
        /// The null-conditional call skips cached nulls; Clear leaves no disposed objects in the
        /// dictionary.
        /// </summary>
        private static void DisposeDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
            where TValue : IDisposable
        {
            foreach (var v in dictionary.Values)
                v?.Dispose();
            dictionary.Clear();
        }

        /// <summary>
        /// Resource "Foo" gives "Foo.png", or "Foo_HighDpi.png" for high DPI with the default
        /// suffix and extension.
        /// </summary>
        private string GetImageResourceName(string resourceName, bool highDpi)
        {
            return resourceName + (highDpi ? ImageResourceNameHighDpiSuffix : string.Empty) +
                   ImageResourceFileExtension;
        }

        /// <summary>
        /// The same family, 9f and Bold in two descriptions produce one key, so the second call
        /// returns the Font created by the first.
        /// </summary>
        private Font GetCachedFont(TextStyleDescription description)
        {
            var key = Tuple.Create(description.FamilyName, description.EmSize, description.Style);
            if (!fonts.TryGetValue(key, out var font))
            {
                font = new Font(description.FamilyName, description.EmSize, description.Style);
                fonts.Add(key, font);
            }

            return font;
        }

        /// <summary>
        /// Base for all descriptions; TType only ties a description to the key type it serves.
        /// </summary>
        public abstract class ResourceDescription<TType>
        {
        }

        public class EmbeddedResourceDescription<TType> : ResourceDescription<TType>
        {
            public EmbeddedResourceDescription(Assembly assembly, string resourceName)
            {
                Assembly = assembly;
                ResourceName = resourceName;
            }

            public Assembly Assembly { get; private set; }
            public string ResourceName { get; private set; }
        }

        /// <summary>
        /// ResourceName excludes the high-DPI suffix and file extension, which GetImageResourceName
        /// appends.
        /// </summary>
        public class ImageDescription : EmbeddedResourceDescription<TImageType>
        {
            public ImageDescription(Assembly assembly, string resourceName) : base(assembly, resourceName)
            {
            }
        }

        public class ImageListDescription : EmbeddedResourceDescription<TImageListType>
        {
            public ImageListDescription(Assembly assembly, string resourceName) : base(assembly, resourceName)
            {
            }
        }

        public abstract class BrushDescription : ResourceDescription<TBrushType>
        {
        }

        /// <summary>
        /// FamilyName, EmSize and Style form the font-cache key; ForeColor goes only into the
        /// TextStyle.
        /// </summary>
        public class TextStyleDescription : ResourceDescription<TTextStyleType>
        {
            public TextStyleDescription(FontFamily familyName, float emSize, FontStyle style, Color foreColor)
            {
                FamilyName = familyName;
                EmSize = emSize;
                Style = style;
                ForeColor = foreColor;
            }

            public FontFamily FamilyName { get; private set; }
            public float EmSize { get; private set; }
            public FontStyle Style { get; private set; }
            public Color ForeColor { get; private set; }
        }

        public class SolidBrushDescription : BrushDescription
        {
            public SolidBrushDescription(Color color)
            {
                Color = color;
            }

            public Color Color { get; private set; }
        }

        /// <summary>
        /// Width is stored unscaled; CreatePen and GetPenWidth pass it through scaleWidth.
        /// </summary>
        public abstract class PenDescription : ResourceDescription<TPenType>
        {
            protected PenDescription(int width)
            {
                Width = width;
            }

            public int Width { get; private set; }
        }

        public class SolidPenDescription : PenDescription
        {
            public SolidPenDescription(Color color, int width)
                : base(width)
            {
                Color = color;
            }

            public Color Color { get; private set; }
        }
    }
}
