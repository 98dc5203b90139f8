/*
 * Code-behind for a multiwell layout view that adds a bindable IsMeaLabelVisible dependency
 * property and switches it on once the XAML has loaded.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using Branelor.MeaConfigurations;

namespace CyriVan
{
    /// <summary>
    /// Interaction logic for MultiwellLayout.xaml
    /// </summary>
    public partial class MultiwellLayout
    {
        /// <summary>
        /// Registered without metadata, so its default is false until the constructor sets it.
        /// </summary>
        public static readonly DependencyProperty IsMeaLabelVisibleProperty = DependencyProperty.Register("IsMeaLabelVisible", typeof(Boolean), typeof(MultiwellLayout));

        public bool IsMeaLabelVisible
        {
            get { return (bool) GetValue(IsMeaLabelVisibleProperty); }
            set { SetValue(IsMeaLabelVisibleProperty, value); }
        }

        public MultiwellLayout()
        {
            InitializeComponent();
            this.IsMeaLabelVisible = true;
        }
    }
}
