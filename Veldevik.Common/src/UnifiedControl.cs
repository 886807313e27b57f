using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Control that tries to be compatable with all frameworks Silverlight/WPF/Avalonia/Windows Forms.
    /// Also it uses double buffering and portable image tiling.
    /// </summary>
    public class UnifiedControl : Control
    {
        /// <summary>
        /// Constant value for the set of <see cref="ControlStyles"/> which is used
        /// when the control paints itself through buffered graphics.
        /// </summary>
        private const ControlStyles BufferedStyles = ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint;

        /// <summary>
        /// None paints no background, Default uses Control's own painting, and Internal uses
        /// DoPaintBackground plus the background image helper. These apply only in transparent
        /// mode.
        /// </summary>
        public enum BackgroundRenderingMode
        {
            None,
            Default,
            Internal,
        }

        /// <summary>
        /// Occurs when control should paint its background in transparent mode.
        /// </summary>
        [Category("Appearance")]
        [Description("Occurs when control should paint its background in transparent mode.")]
        public event PaintEventHandler PaintBackground;

        /// <summary>
        /// Default value for <see cref="BackgroundRendering"/>.
        /// </summary>
        public static BackgroundRenderingMode DefaultBackgroundRenderingMode = BackgroundRenderingMode.Default;

        /// <summary>
        /// Default value for <see cref="UseBufferedGraphics"/>.
        /// Default value is true.
        /// </summary>
        public static bool DefaultUseBufferedGraphics = true;

        private readonly bool designMode;
        /// <summary>
        /// This is copied from the static default at construction. Changing the static value later
        /// affects only controls created afterwards.
        /// </summary>
        private bool useBufferedGraphics = DefaultUseBufferedGraphics;
        private BufferedGraphicsContext context;
        private BufferedGraphics buffer;
        private bool transparent;
        private TiledImageBackground tiledImageBackground;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnifiedControl"/> class.
        /// </summary>
        public UnifiedControl()
        {
            // Control.DesignMode depends on a site, which is not yet assigned while the
            // constructor runs. LicenseManager.UsageMode is the check that can report design time
            // here. The result is captured once and never refreshed.
            this.designMode = this.DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime;

            // This virtual call runs from the base constructor. An override in a derived class
            // therefore executes before that class's own constructor body and field initialisers.
            if (this.UseBufferedGraphics)
                this.InitBufferedGraphics();
        }

        /// <summary>
        /// Gets a boolean value that indicates whether control is displayed in Designer/Editor mode.
        /// </summary>
        /// <remarks>We cannot use Control.DesignMode because it does not work in constructor.</remarks>
        [Browsable(false)]
        public virtual bool IsDesignMode => this.designMode;

        /// <summary>
        /// Gets or sets the background rendering mode for the control.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(typeof(BackgroundRenderingMode), "Internal")]
        [Description("Gets or sets the background rendering mode for the control.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual BackgroundRenderingMode? BackgroundRendering { get; set; }

        /// <summary>
        /// Gets a boolean value that indicates whether control background is dark.
        /// </summary>
        [Browsable(false)]
        public virtual bool IsDarkBackground
        {
            get
            {
                return ColorHelper.IsDark(this.BackColor);
            }
        }

        /// <summary>
        /// Gets or sets a boolean value that indicates whether control should draw its background.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(false)]
        [Description("Gets or sets a boolean value that indicates whether control should draw its background.")]
        public virtual bool Transparent
        {
            get
            {
                return this.transparent;
            }

            set
            {
                // OnTransparentChanged fires only on an actual change.
                if (this.Transparent != value)
                {
                    this.transparent = value;
                    this.OnTransparentChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a boolean value that indicates whether control uses double buffered graphics to paint itself. Redrawing must be made
        /// from OnPaint event handler for this purpose. 
        /// You can call <see cref="InitBufferedGraphics"/> to initialize buffered graphics if this property was changed after control was created
        /// and you want to use the buffered graphics.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public virtual bool UseBufferedGraphics
        {
            get => this.useBufferedGraphics;

            set
            {
                // Assigning the current value does not rerun the init methods.
                if (this.UseBufferedGraphics == value)
                    return;

                // The field is stored before the init methods run. InitUnbufferedGraphics relies
                // on this: it must see UseBufferedGraphics as false, or the SetStyle override
                // would mask out the AllPaintingInWmPaint removal.
                this.useBufferedGraphics = value;

                if (this.UseBufferedGraphics)
                {
                    this.InitBufferedGraphics();
                }
                else
                {
                    this.InitUnbufferedGraphics();
                }
            }
        }

        /// <summary>
        /// Gets a boolean value that indicates whether framework should draw its background with transparency.
        /// </summary>
        protected virtual bool IsTransparent
        {
            get
            {
                return this.Transparent;
            }
        }

        /// <summary>
        /// Gets control styles as a string.
        /// </summary>
        /// <returns></returns>
        public string GetStylesAsString()
        {
            return String.Join(", ", Enum.GetValues(typeof(ControlStyles)).Cast<ControlStyles>()
                .Where(s => this.GetStyle(s)).Select(s => s.ToString()));
        }

        internal void DoPaintBackground(PaintEventArgs e, Rectangle rectangle)
        {
            this.DoPaintBackground(e, rectangle, this.BackColor, new Point());
        }

        internal void DoPaintBackground(PaintEventArgs e, Rectangle rectangle, Color backColor)
        {
            this.DoPaintBackground(e, rectangle, backColor, new Point());
        }

        /// <summary>
        /// Paint with transparency. Currently supports only transparentRegion == null.
        /// </summary>
        /// <remarks>
        /// May be used instead of OnPaintBackground if a derived control does not want to receive a
        /// call to OnPaintBackground. For example, controls not wishing to support control
        /// transparency but wishing to support transparent children they host may call
        /// PaintTransparentBackground.
        /// </remarks>
        internal void PaintTransparentBackground(PaintEventArgs e, Rectangle rectangle)
        {
            this.PaintTransparentBackground(e, rectangle, null);
        }

        /// <summary>
        /// Paint with transparency. Currently supports only transparentRegion == null.
        /// </summary>
        /// <remarks>
        /// May be used instead of OnPaintBackground if a derived control does not want to receive a
        /// call to OnPaintBackground. For example, controls not wishing to support control
        /// transparency but wishing to support transparent children they host may call
        /// PaintTransparentBackground.
        /// </remarks>
        internal void PaintTransparentBackground(PaintEventArgs e, Rectangle rectangle, Region transparentRegion)
        {
            Graphics g = e.Graphics;
            Control parent = this.Parent;

            // A null result from the helper is treated as false.
            bool useWindowsEffects = parent != null && (ControlUtilities.GetRenderTransparencyWithVisualStyles(parent) ?? false);

            if (parent != null)
            {
                if (Application.RenderWithVisualStyles && useWindowsEffects)
                {
                    GraphicsState state = null;
                    // Graphics state is saved only when a region changes the clip, since that is
                    // the only change made on this path.
                    if (transparentRegion != null)
                    {
                        state = g.Save();
                    }

                    try
                    {
                        if (transparentRegion != null)
                        {
                            g.Clip = transparentRegion;
                        }

                        ButtonRenderer.DrawParentBackground(g, rectangle, this);
                    }
                    finally
                    {
                        if (state != null)
                        {
                            g.Restore(state);
                        }
                    }

                    return;
                }

                // The translation makes the parent's paint code, written in parent client
                // coordinates, land under this control. For example, with Left=10, Top=20 and
                // rectangle (0,0,50,30), the clip becomes (10,20,50,30), and parent point (10,20)
                // maps to this control's (0,0).
                Rectangle parentClip = new Rectangle(-this.Left, -this.Top, parent.Width, parent.Height);
                Rectangle clip = new Rectangle(
                    rectangle.Left + this.Left,
                    rectangle.Top + this.Top,
                    rectangle.Width,
                    rectangle.Height);

                GraphicsState gs = e.Graphics.Save();
                try
                {
                    e.Graphics.TranslateTransform(-this.Left, -this.Top);

                    using (PaintEventArgs pe = new PaintEventArgs(e.Graphics, clip))
                    {
                        if (transparentRegion != null)
                        {
                            pe.Graphics.Clip = transparentRegion;
                            // The region is given in this control's coordinates. parentClip holds
                            // (-Left,-Top), so this shifts it by (+Left,+Top) into parent space,
                            // and the finally block shifts it back.
                            pe.Graphics.TranslateClip(-parentClip.X, -parentClip.Y);
                        }

                        try
                        {
                            // Only the parent's own background and content are reproduced. Sibling
                            // controls that overlap this one are not drawn.
                            InvokePaintBackground(parent, pe);
                            InvokePaint(parent, pe);
                        }
                        finally
                        {
                            if (transparentRegion != null)
                            {
                                pe.Graphics.TranslateClip(parentClip.X, parentClip.Y);
                            }
                        }
                    }
                }
                finally
                {
                    e.Graphics.Restore(gs);
                }
            }
            else
            {
                // Without a parent there is nothing beneath to copy, so the system control colour
                // is used.
                g.FillRectangle(SystemBrushes.Control, rectangle);
            }
        }

        internal void DoPaintBackground(PaintEventArgs e, Rectangle rectangle, Color backColor, Point scrollOffset)
        {
            if (this.IsTransparent)
            {
                // An opaque BackColor with an opaque or absent image is filled normally, even when
                // Transparent is set.
                if (this.RenderColorTransparent(backColor) || DrawingUtilities.IsImageTransparent(this.BackgroundImage))
                {
                    this.PaintTransparentBackground(e, rectangle);
                }
                else
                {
                    PaintBackColor(e, rectangle, backColor);
                }
            }
            else
            {
                PaintBackColor(e, rectangle, backColor);
            }
        }

        /// <summary>
        /// Sets the specified <see cref="ControlStyles"/> flag or flags to either true or false. But remove double buffer styles
        /// if <see cref="UseBufferedGraphics"/> set to true.
        /// </summary>
        /// <param name="flag">A bitwise combination of the ControlStyles values.</param>
        /// <param name="value">true to apply the specified style to the control; otherwise, false.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected new void SetStyle(ControlStyles flag, bool value)
        {
            if (!value
                && this.UseBufferedGraphics)
            {
                // While buffered, clearing UserPaint or AllPaintingInWmPaint is silently ignored
                // so the buffered pipeline keeps its required styles. If only those flags were
                // requested, nothing is changed.
                flag &= ~BufferedStyles;

                if (flag == 0)
                    return;
            }

            base.SetStyle(flag, value);
        }

        /// <summary>
        /// Uses SetStyle to set BufferedStyles, and set ResizeRedraw to true.
        /// </summary>
        protected virtual void InitBufferedGraphics()
        {
            this.SetStyle(BufferedStyles, true);
            // This passes the mask in SetStyle because OptimizedDoubleBuffer is not part of
            // BufferedStyles. The control's own buffer replaces the framework's double buffering.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
            this.ResizeRedraw = true;
        }

        /// <summary>
        /// Disposes the <see cref="UnifiedControl.buffer"/> variable and removes <see cref="ControlStyles.AllPaintingInWmPaint"/> style.
        /// </summary>
        protected virtual void InitUnbufferedGraphics()
        {
            // Once unbuffered, OnPaint never allocates a new buffer.
            Utilities.Dispose(ref this.buffer);

            this.SetStyle(ControlStyles.AllPaintingInWmPaint, false);
        }

        /// <summary>
        /// Raises the PaintBackground event.
        /// Fills the control's background using the color specified in the BackColor property
        /// Fills the background of the control using the color specified in the BackColor
        /// property, taking into account the control's BackgroundImage and Parent.
        /// Overriden to paint double bufferred background if <see cref="UseBufferedGraphics"/> set to true.
        /// </summary>
        /// <param name="e">A System.Windows.Forms.PaintEventArgs that contains event data.</param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // When buffered, the background is painted into the off-screen buffer by
            // DefaultPaintBackground during OnPaint. Painting it here as well would draw straight
            // to the screen and then be overwritten.
            if (!this.UseBufferedGraphics)
                base.OnPaintBackground(e);
        }

        /// <summary>
        /// When overriden in derived class, draws the control using the specified bounds of graphics.
        /// </summary>
        /// <param name="bounds">Bounds to draw in.</param>
        /// <param name="graphics">Graphics to draw on.</param>
        protected virtual void OnPaint(Rectangle bounds, Graphics graphics)
        {
        }

        /// <summary>
        /// Draws the background of the control. This is called even in transparent mode.
        /// </summary>
        /// <param name="pe">The paint event.</param>
        /// <param name="r">
        /// The rectangle occupied by the component. This is relative to the client-origin of the
        /// component, not parent-relative.
        /// </param>
        protected virtual void DefaultPaintBackground(PaintEventArgs pe, Rectangle r)
        {
            if (this.IsTransparent)
            {
                // Null means follow the static default, which is read on every paint.
                var backgroundRendering = this.BackgroundRendering ?? DefaultBackgroundRenderingMode;

                switch (backgroundRendering)
                {
                    // Nothing is painted, but the PaintBackground event is still raised below.
                    case BackgroundRenderingMode.None:
                        break;
                    case BackgroundRenderingMode.Default:
                        {
                            try
                            {
                                // If Control's own background painting throws, both the static
                                // default and this instance's explicit Default switch to Internal.
                                // Later paints then skip the failing path. The static change also
                                // affects every other instance that leaves BackgroundRendering
                                // null. The failed paint leaves the background unpainted.
                                this.BaseOnPaintBackground(pe);
                            }
                            catch (Exception ex)
                            {
                                if (DefaultBackgroundRenderingMode == BackgroundRenderingMode.Default)
                                    DefaultBackgroundRenderingMode = BackgroundRenderingMode.Internal;
                                if (this.BackgroundRendering == BackgroundRenderingMode.Default)
                                    this.BackgroundRendering = BackgroundRenderingMode.Internal;
                                Utilities.Nop(ex);
                            }

                            break;
                        }

                    case BackgroundRenderingMode.Internal:
                        {
                            this.DoPaintBackground(pe, r);

                            if (this.BackgroundImage != null)
                            {
                                // The helper is created lazily and disposed in Dispose. SetImage
                                // receives the current image, layout and client size on every
                                // paint.
                                if (this.tiledImageBackground == null)
                                    this.tiledImageBackground = new TiledImageBackground();
                                this.tiledImageBackground.SetImage(this.BackgroundImage,
                                    this.BackgroundImageLayout, this.ClientRectangle);
                                var image = this.tiledImageBackground.BackgroundImage;
                                if (image != null)
                                    pe.Graphics.DrawImageUnscaled(image, Point.Empty);
                            }

                            break;
                        }
                }
            }

            // This runs for every mode. RaisePaintBackgroundEvent itself fires only when
            // IsTransparent is true.
            this.RaisePaintBackgroundEvent(pe);
        }

        /// <summary>
        /// Calls <see cref="Control.OnPaintBackground(PaintEventArgs)"/>.
        /// </summary>
        protected virtual void BaseOnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }

        /// <summary>
        /// Raises <see cref="PaintBackground"/> event.
        /// </summary>
        /// <param name="e">A <see cref="PaintEventArgs"/> that contains the event data.</param>
        protected virtual void RaisePaintBackgroundEvent(PaintEventArgs e)
        {
            if (this.IsTransparent && this.PaintBackground != null)
                this.PaintBackground(this, e);
        }

        /// <summary>
        /// Raises the Paint event.
        /// Derived classes should override OnPaint(Rectangle, Graphics) rather than this method.
        /// Overriden from Control.OnPaint event.
        /// </summary>
        /// <param name="e">A System.Windows.Forms.PaintEventArgs that contains event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle clip = e.ClipRectangle;
            Rectangle bounds = this.ClientRectangle;

            // An empty clip returns before base.OnPaint, so the Paint event is not raised either.
            if (clip.IsEmpty)
                return;

            if (this.UseBufferedGraphics)
            {
                if (this.context == null)
                    this.context = BufferedGraphicsManager.Current;

                // The buffer is sized to ClientRectangle on the first paint after creation or a
                // resize, then reused across paints.
                if (this.buffer == null)
                    this.buffer = this.context.Allocate(e.Graphics, bounds);

                var g = this.buffer.Graphics;

                // this operation is necessary to avoid InvalidOperationException when using PrinterGraphics.
                g.ResetClip();

                // Only the invalidated area is redrawn. Pixels of the kept buffer outside the clip
                // still hold the previous frame when the whole buffer is rendered.
                g.IntersectClip(clip);

                this.PaintBackgroundAndContent(new PaintEventArgs(g, e.ClipRectangle), bounds);

                this.buffer.Render(e.Graphics);
            }
            else
            {
                // The unbuffered path paints only content. DefaultPaintBackground is never called
                // here, so Transparent, BackgroundRendering and the PaintBackground event have no
                // effect in this mode.
                this.OnPaint(e.ClipRectangle, e.Graphics);
            }

            // Paint event handlers draw directly on the screen graphics after the buffer has been
            // copied, so their output lies on top of the buffered image.
            base.OnPaint(e);
        }

        /// <summary>
        /// Raised when <see cref="Transparent"/> property changed.
        /// </summary>
        protected virtual void OnTransparentChanged()
        {
        }

        /// <summary>
        /// Raises the Resize event when overriden in derived class. Overriden from Control.OnResize event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Any buffer is dropped on every resize, even when unbuffered, so the next buffered
            // paint allocates one at the new size.
            this.buffer?.Dispose();
            this.buffer = null;

            if (this.UseBufferedGraphics)
            {
                this.Invalidate();
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Utilities.Dispose(ref tiledImageBackground);
                Utilities.Dispose(ref buffer);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// We cannot use Graphics.Clear, it's too slow.
        /// </summary>
        private static void PaintBackColor(PaintEventArgs e, Rectangle rectangle, Color backColor)
        {
            // A colour with alpha 0 draws nothing, leaving whatever is already in the buffer.
            if (backColor.A > 0)
            {
                using (Brush brush = new SolidBrush(backColor))
                {
                    e.Graphics.FillRectangle(brush, rectangle);
                }
            }
        }

        private bool RenderColorTransparent(Color c)
        {
            if (this.GetStyle(ControlStyles.SupportsTransparentBackColor))
            {
                // Alpha 0–254 counts as transparent, but only when SupportsTransparentBackColor is
                // set. Otherwise colours are never treated as transparent.
                return c.A < 255;
            }
            else
                return false;
        }

        private void PaintBackgroundAndContent(PaintEventArgs pe, Rectangle r)
        {
            // The background must go first because content is drawn over it on the same graphics.
            this.DefaultPaintBackground(pe, r);
            this.OnPaint(pe.ClipRectangle, pe.Graphics);
        }
    }
}
