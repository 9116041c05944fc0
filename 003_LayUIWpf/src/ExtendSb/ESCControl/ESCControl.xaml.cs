/*
 * Builds a 2×4 grid of eight cards, one for each ESCItem, and places it as the control's content.
 * Each card is a Border whose DataContext is its item, so the card's relative bindings
 * (IsConnected, Status, Channel, ThrottleChannel) resolve against that item. A left mouse-button
 * release on a card runs ClickESCCommand with the item as parameter, through an
 * EventToCommandBehavior attached to the card. The constructor must fill the item list before
 * building the UI, and the command setter walks the built grid, so the setter works only after
 * construction. Brushes are looked up by key in Application.Current.Resources once, when each card
 * is built.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Shapes;

namespace LayUI.Wpf.ExtendSb.ESCControl
{
    /// <summary>
    /// ESCControl.xaml 的交互逻辑
    /// </summary>
    public partial class ESCControl : UserControl
    {
        private UniformGrid _uniformGrid;
        private List<ESCItem> _escItems;
        private System.Windows.Input.ICommand _clickESCCommand;
        public ESCControl()
        {
            InitializeComponent();
            // This must run before CreateESCUI, which iterates _escItems to create one card per
            // item.
            InitializeESCItems();
            CreateESCUI();
            // The cards set their own DataContext, so this affects only bindings that are not
            // inside a card.
            this.DataContext = this;
        }

        /// <summary>
        /// The command each card runs when clicked. A value assigned after the constructor is
        /// handed to every card's behavior.
        /// </summary>
        public System.Windows.Input.ICommand ClickESCCommand
        {
            get=> _clickESCCommand; 
            set
            {
                _clickESCCommand = value;
                // The grid's direct children are the card borders, and each card carries one
                // EventToCommandBehavior. A command set here therefore reaches every card.
                foreach (UIElement card in _uniformGrid.Children)
                    foreach (Behavior behavior in Interaction.GetBehaviors(card))
                        if (behavior is EventToCommandBehavior eventToCommand)
                            eventToCommand.Command = value;
            }
        }
        private void InitializeESCItems()
        {
            // Eight items with ids 1–8, all starting NotConnected, which fills the 2×4 grid
            // exactly.
            _escItems = new List<ESCItem>
            {
                new ESCItem { Id = 1, Status = ESCStatus.NotConnected },
                new ESCItem { Id =2, Status = ESCStatus.NotConnected },
                new ESCItem { Id =3, Status = ESCStatus.NotConnected },
                new ESCItem { Id = 4 , Status = ESCStatus.NotConnected },
                new ESCItem { Id = 5 , Status = ESCStatus.NotConnected },
                new ESCItem { Id =6 , Status = ESCStatus.NotConnected },
                new ESCItem { Id = 7 , Status = ESCStatus.NotConnected },
                new ESCItem { Id =8 , Status = ESCStatus.NotConnected }
            };
        }

        private void CreateESCUI()
        {
            _uniformGrid = new UniformGrid
            {
                Rows =2,
                Columns =4,
                Margin = new Thickness(10)
            };

            foreach (var escItem in _escItems)
            {
                var border = CreateESCBorder(escItem);
                _uniformGrid.Children.Add(border);
            }

            // Assigning Content replaces anything InitializeComponent put there.
            this.Content = _uniformGrid;
        }

        private Border CreateESCBorder(ESCItem escItem)
        {
            var border = new Border
            {
                CornerRadius = new CornerRadius(10),
                Background = (Brush)Application.Current.Resources["LighCyan"],
                Margin = new Thickness(10),
                DataContext = escItem,
        };


            // When this runs from the constructor, _clickESCCommand is still null, so the behavior
            // starts without a command until ClickESCCommand is assigned. The item is the
            // parameter, so the command knows which card was clicked.
            Interaction.GetBehaviors(border).Add(new EventToCommandBehavior()
            {
                EventName = "MouseLeftButtonUp",
                Command = _clickESCCommand,
                CommandParameter = escItem
            });

            // The five auto-height rows hold, in order, the header, icon, status, channel and
            // throttle channel.
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto});  
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); 
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); 
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });


            // All three header children share one cell: a short bar at the top, a centred title
            // such as "电调3" for Id 3, and a right-aligned checkbox.
            var headerGrid = new Grid();
            headerGrid.Children.Add(new Border()
            {
                BorderBrush = (Brush)Application.Current.Resources["Blue"],
                Width = 60,
                BorderThickness = new Thickness(0, 3, 0, 3),
                Height = 6,
                VerticalAlignment = VerticalAlignment.Top,
                CornerRadius = new CornerRadius(3)
            });

            headerGrid.Children.Add(new TextBlock
            {
                Margin = new Thickness(0,15,0,0),
                Text = $"电调{escItem.Id}",
                HorizontalAlignment = HorizontalAlignment.Center
            });

            var connectedCheckBox = new LayUI.Wpf.Controls.LayCheckBox()
            {
                Margin = new Thickness(0, 15, 5, 0),
                IsChecked = escItem.IsConnected,
                BorderBrush = (Brush)Application.Current.Resources["Gray"],
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
            };

            // This TwoWay binding takes over from the IsChecked value set in the initializer.
            // Ticking the box then writes back to the item's IsConnected.
            BindingOperations.SetBinding(connectedCheckBox, ToggleButton.IsCheckedProperty, new Binding("IsConnected")
            {
                Mode = BindingMode.TwoWay
            });

            headerGrid.Children.Add(connectedCheckBox);

            grid.Children.Add(headerGrid);
            Grid.SetRow(headerGrid,0);


            var iconGrid = new Grid();

            var viewBox = new Viewbox()
            {
                Margin = new Thickness(5),
                Stretch = Stretch.Fill,
                Height =70,
                Width =70
            };

            var path = new Path();
            // The same status-to-brush converter also colours the status text, so the icon and the
            // text change colour together when Status changes.
            BindingOperations.SetBinding(path, Path.FillProperty, new Binding("Status")
            {
                Converter = new ESCStatusToBrushConverter(),
                Mode = BindingMode.OneWay
            });

            // The icon shape comes from an application resource chosen by status. An unknown
            // status gives null Data, which leaves the icon empty.
            BindingOperations.SetBinding(path, Path.DataProperty, new Binding("Status")
            {
                Converter = new ESCStatusToPathDataConverter(),
                Mode = BindingMode.OneWay
            });

            viewBox.Child = path;
            iconGrid.Children.Add(viewBox);

            grid.Children.Add(iconGrid);

            Grid.SetRow(iconGrid,1);


            var statusPanel =new StackPanel();
            var statusText = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                FontSize = 24
            };
            BindingOperations.SetBinding(statusText, TextBlock.TextProperty, new Binding("Status")
            {
                Converter = new ESCStatusToTextConverter(),
                Mode = BindingMode.OneWay
            });

            BindingOperations.SetBinding(statusText, TextBlock.ForegroundProperty, new Binding("Status")
            {
                Converter = new ESCStatusToBrushConverter(),
                Mode = BindingMode.OneWay
            });

            var statusLabel = new TextBlock
            {
                Text = "状态",
                HorizontalAlignment = HorizontalAlignment.Center,
                FontSize =14,
                Foreground = (Brush)Application.Current.Resources["Gray"]
            };

            statusPanel.Children.Add(statusText);
            statusPanel.Children.Add(statusLabel);


            grid.Children.Add(statusPanel);

            Grid.SetRow(statusPanel, 2);


            var channelBorder = new Border()
            {
                Background = Brushes.White,
                Height =40,
                CornerRadius = new CornerRadius(10),
                Margin = new Thickness(10)
            };
            var channelGrid = new Grid();
            channelGrid.Children.Add(new TextBlock() { Text = "通道", Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
            // A NaN width lets the box size to its content instead of a fixed width.
            var channelTextBox = new LayUI.Wpf.Controls.LayTextBox()
            {
                Width = double.NaN,
                Margin = new Thickness(30, 5, 0, 5),
                BorderThickness = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Extend.LayTextBoxHelper.SetInputType(channelTextBox, Enum.InputType.Number);
            BindingOperations.SetBinding(channelTextBox, TextBox.TextProperty, new Binding("Channel")
            {
                Mode = BindingMode.TwoWay

            });
            channelTextBox.Watermark = "请输入";
            channelGrid.Children.Add(channelTextBox);
            channelBorder.Child = channelGrid;
            grid.Children.Add(channelBorder);

            Grid.SetRow(channelBorder, 3);


            // This row repeats the channel row's layout; only the label and the bound property
            // (ThrottleChannel) differ.
            var throttleChannelBorder = new Border()
            {
                Background = Brushes.White,
                Height = 40,
                CornerRadius = new CornerRadius(10),
                Margin = new Thickness(10)
            };
            var throttleChannelGrid = new Grid();
            throttleChannelGrid.Children.Add(new TextBlock() { Text = "油门通道", Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
            var throttleChannelTextBox = new LayUI.Wpf.Controls.LayTextBox()
            {
                Width = double.NaN,
                Margin = new Thickness(30, 5, 0, 5),
                BorderThickness = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Extend.LayTextBoxHelper.SetInputType(throttleChannelTextBox, Enum.InputType.Number);
            BindingOperations.SetBinding(throttleChannelTextBox, TextBox.TextProperty, new Binding("ThrottleChannel")
            {
                Mode = BindingMode.TwoWay

            });
            throttleChannelTextBox.Watermark = "请输入";
            throttleChannelGrid.Children.Add(throttleChannelTextBox);
            throttleChannelBorder.Child = throttleChannelGrid;
            grid.Children.Add(throttleChannelBorder);

            Grid.SetRow(throttleChannelBorder, 4);

            border.Child = grid;
            return border;
        }
    }
}
