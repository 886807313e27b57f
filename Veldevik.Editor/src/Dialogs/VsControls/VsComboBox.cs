/*
 * Provides a combo box that either shows a native WinForms ComboBox or, once a ComboBoxPainter is
 * set, hides it and draws its own frame, button and arrow around a borderless TextBox that
 * displays the text. The native combo box holds the items, selection, data binding and formatting,
 * and most events and properties are forwarded straight to it. The text box mirrors comboBox.Text
 * and pushes typed text back through Text, with a suppression flag to stop the two copies from
 * echoing each other. Hover, press, focus, enabled and error state are combined into a
 * ControlState for the painter. UpdateInnerProperties must rerun after any painter, style or
 * enabled change, because it swaps which child is visible and reapplies the painter's colours. The
 * nested EnhancedComboBox and EnhancedTextBox add cue-banner placeholder text, and the combo box
 * also gets a switch that blocks opening the list.
 */
using System;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Veldevik.Common;

using ComponentModel = System.ComponentModel;

namespace Veldevik.Editor.Dialogs.VsControls
{
    /// <summary>
    /// Represents dropdown combo box that mimics Visual Studio toolbox.
    /// </summary>
    [ComponentModel.ToolboxItem(false)]
    public class VsComboBox : Control
    {
        /// <summary>
        /// The cue-banner messages set the grey hint text that a native combo or edit box shows
        /// while it is empty. EnhancedComboBox sends the CB form and EnhancedTextBox the EM form,
        /// both through the SendMessage import below.
        /// </summary>
        private const int CBSETCUEBANNER = 0x1703; // CB_SETCUEBANNER
        private const int EMSETCUEBANNER = 0x1501; // EM_SETCUEBANNER

        /// <summary>
        /// The native combo box owns the items, selection and text in every mode. With no painter
        /// it is also the control the user sees and works with directly.
        /// </summary>
        private readonly EnhancedComboBox comboBox;
        /// <summary>
        /// A borderless edit box shown in place of comboBox while a painter is set. It only mirrors
        /// comboBox.Text and feeds typed text back through Text.
        /// </summary>
        private readonly EnhancedTextBox textBox;
        /// <summary>
        /// Draw arguments for the whole client area and for the button strip, refilled on each
        /// paint rather than allocated. backgroundArgs is also filled, with a null Graphics, when
        /// UpdateInnerProperties asks the painter for colours.
        /// </summary>
        private readonly ComboBoxPainter.DrawElementArgs backgroundArgs
            = new ComboBoxPainter.DrawElementArgs();
        private readonly ComboBoxPainter.DrawElementArgs buttonArgs
            = new ComboBoxPainter.DrawElementArgs();
        /// <summary>
        /// Kept apart from comboBox.DropDownStyle so that the Simple style can be refused and so
        /// that a real change can trigger UpdateInnerProperties.
        /// </summary>
        private ComboBoxStyle dropDownStyle = ComboBoxStyle.DropDown;
        /// <summary>
        /// The hover and press flags feed GetControlState. isHovered is recomputed from the cursor
        /// position by UpdateHoverState; isPressed is set on left mouse-down in owner-drawn mode
        /// and cleared on left mouse-up.
        /// </summary>
        private bool isHovered;
        private bool isPressed;
        private ComboBoxPainter painter = null;
        private bool isError;
        /// <summary>
        /// True while this control writes into textBox itself, so that the text box's TextChanged
        /// handler does not push the same text back through Text.
        /// </summary>
        private bool textBoxChangedSuppressed;
        private bool canDropDown = true;

        private string placeholderText;

