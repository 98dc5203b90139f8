/*
 * Declares an empty class; ExperimentDiagramSettings keeps a list of it for its diagram
 * connections.
 */
namespace GalteLio.Persistance
{
    public class ConnectionSettings
    {
    }
}
