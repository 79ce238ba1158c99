/*
 * Builds the main window as its own data context and wires the size, load and closing handlers
 * that drive zoom, guide setup and cookie clearing.
 */
namespace Spinner
{
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using Path = System.IO.Path;

    public sealed partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.DataContext = this;
            InitializeComponent();
            this.SizeChanged += MainWindow_SizeChanged;
            this.Loaded += MainWindow_Loaded;
            Closing += new CancelEventHandler(MainWindow_Closing);
        }
    }
}