        /// <summary>
        /// Builds both children and wires the events that keep them in sync. It ends with
        /// UpdateInnerProperties, which decides which child is visible; with no painter set yet,
        /// that is the native combo box.
        /// </summary>
        public VsComboBox()
        {
            TabStop = true;

            comboBox = new EnhancedComboBox()
            {
                DropDownStyle = dropDownStyle,
                Visible = true,
            };

            DoubleBuffered = true;
            // The text box sits at a fixed 4-pixel inset. OnResize and SetBoundsCore recompute its
            // width from the button rectangle, so the width set here is only a starting value.
            textBox = new EnhancedTextBox()
            {
                BorderStyle = BorderStyle.None,
                Location = new Point(4, 4),
                Width = Width - GetButtonWidth(),
                Visible = false,
            };

            Controls.Add(comboBox);
            Controls.Add(textBox);

            // UserPaint with AllPaintingInWmPaint sends all drawing through OnPaint, and
            // ResizeRedraw repaints the frame after every size change.
            ControlStyles flags = ControlStyles.UserPaint |
                                  ControlStyles.ResizeRedraw |
                                  ControlStyles.AllPaintingInWmPaint |
                                  ControlStyles.OptimizedDoubleBuffer;
            SetStyle(flags, true);

            // Focused is left out of the control state while the list is open, so the frame has to
            // be repainted once the list closes to show focus again.
            comboBox.DropDownClosed += (s, e) =>
            {
                Invalidate();
            };

            // When either child changes size, the current bounds are submitted again so that
            // SetBoundsCore reapplies the MinimumHeight clamp. For example, a larger font that
            // makes textBox taller also makes this control taller.
            textBox.SizeChanged += (s, e) =>
            {
                UpdateSize();
            };

            comboBox.SizeChanged += (s, e) =>
            {
                UpdateSize();
            };

            // Clicks on the text box do not reach this control's OnClick. In DropDownList mode the
            // text box is read-only, so clicking the text opens the list here; in DropDown mode
            // the click only places the caret.
            textBox.Click += (s, e) =>
            {
                if (DropDownStyle == ComboBoxStyle.DropDownList)
                    ShowDropDown();

                if (!comboBox.Visible)
                    Invalidate();
            };

            // While the cursor is over the text box, this control gets no mouse events of its own.
            // The text box's enter, leave and focus events therefore recompute hover from the
            // cursor position. A repaint is only needed in owner-drawn mode, when comboBox is
            // hidden.
            textBox.MouseEnter += (s, e) =>
            {
                UpdateHoverState();
                if (!comboBox.Visible)
                    Invalidate();
            };

            textBox.MouseLeave += (s, e) =>
            {
                UpdateHoverState();
                if (!comboBox.Visible)
                    Invalidate();
            };

            textBox.GotFocus += (s, e) =>
            {
                HideTextBoxCaret();
                UpdateHoverState();
                if (!comboBox.Visible)
                    Invalidate();
            };

            textBox.LostFocus += (s, e) =>
            {
                UpdateHoverState();
                if (!comboBox.Visible)
                    Invalidate();
            };

            // In DropDownList mode a mouse press on the read-only text box would show its caret,
            // so the caret is hidden again here.
            textBox.MouseDown += (s, e) =>
            {
                HideTextBoxCaret();
            };

            // A selection change copies the chosen item's text into the text box under
            // suppression, so the write does not come back through Text and set comboBox.Text
            // again. The finally block clears the flag even if something in between throws.
            comboBox.SelectedIndexChanged += (s, e) =>
            {
                textBoxChangedSuppressed = true;

                try
                {
                    textBox.Text = comboBox.Text;

                    if (!comboBox.Visible)
                        Invalidate();
                }
                finally
                {
                    textBoxChangedSuppressed = false;
                }
            };

            // Typed text goes through Text into comboBox, which raises TextChanged. The Text
            // setter then copies comboBox.Text back into textBox; if that write raises this event
            // again, it stops at the Text == value check because both texts already match.
            textBox.TextChanged += (s, e) =>
            {
                // The caret is hidden before the suppression check, so that it also happens for
                // text this control writes itself.
                HideTextBoxCaret();

                if (textBoxChangedSuppressed)
                    return;

                Text = textBox.Text;
            };

            ControlUtilities.AttachShiftTabFocusRedirect(textBox, true);

            // Runs last so that visibility, read-only state and cursor match the initial DropDown
            // style and the null painter.
            UpdateInnerProperties();
        }

        /// <summary>
        /// Defines known themes.
        /// </summary>
        public enum KnownTheme
        {
            /// <summary>
            /// None.
            /// </summary>
            None,

            /// <summary>
            /// Light theme.
            /// </summary>
            Light,

            /// <summary>
            /// Dark theme.
            /// </summary>
            Dark,
        }

