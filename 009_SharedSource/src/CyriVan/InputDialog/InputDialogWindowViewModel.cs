/*
 * Plain data holder for the input dialog's texts, visibility flags and button labels. It raises no
 * change notifications, so values must be set before bindings read them.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CyriVan.InputDialog
{
    public class InputDalogViewModel
    {
        #region Public Properties

        public String WindowTitle { get; set; }
        public String Title { get; set; }
        public Boolean TitleVisible { get; set; }
        public String PromptText { get; set; }
        public Boolean PromptTextVisible { get; set; }
        public String InputText { get; set; }
        public String OkButtonLabel { get; set; }
        public String CancelButtonLabel { get; set; }

        #endregion

        /// <summary>
        /// WindowTitle and InputText stay null here. PromptTextVisible stays false even though a
        /// prompt text is set.
        /// </summary>
        public InputDalogViewModel()
        {
            Title = "Please enter some text";
            TitleVisible = true;

            PromptText = "Input dialogs offer an easy way to prompt the user for a single piece of text";

            OkButtonLabel = "OK";
            CancelButtonLabel = "Cancel";
        }
    }
}
