/*
 * Runs ControlUtilities against a real shown form and checks only what users can see. Tab and
 * Shift+Tab pressed inside a nested box must move focus out of its host panel. The child-handle
 * test must follow the parent chain. Images and icons must load from resources embedded in this
 * test assembly, and bad input must throw.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Veldevik.Common.Tests
{
    public class ControlUtilitiesTests
    {
        private class KeyTextBox : TextBox
        {
            /// <summary>
            /// OnKeyDown is protected, so this subclass exposes it to feed key events straight to
            /// the handlers the redirects attach.
            /// </summary>
            public void Press(Keys keys) => OnKeyDown(new KeyEventArgs(keys));
        }

        [Fact]
        public void TabAndShiftTabLeaveInnerControl()
        {
            using (var form = new Form())
            {
                var before = new Button { TabIndex = 0 };
                var host = new Panel { TabIndex = 1 };
                var after = new Button { TabIndex = 2 };
                var inner = new KeyTextBox();
                host.Controls.Add(inner);
                form.Controls.AddRange(new Control[] { before, host, after });
                // Tab indexes 0, 1 and 2 set the order. Tab from inner must reach after, and
                // Shift+Tab must reach before, rather than another control inside host.
                ControlUtilities.AttachShiftTabFocusRedirect(inner, true);
                ControlUtilities.AttachTabFocusRedirect(inner, true);
                form.Show();

                inner.Select();
                inner.Press(Keys.Tab);
                Assert.Same(after, form.ActiveControl);

                inner.Select();
                inner.Press(Keys.Tab | Keys.Shift);
                Assert.Same(before, form.ActiveControl);

                ControlUtilities.SuspendDrawing(host);
                ControlUtilities.ResumeDrawing(host);
                // The form is an ancestor of inner, so the result is true. The after button is
                // only a sibling of host, so the next check expects false.
                Assert.True(ControlUtilities.IsChildHandle(form, inner.Handle));
                Assert.False(ControlUtilities.IsChildHandle(after, inner.Handle));
            }
        }

        [Fact]
        public void ImagesAndIconsLoadFromAssembly()
        {
            var assembly = typeof(ControlUtilitiesTests).Assembly;
            using (var image = ControlUtilities.LoadImageFromAssembly(assembly, "Tests.Icon.png"))
                Assert.Equal(new Size(16, 16), image.Size);
            using (var icon = ControlUtilities.LoadIconFromAssembly(assembly, "Tests.Icon.ico"))
                Assert.Equal(16, icon.Width);
            // An unknown resource name must raise FileNotFoundException, and a null assembly must
            // raise ArgumentException.
            Assert.Throws<FileNotFoundException>(() => ControlUtilities.LoadImageFromAssembly(assembly, "Tests.None.png"));
            Assert.Throws<ArgumentException>(() => ControlUtilities.LoadIconFromAssembly(null, "Tests.Icon.ico"));
        }
    }
}
