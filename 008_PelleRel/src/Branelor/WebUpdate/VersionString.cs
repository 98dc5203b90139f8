/*
 * Represents a version as three non-negative integers plus a free-text build part, parsed from
 * dotted text and ordered field by field. TryParse reports failure through a result object, and
 * Parse turns that failure into an exception. The operators and Equals all route through
 * CompareTo.
 */
namespace Branelor.WebUpdate
{
  using System;
  using CaldaNor;

public class VersionString : IComparable
  {
    public int Major { get; }
    public int Minor { get; }
    public int Maintenance { get; }
    public string Build { get; }

    public VersionString(int major, int minor, int maintenance, string build)
    {
      Major = major;
      Minor = minor;
      Maintenance = maintenance;
      Build = build;
    }

    public int CompareTo(object obj)
    {
      if (obj == null)
      {
        return 1;
      }

      VersionString other = obj as VersionString;
      if (other != null)
      {
        int retVal = Major.CompareTo(other.Major);
        if (retVal != 0) { return retVal; }
        retVal = Minor.CompareTo(other.Minor);
        if (retVal != 0) { return retVal; }
        retVal = Maintenance.CompareTo(other.Maintenance);
        if (retVal != 0) { return retVal; }
        return string.Compare(Build, other.Build, StringComparison.InvariantCultureIgnoreCase);
      }
      else
      {
        return 1;
      }
    }

    public static VersionString Parse(string versionString)
    {
      VersionString ver;
      var result = VersionString.TryParse(versionString, out ver);
      if (result.IsOK() == false)
      {
        throw new ArgumentException(result.Message);
      }

      return ver;
    }

    /// <summary>
    /// Missing parts default to 0 and the build to "0", so "2.5" gives 2.5.0.0. Parsing fails on
    /// five or more parts, or on a number field that is empty, negative or not numeric. The build
    /// part is taken as is, so "1.2.3." yields an empty build.
    /// </summary>
    public static ResultTuple TryParse(string versionString, out VersionString version)
    {
      version = null;

      string[] parts = versionString.Split('.');
      if (parts.Length > 4)
      {
        return ResultTuple.CreateFailTuple("Version string is invalid, has to have format \"1\", or \"1.2\" or \"1.2.3\" or \"1.2.3.abc\"");
      }

      int major;
      if (int.TryParse(parts[0], out major) == false || major < 0)
      {
        return ResultTuple.CreateFailTuple("Cannot parse major version, needs to be an int >= 0");
      }

      int minor = 0;
      if (parts.Length > 1)
      {
        if (int.TryParse(parts[1], out minor) == false || minor < 0)
        {
          return ResultTuple.CreateFailTuple("Cannot parse minor version, needs to be an int >= 0");
        }
      }

      int maintenance = 0;
      if (parts.Length > 2)
      {
        if (int.TryParse(parts[2], out maintenance) == false || maintenance < 0)
        {
          return ResultTuple.CreateFailTuple("Cannot parse maintenance version, needs to be an int >= 0");
        }
      }

      string build = "0";
      if (parts.Length > 3)
      {
        build = parts[3];
      }

      version = new VersionString(major, minor, maintenance, build);
      return ResultTuple.CreateOkTuple();
    }

    public override string ToString()
    {
      return Major + "." + Minor + "." + Maintenance + "." + Build;
    }

    // static methods
    public static bool operator <(VersionString v1, VersionString v2)
    {
      // A null v1 throws here, while a null v2 makes any v1 compare greater.
      return v1.CompareTo(v2) < 0;
    }

    public static bool operator >(VersionString v1, VersionString v2)
    {
      return v1.CompareTo(v2) > 0;
    }

    public static bool operator >=(VersionString v1, VersionString v2)
    {
      // The >= and <= operators are derived by negating the strict operators.
      return !(v1 < v2);
    }

    public static bool operator <=(VersionString v1, VersionString v2)
    {
      return !(v1 > v2);
    }

    public static bool operator ==(VersionString v1, VersionString v2)
    {
      // Two nulls are equal and a single null is unequal; these cases are checked before
      // CompareTo, which cannot be called on null.
      if (ReferenceEquals(v1, v2))
      {
        return true;
      }

      if (((object)v1 == null) || ((object)v2 == null))
      {
        return false;
      }

      return v1.CompareTo(v2) == 0;
    }

    public static bool operator !=(VersionString v1, VersionString v2)
    {
      return !(v1 == v2);
    }

    public override bool Equals(object obj)
    {
      // Equality follows CompareTo, so build parts that differ only in case are equal.
      return this.CompareTo(obj) == 0;
    }

    public override int GetHashCode()
    {
      return this.ToString().GetHashCode();
    }
  }
}
