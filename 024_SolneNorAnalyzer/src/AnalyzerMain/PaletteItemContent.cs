/*
 * Extends the palette item base with four connection and usage flags that the UI can bind to. Each
 * setter calls OnChanged with its property name, even when the value does not change.
 */
using CommonGui;
using Branelor.Usb;
using NorneMex.Core.ExtensionDefinitions;

namespace AnalyzerMain
{
    public class PaletteItemContent : PaletteItemContentBase
    {
        private bool isHeadstageConnected;
        private bool isDacqConnected;
        private bool isDataSourceUsedByOtherInstance;
        private bool isDataSourceUsedAsNode;

        public bool IsDacqConnected
        {
            get => isDacqConnected;
            set
            {
                isDacqConnected = value;
                // The string must match the property name exactly for bound views to update.
                OnChanged("IsDacqConnected");
            }
        }

        public bool IsHeadstageConnected
        {
            get => isHeadstageConnected;
            set
            {
                isHeadstageConnected = value;
                OnChanged("IsHeadstageConnected");
            }
        }

        public bool IsDataSourceUsedByOtherInstance
        {
            get => isDataSourceUsedByOtherInstance;
            set
            {
                isDataSourceUsedByOtherInstance = value;
                OnChanged("IsDataSourceUsedByOtherInstance");
            }
        }

        public bool IsDataSourceUsedAsNode
        {
            get => isDataSourceUsedAsNode;
            set
            {
                isDataSourceUsedAsNode = value;
                OnChanged("IsDataSourceUsedAsNode");
            }
        }

        /// <summary>
        /// Sets IsDacqConnected and IsHeadstageConnected to true; the other two flags keep their
        /// default false.
        /// </summary>
        public PaletteItemContent()
        {
            IsDacqConnected = true;
            IsHeadstageConnected = true;
        }

        /// <summary>
        /// Passes the metadata to the base and leaves all four flags false, unlike the
        /// parameterless constructor.
        /// </summary>
        public PaletteItemContent(IBranelorExtensionMetadata metadata)
            : base(metadata)
        {
        }

    }
}
