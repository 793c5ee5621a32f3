namespace DrWPF.Windows.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// <see cref="ListBox"/> that presents its items on a vertical <see cref="LoopPanel"/>, so that they loop endlessly
    /// around the centre of the list as its <see cref="Offset"/> changes.
    /// </summary>
    public class LoopingListBox : ListBox
    {
        /// <summary>
        /// Identifies the Offset dependency property, which is bound two-way to the <see cref="LoopPanel.Offset"/> of the
        /// items panel.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register(nameof(Offset), typeof(double), typeof(LoopingListBox), new FrameworkPropertyMetadata(0.5, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Initializes a new instance of <see cref="LoopingListBox"/>.
        /// </summary>
        public LoopingListBox()
        {
            //the panel sits inside the ItemsPresenter's template, so it finds this list box as its ancestor
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(LoopPanel));
            panel.SetValue(LoopPanel.OrientationProperty, Orientation.Vertical);
            panel.SetBinding(LoopPanel.OffsetProperty, new Binding(nameof(Offset)) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(LoopingListBox), 1) });
            ItemsPanel = new ItemsPanelTemplate(panel);

            //a scroll viewer that cannot scroll measures the panel at the list box's own size, so the items loop instead of stacking
            ScrollViewer.SetVerticalScrollBarVisibility(this, ScrollBarVisibility.Disabled);
            ScrollViewer.SetHorizontalScrollBarVisibility(this, ScrollBarVisibility.Disabled);
        }

        /// <summary>
        /// Gets or sets the offset of the items panel, in items; the default of 0.5 centres the first item.
        /// </summary>
        public double Offset
        {
            get => (double)GetValue(OffsetProperty);
            set => SetValue(OffsetProperty, value);
        }
    }
}
