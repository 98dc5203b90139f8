namespace GalteLio.Layout;

/// <summary>
/// Helper class that represents a unique MEA ID associated with a name
/// </summary>
public class MeaIdentifier:System.IEquatable<MeaIdentifier>
{
    public string MeaID { get; set; }

    public string MeaName { get; set; }

    public MeaIdentifier()
    {
        MeaID = string.Empty;
        MeaName = string.Empty;
    }

    public MeaIdentifier(string id, string name)
    {
        MeaID = id;
        MeaName = name;
    }

    public bool Equals(MeaIdentifier other)
    {
        // Compares IDs only and ignores names; a null argument throws.
        return MeaID == other.MeaID;
    }

    /// <summary>
    /// Returns a separate instance, so edits to the copy leave this one unchanged.
    /// </summary>
    public MeaIdentifier Copy()
    {
        return new MeaIdentifier(MeaID, MeaName);
    }
}
