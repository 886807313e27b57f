/*
 * Keeps a rendered background image for a source image, layout and container rectangle. It renders
 * lazily on the first read of BackgroundImage after the inputs change. SetImage replaces the
 * inputs and drops the cached render, and disposal releases it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Common
{
    public class TiledImageBackground : DisposableObj
    {
        public Image SourceImage { get; internal set; }

        public ImageLayout Layout { get; internal set; }

        public Rectangle ContainerRect { get; internal set; }

        public virtual Image BackgroundImage
        {
            get
            {
                if(!imageLoaded)
                {
                    try
                    {
                        backgroundImage = DrawingUtilities.RenderBackgroundImage(
                            SourceImage,
                            Layout, ContainerRect);
                    }
                    catch(Exception ex)
                    {
                        Utilities.Nop(ex);
                    }

                    // The flag is set even when rendering throws, so a failed render is not
                    // retried on later reads until SetImage brings new inputs.
                    imageLoaded = true;
                }

                return backgroundImage;
            }
        }

        public virtual void SetImage(Image image, ImageLayout layout, Rectangle clientRect)
        {
            // This is true when the image, layout or rectangle differs, with the image compared by
            // reference. For example, the same image and layout with the rectangle going from
            // 100x100 to 120x100 still invalidates the cache.
            if(!(image == SourceImage && layout == Layout) || clientRect != ContainerRect)
            {
                SourceImage = image;
                Layout = layout;
                ContainerRect = clientRect;
                Utilities.Dispose(ref backgroundImage);
                imageLoaded = false;
            }
        }

        protected override void DisposeManaged()
        {
            Utilities.Dispose(ref backgroundImage);
            base.DisposeManaged();
        }

        Image backgroundImage;
        bool imageLoaded;
    }
}