        /// <summary>
        /// Forwarded to EnhancedComboBox, which swallows the clicks and keys that would open the
        /// list. DroppedDown and ShowDropDown also check this flag, so the list cannot be opened
        /// through this control from code either.
        /// </summary>
        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Visible)]
        [ComponentModel.Browsable(true)]
        [ComponentModel.DefaultValue(true)]
        public virtual bool CanDropDown
        {
            get => canDropDown;
            set
            {
                if (value == canDropDown)
                    return;

                canDropDown = value;
                comboBox.CanDropDown = canDropDown;
            }
        }

        /// <summary>
        /// Stored here and pushed to both children, because either one may be the visible child.
        /// Each child sends the text again when its native handle is created, so a value set before
        /// the control is shown is not lost.
        /// </summary>
        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Visible)]
        [ComponentModel.Browsable(true)]
        public virtual string PlaceholderText
        {
            get => placeholderText;
            set
            {
                if (value == placeholderText)
                    return;

                placeholderText = value;
                textBox.SetPlaceholderText(placeholderText);
                comboBox.SetPlaceholderText(placeholderText);
            }
        }

        /// <summary>
        /// Gives direct access to the inner combo box. Text written straight to it without a
        /// selection change is not copied to the text box: only SelectedIndexChanged and this
        /// control's Text setter refresh it.
        /// </summary>
        [ComponentModel.Browsable(false)]
        public ComboBox InnerComboBox => comboBox;

        [ComponentModel.Browsable(false)]
        public TextBox InnerTextBox => textBox;

        /// <summary>
        /// comboBox is the source of Text. The setter copies back comboBox.Text rather than value,
        /// so the text box shows whatever the combo box kept. TextChanged is raised by hand because
        /// writing a child's text does not raise this control's own event.
        /// </summary>
        public override string Text
        {
            get => comboBox.Text;
            set
            {
                if (Text == value)
                    return;

                comboBox.Text = value;
                textBox.Text = comboBox.Text;
                OnTextChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// When true, GetPainterFlags adds the IsError flag. It only changes the drawing while a
        /// painter is set, since the native combo box ignores it.
        /// </summary>
        [ComponentModel.Browsable(true)]
        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Visible)]
        [ComponentModel.DefaultValue(false)]
        public virtual bool IsError
        {
            get => isError;
            set
            {
                if (value == isError)
                    return;

                isError = value;
                Invalidate();
            }
        }

        /// <summary>
        /// ForeColor and BackColor hide the base members and read and write the text box's colours,
        /// not this control's. UpdateInnerProperties overwrites both with painter colours whenever
        /// a painter is set.
        /// </summary>
        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Visible)]
        public new Color ForeColor
        {
            get => textBox.ForeColor;
            set => textBox.ForeColor = value;
        }

        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Visible)]
        public new Color BackColor
        {
            get => textBox.BackColor;
            set => textBox.BackColor = value;
        }

        /// <summary>
        /// Takes the larger of the text box bottom plus a 4-pixel margin, which matches its 4-pixel
        /// top inset, and the native combo height. For example, a 20-pixel text box at y 4 and a
        /// 21-pixel combo give max(24 + 4, 21) = 28.
        /// </summary>
        [ComponentModel.Browsable(false)]
        public virtual int MinimumHeight
        {
            get => Math.Max(textBox.Bottom + 4, comboBox.Height);
        }

        /// <summary>
        /// Width comes from the stored minimum, but the getter reports MinimumHeight for the height
        /// whatever height was stored through the setter.
        /// </summary>
        public override Size MinimumSize
        {
            get
            {
                Size result = base.MinimumSize;
                result.Height = MinimumHeight;
                return result;
            }
            set
            {
                base.MinimumSize = value;
            }
        }

        /// <summary>
        /// Simple is ignored and leaves the style unchanged. Any other change reaches comboBox and
        /// reruns UpdateInnerProperties, which makes the text box read-only with an arrow cursor
        /// for DropDownList and editable with an I-beam otherwise.
        /// </summary>
        [ComponentModel.Browsable(true)]
        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Visible)]
        public virtual ComboBoxStyle DropDownStyle
        {
            get
            {
                return dropDownStyle;
            }

            set
            {
                if (value == ComboBoxStyle.Simple)
                    return;

                comboBox.DropDownStyle = value;

                if (dropDownStyle != value)
                {
                    dropDownStyle = value;
                    comboBox.DropDownStyle = dropDownStyle;
                    UpdateInnerProperties();
                }
            }
        }

        /// <summary>
        /// A non-null painter switches to owner-drawn mode, which hides comboBox and shows textBox;
        /// null returns to the native combo box. Refresh repaints at once, after
        /// UpdateInnerProperties has applied the painter's colours.
        /// </summary>
        [ComponentModel.Browsable(false)]
        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Visible)]
        public virtual ComboBoxPainter Painter
        {
            get
            {
                return painter;
            }

            set
            {
                if (painter != value)
                {
                    painter = value;
                    UpdateInnerProperties();
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Returns the native combo box's own collection, so adding or removing items through it
        /// changes the list directly.
        /// </summary>
        [ComponentModel.Category("Data")]
        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Content)]
        [ComponentModel.Localizable(true)]
        [ComponentModel.MergableProperty(false)]
        [ComponentModel.Browsable(false)]
        public ComboBox.ObjectCollection Items => comboBox.Items;

        [ComponentModel.Browsable(false)]
        [ComponentModel.EditorBrowsable(
            ComponentModel.EditorBrowsableState.Never)]
        public new event EventHandler BackgroundImageChanged
        {
            add
            {
                comboBox.BackgroundImageChanged += value;
            }

            remove
            {
                comboBox.BackgroundImageChanged -= value;
            }
        }

        [ComponentModel.Browsable(false)]
        [ComponentModel.EditorBrowsable(
            ComponentModel.EditorBrowsableState.Never)]
        public new event EventHandler BackgroundImageLayoutChanged
        {
            add
            {
                comboBox.BackgroundImageLayoutChanged += value;
            }

            remove
            {
                comboBox.BackgroundImageLayoutChanged -= value;
            }
        }

        [ComponentModel.Browsable(false)]
        [ComponentModel.EditorBrowsable(
            ComponentModel.EditorBrowsableState.Never)]
        public new event EventHandler PaddingChanged
        {
            add
            {
            }

            remove
            {
            }
        }

        /// <summary>
        /// Each of these events is forwarded by attaching the handler to comboBox. Handlers
        /// therefore receive the inner combo box as sender, not this control.
        /// </summary>
        [ComponentModel.Category("Behavior")]
        public event DrawItemEventHandler DrawItem
        {
            add
            {
                comboBox.DrawItem += value;
            }

            remove
            {
                comboBox.DrawItem -= value;
            }
        }

        [ComponentModel.Category("Behavior")]
        public event EventHandler DropDown
        {
            add
            {
                comboBox.DropDown += value;
            }

            remove
            {
                comboBox.DropDown -= value;
            }
        }

        [ComponentModel.Category("Behavior")]
        public event MeasureItemEventHandler MeasureItem
        {
            add
            {
                comboBox.MeasureItem += value;
            }

            remove
            {
                comboBox.MeasureItem -= value;
            }
        }

        [ComponentModel.Category("Behavior")]
        public event EventHandler SelectedIndexChanged
        {
            add
            {
                comboBox.SelectedIndexChanged += value;
            }

            remove
            {
                comboBox.SelectedIndexChanged -= value;
            }
        }

        [ComponentModel.Category("Behavior")]
        public event EventHandler SelectionChangeCommitted
        {
            add
            {
                comboBox.SelectionChangeCommitted += value;
            }

            remove
            {
                comboBox.SelectionChangeCommitted -= value;
            }
        }

        [ComponentModel.Category("Behavior")]
        public event EventHandler DropDownStyleChanged
        {
            add
            {
                comboBox.DropDownStyleChanged += value;
            }

            remove
            {
                comboBox.DropDownStyleChanged -= value;
            }
        }

        /// <summary>
        /// Unlike the forwarded events, Paint handlers attach to this control itself and run from
        /// base.OnPaint. In owner-drawn mode OnPaint skips base.OnPaint, so they are only raised
        /// while no painter is set.
        /// </summary>
        [ComponentModel.Browsable(false)]
        [ComponentModel.EditorBrowsable(
            ComponentModel.EditorBrowsableState.Never)]
        public new event PaintEventHandler Paint
        {
            add
            {
                base.Paint += value;
            }

            remove
            {
                base.Paint -= value;
            }
        }

        [ComponentModel.Category("Behavior")]
        public event EventHandler TextUpdate
        {
            add
            {
                comboBox.TextUpdate += value;
            }

            remove
            {
                comboBox.TextUpdate -= value;
            }
        }

        [ComponentModel.Category("Behavior")]
        public event EventHandler DropDownClosed
        {
            add
            {
                comboBox.DropDownClosed += value;
            }

            remove
            {
                comboBox.DropDownClosed -= value;
            }
        }

        [ComponentModel.Category("Property Changed")]
        public event EventHandler DataSourceChanged
        {
            add
            {
                comboBox.DataSourceChanged += value;
            }

            remove
            {
                comboBox.DataSourceChanged -= value;
            }
        }

        [ComponentModel.Category("Property Changed")]
        public event EventHandler DisplayMemberChanged
        {
            add
            {
                comboBox.DisplayMemberChanged += value;
            }

            remove
            {
                comboBox.DisplayMemberChanged -= value;
            }
        }

        [ComponentModel.Category("Property Changed")]
        public event ListControlConvertEventHandler Format
        {
            add
            {
                comboBox.Format += value;
            }

            remove
            {
                comboBox.Format -= value;
            }
        }

        [ComponentModel.Browsable(false)]
        [ComponentModel.EditorBrowsable(
            ComponentModel.EditorBrowsableState.Advanced)]
        [ComponentModel.Category("Property Changed")]
        public event EventHandler FormatInfoChanged
        {
            add
            {
                comboBox.FormatInfoChanged += value;
            }

            remove
            {
                comboBox.FormatInfoChanged -= value;
            }
        }

        [ComponentModel.Category("Property Changed")]
        public event EventHandler FormatStringChanged
        {
            add
            {
                comboBox.FormatStringChanged += value;
            }

            remove
            {
                comboBox.FormatStringChanged -= value;
            }
        }

        [ComponentModel.Category("Property Changed")]
        public event EventHandler FormattingEnabledChanged
        {
            add
            {
                comboBox.FormattingEnabledChanged += value;
            }

            remove
            {
                comboBox.FormattingEnabledChanged -= value;
            }
        }

        [ComponentModel.Category("Property Changed")]
        public event EventHandler ValueMemberChanged
        {
            add
            {
                comboBox.ValueMemberChanged += value;
            }

            remove
            {
                comboBox.ValueMemberChanged -= value;
            }
        }

        [ComponentModel.Category("Property Changed")]
        public event EventHandler SelectedValueChanged
        {
            add
            {
                comboBox.SelectedValueChanged += value;
            }

            remove
            {
                comboBox.SelectedValueChanged -= value;
            }
        }

        [ComponentModel.DefaultValue(AutoCompleteMode.None)]
        [ComponentModel.Browsable(true)]
        [ComponentModel.EditorBrowsable(
            ComponentModel.EditorBrowsableState.Always)]
        public virtual AutoCompleteMode AutoCompleteMode
        {
            get
            {
                return comboBox.AutoCompleteMode;
            }

            set
            {
                comboBox.AutoCompleteMode = value;
            }
        }

        [ComponentModel.DefaultValue(AutoCompleteSource.None)]
        [ComponentModel.Browsable(true)]
        [ComponentModel.EditorBrowsable(
            ComponentModel.EditorBrowsableState.Always)]
        public virtual AutoCompleteSource AutoCompleteSource
        {
            get
            {
                return comboBox.AutoCompleteSource;
            }

            set
            {
                comboBox.AutoCompleteSource = value;
            }
        }

        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Content)]
        [ComponentModel.Localizable(true)]
        [ComponentModel.Browsable(false)]
        [ComponentModel.EditorBrowsable(
            ComponentModel.EditorBrowsableState.Always)]
        public virtual AutoCompleteStringCollection AutoCompleteCustomSource
        {
            get
            {
                return comboBox.AutoCompleteCustomSource;
            }

            set
            {
                comboBox.AutoCompleteCustomSource = value;
            }
        }

        [ComponentModel.Browsable(false)]
        [ComponentModel.EditorBrowsable(
            ComponentModel.EditorBrowsableState.Never)]
        public override Image BackgroundImage
        {
            get
            {
                return base.BackgroundImage;
            }

            set
            {
                base.BackgroundImage = value;
            }
        }

        [ComponentModel.Browsable(false)]
        [ComponentModel.EditorBrowsable(
            ComponentModel.EditorBrowsableState.Never)]
        public override ImageLayout BackgroundImageLayout
        {
            get
            {
                return base.BackgroundImageLayout;
            }

            set
            {
                base.BackgroundImageLayout = value;
            }
        }

        [ComponentModel.DefaultValue(null)]
        [ComponentModel.RefreshProperties(
            ComponentModel.RefreshProperties.Repaint)]
        [ComponentModel.AttributeProvider(typeof(ComponentModel.IListSource))]
        public virtual object DataSource
        {
            get
            {
                return comboBox.DataSource;
            }

            set
            {
                comboBox.DataSource = value;
            }
        }

        [ComponentModel.Category("Behavior")]
        [ComponentModel.DefaultValue(DrawMode.Normal)]
        [ComponentModel.RefreshProperties(
            ComponentModel.RefreshProperties.Repaint)]
        public virtual DrawMode DrawMode
        {
            get
            {
                return comboBox.DrawMode;
            }

            set
            {
                comboBox.DrawMode = value;
            }
        }

        [ComponentModel.Category("Behavior")]
        [ComponentModel.Browsable(true)]
        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Visible)]
        [ComponentModel.EditorBrowsable(
            ComponentModel.EditorBrowsableState.Always)]
        [ComponentModel.DefaultValue(400)]
        public virtual int DropDownWidth
        {
            get
            {
                return comboBox.DropDownWidth;
            }

            set
            {
                comboBox.DropDownWidth = value;
            }
        }

        [ComponentModel.Category("Behavior")]
        [ComponentModel.Browsable(true)]
        [ComponentModel.EditorBrowsable(
            ComponentModel.EditorBrowsableState.Always)]
        [ComponentModel.DefaultValue(106)]
        public virtual int DropDownHeight
        {
            get
            {
                return comboBox.DropDownHeight;
            }

            set
            {
                comboBox.DropDownHeight = value;
            }
        }

        /// <summary>
        /// While CanDropDown is false, the setter ignores both opening and closing requests.
        /// </summary>
        [ComponentModel.Browsable(false)]
        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool DroppedDown
        {
            get
            {
                return comboBox.DroppedDown;
            }

            set
            {
                if (!CanDropDown)
                    return;

                comboBox.DroppedDown = value;
            }
        }

        [ComponentModel.Category("Appearance")]
        [ComponentModel.DefaultValue(FlatStyle.Standard)]
        [ComponentModel.Localizable(true)]
        public virtual FlatStyle FlatStyle
        {
            get
            {
                return comboBox.FlatStyle;
            }

            set
            {
                comboBox.FlatStyle = value;
            }
        }

        [ComponentModel.Category("Behavior")]
        [ComponentModel.DefaultValue(true)]
        [ComponentModel.Localizable(true)]
        public virtual bool IntegralHeight
        {
            get
            {
                return comboBox.IntegralHeight;
            }

            set
            {
                comboBox.IntegralHeight = value;
            }
        }

        [ComponentModel.Category("Behavior")]
        [ComponentModel.Localizable(true)]
        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Visible)]
        [ComponentModel.Browsable(false)]
        public virtual int ItemHeight
        {
            get
            {
                return comboBox.ItemHeight;
            }

            set
            {
                comboBox.ItemHeight = value;
            }
        }

        [ComponentModel.Category("Behavior")]
        [ComponentModel.DefaultValue(8)]
        [ComponentModel.Localizable(true)]
        public virtual int MaxDropDownItems
        {
            get
            {
                return comboBox.MaxDropDownItems;
            }

            set
            {
                comboBox.MaxDropDownItems = value;
            }
        }

        [ComponentModel.Category("Behavior")]
        [ComponentModel.DefaultValue(0)]
        [ComponentModel.Localizable(true)]
        public virtual int MaxLength
        {
            get
            {
                return comboBox.MaxLength;
            }

            set
            {
                comboBox.MaxLength = value;
            }
        }

        [ComponentModel.Browsable(false)]
        [ComponentModel.EditorBrowsable(
            ComponentModel.EditorBrowsableState.Never)]
        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual new Padding Padding
        {
            get
            {
                return base.Padding;
            }

            set
            {
                base.Padding = value;
            }
        }

        /// <summary>
        /// DefaultSize reads this while the base Control constructor is still running, before
        /// comboBox has been assigned. The null branch covers that moment by falling back to the
        /// base default height.
        /// </summary>
        [ComponentModel.Browsable(false)]
        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual int PreferredHeight
        {
            get
            {
                if (comboBox != null)
                    return comboBox.PreferredHeight;

                return base.DefaultSize.Height;
            }
        }

        [ComponentModel.Browsable(false)]
        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual int SelectedIndex
        {
            get
            {
                return comboBox.SelectedIndex;
            }

            set
            {
                comboBox.SelectedIndex = value;
            }
        }

        [ComponentModel.Browsable(false)]
        [ComponentModel.Bindable(true)]
        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual object SelectedItem
        {
            get
            {
                return comboBox.SelectedItem;
            }

            set
            {
                comboBox.SelectedItem = value;
            }
        }

        /// <summary>
        /// These selection members work on the text box, which is the visible editor only while a
        /// painter is set.
        /// </summary>
        [ComponentModel.Browsable(false)]
        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual string SelectedText
        {
            get
            {
                return textBox.SelectedText;
            }
            set
            {
                textBox.SelectedText = value;
            }
        }

        [ComponentModel.Browsable(false)]
        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual int SelectionLength
        {
            get
            {
                return textBox.SelectionLength;
            }
            set
            {
                textBox.SelectionLength = value;
            }
        }

        [ComponentModel.Browsable(false)]
        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual int SelectionStart
        {
            get
            {
                return textBox.SelectionStart;
            }
            set
            {
                textBox.SelectionStart = value;
            }
        }

        [ComponentModel.Category("Behavior")]
        [ComponentModel.DefaultValue(false)]
        public virtual bool Sorted
        {
            get
            {
                return comboBox.Sorted;
            }

            set
            {
                comboBox.Sorted = value;
            }
        }

        [ComponentModel.Category("Data")]
        [ComponentModel.DefaultValue("")]
        public virtual string DisplayMember
        {
            get
            {
                return comboBox.DisplayMember;
            }

            set
            {
                comboBox.DisplayMember = value;
            }
        }

        [ComponentModel.Browsable(false)]
        [ComponentModel.EditorBrowsable(
            ComponentModel.EditorBrowsableState.Advanced)]
        [ComponentModel.DefaultValue(null)]
        public IFormatProvider FormatInfo
        {
            get
            {
                return comboBox.FormatInfo;
            }

            set
            {
                comboBox.FormatInfo = value;
            }
        }

        [ComponentModel.DefaultValue("")]
        [ComponentModel.MergableProperty(false)]
        public string FormatString
        {
            get
            {
                return comboBox.FormatString;
            }
            set
            {
                comboBox.FormatString = value;
            }
        }

        [ComponentModel.DefaultValue(false)]
        public bool FormattingEnabled
        {
            get
            {
                return comboBox.FormattingEnabled;
            }

            set
            {
                comboBox.FormattingEnabled = value;
            }
        }

        [ComponentModel.Category("Data")]
        [ComponentModel.DefaultValue("")]
        public string ValueMember
        {
            get
            {
                return comboBox.ValueMember;
            }

            set
            {
                comboBox.ValueMember = value;
            }
        }

        [ComponentModel.Category("Data")]
        [ComponentModel.DefaultValue(null)]
        [ComponentModel.Browsable(false)]
        [ComponentModel.DesignerSerializationVisibility(
            ComponentModel.DesignerSerializationVisibility.Hidden)]
        [ComponentModel.Bindable(true)]
        public object SelectedValue
        {
            get
            {
                return comboBox.SelectedValue;
            }
            set
            {
                comboBox.SelectedValue = value;
            }
        }

        /// <summary>
        /// 121 pixels wide and as tall as the combo box prefers. During base construction the
        /// height comes from the fallback in PreferredHeight.
        /// </summary>
        protected override Size DefaultSize => new Size(121, PreferredHeight);

        /// <summary>
        /// Selects the text in the text box, not in the native combo box.
        /// </summary>
        public virtual void SelectAll()
        {
            textBox.SelectAll();
        }

        /// <summary>
        /// None returns to the native combo box, while Light and Dark use the shared painter
        /// instances. Any other value leaves the current painter unchanged, because the switch has
        /// no default case.
        /// </summary>
        public virtual void SetKnownTheme(KnownTheme theme)
            {
            switch (theme)
            {
                case KnownTheme.None:
                    Painter = null;
                    break;
                case KnownTheme.Light:
                    Painter = ComboBoxPainterLight.Instance;
                    break;
                case KnownTheme.Dark:
                    Painter = ComboBoxPainterDark.Instance;
                    break;
            }
        }

        /// <summary>
        /// Starts from the system scroll bar width, raises it to at least 17 and adds one when
        /// MathUtilities.IsEven reports it even. For example, 17 stays 17, 16 becomes 17, and 20
        /// becomes 21.
        /// </summary>
        protected virtual int GetButtonWidth()
        {
            int width = SystemInformation.VerticalScrollBarWidth;

            if (width < 17)
            {
                width = 17;
            }

            if (MathUtilities.IsEven(width))
            {
                width++;
            }

            return width;
        }

        /// <summary>
        /// A strip on the right of the client area, inset by penWidth at the top, bottom and right
        /// so it stays inside the border. For example, a 121x21 client area with a 17-pixel button
        /// and penWidth 1 gives x 104, y 1, width 16 and height 19.
        /// </summary>
        protected virtual Rectangle GetButtonRect(int penWidth = 1)
        {
            Rectangle result = ClientRectangle;
            int width = GetButtonWidth();
            return new Rectangle(result.Width - width, penWidth, width - penWidth, result.Height - (penWidth * 2));
        }

        /// <summary>
        /// ORs together one flag for each active condition and returns Normal when none applies.
        /// Focused is only added while the list is closed, so an open list draws without the focus
        /// look.
        /// </summary>
        protected virtual ControlState GetControlState()
        {
            ControlState result = 0;

            if (!Enabled)
                result |= ControlState.Disabled;

            if (isPressed)
                result |= ControlState.Pressed;

            if (isHovered)
                result |= ControlState.Hovered;

            if (textBox.Focused || comboBox.Focused)
            {
                if (!comboBox.DroppedDown)
                    result |= ControlState.Focused;
            }

            return result != 0 ? result : ControlState.Normal;
        }

        /// <summary>
        /// Fills args for colour queries outside painting. Graphics is null here, so painters must
        /// not draw with these arguments.
        /// </summary>
        protected virtual void PrepareDrawElementArgs(ComboBoxPainter.DrawElementArgs args)
        {
            args.ControlState = GetControlState();
            args.Graphics = null;
            args.Rect = ClientRectangle;
            args.Flags = GetPainterFlags();
        }

        /// <summary>
        /// Only IsError is mapped so far; without it the result is None.
        /// </summary>
        protected virtual ComboBoxPainter.BackgroundPaintFlags GetPainterFlags()
        {
            var result = ComboBoxPainter.BackgroundPaintFlags.None;

            if (IsError)
                result |= ComboBoxPainter.BackgroundPaintFlags.IsError;

            return result;
        }

        /// <summary>
        /// With no painter the native combo box draws itself and the base paint runs. Otherwise the
        /// painter gets the shared state and flags, with the whole client area for the background
        /// and border and the button rectangle for the button and arrow.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (Painter == null)
            {
                base.OnPaint(e);
                return;
            }

            var gr = e.Graphics;
            var rect = ClientRectangle;
            var controlState = GetControlState();
            var buttonRect = GetButtonRect();
            var flags = GetPainterFlags();

            backgroundArgs.ControlState = controlState;
            backgroundArgs.Graphics = gr;
            backgroundArgs.Rect = rect;
            backgroundArgs.Flags = flags;

            // The order matters: background, then button background, then arrow on top of it, and
            // the border last so that nothing covers it.
            Painter.PaintBackground(this, backgroundArgs);

            buttonArgs.ControlState = controlState;
            buttonArgs.Graphics = gr;
            buttonArgs.Rect = buttonRect;
            buttonArgs.Flags = flags;

            Painter.PaintButtonBackground(
                this,
                buttonArgs);

            Painter.PaintArrow(this, buttonArgs);

            Painter.PaintBorder(this, backgroundArgs);
        }

        /// <summary>
        /// Switches between the native and owner-drawn children, sets the text box's read-only
        /// state and cursor for the current style, and with a painter applies its colours.
        /// </summary>
        protected virtual void UpdateInnerProperties()
        {
            if (Painter != null)
            {
                comboBox.Visible = false;
                textBox.Visible = true;
            }
            else
            {
                comboBox.Visible = true;
                textBox.Visible = false;
            }

            switch (dropDownStyle)
            {
                case ComboBoxStyle.DropDownList:
                    textBox.ReadOnly = true;
                    textBox.Cursor = Cursors.Default;
                    break;

                default:
                    textBox.ReadOnly = false;
                    textBox.Cursor = Cursors.IBeam;
                    break;
            }

            // The colours depend on the control state, which includes Disabled, so this has to
            // rerun after Enabled changes, as OnEnabledChanged does. Assigning ForeColor and
            // BackColor already writes the text box; the combo box then gets the same values.
            if (Painter != null)
            {
                PrepareDrawElementArgs(backgroundArgs);
                ForeColor = Painter.GetTextColor(this, backgroundArgs);
                BackColor = Painter.GetBackgroundColor(this, backgroundArgs);
                textBox.ForeColor = ForeColor;
                textBox.BackColor = BackColor;
                comboBox.ForeColor = ForeColor;
                comboBox.BackColor = BackColor;
            }
        }

        /// <summary>
        /// Clicks that reach this control itself, such as on the button strip not covered by the
        /// text box, open the list. ShowDropDown checks Enabled and CanDropDown first.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            ShowDropDown();
        }

        /// <summary>
        /// The native combo box always covers the whole control. The text box stretches to one
        /// pixel left of the button, so for a 121-pixel width with the button at 104 and the text
        /// box at x 4 it becomes 104 - 1 - 4 = 99 pixels wide.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            comboBox.Size = Size;

            var buttonRect = GetButtonRect();

            textBox.Width = (buttonRect.Left - 1) - textBox.Left;

            Invalidate();
        }

        /// <summary>
        /// Both children follow the enabled state, and the colours are taken again because the
        /// painter may return different colours for the Disabled state.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);

            comboBox.Enabled = Enabled;
            textBox.Enabled = Enabled;

            UpdateInnerProperties();

            Invalidate();
        }

        /// <summary>
        /// Native mode and a disabled control never count as hovered. In DropDownList mode the
        /// whole control acts as one button, so anywhere in the client area counts; otherwise the
        /// text area is for editing and only the button strip counts.
        /// </summary>
        protected virtual bool GetHoverStateFromMousePosition()
        {
            if (!Enabled || comboBox.Visible)
                return false;

            var mousePos = PointToClient(Control.MousePosition);
            var buttonRect = GetButtonRect();
            var overButtonRect = buttonRect.Contains(mousePos);
            var overClientRect = ClientRectangle.Contains(mousePos);

            if (DropDownStyle == ComboBoxStyle.DropDownList)
            {
                return overClientRect;
            }
            else
            {
                return overButtonRect;
            }
        }

        /// <summary>
        /// Only a real change of hover state causes a repaint, so frequent mouse-move calls are
        /// cheap.
        /// </summary>
        protected virtual void UpdateHoverState()
        {
            bool newState = GetHoverStateFromMousePosition();

            if (newState != isHovered)
            {
                isHovered = newState;
                Invalidate();
            }
        }

        /// <summary>
        /// The enter, leave and move overrides recompute hover from the cursor instead of trusting
        /// the event, because moving onto the child text box raises MouseLeave here even though the
        /// cursor is still inside.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            UpdateHoverState();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            UpdateHoverState();
        }

        /// <summary>
        /// Any height below MinimumHeight is raised to it before the base applies the bounds. The
        /// button rectangle used here comes from the current client area, before the new width
        /// takes effect; OnResize computes the text box width again after the change.
        /// </summary>
        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            height = Math.Max(height, MinimumHeight);

            var buttonRect = GetButtonRect();

            textBox.Width = (buttonRect.Left - 1) - textBox.Left;

            base.SetBoundsCore(x, y, width, height, specified);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            UpdateHoverState();
        }

        /// <summary>
        /// Only the left button clears the pressed state, which matches OnMouseDown setting it only
        /// for the left button.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.Button != MouseButtons.Left)
                return;

            isPressed = false;

            if (!comboBox.Visible)
                Invalidate();
        }

        /// <summary>
        /// Focus given to this control is passed on to the text box whenever it can take focus. In
        /// DropDownList mode the caret is then hidden again.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            if (textBox.CanFocus)
                textBox.Focus();

            HideTextBoxCaret();
            UpdateHoverState();
            Invalidate();
        }

        /// <summary>
        /// Hover is recomputed and the control repainted so that the focus look goes away.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            UpdateHoverState();
            Invalidate();
        }

        /// <summary>
        /// Resyncs the text box whenever TextChanged is raised and the two texts differ. The write
        /// happens under suppression so it does not come back through Text.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);

            if (textBox.Text != Text)
            {
                textBoxChangedSuppressed = true;

                try
                {
                    textBox.Text = Text;
                }
                finally
                {
                    textBoxChangedSuppressed = false;
                }
            }
        }

        /// <summary>
        /// A press focuses the text box and repaints. Only a left press in owner-drawn mode sets
        /// isPressed, because the native combo box draws its own pressed look.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (!Enabled)
                return;

            if (textBox.Visible)
                textBox.Focus();

            Invalidate();

            if (e.Button != MouseButtons.Left || comboBox.Visible)
                return;

            isPressed = true;

            if (!comboBox.Visible)
                Invalidate();
        }

        /// <summary>
        /// Leave and Enter repaint so the frame shows the focus change. Enter also moves focus into
        /// the text box when it is visible and the control is enabled.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            Invalidate();
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            Invalidate();

            if (!Enabled)
                return;

            if (textBox.Visible)
                textBox.Focus();
        }

        /// <summary>
        /// Opens the list through the native combo box even in owner-drawn mode, where that combo
        /// box is hidden. The repaint drops the Focused look while the list is open.
        /// </summary>
        protected virtual void ShowDropDown()
        {
            if (!Enabled || !CanDropDown)
                return;

            comboBox.DroppedDown = true;
            Invalidate();
        }

        /// <summary>
        /// lParam is marshalled as a UTF-16 string, which is the form the cue-banner messages
        /// expect. Only those two messages are sent through this import.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(
                    IntPtr hWnd,
                    int msg,
                    int wParam,
                    [MarshalAs(UnmanagedType.LPWStr)]
                    string lParam);

        private Rectangle GetTextRect()
        {
            var result = ClientRectangle;
            int width = GetButtonWidth();
            return new Rectangle(1, 1, result.Width - width - 1, result.Height - 2);
        }

        /// <summary>
        /// The editable DropDown style keeps its caret. Every other style that reaches here, in
        /// practice DropDownList, hides it through OSUtils.HideCaret on the text box handle.
        /// </summary>
        protected virtual void HideTextBoxCaret()
        {
            if (DropDownStyle == ComboBoxStyle.DropDown)
            {
                return;
            }

            OSUtils.HideCaret(textBox.Handle);
        }

        /// <summary>
        /// Submits the unchanged location and size again so that SetBoundsCore reapplies the height
        /// clamp after a child has been resized.
        /// </summary>
        private void UpdateSize()
        {
            SetBounds(Left, Top, Width, Height, BoundsSpecified.Size);
        }

        /// <summary>
        /// A text box that remembers its placeholder so it can be applied to the native window
        /// whenever a handle exists.
        /// </summary>
        internal class EnhancedTextBox : TextBox
        {
            private string placeholderText;

            public override string Text
            {
                get => base.Text;
                set
                {
                    base.Text = value;
                }
            }

            /// <summary>
            /// Skips repeated values unless force is set. Before a handle exists the text is only
            /// stored, and null is sent as an empty string, which clears the banner.
            /// </summary>
            public void SetPlaceholderText(string text, bool force = false)
            {
                if (text == placeholderText && !force)
                    return;

                placeholderText = text;

                if (!IsHandleCreated)
                    return;

                // wParam 0 means the banner is not shown while the box has focus.
                VsComboBox.SendMessage(
                    Handle,
                    EMSETCUEBANNER,
                    0,
                    (placeholderText ?? string.Empty));
            }

            /// <summary>
            /// A new native window starts without a banner, so the stored text is sent again with
            /// force, which gets past the equality check.
            /// </summary>
            protected override void OnHandleCreated(EventArgs e)
            {
                base.OnHandleCreated(e);
                SetPlaceholderText(placeholderText, true);
            }
        }

        /// <summary>
        /// A combo box that adds placeholder text and can refuse to open its list while CanDropDown
        /// is false.
        /// </summary>
        internal class EnhancedComboBox : ComboBox
        {
            private const int WMLBUTTONDOWN = 0x0201; // WM_LBUTTONDOWN
            private const int WMLBUTTONDBLCLK = 0x0203; // WM_LBUTTONDBLCLK
            private const int WMKEYDOWN = 0x0100; // WM_KEYDOWN

            private string placeholderText;

            [ComponentModel.DesignerSerializationVisibility(
                ComponentModel.DesignerSerializationVisibility.Visible)]
            [ComponentModel.Browsable(true)]
            public virtual bool CanDropDown { get; set; } = true;

            public override string Text
            {
                get => base.Text;
                set
                {
                    base.Text = value;
                }
            }

            /// <summary>
            /// Works like the text box version, but sends the combo-box cue-banner message and is
            /// replayed from this class's OnHandleCreated.
            /// </summary>
            public void SetPlaceholderText(string text, bool force = false)
            {
                if (text == placeholderText && !force)
                    return;

                placeholderText = text;

                if (!IsHandleCreated)
                    return;

                VsComboBox.SendMessage(
                    Handle,
                    CBSETCUEBANNER,
                    0,
                    placeholderText ?? string.Empty);
            }

            /// <summary>
            /// While the list is blocked, F4 and Alt+Down are marked handled and not passed to the
            /// base, so the keyboard shortcuts do not open it.
            /// </summary>
            protected override void OnKeyDown(KeyEventArgs e)
            {
                if (!CanDropDown)
                {
                    if (e.KeyCode == Keys.F4 || (e.Alt && e.KeyCode == Keys.Down))
                    {
                        e.Handled = true;
                        return;
                    }
                }

                base.OnKeyDown(e);
            }

            /// <summary>
            /// While blocked, left clicks and double clicks are dropped before the native control
            /// sees them, and so are F4 and Down when they arrive as WM_KEYDOWN. All other messages
            /// pass through unchanged.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                if (!CanDropDown)
                {
                    if (m.Msg == WMLBUTTONDOWN || m.Msg == WMLBUTTONDBLCLK)
                    {
                        return;
                    }

                    if (m.Msg == WMKEYDOWN)
                    {
                        // The virtual-key code is in the low 16 bits of wParam.
                        Keys keyCode = (Keys)(m.WParam.ToInt32() & 0xFFFF);

                        if (keyCode == Keys.F4 || keyCode == Keys.Down)
                        {
                            return;
                        }
                    }
                }

                base.WndProc(ref m);
            }

            /// <summary>
            /// Sends the stored placeholder again on each new native handle, forcing it past the
            /// equality check.
            /// </summary>
            protected override void OnHandleCreated(EventArgs e)
            {
                base.OnHandleCreated(e);
                SetPlaceholderText(placeholderText, true);
            }
        }
    }
}
