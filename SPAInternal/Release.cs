using System;

/// <summary>
/// A release of the program and the date it came out (see ReleaseManager).
/// </summary>
public class Release
{
    /// <summary>
    /// Both values are set only by the constructor and have no setters.
    /// </summary>
    private DateTime date;
    private string version;

    public Release(DateTime date, string version)
    {
        this.date = date;
        this.version = version;
    }

    public DateTime getDate()
    {
        return date;
    }

    public string getVersion()
    {
        return version;
    }
}
