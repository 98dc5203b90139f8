namespace AnalyzerMain
{
    using System.Windows.Controls;
    using System.Windows.Media;
    using CommonGui;
    using CommonInstruments;
    using Branelor.DeviceTools;
    using NorneMex.Core.ExtensionDefinitions;
    using Syncfusion.Windows.Diagram;

    /// <summary>
    /// Implements DiagramNode handling for special instruments which has to be "customized" i.e. explorers and rack.
    /// </summary>
    public class DiagramNodeHandler : DiagramNodeHandlerBase
    {

        //------------------------------------------------------------------------------------------
        #region constructor

        public DiagramNodeHandler(DiagramControl diagramControl, ConnectorType connectorType, bool isLineRoutingEnabled) : base(diagramControl, connectorType, isLineRoutingEnabled)
        {
        }
        #endregion


        //------------------------------------------------------------------------------------------
        #region methods

        public void SetReplayerNodeConnected(Node replayerNode)
        {
            // Content must already be an InstrumentNodeContent. Any other type throws
            // InvalidCastException, and a null Content fails on the next line.
            InstrumentNodeContent instrumentNodeContent = (InstrumentNodeContent)replayerNode.Content;
            // A replayer has no real hardware, so both connection flags are forced true for its
            // node.
            instrumentNodeContent.IsDacqConnected = true;
            instrumentNodeContent.IsHeadstageConnected = true;
        }

        public void SetInstrumentNodeContent(Node node, System.Tuple<IBranelorExtensionMetadata, NorneMex.Core.Instruments.Contracts.ISolnenorSuiteInstrument> instrument, ImageSource instrumentImage)
        {
            // Each call builds a fresh content object, so any state held by the node's previous
            // content is dropped when it is replaced below.
            InstrumentNodeContent instrumentNodeContent = new InstrumentNodeContent(instrument);
            instrumentNodeContent.InstrumentImage = instrumentImage;
            // Do NOT initialize status parameters here, since this is the second call of this method.
            // So the states have already been extracted. Initializing them here (again) might overwrite
            // the appropriate states.
            node.Content = instrumentNodeContent;
        }
        #endregion
    }
}
