using System;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Editor
{
    /// <summary>
    /// The gutter at the left of the editor: line numbers and the marks of changed lines.
    /// </summary>
    public class Gutter
    {
        private readonly Control owner;
        private GutterOptions options;
        private Color lineModificatorChangedColor = EditConsts.DefaultLineModificatorChangedColor;
        private Color lineModificatorSavedColor = EditConsts.DefaultLineModificatorSavedColor;

        /// <summary>
        /// Initializes a new instance of the <see cref="Gutter"/> class for the control it is painted on.
        /// </summary>
        public Gutter(Control owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Gets or sets the gutter options.
        /// </summary>
        public GutterOptions Options
        {
            get => options;
            set
            {
                if (options == value)
                    return;

                options = value;
                owner.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the color of the mark of changed, unsaved lines.
        /// </summary>
        public Color LineModificatorChangedColor
        {
            get => lineModificatorChangedColor;
            set
            {
                lineModificatorChangedColor = value;
                owner.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the color of the mark of changed, saved lines.
        /// </summary>
        public Color LineModificatorSavedColor
        {
            get => lineModificatorSavedColor;
            set
            {
                lineModificatorSavedColor = value;
                owner.Invalidate();
            }
        }

        /// <summary>
        /// Gets the options with the flag set or cleared as the value says; a null value leaves them unchanged.
        /// </summary>
        public static GutterOptions ChangeOptionsIfSpecified(GutterOptions options, GutterOptions flag, bool? value)
        {
            if (value == null)
                return options;

            return value.Value ? options | flag : options & ~flag;
        }
    }
}
