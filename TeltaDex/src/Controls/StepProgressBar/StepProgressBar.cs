using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TeltaDex.Controls.StepProgressBar
{
    /// <summary>
    /// Shows the steps (TeltaDex.Models.StepItem, text from ModelText) in one row. Steps up to
    /// SelectedIndex are reached and shown in full, later ones dimmed, so an index past the last
    /// step (the view models use 100 for done) shows every step reached.
    /// </summary>
    public class StepProgressBar : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            nameof(SelectedIndex), typeof(int), typeof(StepProgressBar),
            new PropertyMetadata(0, (d, e) => ((StepProgressBar)d).MarkAll()));

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public StepProgressBar()
        {
            var panel = new FrameworkElementFactory(typeof(UniformGrid));
            panel.SetValue(UniformGrid.RowsProperty, 1);
            ItemsPanel = new ItemsPanelTemplate(panel);
            DisplayMemberPath = "ModelText";
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            Mark(element, Items.IndexOf(item));
        }

        private void MarkAll()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Mark(ItemContainerGenerator.ContainerFromIndex(i), i);
            }
        }

        private void Mark(DependencyObject element, int index)
        {
            if (element is UIElement container)
            {
                container.Opacity = index <= SelectedIndex ? 1 : 0.4;
            }
        }
    }
}
