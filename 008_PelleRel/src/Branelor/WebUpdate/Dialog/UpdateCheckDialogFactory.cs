namespace Branelor.WebUpdate.Dialog
{
  using System;
  using System.Runtime.CompilerServices;

  /// <summary>
  /// Creates the update check dialog for the dialog style of the settings.
  /// </summary>
  public static class UpdateCheckDialogFactory
  {
    /// <summary>
    /// Returns the given dialog for the style Custom, else a new update check dialog.
    /// This assembly has no WPF dialog: the style WPF gets the WinForms dialog as well.
    /// </summary>
    public static IUpdateCheckDialog CreateDialog(WebUpdateSettings settings, IUpdateCheckDialog dialog)
    {
      // Custom never falls back to the built-in dialog: a missing dialog throws instead.
      if (settings.DialogStyle == WebUpdateSettings.enDialogStyle.Custom)
      {
        if (dialog == null)
        {
          throw new ArgumentNullException(nameof(dialog), "Dialog style Custom needs a dialog");
        }

        return dialog;
      }

      // Forms and WPF both end up here, and the dialog passed in is ignored.
      return CreateFormsDialog(settings);
    }

    // in a method of its own, so that a custom dialog does not load WinForms
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static IUpdateCheckDialog CreateFormsDialog(WebUpdateSettings settings)
    {
      return new UpdateCheckDialog(settings);
    }
  }
}
