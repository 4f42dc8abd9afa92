/*
 * The four link types; the dependency parser uses Finish_To_Start by default.
 */
namespace SPACriteria
{
    public enum TaskRelationship
    {
        Finish_To_Start,
        Start_To_Start,
        Finish_To_Finish,
        Start_To_Finish
    }
}
