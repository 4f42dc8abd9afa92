/*
 * Static author and version strings that any code can reassign.
 */
namespace SPACriteria
{
    public class CriteriaGlobals
    {
        public static string Author = "Belrovel Software";
        public static string CriteriaVersion = "1.0";
    }
}
