/*
 * Maps a license date to the newest version it permits, using a fixed list of releases ordered
 * newest first. The constructor fills the shared static list, so it must run before
 * lastVersionAllowed; a date that fails to parse stops the filling at that point.
 */
using System;
using System.Collections;

public class ReleaseManager
{
    public const string LAST_FREE_RELEASE = "0.0.0.0";
    public const string CURRENT_RELEASE = "0.8.9.0";
    private static ArrayList releases;
    
    public ReleaseManager()
    {
        releases = new ArrayList();

        try
        {
            releases.Add(new Release(DateTime.Parse("11/10/06"), CURRENT_RELEASE));
            releases.Add(new Release(DateTime.Parse("10/15/06"), "0.8.1.0"));
        }
        catch
        {
            // ignore licenses that don't have a release date..
        }
    }

    /// <summary>
    /// Returns the version of the first listed release dated strictly before licDate, so a license
    /// dated between the two releases gets the older one. A license dated on or before every
    /// release gets LAST_FREE_RELEASE.
    /// </summary>
    public static string lastVersionAllowed(DateTime licDate)
    {
        int count = releases.Count;

        for (int i = 0; i < count; i++)
        {
            Release release = (Release)releases[i];
            DateTime relDate = release.getDate();

            if (licDate > relDate)
            {
                return release.getVersion();
            }
        }

        return LAST_FREE_RELEASE;
    }

    private static int compare(string a, string b)
    {
        int x = int.Parse(a);
        int y = int.Parse(b);

        if (x < y)
        {
            return -1;
        }
        else if (x == y)
        {
            return 0;
        }

        return 1;
    }
}
