using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace LayUI.Wpf.Controls
{
    /// <summary>
    /// A text box that shows Watermark in grey while its text is empty. The watermark is drawn on
    /// the adorner layer, above the template's background, and takes no mouse input.
    /// </summary>
    public class LayTextBox : TextBox
    {
        private WatermarkAdorner _adorner;

        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(string), typeof(LayTextBox),
                new PropertyMetadata(null, (d, e) => ((LayTextBox)d)._adorner?.InvalidateVisual()));

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public LayTextBox()
        {
            Loaded += (s, e) =>
            {
                // A window gives every element an adorner layer. The layer drops the adorner when the
                // box leaves the tree (as a tab's content does), so each Loaded adds it unless it is there.
                var layer = AdornerLayer.GetAdornerLayer(this);
                if (layer == null) return;
                var adorners = layer.GetAdorners(this);
                if (_adorner != null && adorners != null && System.Array.IndexOf(adorners, _adorner) >= 0) return;
                _adorner ??= new WatermarkAdorner(this);
                layer.Add(_adorner);
            };
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            _adorner?.InvalidateVisual();
        }

        private class WatermarkAdorner : Adorner
        {
            private readonly LayTextBox _box;

            public WatermarkAdorner(LayTextBox box) : base(box)
            {
                _box = box;
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                if (!string.IsNullOrEmpty(_box.Text) || string.IsNullOrEmpty(_box.Watermark))
                    return;
                var text = new FormattedText(_box.Watermark, System.Globalization.CultureInfo.CurrentUICulture,
                    _box.FlowDirection, new Typeface(_box.FontFamily, _box.FontStyle, _box.FontWeight, _box.FontStretch),
                    _box.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                drawingContext.DrawText(text, new Point(_box.Padding.Left + _box.BorderThickness.Left + 2,
                    (_box.ActualHeight - text.Height) / 2));
            }
        }
    }
}
