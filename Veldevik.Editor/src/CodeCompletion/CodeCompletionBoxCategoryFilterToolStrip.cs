using Veldevik.Common;
using Veldevik.Editor.CodeCompletion.Painting;
using Veldevik.Syntax.CodeCompletion;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Veldevik.Editor.CodeCompletion
{
    /// <summary>
    /// Responsible for the "filter by category" toolbar at the top of the completion box window.
    /// Categories are toggled by toolbar buttons rather than a dropdown.
    /// </summary>
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class CodeCompletionBoxCategoryFilterToolStrip : ToolStrip, ICompletionBoxCategoryFilterUI
    {
        public CodeCompletionBoxCategoryFilterToolStrip(Func<CodeCompletionBoxPainter> getPainter)
        {
            this.getPainter = getPainter;
            GripStyle = ToolStripGripStyle.Hidden;
            this.TabStop = false;
            CanOverflow = false;
            Renderer = new CategoryFilterToolStripRenderer(getPainter);
        }

        static private Image? defaultImage;
        private AlphaImageList? categoryAlphaImages;
        private readonly Func<CodeCompletionBoxPainter> getPainter;
        private bool settingSelection;

        #region events

        /// <summary>
        /// Events that is raised if the category filter state (from the toolbar buttons) changes.
        /// </summary>
        public event EventHandler? SelectedCategoryFiltersChanged;
        #endregion

        #region categories
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ImageList? CategoryImages
        {
            get => ImageList;
            set
            {
                ImageList = value;
                if (value != null && DisplayScaling.NeedsScaling)
                    ImageScalingSize = ImageList.ImageSize;
            }
        }

        /// <summary>
        /// This is an alternative to CategoryImages for images with the per-pixel alpha channel.
        /// If this is not null, this collection will be preferred over CategoryImages,
        /// but only if the index of image on this list is different from -1.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public AlphaImageList? CategoryAlphaImages
        {
            get => categoryAlphaImages;
            set
            {
                categoryAlphaImages = value;
                if (value != null && DisplayScaling.NeedsScaling)
                    ImageScalingSize = value.ImageSize;
            }
        }

        /// <summary>
        /// The list of category filters to apply. Changing this on code does not raise
        /// the <see cref="SelectedCategoryFiltersChanged"/> event.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IReadOnlyList<CodeCompletionCategory> SelectedCategoryFilters
        {
            get => Items.Cast<ToolStripButton>().Where(x => x.Checked)
                .Select(GetButtonCategory).ToArray();
            set
            {
                var selection = new HashSet<CodeCompletionCategory>(value ?? Enumerable.Empty<CodeCompletionCategory>());

                settingSelection = true;
                foreach (var button in Items.Cast<ToolStripButton>())
                    button.Checked = selection.Contains(GetButtonCategory(button));
                settingSelection = false;
            }
        }

        #endregion

        /// <summary>
        /// Gets the control that represents this UI.
        /// </summary>
        /// <value>
        /// The control.
        /// </value>
        Control ICompletionBoxCategoryFilterUI.Control => this;

        private CodeCompletionBoxPainter Painter => getPainter();

        /// <summary>
        /// Replaces the toolbar buttons with one button for each of the given categories.
        /// </summary>
        public void SetAvailableCategories(IEnumerable<CodeCompletionCategory> categories)
        {
            Items.Clear();
            Items.AddRange(categories.Select(CreateButton).ToArray());
        }

        protected virtual void OnSelectedCategoryFiltersChanged()
        {
            SelectedCategoryFiltersChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual Image? CreateDefaultImage()
        {
            var result = new Bitmap(16, 16);

            using (var g = Graphics.FromImage(result))
            using (var b = new SolidBrush(Color.Orange))
                g.FillEllipse(b, new Rectangle(default, result.Size).DeflatedWithPadding(new Padding(4)));

            return result;
        }

        private CodeCompletionCategory GetButtonCategory(ToolStripButton button) => (CodeCompletionCategory)button.Tag;

        private Image? GetDefaultImage()
        {
            if (defaultImage == null)
                defaultImage = CreateDefaultImage();

            return defaultImage;
        }

        private ToolStripButton CreateButton(CodeCompletionCategory category)
        {
            var button = new ToolStripButton
            {
                ToolTipText = category.DisplayName,
                CheckOnClick = true,
                Tag = category,
                Margin = Painter.CategoryFilterButtonMargin,
                Padding = Painter.CategoryFilterButtonPadding
            };

            if (category.Image is Image directImage)
                button.Image = directImage;
            else if (category.ImageIndex != null)
            {
                if (CategoryAlphaImages != null && category.ImageIndex.Value >= 0 && category.ImageIndex.Value < CategoryAlphaImages.Images.Count)
                    button.Image = CategoryAlphaImages.Images[category.ImageIndex.Value];
                else
                    button.ImageIndex = category.ImageIndex.Value;
            }
            else
                button.Image = GetDefaultImage();

            button.CheckedChanged += Button_CheckedChanged;

            return button;
        }

        private void Button_CheckedChanged(object sender, EventArgs e)
        {
            if (!settingSelection)
                OnSelectedCategoryFiltersChanged();
        }
    }
}
