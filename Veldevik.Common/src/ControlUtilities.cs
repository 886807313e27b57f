using System;
using System.IO;
using System.Management;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Diagnostics;

namespace Veldevik.Common
{
    public static class ControlUtilities
    {
        /// <summary>
        /// Подключает поведение: по TAB за пределами контрола — перейти к следующему контролу формы (или переоткрыть цикл сначала/конец).
        /// </summary>
        /// <param name="control">Контрол, за пределами которого нужно переключиться на другой.</param>
        /// <param name="isInner">
        /// false — обрабатываем Tab на самом control и ищем по control.Parent;
        /// true  — обрабатываем на control, ищем по parent = control.Parent (когда control — внутренний DataGridView).
        /// </param>
        public static void AttachTabFocusRedirect(Control control, bool isInner = false)
        {
            control.PreviewKeyDown += (s, e) =>
            {
                // Обязательно отмечаем Tab как «нужный» для контрола
                if (e.KeyCode == Keys.Tab && !e.Shift)
                    e.IsInputKey = true;
            };

            control.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Tab && !e.Shift)
                {
                    Control fromControl = isInner ? control.Parent : control;
                    Control parent = fromControl?.Parent;
                    if (parent == null)
                        return;

                    // Not nested for an inner control: a forward search from its host would enter the host's own children.
                    bool moved = parent.SelectNextControl(fromControl, forward: true, tabStopOnly: true, nested: !isInner, wrap: false);

                    if (!moved)
                    {
                        Control first = FindFirstTabStop(parent);
                        first?.Focus();
                    }

                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            };
        }

        public static void AttachShiftTabFocusRedirect(Control control, bool isInner = false)
        {
            control.PreviewKeyDown += (s, e) =>
            {
                // Обязательно отмечаем Tab как «нужный» для контрола
                if (e.KeyCode == Keys.Tab && e.Shift)
                    e.IsInputKey = true;
            };

            control.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Tab && e.Shift) // Shift+Tab
                {
                    Control fromControl = isInner ? control.Parent : control;
                    Control parent = fromControl?.Parent;
                    if (parent == null)
                        return;

                    bool moved = parent.SelectNextControl(fromControl, forward: false, tabStopOnly: true, nested: true, wrap: false);

                    if (!moved)
                    {
                        Control last = FindLastTabStop(parent);
                        last?.Focus();
                    }

                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            };
        }

        public static Control FindLastTabStop(Control container)
        {
            Control last = null;
            int maxIndex = -1;

            foreach (Control c in container.Controls)
            {
                if (c.TabStop && c.Enabled && c.Visible)
                {
                    if (c.TabIndex > maxIndex)
                    {
                        maxIndex = c.TabIndex;
                        last = c;
                    }
                }
            }

            return last;
        }

        public static Control FindFirstTabStop(Control container)
        {
            Control first = null;
            int minIndex = int.MaxValue;

            foreach (Control c in container.Controls)
            {
                if (c.TabStop && c.Enabled && c.Visible)
                {
                    if (c.TabIndex < minIndex)
                    {
                        minIndex = c.TabIndex;
                        first = c;
                    }
                }
            }

            return first;
        }

        public static bool? GetRenderTransparencyWithVisualStyles(Control control)
        {
            if (control == null)
                throw new ArgumentNullException(nameof(control));

            // Get the RenderTransparencyWithVisualStyles property via reflection
            Type controlType = control.GetType();
            PropertyInfo propInfo = controlType.GetProperty("RenderTransparencyWithVisualStyles",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            if (propInfo != null && propInfo.PropertyType == typeof(bool))
            {
                try
                {
                    // Get the current value
                    return (bool)propInfo.GetValue(control);
                }
                catch (TargetInvocationException ex)
                {
                    Debug.WriteLine("Error invoking property: " + ex.InnerException?.Message);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("Reflection error: " + ex.Message);
                }
            }

            return null; // Return null if property is not found or an error occurs
        }

#if !NET40
        public static Image LoadImageFromAssembly(Assembly assembly, string resourceName)
        {
            if (assembly == null || string.IsNullOrEmpty(resourceName))
                throw new ArgumentException("Assembly or resource name cannot be null.");

            // The image reads from its stream for as long as it lives, so the stream is not disposed here.
            Stream stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
                throw new FileNotFoundException($"Resource '{resourceName}' not found in assembly.");

            return Image.FromStream(stream);
        }

        public static Icon LoadIconFromAssembly(Assembly assembly, string resourceName)
        {
            if (assembly == null || string.IsNullOrEmpty(resourceName))
                throw new ArgumentException("Assembly or resource name cannot be null.");

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    throw new FileNotFoundException($"Resource '{resourceName}' not found in assembly.");

                return new Icon(stream);
            }
        }
#endif
        public static bool IsChildHandle(Control control, IntPtr handle)
        {
            return Win32.IsChild(control.Handle, handle);
        }

        public static void ResumeDrawing(Control parent)
        {
            Win32.SendMessage(parent.Handle, Win32.WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
            parent.Refresh();
        }

        public static void SuspendDrawing(Control parent)
        {
            Win32.SendMessage(parent.Handle, Win32.WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
        }

        public static void SendMessage(Control control, int message, IntPtr wParam, IntPtr lParam)
        {
            Win32.SendMessage(control.Handle, message, wParam, lParam);
        }

        public static bool IsMouseOverControl(Control control)
        {
            return control.ClientRectangle.Contains(
                control.PointToClient(Cursor.Position));
        }
    }
}
