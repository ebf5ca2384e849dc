/*
 * Provides WPF helpers that bind the Help command to a Tekla help topic, run a one-off double
 * animation, walk the visual tree and convert colors. GetControlsFromPath steps through a
 * slash-separated path with GetControlByName, GetChildByIndex and ListControls, and each of these
 * looks only at direct children. FindVisualChildren, by contrast, walks the whole subtree.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Tekla.Structures.Dialog;
using Color = System.Windows.Media.Color;

namespace pelnovel.Extensions
{
    public static class WpfExtensions
    {
        /// <summary>
        /// Returns null for a null element. Otherwise it returns the added binding so the caller
        /// can remove it later. CanExecute is always true, so Help stays enabled for this element.
        /// </summary>
        public static CommandBinding AddTeklaHelp(this UIElement window, string helpPath)
        {
            if(window == null) return null;

            var helpCommandBinding = new CommandBinding(ApplicationCommands.Help);
            helpCommandBinding.CanExecute += (s, e) => e.CanExecute = true;
            helpCommandBinding.Executed += (s, e) => { HelpViewer.DisplayHelpTopic(helpPath); };
            window.CommandBindings.Add(helpCommandBinding);

            return helpCommandBinding;
        }

        public static void AnimateDoubleProperty(this FrameworkElement element, double from, double to,
            TimeSpan duration, object property)
        {
            var storyboard = new Storyboard();

            var animation = new DoubleAnimation
            {
                BeginTime = new TimeSpan(0)
            };

            // The target is resolved by name against the visual parent on which the storyboard
            // begins, so the element needs a Name and its parent must be a FrameworkElement.
            Storyboard.SetTargetName(animation, element.Name);
            Storyboard.SetTargetProperty(animation, new PropertyPath(property));

            animation.From = from;
            animation.To = to;

            animation.Duration = new Duration(duration);

            storyboard.Children.Add(animation);
            storyboard.Begin((FrameworkElement)VisualTreeHelper.GetParent(element));
        }

        /// <summary>
        /// Lazy, depth-first, pre-order walk that also descends through non-T children. For root
        /// &gt; Border &gt; TextBox, asking for FrameworkElement yields Border, then TextBox.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject root) where T : DependencyObject
        {
            if (root == null) yield break;

            var childCount = VisualTreeHelper.GetChildrenCount(root);

            for (var i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);

                if (child is T dpChild)
                    yield return dpChild;

                foreach (var c in FindVisualChildren<T>(child)) yield return c;
            }
        }

        /// <summary>
        /// Looks only at immediate children and returns the first exact Name match, or null.
        /// </summary>
        public static DependencyObject GetControlByName(this DependencyObject root, string name)
        {
            var count = VisualTreeHelper.GetChildrenCount(root);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                if ((string) child.GetValue(FrameworkElement.NameProperty) == name)
                    return (UIElement) child;
            }

            return null;
        }

        /// <summary>
        /// Each segment acts on the current control, starting at root: '.' is the first child, '.!'
        /// the last child, ':n' the n-th child and '..' the parent. '+' returns the current
        /// control's direct children, and any other text is a child name. For example, 'Panel/:2/.'
        /// returns a one-item list holding the first child of the third child of Panel.
        /// </summary>
        public static ICollection<UIElement> GetControlsFromPath(this DependencyObject root, string path)
        {
            var result = new List<UIElement>();

            while (path != null)
            {
                if (path == string.Empty) break;

                // RemoveEmptyEntries drops doubled or trailing separators, so dir[0] always
                // exists.
                var paths = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);

                DependencyObject control = root;

                foreach (var dir in paths)
                {
                    switch (dir)
                    {
                        // first object
                        case ".":
                            control = VisualTreeHelper.GetChild(control, 0);
                            break;
                        // last object
                        case ".!":
                            control = VisualTreeHelper.GetChild(control, VisualTreeHelper.GetChildrenCount(control) - 1);
                            break;
                        default:
                        {
                            // child by index
                            if (dir[0] == ':')
                            {
                                control = GetChildByIndex(dir, control);
                            }
                            // list all controls going deep
                            else if (dir == "+")
                            {
                                control.ListControls(result);
                                return result;
                            }
                            // get parent
                            else if (dir == ".." && VisualTreeHelper.GetParent(control) != null)
                            {
                                control = VisualTreeHelper.GetParent(control);
                            }
                            // child by name
                            else
                            {
                                var child = control.GetControlByName(dir);
                                // An unmatched name returns the list, which is still empty at this
                                // point.
                                if (child == null) return result;
                                control = child;
                            }

                            break;
                        }
                    }
                }

                result.Add((UIElement)control);

                break;
            }

            return result;
        }

        /// <summary>
        /// Appends direct children in order without clearing the collection.
        /// </summary>
        public static void ListControls(this DependencyObject root, ICollection<UIElement> controlList)
        {
            var count = VisualTreeHelper.GetChildrenCount(root);

            for (var i = 0; i < count; i++)
                controlList.Add((UIElement)VisualTreeHelper.GetChild(root, i));
        }

        /// <summary>
        /// Copies all four 8-bit channels, alpha included. ToWpfColor reverses this.
        /// </summary>
        public static System.Drawing.Color ToDrawingColor(this Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static Color ToWpfColor(this System.Drawing.Color color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private static DependencyObject GetChildByIndex(string dir, DependencyObject rootControl)
        {
            // A failed parse leaves index 0, so ':x' or ':' selects the first child. An
            // out-of-range index, such as ':5' with three children or ':-1', keeps the current
            // control.
            int.TryParse(dir.Remove(0, 1), out int index);

            if (index > -1 && index < VisualTreeHelper.GetChildrenCount(rootControl))
                return VisualTreeHelper.GetChild(rootControl, index);

            return rootControl;
        }
    }
}
