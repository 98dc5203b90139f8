/*
 * Code-behind for a WPF control whose one handler keeps numeric text boxes holding an unsigned
 * whole number by undoing any edit that makes the text fail to parse.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommonInstruments;
using CommonInstruments.CommonSpikeAnalyzer;
using BranelorDisplayControls;
using Xceed.Wpf.Toolkit;

namespace MellaNo.NorsaRo
{
  /// <summary>
  /// Interaction logic for OfflineSpikeAnalyzerUI.xaml
  /// </summary>
  public partial class OfflineSpikeAnalyzerUI : UserControl
  {
    public OfflineSpikeAnalyzerUI()
    {
      InitializeComponent();
    }

    private void NumericField_OnTextChanged(object sender, TextChangedEventArgs e)
    {
      var box = sender as TextBox;
      var text = box.Text;
      // Empty text is let through so a field can be cleared; parsing fails on letters or on values
      // above 4294967295.
      if ((text != string.Empty) && !uint.TryParse(text, out var result))
      {
        var change = e.Changes.ElementAt(0);
        var addedLength = change.AddedLength;
        var offset = change.Offset;
        // Drops the span the first change inserted: typing "x" at offset 2 of "12" removes one
        // character at 2, which restores "12".
        box.Text = box.Text.Remove(offset, addedLength);
      }
    }
  }
}
